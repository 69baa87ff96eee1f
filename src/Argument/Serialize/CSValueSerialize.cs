using System;
using System.IO;
using System.Text;
using System.Globalization;
using DotNetCoreInvoker.Common;
using DotNetCoreInvoker.Context;
using DotNetCoreInvoker.DotNetObject;

namespace DotNetCoreInvoker.Argument.Serialize
{
    /// <summary>
    /// Writes one value as one frame, "[" header body "]", into a StreamArrayBuilder, laid out as
    /// CSValueDeserialize reads it back. A null holder, and a value the reader cannot rebuild (no
    /// host type, arrays of .NET objects, two-dimensional blob arrays), go out as a null frame.
    /// </summary>
    internal class CSValueSerialize
    {
        private StreamArrayBuilder m_streamArrayBuilder;
        private ICSValue m_csValue;

        public CSValueSerialize(StreamArrayBuilder streamArrayBuilder)
        {
            m_streamArrayBuilder = streamArrayBuilder;
            m_csValue = null;
        }

        public void SetValue(ICSValue csValue)
        {
            m_csValue = csValue;
        }

        public void Reset()
        {
            m_csValue = null;
        }

        public void Execute()
        {
            string strType = "none";
            bool bIsRef = false;
            MemoryStream pBody = null;

            if (null != m_csValue)
            {
                bIsRef = m_csValue.IsRef();
                if (IsReadable())
                {
                    m_csValue.GetPBTypeString(ref strType);
                    if (!m_csValue.IsNull())
                    {
                        pBody = new MemoryStream();
                        if (!m_csValue.IsArray())
                        {
                            WriteSingleValue(pBody);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_csValue.GetArrayDimensional())
                        {
                            WriteOneDimensionalArray(pBody);
                        }
                        else
                        {
                            WriteTwoDimensionalArray(pBody);
                        }
                    }
                }
            }

            // Header fields have fixed widths: 13 characters of type name, one each for the ref
            // and null flags, 10 for the body length in bytes.
            string strHead = "[" + strType.PadRight(SerializeProtocol.TYPE_SIZE / 2) + "|" + (bIsRef ? "1" : "0") + "|" + (null == pBody ? "1" : "0") + "|"
                + (null == pBody ? 0 : pBody.Length).ToString("D" + (SerializeProtocol.LEN_SIZE / 2), CultureInfo.InvariantCulture) + "|";
            m_streamArrayBuilder.Write(Encoding.Unicode.GetBytes(strHead));
            if (null != pBody)
            {
                m_streamArrayBuilder.Write(pBody.ToArray());
            }
            m_streamArrayBuilder.Write(Encoding.Unicode.GetBytes("]"));
        }

        private bool IsReadable()
        {
            EnumPBValueType nPBType = m_csValue.GetPBType();
            if (EnumPBValueType.eNO_TYPE == nPBType)
            {
                return false;
            }
            if (m_csValue.IsArray())
            {
                if (EnumPBValueType.eDotNetObject_TYPE == nPBType)
                {
                    return false;
                }
                if (EnumPBValueType.eBINARY_TYPE == nPBType && EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY == m_csValue.GetArrayDimensional())
                {
                    return false;
                }
            }
            return true;
        }

        private void WriteSingleValue(MemoryStream pBody)
        {
            object pValue = m_csValue.GetValue();
            switch (m_csValue.GetPBType())
            {
                case EnumPBValueType.eBINARY_TYPE:
                    {
                        byte[] pBytes = ToBytes(pValue);
                        pBody.Write(pBytes, 0, pBytes.Length);
                    }
                    break;
                case EnumPBValueType.eDotNetObject_TYPE:
                    {
                        // The host gets a handle of a new wrapper around the same object; passing
                        // the handle back hands this object to .NET again.
                        DotNetObjectReal dotNetObject = new DotNetObjectReal();
                        dotNetObject.SetDotNetClass(pValue);
                        dotNetObject.SetClassName(pValue.GetType().FullName);
                        dotNetObject.SetAssemblyPath(pValue.GetType().Assembly.Location);
                        WriteText(pBody, RealInstanceManager.Add(dotNetObject).ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                default:
                    WriteText(pBody, ValueToString(pValue));
                    break;
            }
        }

        /// <summary>
        /// count "$" then the elements: char elements are a flag and one character with no
        /// separator, blob elements "length%flag" and raw bytes with "%" between elements, and
        /// any other element a flag and its text, joined by U+0000.
        /// </summary>
        private void WriteOneDimensionalArray(MemoryStream pBody)
        {
            Array arValue = (Array)m_csValue.GetValue();
            EnumPBValueType nPBType = m_csValue.GetPBType();
            WriteText(pBody, arValue.Length.ToString(CultureInfo.InvariantCulture) + "$");

            for (int nIndex = 0; nIndex < arValue.Length; nIndex++)
            {
                object pElement = arValue.GetValue(nIndex);
                if (EnumPBValueType.eBINARY_TYPE == nPBType)
                {
                    byte[] pBytes = (null == pElement ? new byte[0] : ToBytes(pElement));
                    WriteText(pBody, (nIndex > 0 ? "%" : "") + (pBytes.Length + 2).ToString(CultureInfo.InvariantCulture) + "%" + (null == pElement ? "1" : "0"));
                    pBody.Write(pBytes, 0, pBytes.Length);
                }
                else
                {
                    WriteElement(pBody, pElement, nIndex > 0 && EnumPBValueType.eCHAR_TYPE != nPBType);
                }
            }
        }

        /// <summary>
        /// rows "$" cols "$" then rows x cols elements column by column, so the row index moves
        /// fastest, as ConvertToTwoDimensionalArray reads them.
        /// </summary>
        private void WriteTwoDimensionalArray(MemoryStream pBody)
        {
            Array arValue = (Array)m_csValue.GetValue();
            bool bIsChar = (EnumPBValueType.eCHAR_TYPE == m_csValue.GetPBType());
            uint nRows = m_csValue.GetArrayRows();
            uint nCols = m_csValue.GetArrayCols();
            WriteText(pBody, nRows.ToString(CultureInfo.InvariantCulture) + "$" + nCols.ToString(CultureInfo.InvariantCulture) + "$");

            for (int nCol = 0; nCol < nCols; nCol++)
            {
                for (int nRow = 0; nRow < nRows; nRow++)
                {
                    WriteElement(pBody, arValue.GetValue(nRow, nCol), (nRow > 0 || nCol > 0) && !bIsChar);
                }
            }
        }

        private void WriteElement(MemoryStream pBody, object pElement, bool bSeparator)
        {
            WriteText(pBody, (bSeparator ? "\0" : "") + (null == pElement ? "1" : "0" + ValueToString(pElement)));
        }

        private static string ValueToString(object pValue)
        {
            if (pValue is bool)
            {
                return (bool)pValue ? "1" : "0";
            }
            if (pValue is DateTime)
            {
                return ((DateTime)pValue).ToString("yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
            }
            if (pValue is Enum)
            {
                // An enum travels as its number, typed long by GetPBType.
                return Convert.ToInt64(pValue).ToString(CultureInfo.InvariantCulture);
            }
            return Convert.ToString(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A byte?[] holder goes through the argument converter, which makes a null element 0.
        /// </summary>
        private static byte[] ToBytes(object pValue)
        {
            return (pValue as byte[]) ?? (byte[])CSArgumentHelper.ConvertToArrayObjectFromArrayObject(pValue, typeof(byte[]));
        }

        private static void WriteText(MemoryStream pBody, string strText)
        {
            byte[] pBytes = Encoding.Unicode.GetBytes(strText);
            pBody.Write(pBytes, 0, pBytes.Length);
        }
    }
}
