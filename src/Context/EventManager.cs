/*
 * Keeps a map from event ID strings to native object values, with 0 reserved to mean absent. Set
 * inserts or overwrites, Get looks up and Remove deletes, each inside one shared static lock.
 */
using System;
using System.Collections.Generic;

namespace DotNetCoreInvoker.Context
{
    /// <summary>
    /// 事件线程管理类
    /// </summary>
    class EventManager
    {
        public static bool Set(string sEventID, ulong nNativeObject)
        {
            lock (m_lockObject)
            {
                // Null IDs and a zero native value are refused. This keeps every stored value
                // non-zero, so Get's 0 can only mean the ID is missing.
                if (sEventID == null || nNativeObject == 0)
                {
                    return false;
                }

                // Get takes the same lock again. Monitor locks are re-entrant, so this nested call
                // does not block.
                if (Get(sEventID) == 0)
                {
                    m_dicEventInstances.Add(sEventID, nNativeObject);
                }
                else
                {
                    m_dicEventInstances[sEventID] = nNativeObject;
                }

                return true;
            }

        }

        public static ulong Get(string sEventID)
        {
            lock (m_lockObject)
            {
                if (m_dicEventInstances.ContainsKey(sEventID))
                {
                    return m_dicEventInstances[sEventID];
                }

                return 0;
            }

        }

        public static bool Remove(string sEventID)
        {
            lock (m_lockObject)
            {
                if (m_dicEventInstances.ContainsKey(sEventID))
                {
                    return m_dicEventInstances.Remove(sEventID);
                }

                return false;
            }

        }

        private static Dictionary<string, ulong> m_dicEventInstances = new Dictionary<string, ulong>();
        private static object m_lockObject = new Object();
    }
}
