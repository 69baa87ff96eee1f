/*
 * Reads a native list of fixed-size byte chunks into managed copies, then consumes them in order
 * as raw bytes or as UTF-16 strings ended by a caller-chosen two-byte marker. Load must run first;
 * it resets the cursor, which is a chunk index plus a byte offset into that chunk, and every later
 * call advances that cursor. StringInfo is the scratch area ParseToString uses: it records one
 * segment per chunk a string spans and owns a reusable byte buffer, which the end-of-data checks
 * release.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using DotNetCoreInvoker.Common;

namespace DotNetCoreInvoker.Argument.Deserialize
{
    internal class StreamArrayParser
    {
        List<byte[]> m_arStreamArray;
        int m_nCurrentStreamIndex;
        /// <summary>
        /// Offset of the next unread byte in the current chunk; reaching STREAM_SIZE marks the
        /// chunk used up, but the index only moves on when the next read starts.
        /// </summary>
        int m_nCurrentStreamParsedLength;
        StringInfo m_stringInfo;
        public StreamArrayParser()
        {
            m_arStreamArray = new List<byte[]>();
            m_nCurrentStreamIndex = 0;
            m_nCurrentStreamParsedLength = 0;
            m_stringInfo = new StringInfo();
        }
        ~StreamArrayParser()
        {
        }

        public void Reset()
        {
            m_arStreamArray.Clear();
            m_nCurrentStreamIndex = 0;
            m_nCurrentStreamParsedLength = 0;
            m_stringInfo.Reset();
        }

        /// <summary>
        /// The native block holds a pointer-sized count followed by that many chunk pointers. A
        /// count of 3 gives nSize 4, so four slots are copied and chunks are read from slots 1 to
        /// 3. A null pointer or a count below 1 leaves the parser empty.
        /// </summary>
        public void Load(IntPtr pStreamArray)
        {
            Reset();
            if (IntPtr.Zero == pStreamArray)
                return;

            var pArray = new IntPtr[1];
            Marshal.Copy(pStreamArray, pArray, 0, 1);
            int nSize = (int)pArray[0];
            if (nSize < 1)
                return;
            nSize = nSize + 1;

            pArray = new IntPtr[nSize];
            Marshal.Copy(pStreamArray, pArray, 0, nSize);
            for (var i = 1; i < nSize; i++)
            {
                var pBytes = new byte[SerializeProtocol.STREAM_SIZE];
                Marshal.Copy(pArray[i], pBytes, 0, SerializeProtocol.STREAM_SIZE);
                m_arStreamArray.Add(pBytes);
            }
        }

        /// <summary>
        /// Data is exhausted when the index is past the last chunk, or when it sits on the last
        /// chunk with every byte read. Either true result also drops StringInfo's buffer, so the
        /// next string allocates a fresh one.
        /// </summary>
        public bool IsParsedEnd()
        {
            if (m_nCurrentStreamIndex >= m_arStreamArray.Count)
            {
                m_stringInfo.DeleteBuffer();
                return true;
            }

            if (m_nCurrentStreamIndex + 1 == m_arStreamArray.Count && m_nCurrentStreamParsedLength >= SerializeProtocol.STREAM_SIZE)
            {
                m_stringInfo.DeleteBuffer();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks only at the current chunk and indexes m_arStreamArray directly, so the index must
        /// name a loaded chunk.
        /// </summary>
        public bool IsRemainedZeroOrEnd()
        {
            if (m_nCurrentStreamParsedLength >= SerializeProtocol.STREAM_SIZE)
            {
                m_stringInfo.DeleteBuffer();
                return true;
            }

            var pBytes = m_arStreamArray[m_nCurrentStreamIndex];
            if (pBytes[m_nCurrentStreamParsedLength] == 0)
            {
                m_stringInfo.DeleteBuffer();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies up to nSize bytes into pBytes from its offset 0, crossing chunk boundaries, and
        /// returns the count copied, which falls short only when data runs out. With 10 bytes left
        /// in the chunk and nSize 25, the first pass copies 10 and the second moves to the next
        /// chunk and copies 15. pBytes must hold nSize bytes.
        /// </summary>
        public int ParseToBytes(int nSize, ref byte[] pBytes)
        {
            int nTotalRetrievedLength = 0;
            int nRetrievedLength = 0;
            while (nSize > 0 && nTotalRetrievedLength < nSize && !IsParsedEnd())
            {
                if ((SerializeProtocol.STREAM_SIZE - m_nCurrentStreamParsedLength) <= 0)
                {
                    m_nCurrentStreamIndex++;
                    m_nCurrentStreamParsedLength = 0;
                }

                var pCurrentStreamBuffer = m_arStreamArray[m_nCurrentStreamIndex];
                nRetrievedLength = SerializeProtocol.STREAM_SIZE - m_nCurrentStreamParsedLength;

                if (nRetrievedLength > nSize - nTotalRetrievedLength)
                    nRetrievedLength = nSize - nTotalRetrievedLength;

                Buffer.BlockCopy(pCurrentStreamBuffer, m_nCurrentStreamParsedLength, pBytes, nTotalRetrievedLength, nRetrievedLength);

                m_nCurrentStreamParsedLength += nRetrievedLength;
                nTotalRetrievedLength += nRetrievedLength;
            }

            return nTotalRetrievedLength;
        }

        /// <summary>
        /// Scans pairs of bytes from the cursor for nByte1, nByte2, and on a match decodes
        /// everything before the pair with Encoding.Unicode. Returns the byte length, not the
        /// character count, and leaves the cursor past the marker; returns -1 with pString null if
        /// data ends first. Example: from offset 4 over 'A',0,'B',0,0,0 with marker 0,0, the pairs
        /// at 4 and 6 miss, the pair at 8 matches, the segment spans 4 to 9, and the result is AB
        /// with 4 returned.
        /// </summary>
        public int ParseToString(byte nByte1, byte nByte2, ref string pString)
        {
            pString = null;

            int nLoopCount = 0;
            int nCopyLength = 0;
            byte[] pTempBuffer = null;
            StringInfo.Item pItem = null;

            bool bIsStartPosOdd = (m_nCurrentStreamParsedLength % 2 == 1);

            m_stringInfo.Reset();
            while (!IsParsedEnd())
            {
                nLoopCount = nLoopCount + 1;
                if ((SerializeProtocol.STREAM_SIZE - m_nCurrentStreamParsedLength) <= 0)
                {
                    m_nCurrentStreamIndex++;
                    m_nCurrentStreamParsedLength = 0;
                }

                pTempBuffer = m_arStreamArray[m_nCurrentStreamIndex];
                pItem = m_stringInfo.Next();

                pItem.nStreamIndex = m_nCurrentStreamIndex;
                pItem.nStartPos = (nLoopCount == 1 ? m_nCurrentStreamParsedLength : 0);
                // Defaults to the chunk's last byte; a match moves it to the marker's second byte,
                // so the marker sits inside the segment and the final -2 cuts it off.
                pItem.nEndPos = SerializeProtocol.STREAM_SIZE - 1;

                while (m_nCurrentStreamParsedLength + 2 <= SerializeProtocol.STREAM_SIZE)
                {
                    m_nCurrentStreamParsedLength += 2;
                    if (nByte1 == pTempBuffer[m_nCurrentStreamParsedLength - 2] && nByte2 == pTempBuffer[m_nCurrentStreamParsedLength - 1])
                    {
                        m_stringInfo.SetSearchedChar(true);
                        pItem.nEndPos = m_nCurrentStreamParsedLength - 1;
                        break;
                    }
                }

                m_stringInfo.AddBufferLength(pItem.nEndPos - pItem.nStartPos + 1);

                // With an odd start and no match, the cursor moves to offset 1 of the next chunk
                // and the pair formed by this chunk's last byte and that chunk's first byte is
                // tested. On a match one extra byte is counted; it is never copied but falls in
                // the marker slots zeroed below.
                if (m_stringInfo.IsSearchedChar() == false && !IsParsedEnd() && bIsStartPosOdd == true)
                {
                    m_nCurrentStreamIndex++;
                    m_nCurrentStreamParsedLength = 1;
                    if (m_nCurrentStreamIndex < m_arStreamArray.Count)
                    {
                        var pNextStreamBuffer = m_arStreamArray[m_nCurrentStreamIndex];
                        if (nByte1 == pTempBuffer[SerializeProtocol.STREAM_SIZE - 1] && nByte2 == pNextStreamBuffer[0])
                        {
                            m_stringInfo.AddBufferLength(1);
                            m_stringInfo.SetSearchedChar(true);
                        }
                    }
                }

                if (m_stringInfo.IsSearchedChar() == true)
                {
                    nCopyLength = 0;
                    int nReadLength = 0;
                    // The buffer may be larger than needed because it is kept from an earlier
                    // string, so GetBufferLength, not the array length, bounds the copy and the
                    // decode.
                    byte[] pBuffer = m_stringInfo.GetBuffer();

                    for (int i = 0; i < m_stringInfo.GetCount(); i++)
                    {
                        pItem = m_stringInfo.GetAt(i);
                        nCopyLength = pItem.nEndPos - pItem.nStartPos + 1;
                        Buffer.BlockCopy(m_arStreamArray[pItem.nStreamIndex], pItem.nStartPos, pBuffer, nReadLength, nCopyLength);
                        nReadLength += nCopyLength;
                    }
                    pBuffer[m_stringInfo.GetBufferLength() - 2] = 0;
                    pBuffer[m_stringInfo.GetBufferLength() - 1] = 0;

                    pString = Encoding.Unicode.GetString(pBuffer, 0, m_stringInfo.GetBufferLength() - 2);
                    return m_stringInfo.GetBufferLength() - 2;
                }
            }

            return -1;
        }
    }

    public class StringInfo
    {
        public class Item
        {
            public int nStreamIndex;
            public int nStartPos;
            public int nEndPos;
            public Item()
            {
            }
        }
        /// <summary>
        /// Items are cached; only the first m_nCount belong to the current string, and Reset never
        /// shrinks the list.
        /// </summary>
        List<Item> m_arItems;
        int m_nCount;
        int m_nBufferLength;
        byte[] m_pBuffer;
        int m_nBufferSize;
        bool m_bIsSearchedChar;
        public StringInfo()
        {
            m_arItems = new List<Item>();
            m_nCount = 0;
            m_nBufferLength = 0;
            m_pBuffer = null;
            m_nBufferSize = 0;
            m_bIsSearchedChar = false;
        }
        ~StringInfo()
        {
            DeleteBuffer();
            m_arItems = null;
        }

        public void Reset()
        {
            m_nCount = 0;
            m_nBufferLength = 0;
            m_bIsSearchedChar = false;
        }

        public int GetCount()
        {
            return m_nCount;
        }

        public int GetCachedCount()
        {
            return m_arItems.Count;
        }

        public Item GetAt(int nIndex)
        {
            return m_arItems[nIndex];
        }

        public Item Next()
        {
            if (m_arItems.Count > m_nCount)
            {
                m_nCount++;
                return m_arItems[m_nCount - 1];
            }

            m_nCount++;
            var pItem = new Item();
            m_arItems.Add(pItem);
            return pItem;
        }

        public void AddBufferLength(int nLength)
        {
            m_nBufferLength += nLength;
        }

        public int GetBufferLength()
        {
            return m_nBufferLength;
        }

        /// <summary>
        /// Allocates only when no buffer exists or the current one is smaller than m_nBufferLength;
        /// a new buffer replaces the old one without copying, and contents are not cleared between
        /// uses.
        /// </summary>
        public byte[] GetBuffer()
        {
            if (m_pBuffer != null)
            {
                if (m_nBufferSize < m_nBufferLength)
                {
                    m_pBuffer = new byte[m_nBufferLength];
                    m_nBufferSize = m_nBufferLength;
                }
            }
            else
            {
                m_pBuffer = new byte[m_nBufferLength];
                m_nBufferSize = m_nBufferLength;
            }
            return m_pBuffer;
        }

        public void DeleteBuffer()
        {
            if (m_pBuffer != null) 
            {
                m_pBuffer = null;
                m_nBufferSize = 0;
            }
        }

        public bool IsSearchedChar()
        {
            return m_bIsSearchedChar;
        }

        public void SetSearchedChar(bool bIsSearchedChar)
        {
            m_bIsSearchedChar = bIsSearchedChar;
        }
    }
}
