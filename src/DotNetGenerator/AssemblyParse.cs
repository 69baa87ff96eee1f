/*
 * Builds a description of an assembly's exported types by reflection. Parse records the assembly's
 * name and location, then ParseClasses fills one ClassModel per type with its kind flags and with
 * method, property and event lists from ParseMethods, ParseProperties and ParseEvents. Return,
 * parameter and property types go through the recursive ParseType, which unwraps by-ref, array and
 * generic types into nested TypeModel trees. Methods and properties are deduplicated with the
 * models' IsEquals, keeping the first of equal entries. An exception while listing or parsing
 * types reaches the caller of Parse unchanged.
 */
namespace DotNetCoreInvoker.DotNetGenerator
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	public class AssemblyParse
	{
		public static AssemblyModel Parse(System.Reflection.Assembly assembly)
		{
			AssemblyModel model = new AssemblyModel();
			model.FullName = assembly.FullName;
			model.FilePath = assembly.Location;

			System.Type[] types;
			try
			{
				// For generic types this yields the definitions, such as List`1, so the generic
				// arguments parsed below are the type's own parameters, not concrete types.
				types = assembly.GetExportedTypes();
				model.ClassModels = ParseClasses(types);
			}
			catch (Exception)
			{
				throw;
			}

			return model;
		}

		public string coid()
		{
			return null;
		}

		private static List<ClassModel> ParseClasses(System.Type[] types)
		{
			if (types == null)
			{
				return null;
			}

			List<ClassModel> ret = new List<ClassModel>();
			foreach (System.Type type in types)
			{
				// IsNotPublic only looks at top-level visibility, so a public nested type is not
				// skipped here.
				if (type.IsNotPublic)
				{
					continue;
				}

				ClassModel model = new ClassModel();
				model.Name = type.Name;
				model.NamespaceName = type.Namespace;
				model.FullName = type.FullName;
				model.IsInterface = type.IsInterface;
				model.IsAbstract = type.IsAbstract;
				model.IsSealed = type.IsSealed;
				model.IsValueType = type.IsValueType;
				model.IsEnum = type.IsEnum;
				var con = type.GetConstructors();
				// GetConstructors() with no flags lists only public instance constructors. So a
				// static class, an interface or a struct that declares no constructor all report
				// IsNotInstance as true.
				model.IsNotInstance = con.Count() == 0;

				// Name is replaced by what TypeModel.GetFullName builds from the parsed model,
				// whose own name has the arity suffix removed and whose arguments were parsed
				// recursively.
				if (type.IsGenericType)
				{
					model.IsGenericType = type.IsGenericType;
					var typeModel = ParseType(type);
					model.Name = typeModel.GetFullName();
				}

				// Delegate types derive from MulticastDelegate and so pass this test, while
				// System.Delegate itself does not.
				model.IsDelegate = type.IsSubclassOf(typeof(System.Delegate));

				// Public instance methods inherited from base types are included, such as ToString
				// from System.Object. ParseMethods drops those declared in other assemblies.
				MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Public
							| BindingFlags.Instance
							| BindingFlags.Static);
				PropertyInfo[] propertyInfos = type.GetProperties(BindingFlags.Public
							| BindingFlags.Instance
							| BindingFlags.Static
							| BindingFlags.GetProperty
							| BindingFlags.SetProperty);
				EventInfo[] eventInfos = type.GetEvents(BindingFlags.Public
							| BindingFlags.Instance
							| BindingFlags.Static);

				// Events are copied as found, while methods and properties are also filtered and
				// deduplicated.
				model.MethodModels = ParseMethods(methodInfos);
				model.PropertyModels = ParseProperties(propertyInfos);
				model.EventModels = ParseEvents(eventInfos);

				ret.Add(model);
			}

			return ret;

		}

		private static List<MethodModel> ParseMethods(MethodInfo[] methodInfos)
		{
			if (methodInfos == null)
			{
				return null;
			}
			List<MethodModel> ret = new List<MethodModel>();
			foreach (MethodInfo methodInfo in methodInfos)
			{
				// Skips accessor methods such as get_Name and add_Changed, and operator methods,
				// which reach the model through properties and events or not at all.
				if (methodInfo.IsSpecialName)
				{
					continue;
				}

				// An inherited Object.Equals that is not overridden is declared in the core
				// library. It is dropped here, while an override declared in this assembly is
				// kept.
				if (methodInfo.DeclaringType.Assembly != methodInfo.ReflectedType.Assembly)
				{
					continue;
				}

				MethodModel methodModel = new MethodModel();
				methodModel.Name = methodInfo.Name;
				methodModel.ReturnType = ParseType(methodInfo.ReturnType);

				ParameterInfo[] parameters = methodInfo.GetParameters();
				methodModel.ParameterModels = ParseParameters(parameters);

				// IsEquals ignores name case, so Run(int) and run(int) collapse to whichever comes
				// first.
				if (!ret.Exists(model => model.IsEquals(methodModel)))
				{
					ret.Add(methodModel);
				}
			}

			return ret;

		}

		private static List<ParameterModel> ParseParameters(ParameterInfo[] parameters)
		{
			if (parameters == null)
			{
				return null;
			}

			List<ParameterModel> ret = new List<ParameterModel>();
			foreach (ParameterInfo parInfo in parameters)
			{
				ParameterModel model = new ParameterModel();
				model.Name = parInfo.Name;
				// A plain ref parameter has neither flag set. Its by-ref nature shows only through
				// ParseType's IsByRef on the parameter type.
				model.IsByOut = parInfo.IsOut;
				model.IsByIn = parInfo.IsIn;
				model.Type = ParseType(parInfo.ParameterType);
				ret.Add(model);
			}

			return ret;

		}

		private static List<PropertyModel> ParseProperties(PropertyInfo[] propertyInfos)
		{
			if (propertyInfos == null)
			{
				return null;
			}
			List<PropertyModel> ret = new List<PropertyModel>();
			foreach (PropertyInfo propInfo in propertyInfos)
			{
				if (propInfo.IsSpecialName)
				{
					continue;
				}

				// Indexers, such as this[int] reported under the name Item, have index parameters
				// and are left out of the model.
				var indexes = propInfo.GetIndexParameters();
				if (indexes.Length > 0)
					continue;

				PropertyModel propModel = new PropertyModel();
				propModel.Name = propInfo.Name;
				propModel.Type = ParseType(propInfo.PropertyType);

				// Passing true also returns non-public accessors. A property with a public getter
				// and a private setter then gets IsReader true and IsWrite false.
				MethodInfo getMethodInfo = propInfo.GetGetMethod(true);
				MethodInfo setMethodInfo = propInfo.GetSetMethod(true);

				if (getMethodInfo != null && getMethodInfo.IsPublic)
				{
					propModel.IsReader = true;
				}

				if (setMethodInfo != null && setMethodInfo.IsPublic)
				{
					propModel.IsWrite = true;
				}

				if (!ret.Exists(model => model.IsEquals(propModel)))
				{
					ret.Add(propModel);
				}
			}

			return ret;

		}

		private static List<EventModel> ParseEvents(EventInfo[] eventinfos)
		{
			if (eventinfos == null)
			{
				return null;
			}

			List<EventModel> ret = new List<EventModel>();
			foreach (EventInfo eventinfo in eventinfos)
			{
				EventModel model = new EventModel();
				model.Name = eventinfo.Name;
				// Only the simple type name is stored. For EventHandler<MyArgs> this is
				// "EventHandler`1", with no namespace and no type argument.
				model.Type = eventinfo.EventHandlerType.Name;
				ret.Add(model);
			}

			return ret;

		}


		/// <summary>
		/// Recursive description of one type. For ref int[], the by-ref flag is set and the element
		/// int[] is taken, then the array branch records rank 1 and parses int as a value type. For
		/// Dictionary&lt;string,int&gt; it returns Name "Dictionary" with two argument models.
		/// Arrays and generics return early, so an array model carries no Name of its own.
		/// </summary>
		public static TypeModel ParseType(Type type)
		{
			if (type == null)
			{
				return null;
			}

			TypeModel model = new TypeModel();            

			if (type == typeof(void))
			{
				// Void gets no other flags, name or namespace.
				model.IsVoid = true;
				return model;
			}

			if (type.IsByRef)
			{
				model.IsByRef = true;
				// Strips the by-ref wrapper so the remaining checks describe the referenced type.
				// For example, out string ends up as IsByRef with Name "String".
				type = type.GetElementType();
			}

			if (type.IsArray)
			{
				model.IsArray = true;
				model.ArrayRank = type.GetArrayRank();
				var elementType = type.GetElementType();
				model.ElementType = ParseType(elementType);

				return model;
			}

			// These flags are not exclusive: an enum sets both IsValueType and IsEnum, and they
			// are all set before the generic branch returns.
			if (type.IsValueType)
			{
				model.IsValueType = true;
			}

			if (type.IsClass)
			{
				model.IsClass = true;
			}

			if (type.IsInterface)
			{
				model.IsInterface = true;
			}

			if (type.IsEnum)
			{
				model.IsEnum = true;
			}

			if (type.IsGenericType)
			{
				model.IsGenericType = true;
				var genericType = type.GetGenericTypeDefinition();
				var genericArguments = type.GetGenericArguments();

				// Removes the arity suffix from the generic name, the backtick plus its digits. For
				// example "Dictionary`2" becomes "Dictionary". A type nested in a generic class has
				// no suffix of its own and keeps its whole name.
				string name = genericType.Name;
				int count = name.IndexOf('`');
				name = (count < 0) ? name : name.Substring(0, count);
				model.Name = name;
				model.Namespace = genericType.Namespace;
				model.GenericArguments = new List<TypeModel>();
				foreach (var item in genericArguments)
				{
					TypeModel argumentModel = ParseType(item);
					model.GenericArguments.Add(argumentModel);
				}

				return model;
			}

			// Type.Name of a nested type holds only its own name, so the containing type is not
			// recorded here.
			model.Namespace = type.Namespace;
			model.Name = type.Name;

			return model;

		}
	}
}
