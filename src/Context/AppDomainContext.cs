/*
 * Keeps one lazily created secondary AppDomain for the whole process and builds
 * MarshalByRefObject-derived objects inside it, handing back cross-domain proxies.
 * CreateInstanceAndUnwrap first calls InitAppDomain, which creates the domain and hooks the
 * current domain's AssemblyResolve. It then loads the executing assembly into that domain by full
 * name and instantiates T there. UnLoad tears the domain down, so the next creation call builds a
 * fresh one. Almost every failure is swallowed and shows up only as a null result.
 */
using System;
using System.IO;
using System.Reflection;

namespace DotNetCoreInvoker.Context
{
    internal class AppDomainContext
    {
        /// <summary>
        /// Eagerly built single instance; the private constructor keeps callers from making others.
        /// </summary>
        private static AppDomainContext m_instance = new AppDomainContext();
        private AppDomain m_AppDomain;
        private static string m_strAppDomainName = "CustomDomain";

        public static AppDomainContext GetInstance()
        {
            return m_instance;
        }
        /// <summary>
        /// Returns default(T), which is null for this reference-type constraint, when bIsUseDomain
        /// is false or when any step throws, since the catch below is empty.
        /// </summary>
        public T CreateInstanceAndUnwrap<T>(bool bIsUseDomain) where T:MarshalByRefObject
        {
            Assembly tAssembly = null;
            T objObject = default(T);
            string strFullnameClassName = null;
            string strAssemblyLocalName = null;
            if (bIsUseDomain)
            {
                try
                {
                    InitAppDomain();
                    if (null != m_AppDomain)
                    {
                        strFullnameClassName = typeof(T).FullName;
                        // The domain loads by assembly name, and builds the object in itself.
                        strAssemblyLocalName = Assembly.GetExecutingAssembly().FullName;
                        tAssembly = m_AppDomain.Load(strAssemblyLocalName);
                        if (null != tAssembly)
                        {
                            // Creating the object in the other domain means the caller receives a
                            // proxy, and calls on it run inside m_AppDomain.
                            objObject = (T)m_AppDomain.CreateInstanceAndUnwrap(strAssemblyLocalName, strFullnameClassName);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return objObject;
        }
        public void UnLoad()
        {
            try
            {
                if (null != m_AppDomain)
                {
                    // Clearing the field on success or failure lets the next InitAppDomain create
                    // a new domain rather than reuse a dead one.
                    AppDomain.Unload(m_AppDomain);
                    m_AppDomain = null;
                }
            }
            catch (Exception )
            {
                m_AppDomain = null;
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(
        object sender, ResolveEventArgs args)
        {
            // Detaching the handler while resolving keeps the Assembly.Load below from re-entering
            // this same handler for the same name; it is reattached before returning.
            AppDomain.CurrentDomain.AssemblyResolve -= m_LoadEventHandler;
            Assembly myAssembly = null;
            try
            {
                myAssembly = Assembly.Load(args.Name);
            }
            catch (Exception)
            {
                // Falls back to the simple name before the first comma, e.g. "Foo, Version=...,
                // Culture=..." becomes "<directory of this assembly>\Foo.dll"; null is returned if
                // that load also fails.
                string[] parts = args.Name.Split(',');
                String strpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                strpath = strpath + "\\" + parts[0].Trim() + ".dll";
                try
                {
                    myAssembly = Assembly.LoadFrom(strpath);
                }
                catch (Exception)
                {

                }
            }

            AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;
            return myAssembly;
        }

        private AppDomainContext()
        {
            m_AppDomain = null;
        }
        private void InitAppDomain()
        {
            try
            {
                if (null == m_AppDomain)
                {
                    m_AppDomain = AppDomain.CreateDomain(m_strAppDomainName);
                    AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A single static delegate so that the += and -= calls refer to the same handler instance.
        /// </summary>
        private static ResolveEventHandler m_LoadEventHandler = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
    }
}
