/*
 * Loads an assembly from a file path and creates an instance of a named class inside it, reporting
 * each outcome as an integer code and keeping the last exception message. Load must succeed before
 * CreateInstance, which otherwise returns -2. CreateInstance asks ConstructorMethod for a matching
 * constructor and, if that yields nothing, retries with Assembly.CreateInstance and the raw
 * arguments. On success it hands the object, the assembly location and the class name to the
 * supplied DotNetObjectReal. Each call clears the error text first, so GetErrorText reflects only
 * the most recent call. The use-AppDomain flag is only stored and returned here.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using DotNetCoreInvoker.DotNetObject;
using DotNetCoreInvoker.Argument;

namespace DotNetCoreInvoker.DotNetAssembly
{
    internal class DotNetAssemblyReal
    {
        private Assembly m_assembly;
        private object m_clsClass;
        private string m_strErrorText;

        private bool m_bIsUseAppDomain;
        /// <summary>
        /// 当前程序集的路径
        /// </summary>
        private string m_strCurrentAssemblyPath;
        public DotNetAssemblyReal()
        {
            m_bIsUseAppDomain = false;
        }

        public bool GetIsUseAppDomain()
        {
            return m_bIsUseAppDomain;
        }
        public void SetIsUseAppDomain(bool bIsUseAppDomain)
        {
            m_bIsUseAppDomain = bIsUseAppDomain;
        }
        public int Load(string strLibraryPath)
        {
            // Codes: 1 success, -2 file not found, -3 any other load failure or a null assembly.
            int lRet = 1; 
            try
            {
                ClearErrorText();
                m_assembly = Assembly.LoadFrom(strLibraryPath);
                if (null == m_assembly)
                {
                    lRet = -3;
                }
                else
                {
                    // Remembered so that objects created later can be told which file they came
                    // from.
                    m_strCurrentAssemblyPath = m_assembly.Location;
                }
            }
            catch (System.IO.FileNotFoundException fileNotFoundEx)
            {
                lRet = -2;
                HandleErrorText(fileNotFoundEx);
            }
            catch (System.BadImageFormatException badImageEx)
            {
                lRet = -3;
                HandleErrorText(badImageEx);
            }
            catch (Exception errorEx)
            {
                lRet = -3;
                HandleErrorText(errorEx);
            }

            return lRet;
        }

        public int CreateInstance(string strClassName,DotNetObjectReal objectReal, ICSArgumentList inArgumentList)
        {
            int lRet = -1;
            Type tType = null;
            ConstructorMethod method = null;
            // Placeholder only; it is replaced by the caller's arguments before use.
            object[] arrArguments = new object[1] { 0 };
            try
            {
                ClearErrorText();
                if (null == m_assembly)
                {
                    lRet = -2;
                }
                else
                {
                    // throwOnError and ignoreCase are both true, so "mylib.foo" finds "MyLib.Foo",
                    // and an unknown name raises TypeLoadException, which maps to -6.
                    tType = m_assembly.GetType(strClassName, true, true);
                    if (null == tType)
                    {
                        lRet = -6;
                    }
                    else
                    {
                        method = new ConstructorMethod(tType);
                        m_clsClass = method.Invoke(inArgumentList);
                        if(m_clsClass == null)
                        {
                            arrArguments = inArgumentList.ToArray();
                            // Fallback when no constructor matched: case-insensitive lookup with
                            // default binding flags and the default binder.
                            m_clsClass = m_assembly.CreateInstance(strClassName, true, BindingFlags.Default, null, arrArguments, null, null);
                        }
                        
                        // If objectReal is null, the created object stays in m_clsClass but the
                        // result remains -1.
                        if (null != m_clsClass && null != objectReal)
                        {
                            objectReal.SetDotNetClass(m_clsClass);
                            objectReal.SetAssemblyPath(m_strCurrentAssemblyPath);
                            objectReal.SetClassName(strClassName);
                            lRet = 1;
                        }
                    }

                }
            }
            catch (System.TypeLoadException typeLoadEx)
            {
                lRet = -6;
                HandleErrorText(typeLoadEx);
            }
            catch (System.IO.FileNotFoundException fileNotFoundEx)
            {
                lRet = -2;
                HandleErrorText(fileNotFoundEx);
            }
            catch (Exception funcEx)
            {
                lRet = -1;
                HandleErrorText(funcEx);
            }
            return lRet;
        }

        public void GetErrorText(ref string pErrorText)
        {
            // An empty message is reported as null rather than "".
            if(null != m_strErrorText && m_strErrorText.Length >0)
            {
                pErrorText = m_strErrorText;
            }
            else
            {
                pErrorText = null;
            }
        }
        public void ClearErrorText()
        {
            m_strErrorText = "";
        }
        public void HandleErrorText(Exception exceptionText)
        {
            // The inner message is preferred, so a constructor failure wrapped in
            // TargetInvocationException reports the constructor's own message.
            if(null != exceptionText.InnerException)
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
