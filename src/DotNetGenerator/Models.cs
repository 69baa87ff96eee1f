/*
 * Data classes that describe an assembly, which DotNetGeneratorReal writes out as XML through
 * XmlSerializer. Only public read-write properties become XML elements. MethodModel's signature
 * comparison lets AssemblyParse drop duplicate methods, and its private property link stays out of
 * the XML.
 */
namespace DotNetCoreInvoker.DotNetGenerator
{
	using System;
	using System.Collections.Generic;

	[Serializable]
	public class AssemblyModel
	{
		public string FullName { get; set; }
		public string FilePath { get; set; }
		public List<ClassModel> ClassModels { get; set; }
	}

	[Serializable]
	public class ClassModel
	{
		public string Name { get; set; }
		public string FullName { get; set; }
		public string NamespaceName { get; set; }
		public bool IsInterface { get; set; }
		public bool IsAbstract { get; set; }
		public bool IsSealed { get; set; }
		public bool IsValueType { get; set; }
		public bool IsEnum { get; set; }
		public bool IsGenericType { get; set; }
		public bool IsDelegate { get; set; }
		public bool IsNotInstance { get; set; }
		/// <summary>
		/// Returns true only when none of the seven flags is set, such as for a plain non-sealed,
		/// non-generic class. IsNotInstance is not consulted. As a method, it is not part of the
		/// serialized XML.
		/// </summary>
		public bool GetMemberInfo()
		{
			if (IsInterface || IsAbstract || IsSealed || IsValueType || IsEnum || IsGenericType || IsDelegate)
				return false;
            return true;
		}
		public List<PropertyModel> PropertyModels { get; set; }
		public List<MethodModel> MethodModels { get; set; }
		public List<EventModel> EventModels { get; set; }
	}

	[Serializable]
	public class EventModel
	{
		public string Name { get; set; }
		public string Type { get; set; }
	}

	[Serializable]
	public class MethodModel
	{
		public string Name { get; set; }
		public TypeModel ReturnType { get; set; }
		public List<ParameterModel> ParameterModels { get; set; }
		/// <summary>
		/// These private fields are set only through SetPropertyModel and are not written by
		/// XmlSerializer.
		/// </summary>
		private PropertyModel _propertyModel = null;
		private PropertyEnum _propertyEnum;

		/// <summary>
		/// Parameters are compared by position, on type full name and in/out flags only. Run(int a)
		/// and Run(int b) count as equal.
		/// </summary>
		private bool IsParametersEquals(List<ParameterModel> modelParameters)
		{

			if (ParameterModels.Count != modelParameters.Count)
				return false;

			for (int i = 0; i < ParameterModels.Count; i++)
			{
				if (ParameterModels[i].Type.GetFullName() != modelParameters[i].Type.GetFullName())
					return false;

				if (ParameterModels[i].IsByIn != modelParameters[i].IsByIn)
					return false;

				if (ParameterModels[i].IsByOut != modelParameters[i].IsByOut)
					return false;
			}

			return true;

		}

		public bool IsEquals(MethodModel model)
		{
			// ToLower makes the name comparison case-insensitive under the current culture.
			if (this.Name.ToLower() != model.Name.ToLower())
				return false;
			if (model.ReturnType.GetFullName() != this.ReturnType.GetFullName())
				return false;

			return IsParametersEquals(model.ParameterModels);
		}

		public void SetPropertyModel(PropertyModel propertyModel, PropertyEnum propertyEnum)
		{
			this._propertyModel = propertyModel;
			this._propertyEnum = propertyEnum;
		}

		public PropertyModel GetPropertyModel()
		{
			return this._propertyModel;
		}

		public PropertyEnum GetPropertyEnum()
		{
			return this._propertyEnum;
		}

	}
}
