/*
 * Keeps an ordered list of ICSValue wrappers as call arguments, filled one at a time or in bulk
 * from matching object and Type arrays, and unwrapped back into a plain object array. Each
 * accessor checks the list for null and returns a default rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace DotNetCoreInvoker.Argument {
    internal class CSArgumentList : ICSArgumentList {
        private List<ICSValue> m_argumentList;

        public CSArgumentList() {
            m_argumentList = new List<ICSValue>();
        }

        public void AddArgument(ICSValue csValue) {
            if (m_argumentList != null) {
                m_argumentList.Add(csValue);
            }
        }

        public ICSValue GetArgument(int index) {
            ICSValue csValue = null;
            // A negative or out-of-range index returns null, so callers cannot tell it apart from
            // a null that was added.
            if (m_argumentList != null && index >= 0 && index < GetCount()) {
                csValue = m_argumentList[index];
            }

            return csValue;
        }

        public int GetCount() {
            int iCount = 0;
            if (m_argumentList != null) {
                iCount = m_argumentList.Count;
            }

            return iCount;
        }

        public void Reset() {
            if (m_argumentList != null) {
                int argumentLength = GetCount();
                if(argumentLength > 0) {
                    for(int index = 0; index < argumentLength; index++) {
                        m_argumentList[index] = null;
                    }
                }
                m_argumentList.Clear();
            }
        }

        public object[] ToArray() {
            object[] arrObject = null;
            if(m_argumentList != null && m_argumentList.Count > 0) {
                arrObject = new object[m_argumentList.Count];
                for(int index = 0; index < m_argumentList.Count; index++) {
                    ICSValue csValue = m_argumentList[index];
                    // A null wrapper leaves its slot null, so the array length still matches the
                    // argument count.
                    if(csValue != null) {
                        arrObject[index] = csValue.GetValue();
                    }
                }
            } else {
                // An empty list gives a zero-length array, not null.
                arrObject = new object[0];
            }

            return arrObject;
        }

        public void AddArray(object[] arrParam, Type[] arrType) {
            if(m_argumentList != null) {
                // Earlier arguments are replaced, not appended to.
                m_argumentList.Clear();
                for(int index = 0; index < arrParam.Length; index++) {
                    ICSValue csValue = new CSValue();
                    csValue.SetValue(arrParam[index]);

                    // A null value has no runtime type, so the type from arrType is kept instead.
                    // For example, arrParam {5, null} with arrType {int, string} records string
                    // only for the second.
                    if(arrParam[index] == null) {
                        csValue.SetCSType(arrType[index]);
                    }
                    m_argumentList.Add(csValue);
                }
            }
        }
    }
}
