/*
 * Wraps one .NET object for a host caller and forwards method, property, array-property and
 * event-registration calls to the helper objects built in SetDotNetClass. Until that is called
 * with a non-null object, the helpers are null and every forwarding call returns -5. Each
 * forwarding call clears the error text first, catches any exception, maps it to a negative code
 * and stores the message for GetErrorText. Assembly path and class name are only stored and handed
 * back.
 */
namespace DotNetCoreInvoker.DotNetObject
{
	using System;
	using DotNetCoreInvoker.Argument;
	using DotNetCoreInvoker.Common;

	internal class DotNetObjectReal
	{
		private object m_pDotNetClass = null;
		private PBEventHandler m_pPBEventHandler = null;
		private Property m_property = null;
		private ArrayProperty m_arrayProperty = null;
		private Method m_method = null;
		private string m_strErrorText = null;
		private string m_strAssemblyPath = null;
		private string m_strClassName = null;
		private bool m_bIsUseAppDomain = false;

		public DotNetObjectReal()
		{
			m_pPBEventHandler = null;
			m_property = null;
			m_method = null;
			m_arrayProperty = null;
			m_bIsUseAppDomain = false;
		}

		/// <summary>
		/// Runs when the garbage collector finalizes the wrapper. Method.Release and
		/// Property.Release have empty bodies.
		/// </summary>
		~DotNetObjectReal()
		{
			if (m_property != null)
			{
				m_property.Release();
			}
			if (m_method != null)
			{
				m_method.Release();
			}
			if (m_property != null)
			{
				m_property.Release();
			}
			if (m_arrayProperty != null)
			{
				m_arrayProperty.Release();
			}
		}

		public bool GetIsUseAppDomain()
		{
			return m_bIsUseAppDomain;
		}

		public void SetIsUseAppDomain(bool bIsUseAppDomain)
		{
			m_bIsUseAppDomain = bIsUseAppDomain;
		}

		/// <summary>
		/// A null argument is ignored and keeps any earlier object. Each non-null call builds fresh
		/// helpers, which cache the new object's members when they are constructed. Event
		/// registrations live in EventManager, not in the handler instance, so replacing the
		/// handler keeps them.
		/// </summary>
		public void SetDotNetClass(object objClass)
		{
			if (objClass != null)
			{
				m_pDotNetClass = objClass;
				m_pPBEventHandler = new PBEventHandler();
				m_property = new Property(objClass);
				m_method = new Method(objClass);
				m_arrayProperty = new ArrayProperty(objClass);
			}
		}

		public object GetDotNetClass()
		{
			return m_pDotNetClass;
		}

		/// <summary>
		/// Success and failure codes from Method.Invoke pass through unchanged, such as 1, -5, -9
		/// and -7. Exceptions become -10, or -14, -15 or -16 by inner exception type.
		/// </summary>
		public int InvokeMethod(string strMethodName, ICSArgumentList inArgumentList, ref ICSArgumentList outArgumentList, ref ICSValue csReturnValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_method != null)
				{
					iReturnIndex = m_method.Invoke(strMethodName, inArgumentList, ref outArgumentList, ref csReturnValue);
				}
			}
			catch (System.Exception e)
			{
				iReturnIndex = -10;
				// Reflection wraps an exception thrown by the target method in
				// TargetInvocationException. Rethrowing the inner one lets the catch clauses sort
				// it by type. For example, a target that divides by zero gives -14. An exception
				// without an inner one, such as a wrong argument count from reflection, stays -10.
				if (e.InnerException != null)
				{
					try
					{
						throw e.InnerException;
					}
					catch (System.DivideByZeroException)
					{
						iReturnIndex = -14;
                    }
					catch (System.NullReferenceException)
					{
						iReturnIndex = -15;
                    }
					catch (System.IndexOutOfRangeException)
					{
						iReturnIndex = -16;
                    }
                    catch (Exception)
					{
						iReturnIndex = -10;
					}
				}

				HandleErrorText(e);
			}

			return iReturnIndex;
		}

		/// <summary>
		/// Codes from RegisterObject pass through: 1 when registered, -51 when the ID is already
		/// taken, -5 when storing fails. nRealObject is not forwarded.
		/// </summary>
		public int RegisterEventHandler(ulong nRealObject, ulong nNativeObject, string strRegisterID)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_pPBEventHandler != null)
				{
					iReturnIndex = m_pPBEventHandler.RegisterObject(nRealObject, nNativeObject, strRegisterID);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		public int SetProperty(string strPropertyName, ICSValue csValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_property != null)
				{
					iReturnIndex = m_property.SetProperty(strPropertyName, csValue);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		public int GetProperty(string strPropertyName, ref ICSValue csValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_property != null)
				{
					iReturnIndex = m_property.GetProperty(strPropertyName, ref csValue);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		public int SetOneDimensionalArrayProperty(string strPropertyName, int nIndex, ICSValue csValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_arrayProperty != null)
				{
					iReturnIndex = m_arrayProperty.SetOneDimensionalArrayProperty(strPropertyName, nIndex, csValue);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		public int GetOneDimensionalArrayProperty(string strPropertyName, int nIndex, ref ICSValue csReturnValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_arrayProperty != null)
				{
					iReturnIndex = m_arrayProperty.GetOneDimensionalArrayProperty(strPropertyName, nIndex, ref csReturnValue);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		public int SetTwoDimensionalArrayProperty(string strPropertyName, int nFirstIndex, int nSecondIndex, ICSValue csValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_arrayProperty != null)
				{
					iReturnIndex = m_arrayProperty.SetTwoDimensionalArrayProperty(strPropertyName, nFirstIndex, nSecondIndex, csValue);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		public int GetTwoDimensionalArrayProperty(string strPropertyName, int nFirstIndex, int nSecondIndex, ref ICSValue csReturnValue)
		{
			int iReturnIndex = -5;

			try
			{
				ClearErrorText();

				if (m_arrayProperty != null)
				{
					iReturnIndex = m_arrayProperty.GetTwoDimensionalArrayProperty(strPropertyName, nFirstIndex, nSecondIndex, ref csReturnValue);
				}
			}
			catch (System.Exception e)
			{
				HandleErrorText(e);
				iReturnIndex = -13;
			}

			return iReturnIndex;
		}

		/// <summary>
		/// An empty message comes back as null, so after a successful call, whose message was
		/// cleared to "", the caller gets null.
		/// </summary>
		public void GetErrorText(ref string ppErrorText)
		{
			if (m_strErrorText != null && m_strErrorText.Length > 0)
			{
				ppErrorText = m_strErrorText;
			}
			else
			{
				ppErrorText = null;
			}
		}

		public void SetAssemblyPath(string strAssemblyPath)
		{
			m_strAssemblyPath = strAssemblyPath;
		}

		/// <summary>
		/// Both null and empty paths are reported as null.
		/// </summary>
		public void GetAssemblyPath(ref string strAssemblyPath)
		{
			if (m_strAssemblyPath != null && m_strAssemblyPath.Length > 0)
			{
				strAssemblyPath = m_strAssemblyPath;
			}
			else
			{
				strAssemblyPath = null;
			}
		}

		public void SetClassName(string strClassName)
		{
			m_strClassName = strClassName;
		}

		public void GetClassName(ref string ppClassName)
		{
			if (m_strClassName != null && m_strClassName.Length > 0)
			{
				ppClassName = m_strClassName;
			}
			else
			{
				ppClassName = null;
			}
		}

		private void ClearErrorText()
		{
			m_strErrorText = "";
		}

		/// <summary>
		/// Only one level of InnerException is unwrapped. A TargetInvocationException therefore
		/// reports the target method's own message.
		/// </summary>
		private void HandleErrorText(System.Exception exceptionText)
		{
			if (exceptionText.InnerException != null)
			{
				m_strErrorText = exceptionText.InnerException.Message;
			}
			else
			{
				m_strErrorText = exceptionText.Message;
			}
		}
	}
}
