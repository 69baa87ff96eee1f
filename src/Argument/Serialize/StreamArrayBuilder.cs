using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DotNetCoreInvoker.Common;

namespace DotNetCoreInvoker.Argument.Serialize
{
    /// <summary>
    /// Collects written bytes into zero-filled native blocks of STREAM_SIZE bytes and hands them
    /// out as a pointer table whose entry 0 is the block count, the layout StreamArrayParser.Load
    /// reads. Everything stays allocated until Reset.
    /// </summary>
    internal class StreamArrayBuilder
    {
        private List<IntPtr> m_arBlocks;
        private int m_nCurrentBlockLength;
        private IntPtr m_pStreamArray;
        private static readonly byte[] m_arZeroBytes = new byte[SerializeProtocol.STREAM_SIZE];

        public StreamArrayBuilder()
        {
            m_arBlocks = new List<IntPtr>();
            m_nCurrentBlockLength = SerializeProtocol.STREAM_SIZE;
            m_pStreamArray = IntPtr.Zero;
        }

        /// <summary>
        /// Appends the bytes after those already written, opening a new block whenever the current
        /// one is full, so a frame may run across blocks.
        /// </summary>
        public void Write(byte[] pBytes)
        {
            int nWritten = 0;
            while (nWritten < pBytes.Length)
            {
                if (m_nCurrentBlockLength >= SerializeProtocol.STREAM_SIZE)
                {
                    AddBlock();
                }

                int nLength = Math.Min(pBytes.Length - nWritten, SerializeProtocol.STREAM_SIZE - m_nCurrentBlockLength);
                Marshal.Copy(pBytes, nWritten, m_arBlocks[m_arBlocks.Count - 1] + m_nCurrentBlockLength, nLength);
                m_nCurrentBlockLength += nLength;
                nWritten += nLength;
            }
        }

        /// <summary>
        /// An empty stream is one zero block, which the reader takes as no values.
        /// </summary>
        public IntPtr GetStreamArray()
        {
            if (IntPtr.Zero == m_pStreamArray)
            {
                if (m_arBlocks.Count == 0)
                {
                    AddBlock();
                }

                IntPtr[] pArray = new IntPtr[m_arBlocks.Count + 1];
                pArray[0] = (IntPtr)m_arBlocks.Count;
                m_arBlocks.CopyTo(pArray, 1);
                m_pStreamArray = Marshal.AllocHGlobal(IntPtr.Size * pArray.Length);
                Marshal.Copy(pArray, 0, m_pStreamArray, pArray.Length);
            }

            return m_pStreamArray;
        }

        private void AddBlock()
        {
            IntPtr pBlock = Marshal.AllocHGlobal(SerializeProtocol.STREAM_SIZE);
            Marshal.Copy(m_arZeroBytes, 0, pBlock, SerializeProtocol.STREAM_SIZE);
            m_arBlocks.Add(pBlock);
            m_nCurrentBlockLength = 0;
        }

        /// <summary>
        /// Frees the table and every block; pointers handed out before are invalid afterwards.
        /// </summary>
        public void Reset()
        {
            if (IntPtr.Zero != m_pStreamArray)
            {
                Marshal.FreeHGlobal(m_pStreamArray);
                m_pStreamArray = IntPtr.Zero;
            }

            foreach (IntPtr pBlock in m_arBlocks)
            {
                Marshal.FreeHGlobal(pBlock);
            }
            m_arBlocks.Clear();
            m_nCurrentBlockLength = SerializeProtocol.STREAM_SIZE;
        }
    }
}
