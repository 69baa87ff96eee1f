/*
 * Maps ulong keys to live instances so native callers can hold plain numbers instead of object
 * references. Add takes a key from GenerateKey and stores the object, Get returns null for an
 * unknown key, and Remove drops the entry. All members use one static lock, and Add never stores
 * key 0, so 0 serves as the failure handle.
 */
using System;
using System.Collections.Generic;

namespace DotNetCoreInvoker.Context
{
    //
    // Summary:
    //     对应真正被调用者类的实例工程
    class RealInstanceManager
    {
        public static ulong Add(Object obj)
        {
            lock (m_lockObject)
            {
                // A key is drawn before obj is checked, so a null obj still advances the counter
                // and gets 0.
                ulong KeyValue = GenerateKey();
                if (KeyValue == 0 || obj == null)
                {
                    return 0;
                }

                m_dicInstances.Add(KeyValue, obj);

                return KeyValue;
            }
        }

        public static void Remove(ulong ulKey)
        {
            lock (m_lockObject)
            {
                m_dicInstances.Remove(ulKey);
            }

        }

        public void Set(ulong ulKey, Object obj)
        {
            lock (m_lockObject)
            {
                m_dicInstances[ulKey] = obj;
            }

        }

        public static object Get(ulong ulKey)
        {
            lock (m_lockObject)
            {
                object real;
                m_dicInstances.TryGetValue(ulKey, out real);

                return real;
            }

        }

        //
        // Summary:
        //     生成唯一的key
        //
        // Returns:
        //     唯一key
        private static ulong GenerateKey()
        {
            // Keys count up from 1. When the counter reaches ulong.MaxValue, it restarts at 0 and
            // every later call scans forward past keys still in use; for example, with 1 and 2
            // held, the scan yields 3. Reaching ulong.MaxValue during a scan returns 0, which Add
            // treats as failure.
            lock (m_lockObject)
            {
                m_ulKey++;
                if (m_IsRepeatKey || m_ulKey >= ulong.MaxValue)
                {
                    //
                    //If the repeat happens to be key=1, you need to find the available key
                    if (!m_IsRepeatKey)
                    {
                        //Starting position
                        m_ulKey = 0;
                    }

                    m_IsRepeatKey = true;
                    do
                    {
                        m_ulKey++;
                        if (m_ulKey >= ulong.MaxValue)
                        {
                            //Back to the beginning
                            m_ulKey = 0;
                            break;
                        }
                    } while (m_dicInstances.ContainsKey(m_ulKey));
                }

                return m_ulKey;
            }
        }

        private static Dictionary<ulong, Object> m_dicInstances = new Dictionary<ulong, Object>();
        private static ulong m_ulKey = 0;
        private static bool m_IsRepeatKey = false;
        private static Object m_lockObject = new Object();
    }
}
