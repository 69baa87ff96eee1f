/*
 * Finds a public method of the wrapped object by name, ignoring case, and invokes it by
 * reflection, converting arguments between the host's argument list and .NET objects. Invoke turns
 * the input list into an array, and InvokeRealMethod tries three passes: a strict match, a loose
 * match that converts arguments, then a name-only pass with default filling. The chosen method is
 * left in m_CurrentInvokerMethod, which Invoke reads afterwards to type the return value. The
 * array given to MethodInfo.Invoke receives ref and out results, and it is converted back into the
 * output list.
 */
namespace DotNetCoreInvoker.DotNetObject
{
	using System;
	using System.Reflection;
	using DotNetCoreInvoker.Argument;
	using DotNetCoreInvoker.Common;

	public class Method
	{
		private object m_clsClass;
		/// <summary>
		/// GetMethods() with no flags returns public instance and static methods, including
		/// inherited ones, cached once when the object is wrapped.
		/// </summary>
		private MethodInfo[] m_allMethods;
		/// <summary>
		/// Per-call state: reset at the start of each lookup and read by Invoke after
		/// InvokeRealMethod returns.
		/// </summary>
		private MethodInfo m_CurrentInvokerMethod = null;

		public Method(object objClass)
		{
			m_clsClass = objClass;
			if (m_clsClass != null)
			{
				Type t = m_clsClass.GetType();
				m_allMethods = t.GetMethods();
			}
			m_CurrentInvokerMethod = null;
		}

		public void Release()
		{
		}

		/// <summary>
		/// Returns -5 if nothing is wrapped or no input list is given, -9 if no method has that
		/// name, -7 if no return value could be built, otherwise 1. A name match always yields a
		/// method in the fallback pass, so -9 means no public method by that name exists, in any
		/// case.
		/// </summary>
		public int Invoke(string strMethodName, ICSArgumentList inArgumentList, ref ICSArgumentList outArgumentList, ref ICSValue csReturnValue)
		{
			int iReturnIndex = 1;
			object[] arrInParameters = null;
			object[] arrOutParameters = null;
			object objReturnValue = null;

			if (m_clsClass == null || m_allMethods == null || inArgumentList == null)
			{
				iReturnIndex = -5;
				return iReturnIndex;
			}

			arrInParameters = inArgumentList.ToArray();
			iReturnIndex = InvokeRealMethod(strMethodName, arrInParameters, ref arrOutParameters, ref objReturnValue);

			if (iReturnIndex == 1)
			{
				// Set only when a method was chosen, since arrOutParameters is assigned together
				// with m_CurrentInvokerMethod.
				if (arrOutParameters != null)
				{
					outArgumentList = DealReferenceArgument(arrInParameters, arrOutParameters, inArgumentList);

					//将reftype类型参数设置为blob类型
					DealBlobType(inArgumentList, ref outArgumentList);
				}
                // When ReturnParameter is present, a void method also gets a return value, typed
                // System.Void and holding null.
                if (objReturnValue != null || (null != m_CurrentInvokerMethod&&null != m_CurrentInvokerMethod.ReturnParameter))
				{
					// The return value is typed by the declared return type, not the runtime type.
					// A method declared as returning object that returns a string is typed Object.
					csReturnValue = DealReturnValue(objReturnValue, this.m_CurrentInvokerMethod.ReturnParameter.ParameterType);
                    if (csReturnValue == null)
					{
						iReturnIndex = -7;
					}
				}
			}

			return iReturnIndex;
		}

		private int InvokeRealMethod(string strMethodName, object[] arrInParameters, ref object[] arrOutParameters, ref object objReturnValue)
		{
			int iReturnValue = 1;
			bool bIsFound = false;

			MethodInfo lpMethodInfo = null;
			object[] arrDealParameters = null;
			m_CurrentInvokerMethod = null;

			//精确匹配
			lpMethodInfo = ExactLookUpMethod(strMethodName, arrInParameters, ref arrDealParameters);

			if (null == lpMethodInfo)
			{
				//模糊匹配
				lpMethodInfo = FuzzyLookUpMethod(strMethodName, arrInParameters, ref arrDealParameters);
			}

			if (null != lpMethodInfo)
			{
				// If the target throws, reflection wraps the exception and it propagates to
				// DotNetObjectReal, where it is mapped to a code.
				objReturnValue = lpMethodInfo.Invoke(m_clsClass, arrDealParameters);
			}
			else
			{
				// Last pass: argument types are ignored. The first same-named method with as many
				// parameters as arguments wins; otherwise the first same-named method seen is
				// used. If more arguments than parameters are passed, reflection throws a
				// parameter-count exception, which the caller reports as -10.
				foreach (MethodInfo method in m_allMethods)
				{
					if (strMethodName.Equals(method.Name, StringComparison.OrdinalIgnoreCase))
					{
						bIsFound = true;
						//将参数数组进行复制，供根据方法参数个数调整参数个数使用。
						arrDealParameters = (object[])arrInParameters.Clone();

						//方法名称和参数个数完全匹配
						if (method.GetParameters().Length == arrDealParameters.Length)
						{
							lpMethodInfo = method;
							break;
						}
						else if (null == lpMethodInfo)
						{
							lpMethodInfo = method;
						}
					}
				}

				if (null != lpMethodInfo)
				{
					CSArgumentHelper.DealDefaultArgumentList(lpMethodInfo.GetParameters(), ref arrDealParameters);
					objReturnValue = lpMethodInfo.Invoke(m_clsClass, arrDealParameters);
				}
			}

			if (null != lpMethodInfo)
			{
				m_CurrentInvokerMethod = lpMethodInfo;
				// This is the same array that MethodInfo.Invoke wrote ref and out values into,
				// including any default values appended.
				arrOutParameters = arrDealParameters;
			}
			else
			{
				if (!bIsFound)
				{
					iReturnValue = -9;
				}
			}

			return iReturnValue;
		}

		/// <summary>
		/// Marks as binary each output whose input at the same position was binary, copying its
		/// array flag and dimension. This is done only when both lists have the same length.
		/// </summary>
		private void DealBlobType(ICSArgumentList inArgumentList, ref ICSArgumentList outArgumentList)
		{
			if (inArgumentList.GetCount() == outArgumentList.GetCount())
			{
				ICSValue csValue;
				ICSValue outValue;
				for (int i = inArgumentList.GetCount(), j = 0; j < i; j++)
				{
					csValue = inArgumentList.GetArgument(j);
					outValue = outArgumentList.GetArgument(j);
					if (csValue.GetPBType() == EnumPBValueType.eBINARY_TYPE)
					{
						outValue.SetPBType(EnumPBValueType.eBINARY_TYPE);
						outValue.SetArray(csValue.IsArray());
						outValue.SetArrayDimensional(csValue.GetArrayDimensional());
					}
				}
			}
		}

		/// <summary>
		/// The search keeps the first accepted candidate of another parameter count but stops at
		/// one whose count equals the argument count. With Foo(a,b,c) listed before Foo(a,b) and
		/// two arguments, Foo(a,b) wins. Default filling runs only when the chosen method has more
		/// parameters than arguments.
		/// </summary>
		private MethodInfo ExactLookUpMethod(string strMethodName, object[] arrInParam, ref object[] arrOutParam)
		{
			MethodInfo methodInfo = null;
			//将参数数组进行复制，供根据方法参数个数调整参数个数使用。
			arrOutParam = (object[])arrInParam.Clone();

			foreach (MethodInfo method in m_allMethods)
			{
                if (strMethodName.Equals(method.Name, StringComparison.OrdinalIgnoreCase))
                {
                    ParameterInfo[] mInfo = method.GetParameters();

                    if (CSArgumentHelper.ArgumentListIsMatch(mInfo, arrOutParam, true))
                    {
                        //方法名称和参数个数完全匹配
                        if (mInfo.Length == arrOutParam.Length)
                        {
                            methodInfo = method;
                            break;
                        }
                        //方法名称相等，参数个数不完全匹配，存储当前方法。
                        else if (null == methodInfo)
                        {
                            methodInfo = method;
                        }
                    }
                }
            }

			if (null != methodInfo)
			{
				//精确匹配后，根据参数模糊匹配的结果，进行参数匹配。
				ParameterInfo[] arrPInfo = methodInfo.GetParameters();

				if (arrPInfo.Length > arrOutParam.Length)
				{
					//精确匹配算法中，不存在模糊性参数。
					//对默认值参数处理。
					CSArgumentHelper.DealDefaultArgumentList(arrPInfo, ref arrOutParam);
				}
			}

			return methodInfo;
		}

		/// <summary>
		/// Starts from a fresh copy of the original input, so nothing the strict pass did carries
		/// over.
		/// </summary>
		private MethodInfo FuzzyLookUpMethod(string strMethodName, object[] arrInParam, ref object[] arrOutParam)
		{
			MethodInfo methodInfo = null;
			//将参数数组进行复制，供根据方法参数个数调整参数个数使用。
			arrOutParam = (object[])arrInParam.Clone();

			foreach (MethodInfo method in m_allMethods)
			{
                if (strMethodName.Equals(method.Name, StringComparison.OrdinalIgnoreCase))
                {
                    ParameterInfo[] mInfo = method.GetParameters();

                    if (CSArgumentHelper.ArgumentListIsMatch(mInfo, arrOutParam, false))
                    {
                        //方法名称和参数个数完全匹配
                        if (mInfo.Length == arrOutParam.Length)
                        {
                            methodInfo = method;
                            break;
                        }
                        //方法名称相等，参数个数不完全匹配，存储当前方法。
                        else if (null == methodInfo)
                        {
                            methodInfo = method;
                        }
                    }
                }
            }

			if (null != methodInfo)
			{
				//根据参数模糊匹配的结果，进行参数匹配。
				ParameterInfo[] arrPInfo = methodInfo.GetParameters();

				//将数据库中的一维数据类型根据反射方法的形参类型转换
				CSArgumentHelper.DealFuzzyArgumentList(arrPInfo, ref arrOutParam);

				if (arrPInfo.Length > arrOutParam.Length)
				{
					//对默认值参数处理。
					CSArgumentHelper.DealDefaultArgumentList(arrPInfo, ref arrOutParam);
				}
			}

			return methodInfo;
		}

		private ICSValue DealReturnValue(object objValue, Type tType)
		{
			CSValue csValue = new CSValue();
			csValue.SetCSType(tType);
			csValue.SetValue(objValue);

			return csValue;
		}

		/// <summary>
		/// Nulls the outputs of .NET-object arguments not passed by ref, so those objects are not
		/// returned to the host. It then converts each remaining output to the runtime type of the
		/// input at the same position, when the loose type comparison returns 2, 3 or 4; other
		/// codes leave the output as produced. Returns null if the output array is shorter than the
		/// input array.
		/// </summary>
		private ICSArgumentList DealReferenceArgument(object[] arrPBParam, object[] arrRefParam, ICSArgumentList arrInParameters)
		{
			ICSArgumentList csReturn = null;

			for (int i = 0; i < arrInParameters.GetCount(); i++)
			{
				ICSValue csValue = arrInParameters.GetArgument(i);
				if (!csValue.IsRef() && csValue.GetPBType() == EnumPBValueType.eDotNetObject_TYPE)
				{
					arrRefParam[i] = null;
				}
			}

			//所有为实现引用参数必须在前.
			if (arrPBParam.Length <= arrRefParam.Length)
			{
				for (int i = 0; i < arrPBParam.Length; i++)
				{
					if (arrPBParam[i] != null && arrRefParam[i] != null)
					{
						int itype = CSArgumentHelper.ObjectTypeIsEqualWithFuzzy(arrRefParam[i].GetType(), arrPBParam[i].GetType());
						if (itype == 2)
						{
							arrRefParam[i] = CSArgumentHelper.ConvertToObjectFromObject(arrRefParam[i], arrPBParam[i].GetType());
						}
						else if (itype == 3)
						{
							arrRefParam[i] = CSArgumentHelper.ConvertToNullableArrayObjectFromArrayObject(arrRefParam[i], arrPBParam[i].GetType());
						}
						else if (itype == 4)
						{
							arrRefParam[i] = CSArgumentHelper.ConvertToEnumFromInt32(arrRefParam[i], arrPBParam[i].GetType());
						}
					}
				}

				// One value per argument the host sent; defaults padded in after them stay out.
				Array.Resize(ref arrRefParam, arrPBParam.Length);
				csReturn = new CSArgumentList();
				csReturn.AddArray(arrRefParam, GetArgumentType(arrInParameters));
				return csReturn;
			}

			return csReturn;
		}

		/// <summary>
		/// The output list reuses the input values' .NET types, position by position.
		/// </summary>
		private Type[] GetArgumentType(ICSArgumentList csArgumentList)
		{
			Type[] arrType = new Type[csArgumentList.GetCount()];
			ICSValue csValue = null;
			for (int i = 0; i < arrType.Length; i++)
			{
				csValue = csArgumentList.GetArgument(i);
				arrType[i] = csValue.GetCSType();
			}

			return arrType;
		}
	}
}
