using System;

namespace DotNetCoreInvoker.Argument.Deserialize
{
    /// <summary>
    /// Reads every frame of a native stream array into an ICSArgumentList, in stream order, and
    /// reports the outcome as a status number.
    /// </summary>
    public class CSArgumentListDeserialize
    {
        private IntPtr m_pStreamArray;
        private StreamArrayParser m_streamArrayParser;
        private CSValueDeserialize m_csValueDeserialize;
        private ICSArgumentList m_csArgumentList;

        public CSArgumentListDeserialize(IntPtr pStreamArray)
        {
            m_pStreamArray = pStreamArray;
            m_streamArrayParser = new StreamArrayParser();
            m_csValueDeserialize = new CSValueDeserialize(m_streamArrayParser);
            m_csArgumentList = new CSArgumentList();
        }

        /// <summary>
        /// The pointer stays the caller's; it is only read by the next Execute.
        /// </summary>
        public void SetStreamArray(IntPtr pStreamArray)
        {
            m_pStreamArray = pStreamArray;
        }

        /// <summary>
        /// Returns 1 on success, -1 for a frame that cannot be read or any other exception, and
        /// -47 when memory runs out. Each call starts from a new, empty list.
        /// </summary>
        public int Execute()
        {
            int errorCode = 1;
            try
            {
                m_csArgumentList = new CSArgumentList();
                m_streamArrayParser.Load(m_pStreamArray);
                while (!m_streamArrayParser.IsParsedEnd() && !m_streamArrayParser.IsRemainedZeroOrEnd())
                {
                    m_csValueDeserialize.Reset();
                    if (!m_csValueDeserialize.Execute())
                    {
                        errorCode = -1;
                        break;
                    }
                    m_csArgumentList.AddArgument(m_csValueDeserialize.GetValue());
                }
            }
            catch (OutOfMemoryException)
            {
                errorCode = -47;
            }
            catch (Exception)
            {
                errorCode = -1;
            }
            return errorCode;
        }

        public ICSArgumentList GetArgumentList()
        {
            return m_csArgumentList;
        }

        /// <summary>
        /// Drops the loaded blocks and the read values; the list handed out before is emptied.
        /// </summary>
        public void Reset()
        {
            m_pStreamArray = IntPtr.Zero;
            m_streamArrayParser.Reset();
            m_csValueDeserialize.Reset();
            m_csArgumentList.Reset();
        }
    }
}
