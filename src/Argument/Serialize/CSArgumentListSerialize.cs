/*
 * Serializes every argument of a list, in index order, through one reused value serializer that
 * shares a stream array builder, and returns a status code. Call Execute first, then
 * GetStreamArray to read the builder's result. Reset and the finalizer drop the list and reset
 * both helpers.
 */
using System;

namespace DotNetCoreInvoker.Argument.Serialize
{
    public class CSArgumentListSerialize
    {
        private ICSArgumentList m_csArgumentList;
        private StreamArrayBuilder m_streamArrayBuilder;
        private CSValueSerialize m_csValueSerialize;

        public CSArgumentListSerialize(ICSArgumentList csArgumentList)
        {
            m_csArgumentList = csArgumentList;
            m_streamArrayBuilder = new StreamArrayBuilder();
            // Both helpers hold the same builder instance, so the value serializer is built over
            // the builder that GetStreamArray reads.
            m_csValueSerialize = new CSValueSerialize(m_streamArrayBuilder);
        }

        ~CSArgumentListSerialize()
        {
            if(m_csArgumentList != null)
            {
                m_csArgumentList = null;
            }
            if(m_streamArrayBuilder != null)
            {
                m_streamArrayBuilder.Reset();
                m_streamArrayBuilder = null;
            }
            if(m_csValueSerialize != null)
            {
                m_csValueSerialize.Reset();
                m_csValueSerialize = null;
            }
        }

        public void SetArgumentList(ICSArgumentList csArgumentList)
        {
            m_csArgumentList = csArgumentList;
        }
        
        public int Execute()
        {
            // Returns 1 on success, -47 on out-of-memory, or -1 on any other exception. A null
            // list still returns 1, with only the builder reset.
            int errorCode = 1;
            try
            {
                m_streamArrayBuilder.Reset();
                if(m_csArgumentList != null)
                {
                    for(int i = 0; i < m_csArgumentList.GetCount(); i++)
                    {
                        m_csValueSerialize.SetValue(m_csArgumentList.GetArgument(i));
                        m_csValueSerialize.Execute();
                        // Resetting after each argument lets the single serializer instance handle
                        // the next index.
                        m_csValueSerialize.Reset();
                    }
                }
            }
            catch(OutOfMemoryException)
            {
                errorCode = -47;
            }
            catch(Exception)
            {
                errorCode = -1;
            }
            return errorCode;
        }

        public IntPtr GetStreamArray()
        {
            return m_streamArrayBuilder.GetStreamArray();
        }

        public void Reset()
        {
            if(m_csArgumentList != null)
            {
                // Once the list is dropped, Execute serializes nothing until SetArgumentList
                // supplies a new one.
                m_csArgumentList = null;
            }
            
            if(m_streamArrayBuilder != null)
            {
                m_streamArrayBuilder.Reset();
            }

            if(m_csValueSerialize != null)
            {
                m_csValueSerialize.Reset();
            }
        }
    }
}
