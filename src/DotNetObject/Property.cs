/*
 * Reads and writes public properties of the wrapped object by name, ignoring case, using the
 * property list cached when the object is wrapped. Both directions return -5 when nothing is
 * wrapped, -11 for an unknown name and -18 when the needed accessor is not public. SetProperty may
 * convert the host value to the property type first, and GetProperty wraps the result in a new
 * CSValue.
 */
namespace DotNetCoreInvoker.DotNetObject
{
	using System;
	using System.Reflection;
	using DotNetCoreInvoker.Argument;
	using DotNetCoreInvoker.Common;

	public class Property
	{
		private object m_clsClass;
		private PropertyInfo[] m_allProperties;

		public Property(object objClass)
		{
			m_clsClass = objClass;
			if (m_clsClass != null)
			{
				Type t = m_clsClass.GetType();
				m_allProperties = t.GetProperties();
			}
		}

		public void Release()
		{
		}

		public int SetProperty(string strPropertyName, ICSValue csValue)
		{
			if (m_clsClass == null || m_allProperties == null)
			{
				return -5;
			}

			if (csValue == null)
			{
				return -13;
			}

			object valueObject = null;
			valueObject = csValue.GetValue();

			PropertyInfo lpInfo = FindPropertyInfo(strPropertyName);

			if (null == lpInfo)
			{
				return -11;
			}

			//如果没有set方法或者set方法不是public的
			MethodInfo lpMethodInfo = lpInfo.GetSetMethod();

			if (null == lpMethodInfo)
			{
				return -18;
			}
			else if (!lpMethodInfo.IsPublic)
			{
				return -18;
			}

			if (null != valueObject)
			{
				//参数类型匹配
				object tempObject = null;
				// Code 2 converts a single value and code 3 converts an array. If either converter
				// returns null, or any other code comes back, the value is set as received.
				int iNumber = CSArgumentHelper.ObjectTypeIsEqualWithFuzzy(lpInfo.PropertyType, valueObject.GetType()); 

				if (iNumber == 2)
				{
					tempObject = CSArgumentHelper.ConvertToObjectFromObject(valueObject, lpInfo.PropertyType);
				}
				else if (iNumber == 3)
				{
					tempObject =CSArgumentHelper.ConvertToArrayObjectFromArrayObject(valueObject, lpInfo.PropertyType);
				}
				
				if (tempObject != null)
				{
					valueObject = tempObject;
				}
				
			}

			// A null host value is passed to SetValue as null, without conversion.
			lpInfo.SetValue(m_clsClass, valueObject, null);

			return 1;
		}

		public int GetProperty(string strPropertyName, ref ICSValue csValue)
		{
			if (m_clsClass == null || m_allProperties == null)
			{
				return -5;
			}

			PropertyInfo lpInfo = FindPropertyInfo(strPropertyName);

			if (null == lpInfo)
			{
				return -11;
			}

			//如果没有get方法或者get方法不是public的
			MethodInfo lpMethodInfo = lpInfo.GetGetMethod();

			if (null == lpMethodInfo)
			{
				return -18;
			}
			else if (!lpMethodInfo.IsPublic)
			{
				return -18;
			}

			object lpPropertyObject = lpInfo.GetValue(m_clsClass, null);
			
			csValue = new CSValue();
			csValue.SetValue(lpPropertyObject);
			// A null value has no runtime type, so the declared property type is recorded instead.
			if (lpPropertyObject == null)
			{
				csValue.SetCSType(lpInfo.PropertyType);
			}

			return 1;
		}

		/// <summary>
		/// Returns the first property in GetProperties order whose name matches ignoring case, or
		/// null when none does.
		/// </summary>
		private PropertyInfo FindPropertyInfo(string strPropertyName)
		{
			foreach (PropertyInfo lpInfo in m_allProperties)
			{
				if (strPropertyName.Equals(lpInfo.Name, StringComparison.OrdinalIgnoreCase))
				{
					return lpInfo;
				}
			}

			return null;
		}
	}
}
