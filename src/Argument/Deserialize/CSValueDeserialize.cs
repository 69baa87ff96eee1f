/*
 * Reads one serialized value from a StreamArrayParser and turns it into an ICSValue. Execute
 * drives the whole read. It checks an opening "[", then reads a header of type, ref flag, null
 * flag and body length separated by "|". It then reads the body as a single value, a
 * one-dimensional array or a two-dimensional array, checks a closing "]", and builds the result.
 * Each step leaves its output in instance fields that later steps read. m_nPBType selects the
 * branch in four parallel switches (BytesOrStringToValue, NewElements, SetElementValue,
 * NewCSValue), so the CLR type each produces must agree across all of them. All text on the wire
 * is decoded with Encoding.Unicode (UTF-16 little-endian), so every character takes two bytes.
 */
using System;
using System.Text;
using System.Numerics;
using System.Globalization;
using DotNetCoreInvoker.Common;
using DotNetCoreInvoker.Context;
using DotNetCoreInvoker.DotNetObject;

namespace DotNetCoreInvoker.Argument.Deserialize
{
    /// <summary>
    /// One instance parses one value per Execute call and keeps every intermediate result in its
    /// fields. A caller reads the outcome with GetValue only after Execute has returned true.
    /// </summary>
    internal class CSValueDeserialize
    {
        /// <summary>
        /// Result built by NewCSValue at the end of a successful Execute; stays null after Reset
        /// and after any Execute that returns false before that final step.
        /// </summary>
        ICSValue m_pValue;
        /// <summary>
        /// Shared read cursor: every ParseToBytes and ParseToString call here advances it. The
        /// methods must therefore run in exactly the order the wire layout dictates, because a
        /// skipped or extra read shifts every later field.
        /// </summary>
        StreamArrayParser m_pStreamArrayParser;

        /// <summary>
        /// Element type taken from the header's type text by Set_PBType_IsArray_Dimensional;
        /// eNO_TYPE when no known keyword matched, which makes every later switch fall through to
        /// its default branch.
        /// </summary>
        EnumPBValueType m_nPBType;
        /// <summary>
        /// Set from the header's numeric ref field (any nonzero integer means true) and passed
        /// unchanged to every ICSValue initializer in NewCSValue.
        /// </summary>
        bool m_bIsRef;
        /// <summary>
        /// When true, Execute reads no body at all and NewCSValue returns a CSValue marked null,
        /// whatever m_nLen says.
        /// </summary>
        bool m_bIsNull;
        /// <summary>
        /// Body length in bytes from the header. A single value reads exactly this many bytes. For
        /// arrays it covers the count tokens and the element content, and the remainder after the
        /// counts becomes the content length passed to the element parsers.
        /// </summary>
        int m_nLen;
        /// <summary>
        /// Only meaningful when m_bIsArray is true; a scalar header leaves whatever dimension was
        /// last assigned, which NewCSValue ignores because it tests m_bIsArray first.
        /// </summary>
        bool m_bIsArray;
        EnumArrayDimensional m_nArrayDimensional;
        /// <summary>
        /// Number of slots NewElements allocates and the element loops iterate. For a
        /// two-dimensional array it is rows times columns.
        /// </summary>
        uint m_nElementCount;
        /// <summary>
        /// Row and column counts of a two-dimensional array; ConvertToTwoDimensionalArray uses them
        /// to reshape the flat m_pElements.
        /// </summary>
        uint m_nRows;
        uint m_nCols;

        /// <summary>
        /// Boxed scalar produced by BytesOrStringToValue, for example a boxed short for eINT_TYPE
        /// or a ulong id for eDotNetObject_TYPE.
        /// </summary>
        Object m_pSingleValue;
        /// <summary>
        /// Flat typed array from NewElements (e.g. Int16?[] or Byte[][]), filled slot by slot
        /// through SetElementValue and handed to NewCSValue as is or after reshaping.
        /// </summary>
        Object m_pElements;

        /// <summary>
        /// Reset runs before the parser is stored, and Reset does not touch m_pStreamArrayParser,
        /// so the order of these two steps does not matter.
        /// </summary>
        public CSValueDeserialize(StreamArrayParser pStreamArrayParser)
        {
            Reset();

            m_pStreamArrayParser = pStreamArrayParser;
        }
        ~CSValueDeserialize()
        {

        }

        /// <summary>
        /// Returns every parse field to its empty state but keeps the parser. Execute itself never
        /// calls this, so on a reused instance m_pSingleValue and m_pElements keep their previous
        /// contents until a new parse overwrites them.
        /// </summary>
        public void Reset()
        {
            m_pValue = null;
            m_nPBType = EnumPBValueType.eNO_TYPE;
            m_bIsRef = false;
            m_bIsNull = false;
            m_nLen = 0;
            m_bIsArray = false;
            m_nArrayDimensional = EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY;
            m_nElementCount = 0;
            m_nRows = 0;
            m_nCols = 0;

            m_pSingleValue = null;
            m_pElements = null;
        }

        /// <summary>
        /// Returns false on any framing mismatch or short read. Malformed numbers or dates are
        /// passed to the .NET Parse methods, which throw, so those failures surface as exceptions,
        /// not as false. The value is only available through GetValue after this returns true.
        /// </summary>
        public Boolean Execute()
        {
            // Two bytes hold one UTF-16 character; the value must open with "[".
            Byte[] pBytes = new Byte[2];
            m_pStreamArrayParser.ParseToBytes(2, ref pBytes);

            if (("[").CompareTo(Encoding.Unicode.GetString(pBytes)) != 0)
            {
                return false;
            }

            // The header must be read before the body because it sets the type, null flag, array
            // shape and length that every body parser depends on.
            if (false == OnDeserializeValueHead())
            {
                return false;
            }

            // For a null value nothing is consumed between the header and the closing bracket, so
            // the next two bytes after the header must already be "]".
            if (false == m_bIsNull)
            {
                // Scalars, one-dimensional arrays and two-dimensional arrays each have their own
                // body layout; the header's array suffix picks which reader runs.
                if (false == m_bIsArray)
                {
                    if (false == OnDeserializeSingleValue())
                    {
                        return false;
                    }
                }
                else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                {
                    if (false == OnDeserializeOneDimensionalArray())
                    {
                        return false;
                    }
                }
                else if (EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                {
                    if (false == OnDeserializeTwoDimensionalArray())
                    {
                        return false;
                    }
                }
            }

            // The closing "]" is checked only after the body has been consumed. A body reader that
            // reads too few or too many bytes therefore makes this check fail.
            pBytes = new Byte[2];
            m_pStreamArrayParser.ParseToBytes(2, ref pBytes);

            if (("]").CompareTo(Encoding.Unicode.GetString(pBytes)) != 0)
            {
                return false;
            }

            // NewCSValue is built only after both brackets matched, so m_pValue is non-null only
            // after a fully framed value has been parsed.
            m_pValue = NewCSValue();

            return true;
        }
        /// <summary>
        /// Returns null until an Execute call has succeeded on this instance.
        /// </summary>
        public ICSValue GetValue()
        {
            return m_pValue;
        }
        /// <summary>
        /// Reads four fixed-width fields (type, ref, null, length), each followed by a "|"
        /// separator. Widths come from SerializeProtocol, and any separator mismatch returns false
        /// immediately and leaves the remaining fields unread.
        /// </summary>
        Boolean OnDeserializeValueHead()
        {
            Byte[] pBytes = new Byte[SerializeProtocol.TYPE_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.TYPE_SIZE, ref pBytes);
            // The type text is matched by keyword substrings, so padding or extra characters
            // around the keyword do not affect the result.
            string pType = Encoding.Unicode.GetString(pBytes);
            if (false == Set_PBType_IsArray_Dimensional(pType))
            {
                return false;
            }

            pBytes = new Byte[SerializeProtocol.SEPARATOR_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.SEPARATOR_SIZE, ref pBytes);
            // Each separator read must decode to exactly "|"; the comparison checks the whole
            // decoded string, not just its first character.
            if (("|").CompareTo(Encoding.Unicode.GetString(pBytes)) != 0)
            {
                return false;
            }

            //IsRef....
            pBytes = new Byte[SerializeProtocol.REF_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.REF_SIZE, ref pBytes);
            string pRef = Encoding.Unicode.GetString(pBytes);
            // Int32.Parse accepts the digit text of the fixed-width field; any nonzero value, such
            // as "1", sets the ref flag, and non-numeric text throws.
            m_bIsRef = (Int32.Parse(pRef, CultureInfo.InvariantCulture) != 0);

            pBytes = new Byte[SerializeProtocol.SEPARATOR_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.SEPARATOR_SIZE, ref pBytes);
            if (("|").CompareTo(Encoding.Unicode.GetString(pBytes)) != 0)
            {
                return false;
            }

            //IsNull....
            pBytes = new Byte[SerializeProtocol.NULL_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.NULL_SIZE, ref pBytes);
            string pNull = Encoding.Unicode.GetString(pBytes);
            // Same rule as the ref flag: "0" means a real value follows, any other integer marks
            // the whole value as null.
            m_bIsNull = (Int32.Parse(pNull, CultureInfo.InvariantCulture) != 0);

            pBytes = new Byte[SerializeProtocol.SEPARATOR_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.SEPARATOR_SIZE, ref pBytes);
            if (("|").CompareTo(Encoding.Unicode.GetString(pBytes)) != 0)
            {
                return false;
            }

            //Len...
            pBytes = new Byte[SerializeProtocol.LEN_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.LEN_SIZE, ref pBytes);
            string pLen = Encoding.Unicode.GetString(pBytes);
            // Length is counted in bytes, not characters; a three-character string body in UTF-16
            // gives 6.
            m_nLen = Int32.Parse(pLen, CultureInfo.InvariantCulture);

            pBytes = new Byte[SerializeProtocol.SEPARATOR_SIZE];
            m_pStreamArrayParser.ParseToBytes(SerializeProtocol.SEPARATOR_SIZE, ref pBytes);
            // After this trailing separator the stream sits at the first body byte.
            if (("|").CompareTo(Encoding.Unicode.GetString(pBytes)) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads exactly m_nLen bytes and converts them according to m_nPBType. A short read
        /// returns false, so Execute fails before it looks for the closing bracket.
        /// </summary>
        Boolean OnDeserializeSingleValue()
        {
            Byte[] pBytes = new Byte[m_nLen];

            // ParseToBytes reports how many bytes it produced; comparing against m_nLen turns a
            // truncated stream into a parse failure instead of a partly filled value.
            if (m_pStreamArrayParser.ParseToBytes(m_nLen, ref pBytes) == m_nLen)
            {
                // Passing the bytes with a null string makes BytesOrStringToValue decode them as
                // UTF-16 text before parsing, except for blobs, which keep the raw bytes.
                m_pSingleValue = BytesOrStringToValue(pBytes, null);
                pBytes = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Body layout is an element count token followed by the elements. The count's token length
        /// plus 2 bytes is subtracted from m_nLen to give the content length the element parser may
        /// use.
        /// </summary>
        Boolean OnDeserializeOneDimensionalArray()
        {
            Boolean bRet = false;
            string pCount = null;
            Int32 nContentLength = 0;
            Int32 nCurLen = 0;

            // ParseToString returns the length it consumed; 0 means no count text was found.
            nCurLen = m_pStreamArrayParser.ParseToString(36, 0, ref pCount);
            // An empty count token yields zero elements, so NewElements allocates an empty array
            // and the element loops do nothing.
            m_nElementCount = nCurLen > 0 ? UInt32.Parse(pCount, CultureInfo.InvariantCulture) : 0;
            // Worked example: m_nLen 40 and a count token of length 4 leave 40 - 4 - 2 = 34 for
            // the elements.
            nContentLength = m_nLen - nCurLen - 2;

            // Blobs and chars have their own element layouts; every other type uses the
            // flag-plus-text layout of ParseGeneralElements.
            if (EnumPBValueType.eBINARY_TYPE == m_nPBType)
            {
                bRet = ParseBlobElements(nContentLength);
            }
            else if (EnumPBValueType.eCHAR_TYPE == m_nPBType)
            {
                bRet = ParseCharElements(nContentLength);
            }
            else
            {
                bRet = ParseGeneralElements(nContentLength);
            }

            return bRet;
        }
        /// <summary>
        /// Same as the one-dimensional body but with two count tokens, rows then columns, each
        /// charged its length plus 2 bytes against m_nLen.
        /// </summary>
        Boolean OnDeserializeTwoDimensionalArray()
        {
            Boolean bRet = false;
            string pCount = null;
            Int32 nContentLength = 0;
            Int32 nCurLen = 0;

            // The first token is the row count.
            nCurLen = m_pStreamArrayParser.ParseToString(36, 0, ref pCount);
            m_nRows = nCurLen > 0 ? UInt32.Parse(pCount, CultureInfo.InvariantCulture) : 0;
            nContentLength = m_nLen - nCurLen - 2;

            // The second token is the column count.
            nCurLen = m_pStreamArrayParser.ParseToString(36, 0, ref pCount);
            m_nCols = nCurLen > 0 ? UInt32.Parse(pCount, CultureInfo.InvariantCulture) : 0;
            // Example: m_nLen 50, a rows token of length 2 and a cols token of length 2 give 50 -
            // 4 - 4 = 42 bytes of content.
            nContentLength = nContentLength - nCurLen - 2;

            // The elements arrive as one flat list of rows times columns entries, for example 2
            // rows and 3 columns give 6. ConvertToTwoDimensionalArray reshapes them later.
            m_nElementCount = m_nRows * m_nCols;

            if (EnumPBValueType.eBINARY_TYPE == m_nPBType)
            {
                bRet = ParseBlobElements(nContentLength);
            }
            else if (EnumPBValueType.eCHAR_TYPE == m_nPBType)
            {
                bRet = ParseCharElements(nContentLength);
            }
            else
            {
                bRet = ParseGeneralElements(nContentLength);
            }

            return bRet;
        }

        /// <summary>
        /// Picks the type by substring search in a fixed order: the first keyword found wins, so a
        /// keyword that contains another must be tested before it. Always returns true, even when
        /// no keyword matched.
        /// </summary>
        Boolean Set_PBType_IsArray_Dimensional(string pType)
        {
            // "uint" contains "int", so it must be tested first; a "uint" type would otherwise map
            // to eINT_TYPE.
            if (-1 != pType.IndexOf("uint"))
            {
                m_nPBType = EnumPBValueType.eUINT_TYPE;
            }
            else if (-1 != pType.IndexOf("int"))
            {
                m_nPBType = EnumPBValueType.eINT_TYPE;
            }
            else if (-1 != pType.IndexOf("ulong"))
            {
                m_nPBType = EnumPBValueType.eULONG_TYPE;
            }
            else if (-1 != pType.IndexOf("longptr"))
            {
                m_nPBType = EnumPBValueType.eHANDLE_TYPE;
            }
            else if (-1 != pType.IndexOf("longlong"))
            {
                m_nPBType = EnumPBValueType.eLONGLONG_TYPE;
            }
            else if (-1 != pType.IndexOf("long"))
            {
                m_nPBType = EnumPBValueType.eLONG_TYPE;
            }
            else if (-1 != pType.IndexOf("byte"))
            {
                m_nPBType = EnumPBValueType.eBYTE_TYPE;
            }
            else if (-1 != pType.IndexOf("real"))
            {
                m_nPBType = EnumPBValueType.eFLOAT_TYPE;
            }
            else if (-1 != pType.IndexOf("double"))
            {
                m_nPBType = EnumPBValueType.eDOUBLE_TYPE;
            }
            else if (-1 != pType.IndexOf("decimal"))
            {
                m_nPBType = EnumPBValueType.eDEC_TYPE;
            }
            else if (-1 != pType.IndexOf("boolean"))
            {
                m_nPBType = EnumPBValueType.eBOOL_TYPE;
            }
            else if (-1 != pType.IndexOf("char"))
            {
                m_nPBType = EnumPBValueType.eCHAR_TYPE;
            }
            else if (-1 != pType.IndexOf("string"))
            {
                m_nPBType = EnumPBValueType.eSTRING_TYPE;
            }
            else if (-1 != pType.IndexOf("datetime"))
            {
                m_nPBType = EnumPBValueType.eDATETIME_TYPE;
            }
            else if (-1 != pType.IndexOf("time"))
            {
                m_nPBType = EnumPBValueType.eTIME_TYPE;
            }
            else if (-1 != pType.IndexOf("date"))
            {
                m_nPBType = EnumPBValueType.eDATE_TYPE;
            }
            else if (-1 != pType.IndexOf("blob"))
            {
                m_nPBType = EnumPBValueType.eBINARY_TYPE;
            }
            else if (-1 != pType.IndexOf("sqlca"))
            {
                m_nPBType = EnumPBValueType.eSQLCA_TYPE;
            }
            else if (-1 != pType.IndexOf("DotNetObject"))
            {
                m_nPBType = EnumPBValueType.eDotNetObject_TYPE;
            }
            else
            {
                // Unrecognized type text still lets the header parse continue. The body is then
                // read but converts to null, and NewCSValue returns an uninitialized CSValue.
                m_nPBType = EnumPBValueType.eNO_TYPE;
            }

            // The array suffix is checked separately from the element type, so "int" combined with
            // "ar2" gives a two-dimensional eINT_TYPE array.
            if (-1 != pType.IndexOf("ar1"))
            {
                m_bIsArray = true;
                m_nArrayDimensional = EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY;
            }
            else if (-1 != pType.IndexOf("ar2"))
            {
                m_bIsArray = true;
                m_nArrayDimensional = EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY;
            }
            else
            {
                m_bIsArray = false;
            }

            return true;
        }
        /// <summary>
        /// Each element is a flag character followed by the value text: a leading '1' means null,
        /// anything else means the text after the flag is the value. Every element but the last is
        /// read as a delimited token; the last takes all remaining content bytes.
        /// </summary>
        Boolean ParseGeneralElements(Int32 nContentLength)
        {
            string pValue = null;
            int nValueLen = 0;
            Int32 nCurLen = 0;

            // Allocating first lets SetElementValue cast m_pElements to the array type that
            // matches m_nPBType.
            m_pElements = NewElements();
            for (Int32 nIndex = 0; nIndex < m_nElementCount; nIndex++)
            {
                // The last element has no trailing token delimiter to stop at, so it is read by
                // byte count from the remaining content length instead.
                if (nIndex + 1 == m_nElementCount)
                {
                    // Example: content length 34 with earlier elements consuming 10 and 12 (each
                    // already including its 2 extra bytes) leaves 34 - 22 = 12 bytes, six UTF-16
                    // characters, for the last element.
                    int nLeftLen = nContentLength - nCurLen;
                    Byte[] pContentBytes = new Byte[nLeftLen];
                    nValueLen = m_pStreamArrayParser.ParseToBytes(nLeftLen, ref pContentBytes);
                    pValue = Encoding.Unicode.GetString(pContentBytes);
                    pContentBytes = null;
                }
                else
                {
                    // The token's returned length plus 2 bytes is added to nCurLen below; that
                    // total is what the last element's byte count is derived from.
                    nValueLen = m_pStreamArrayParser.ParseToString(0, 0, ref pValue);
                }

                // A length below 2 means not even the flag was present, which rejects the whole
                // array.
                if (nValueLen < 2)
                {
                    return false;
                }
                // This running total must match the bytes each read consumed, or the last
                // element's byte count will be wrong.
                nCurLen = nCurLen + nValueLen + 2;

                // Example: "1" gives a null slot, while "0123" gives the value text "123" for the
                // element.
                if (pValue.IndexOf('1') == 0)
                {
                    SetElementValue(nIndex, null);
                }
                else if (nValueLen > 2)
                {
                    // Substring(1) drops the flag character; the rest goes through the same
                    // conversion as a single value of this type.
                    SetElementValue(nIndex, BytesOrStringToValue(null, pValue.Substring(1)));
                }
                else
                {
                    // A length of exactly 2 carries only the flag. String arrays then store an
                    // empty string rather than null, while the numeric and date parsers receive
                    // empty text.
                    SetElementValue(nIndex, BytesOrStringToValue(null, ""));
                }
            }
            return true;
        }
        /// <summary>
        /// Each element is a length token, a 2-byte null flag, then length minus 2 content bytes
        /// (the length counts the flag). Elements are separated by a UTF-16 "%". Content is stored
        /// as raw byte[], because SetElementValue casts blob slots to Byte[].
        /// </summary>
        Boolean ParseBlobElements(Int32 nContentLength)
        {
            string pValue = null;
            int nValueLen = 0;
            Int32 nCurLen = 0;
            Int32 nBlobLen = 0;

            m_pElements = NewElements();
            for (Int32 nIndex = 0; nIndex < m_nElementCount; nIndex++)
            {
                // The returned length is the consumed token length, while pValue holds the token
                // text that is parsed into the element's byte length.
                nValueLen = m_pStreamArrayParser.ParseToString(37, 0, ref pValue);
                if (nValueLen < 2)
                {
                    return false;
                }
                nCurLen = nCurLen + nValueLen + 2;

                // The parsed value includes the 2-byte null flag that follows; e.g. 10 means a
                // flag plus 8 content bytes.
                nBlobLen = Int32.Parse(pValue, CultureInfo.InvariantCulture);

                Byte[] pFlagBytes = new Byte[2];
                nValueLen = m_pStreamArrayParser.ParseToBytes(2, ref pFlagBytes);   //NULL flag：1-NULL 0-Not NULL（2 Bytes）
                if (nValueLen < 2)
                {
                    return false;
                }
                nCurLen = nCurLen + nValueLen;

                // Only the first byte is compared: a UTF-16 '1' has the ASCII byte first and a
                // zero byte second.
                if ((byte)'1' == pFlagBytes[0])
                {
                    SetElementValue(nIndex, null);
                }
                else
                {
                    // With nBlobLen 10 this reads 8 bytes; a null element skips this read, so its
                    // declared length is not consumed as content.
                    Byte[] pContentBytes = new Byte[(nBlobLen - 2)];
                    nValueLen = m_pStreamArrayParser.ParseToBytes((nBlobLen - 2), ref pContentBytes);
                    if (nValueLen < (nBlobLen - 2))
                    {
                        return false;
                    }
                    nCurLen = nCurLen + nValueLen;

                    // The raw byte[] is stored directly rather than through BytesOrStringToValue,
                    // which would produce a Byte?[] that SetElementValue's Byte[] cast cannot
                    // accept.
                    SetElementValue(nIndex, pContentBytes);
                }

                // No separator follows the last element, so the final read here would otherwise
                // consume the closing "]" that Execute checks.
                if ((nIndex + 1) < m_nElementCount)
                {
                    Byte[] pSplit = new Byte[2];
                    nValueLen = m_pStreamArrayParser.ParseToBytes(2, ref pSplit);
                    if (nValueLen < 2)
                    {
                        return false;
                    }
                    nCurLen = nCurLen + nValueLen;

                    // The separator must be exactly the two bytes of UTF-16 "%": the '%' byte then
                    // a zero byte.
                    if ((byte)'%' != pSplit[0] || (byte)'\0' != pSplit[1])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Each element is a 2-byte null flag followed, when not null, by exactly one 2-byte UTF-16
        /// character. There are no separators and no length tokens, so a null element occupies 2
        /// bytes and a non-null one 4.
        /// </summary>
        Boolean ParseCharElements(Int32 nContentLength)
        {
            Int32 nValueLen = 0;
            Int32 nCurLen = 0;

            m_pElements = NewElements();
            for (Int32 nIndex = 0; nIndex < m_nElementCount; nIndex++)
            {
                Byte[] pFlagBytes = new Byte[2];
                nValueLen = m_pStreamArrayParser.ParseToBytes(2, ref pFlagBytes);   //NULL flag：1-NULL 0-Not NULL（2 Bytes）
                if (nValueLen < 2)
                {
                    return false;
                }
                nCurLen = nCurLen + nValueLen;

                // As with blobs, only the first byte of the UTF-16 flag character is tested
                // against '1'.
                if ((byte)'1' == pFlagBytes[0])
                {
                    SetElementValue(nIndex, null);
                }
                else
                {
                    // Two bytes decode to one character, which char.Parse in BytesOrStringToValue
                    // requires; any other length would throw there.
                    Byte[] pContentBytes = new Byte[2];
                    nValueLen = m_pStreamArrayParser.ParseToBytes(2, ref pContentBytes);
                    if (nValueLen < 2)
                    {
                        return false;
                    }
                    nCurLen = nCurLen + nValueLen;

                    SetElementValue(nIndex, BytesOrStringToValue(pContentBytes, null));
                }
            }
            return true;
        }
        /// <summary>
        /// Converts one value to the boxed CLR type for m_nPBType. Callers pass raw UTF-16 bytes
        /// with a null string (single values, chars) or already-decoded text with null bytes
        /// (general array elements). The byte array is decoded only when no string was given.
        /// </summary>
        Object BytesOrStringToValue(byte[] pBytes, string pString)
        {
            object pValue = null;
            switch (m_nPBType)
            {
                case EnumPBValueType.eINT_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // eINT_TYPE is 16-bit here: short, and "40000" would throw an
                        // OverflowException.
                        pValue = short.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eUINT_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // eUINT_TYPE is an unsigned 16-bit ushort, so negative text or values
                        // above 65535 throw.
                        pValue = ushort.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eLONG_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // eLONG_TYPE maps to a 32-bit Int32, and eULONG_TYPE below to a 32-bit
                        // UInt32.
                        pValue = Int32.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eULONG_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        pValue = UInt32.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eLONGLONG_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // eLONGLONG_TYPE is the 64-bit Int64.
                        pValue = Int64.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eHANDLE_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // The handle type's width follows the running process: Int32 in a 32-bit
                        // process, Int64 otherwise. NewElements, SetElementValue and NewCSValue
                        // make the same IntPtr.Size check, so the boxed type always matches the
                        // array type.
                        if (4 == IntPtr.Size)
                        {
                            pValue = Int32.Parse(pString, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            pValue = Int64.Parse(pString, CultureInfo.InvariantCulture);
                        }
                    }
                    break;
                case EnumPBValueType.eBYTE_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // byte.Parse accepts 0 through 255 only.
                        pValue = byte.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eBOOL_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // Booleans travel as integer text; "0" gives false and any other integer,
                        // such as "2" or "-1", gives true.
                        pValue = (Int32.Parse(pString, CultureInfo.InvariantCulture) != 0);
                    }
                    break;
                case EnumPBValueType.eCHAR_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // char.Parse needs text of exactly one character, so an empty or
                        // multi-character value throws.
                        pValue = char.Parse(pString);
                    }
                    break;
                case EnumPBValueType.eSTRING_TYPE:
                    {
                        // Strings need no parsing: bytes are decoded as UTF-16, and given text is
                        // used as is.
                        if (null == pString)
                        {
                            pValue = Encoding.Unicode.GetString(pBytes);
                        }
                        else
                        {
                            pValue = pString;
                        }
                    }
                    break;
                case EnumPBValueType.eFLOAT_TYPE:
                    {
                        // Any parse failure is turned into an infinity instead of an exception.
                        // Text starting with "-" becomes negative infinity and anything else
                        // positive infinity, so even "abc" yields positive infinity.
                        try
                        {
                            if (null == pString)
                            {
                                pString = Encoding.Unicode.GetString(pBytes);
                            }
                            pValue = float.Parse(pString, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            if (pString.IndexOf("-") == 0)
                            {
                                pValue = float.NegativeInfinity;
                            }
                            else
                            {
                                pValue = float.PositiveInfinity;
                            }
                        }
                    }
                    break;
                case EnumPBValueType.eDOUBLE_TYPE:
                    {
                        // Same fallback as float: a failed parse of "-x" gives negative infinity,
                        // any other failure gives positive infinity.
                        try
                        {
                            if (null == pString)
                            {
                                pString = Encoding.Unicode.GetString(pBytes);
                            }
                            pValue = Double.Parse(pString, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            if (pString.IndexOf("-") == 0)
                            {
                                pValue = Double.NegativeInfinity;
                            }
                            else
                            {
                                pValue = Double.PositiveInfinity;
                            }
                        }
                    }
                    break;
                case EnumPBValueType.eDEC_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // decimal.Parse with the invariant culture expects "." as the decimal
                        // separator.
                        pValue = decimal.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eDATE_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // Date values must match "yyyy-MM-dd HH:mm:ss" exactly, with a time part
                        // and no fractional seconds, or ParseExact throws.
                        pValue = DateTime.ParseExact(pString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eTIME_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // Time and datetime share one format; the FFFFFF part allows up to six
                        // fractional-second digits.
                        pValue = DateTime.ParseExact(pString, "yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eDATETIME_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        pValue = DateTime.ParseExact(pString, "yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
                    }
                    break;
                case EnumPBValueType.eBINARY_TYPE:
                    {
                        // Bytes are kept as given; text is re-encoded to UTF-16 bytes. Either way
                        // the result is then widened to Byte?[] below.
                        if (null == pString)
                        {
                            pValue = pBytes;
                        }
                        else
                        {
                            pValue = Encoding.Unicode.GetBytes(pString);
                        }

                        // The array is copied slot by slot into Byte?[], so a single blob value
                        // reaches InitWithBlob as Byte?[] rather than byte[].
                        if (pValue.GetType() == typeof(System.Byte[]))
                        {
                            byte[] pRealBytes = (byte[])pValue;

                            Byte?[] pNullableBytes = new Byte?[pRealBytes.Length];
                            for (Int32 nIndex = 0; nIndex < pRealBytes.Length; nIndex++)
                            {
                                pNullableBytes.SetValue(pRealBytes[nIndex], nIndex);
                            }
                            pValue = pNullableBytes;
                        }
                    }
                    break;
                case EnumPBValueType.eDotNetObject_TYPE:
                    {
                        if (null == pString)
                        {
                            pString = Encoding.Unicode.GetString(pBytes);
                        }
                        // A .NET object travels as a numeric id; NewCSValue unboxes it as UInt64
                        // to look up the live instance.
                        pValue = ulong.Parse(pString, CultureInfo.InvariantCulture);
                    }
                    break;

                case EnumPBValueType.eNO_TYPE:
                case EnumPBValueType.eANY_TYPE:
                case EnumPBValueType.eCURSOR_TYPE:
                case EnumPBValueType.ePROC_TYPE:
                case EnumPBValueType.eBASIC_TYPE:
                case EnumPBValueType.eSQLCA_TYPE:
                // Types without a conversion return null, which leaves m_pSingleValue null or an
                // array slot unset.
                default:
                    //Just for unexpected case....
                    break;
            }
            return pValue;
        }
        /// <summary>
        /// Allocates the flat element array whose type SetElementValue casts back to and NewCSValue
        /// hands on. Most value types use nullable elements so that null flags can be stored;
        /// string and blob slots are reference types and can hold null directly.
        /// </summary>
        Object NewElements()
        {
            Object pElements = null;
            switch (m_nPBType)
            {
                case EnumPBValueType.eINT_TYPE:
                    pElements = new Int16?[m_nElementCount];
                    break;
                case EnumPBValueType.eUINT_TYPE:
                    pElements = new UInt16?[m_nElementCount];
                    break;
                case EnumPBValueType.eLONG_TYPE:
                    pElements = new Int32?[m_nElementCount];
                    break;
                case EnumPBValueType.eULONG_TYPE:
                    pElements = new UInt32?[m_nElementCount];
                    break;
                case EnumPBValueType.eLONGLONG_TYPE:
                    pElements = new Int64?[m_nElementCount];
                    break;
                case EnumPBValueType.eHANDLE_TYPE:
                    {
                        // Must agree with the IntPtr.Size choice in BytesOrStringToValue and
                        // SetElementValue, or the element casts fail.
                        if (4 == IntPtr.Size)
                        {
                            pElements = new Int32?[m_nElementCount];
                        }
                        else
                        {
                            pElements = new Int64?[m_nElementCount];
                        }
                    }
                    break;
                case EnumPBValueType.eBYTE_TYPE:
                    pElements = new Byte?[m_nElementCount];
                    break;
                case EnumPBValueType.eBOOL_TYPE:
                    pElements = new Boolean?[m_nElementCount];
                    break;
                case EnumPBValueType.eCHAR_TYPE:
                    pElements = new Char?[m_nElementCount];
                    break;
                case EnumPBValueType.eSTRING_TYPE:
                    pElements = new String[m_nElementCount];
                    break;
                case EnumPBValueType.eFLOAT_TYPE:
                    pElements = new float?[m_nElementCount];
                    break;
                case EnumPBValueType.eDOUBLE_TYPE:
                    pElements = new Double?[m_nElementCount];
                    break;
                case EnumPBValueType.eDEC_TYPE:
                    pElements = new Decimal?[m_nElementCount];
                    break;
                case EnumPBValueType.eDATE_TYPE:
                    pElements = new DateTime?[m_nElementCount];
                    break;
                case EnumPBValueType.eTIME_TYPE:
                    pElements = new DateTime?[m_nElementCount];
                    break;
                case EnumPBValueType.eDATETIME_TYPE:
                    pElements = new DateTime?[m_nElementCount];
                    break;
                case EnumPBValueType.eBINARY_TYPE:
                    // A jagged array: each blob element is its own byte[] of independent length,
                    // or null.
                    pElements = new Byte[m_nElementCount][];
                    break;

                case EnumPBValueType.eNO_TYPE:
                case EnumPBValueType.eANY_TYPE:
                case EnumPBValueType.eCURSOR_TYPE:
                case EnumPBValueType.ePROC_TYPE:
                case EnumPBValueType.eBASIC_TYPE:
                case EnumPBValueType.eSQLCA_TYPE:
                // eDotNetObject_TYPE also lands here, so arrays of that type leave m_pElements
                // null and SetElementValue stores nothing.
                default:
                    //Won't get here....
                    break;
            }
            return pElements;
        }

        /// <summary>
        /// Builds the result from the parsed fields. A null value short-circuits; otherwise the
        /// type picks one InitWith family and the array flag and dimension pick the scalar,
        /// one-dimensional or reshaped two-dimensional variant. Every variant receives m_bIsRef.
        /// </summary>
        ICSValue NewCSValue()
        {
            ICSValue pValue = new CSValue();

            // SetNull is the only initialization for null values; type and array shape are
            // ignored.
            if (m_bIsNull)
            {
                pValue.SetNull();
                return pValue;
            }

            switch (m_nPBType)
            {
                case EnumPBValueType.eINT_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithInt(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithIntOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            // Two-dimensional arrays are reshaped into T[,] with rows and columns
                            // given explicitly; T must be the exact element type NewElements
                            // allocated, or the cast inside ConvertToTwoDimensionalArray throws.
                            Int16?[,] pElements = ConvertToTwoDimensionalArray<Int16?>();
                            pValue.InitWithIntTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eUINT_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithUInt(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithUIntOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            UInt16?[,] pElements = ConvertToTwoDimensionalArray<UInt16?>();
                            pValue.InitWithUIntTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eLONG_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithLong(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithLongOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Int32?[,] pElements = ConvertToTwoDimensionalArray<Int32?>();
                            pValue.InitWithLongTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eULONG_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithULong(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithULongOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            UInt32?[,] pElements = ConvertToTwoDimensionalArray<UInt32?>();
                            pValue.InitWithULongTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eLONGLONG_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithLongLong(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithLongLongOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Int64?[,] pElements = ConvertToTwoDimensionalArray<Int64?>();
                            pValue.InitWithLongLongTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eHANDLE_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithLongPtr(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithLongPtrOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            // The reshape type follows IntPtr.Size, matching the flat array
                            // NewElements built for handles.
                            if (4 == IntPtr.Size)
                            {
                                Int32?[,] pElements = ConvertToTwoDimensionalArray<Int32?>();
                                pValue.InitWithLongPtrTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                            }
                            else
                            {
                                Int64?[,] pElements = ConvertToTwoDimensionalArray<Int64?>();
                                pValue.InitWithLongPtrTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                            }
                        }
                    }
                    break;
                case EnumPBValueType.eBYTE_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithByte(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithByteOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Byte?[,] pElements = ConvertToTwoDimensionalArray<Byte?>();
                            pValue.InitWithByteTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eBOOL_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithBoolean(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithBooleanOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Boolean?[,] pElements = ConvertToTwoDimensionalArray<Boolean?>();
                            pValue.InitWithBooleanTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eCHAR_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithChar(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithCharOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Char?[,] pElements = ConvertToTwoDimensionalArray<Char?>();
                            pValue.InitWithCharTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eSTRING_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithString(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithStringOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            String[,] pElements = ConvertToTwoDimensionalArray<String>();
                            pValue.InitWithStringTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eFLOAT_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithReal(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithRealOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            float?[,] pElements = ConvertToTwoDimensionalArray<float?>();
                            pValue.InitWithRealTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eDOUBLE_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithDouble(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithDoubleOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Double?[,] pElements = ConvertToTwoDimensionalArray<Double?>();
                            pValue.InitWithDoubleTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eDEC_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithDecimal(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithDecimalOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            Decimal?[,] pElements = ConvertToTwoDimensionalArray<Decimal?>();
                            pValue.InitWithDecimalTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eDATE_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithDate(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithDateOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            DateTime?[,] pElements = ConvertToTwoDimensionalArray<DateTime?>();
                            pValue.InitWithDateTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eTIME_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithTime(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithTimeOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            DateTime?[,] pElements = ConvertToTwoDimensionalArray<DateTime?>();
                            pValue.InitWithTimeTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eDATETIME_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            pValue.InitWithDateTime(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithDateTimeOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            DateTime?[,] pElements = ConvertToTwoDimensionalArray<DateTime?>();
                            pValue.InitWithDateTimeTwoDimensionalArray(pElements, m_nRows, m_nCols, m_bIsRef);
                        }
                    }
                    break;
                case EnumPBValueType.eBINARY_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            // For a scalar blob m_pSingleValue is the Byte?[] made by
                            // BytesOrStringToValue.
                            pValue.InitWithBlob(m_pSingleValue, m_bIsRef);
                        }
                        else if (EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY == m_nArrayDimensional)
                        {
                            pValue.InitWithBlobOneDimensionalArray(m_pElements, m_bIsRef);
                        }
                        else
                        {
                            //Not support yet...
                        }
                    }
                    break;
                case EnumPBValueType.eDotNetObject_TYPE:
                    {
                        if (false == m_bIsArray)
                        {
                            // The parsed id is looked up in RealInstanceManager; the `as` cast
                            // yields null when the entry is not a DotNetObjectReal.
                            DotNetObjectReal pDotNetObjectReal = RealInstanceManager.Get((UInt64)m_pSingleValue) as DotNetObjectReal;
                            // When the lookup fails, the returned CSValue keeps whatever state
                            // CSValue's constructor gave it: no value is set and no ref flag is
                            // passed.
                            if (null != pDotNetObjectReal)
                            {
                                pValue.SetValue(pDotNetObjectReal.GetDotNetClass());
                                pValue.SetRef(m_bIsRef);
                            }
                        }
                    }
                    break;
                case EnumPBValueType.eNO_TYPE:
                case EnumPBValueType.eANY_TYPE:
                case EnumPBValueType.eCURSOR_TYPE:
                case EnumPBValueType.ePROC_TYPE:
                case EnumPBValueType.eBASIC_TYPE:
                case EnumPBValueType.eSQLCA_TYPE:
                default:
                    //Just for unexpected case....
                    break;
            }

            return pValue;
        }
        /// <summary>
        /// Stores one converted element into m_pElements by casting the array to the type
        /// NewElements chose for m_nPBType. The cast only succeeds when both switches agree, and
        /// the boxed value must unbox to that element type.
        /// </summary>
        void SetElementValue(Int32 nIndex, Object pValue)
        {
            switch (m_nPBType)
            {
                case EnumPBValueType.eINT_TYPE:
                    {
                        Int16?[] elements = (Int16?[])m_pElements;
                        // Unboxing a boxed short to Int16? succeeds, and a null object becomes a
                        // null slot; a boxed int here would throw InvalidCastException, which is
                        // why eINT_TYPE values are parsed as short.
                        elements[nIndex] = (Int16?)pValue;
                    }
                    break;
                case EnumPBValueType.eUINT_TYPE:
                    {
                        UInt16?[] elements = (UInt16?[])m_pElements;
                        elements[nIndex] = (UInt16?)pValue;
                    }
                    break;
                case EnumPBValueType.eLONG_TYPE:
                    {
                        Int32?[] elements = (Int32?[])m_pElements;
                        elements[nIndex] = (Int32?)pValue;
                    }
                    break;
                case EnumPBValueType.eULONG_TYPE:
                    {
                        UInt32?[] elements = (UInt32?[])m_pElements;
                        elements[nIndex] = (UInt32?)pValue;
                    }
                    break;
                case EnumPBValueType.eLONGLONG_TYPE:
                    {
                        Int64?[] elements = (Int64?[])m_pElements;
                        elements[nIndex] = (Int64?)pValue;
                    }
                    break;
                case EnumPBValueType.eHANDLE_TYPE:
                    {
                        // The same pointer-size check as NewElements picks Int32?[] or Int64?[],
                        // so the cast matches the allocated array.
                        if (4 == IntPtr.Size)
                        {
                            Int32?[] elements = (Int32?[])m_pElements;
                            elements[nIndex] = (Int32?)pValue;
                        }
                        else
                        {
                            Int64?[] elements = (Int64?[])m_pElements;
                            elements[nIndex] = (Int64?)pValue;
                        }
                    }
                    break;
                case EnumPBValueType.eBYTE_TYPE:
                    {
                        Byte?[] elements = (Byte?[])m_pElements;
                        elements[nIndex] = (Byte?)pValue;
                    }
                    break;
                case EnumPBValueType.eBOOL_TYPE:
                    {
                        Boolean?[] elements = (Boolean?[])m_pElements;
                        elements[nIndex] = (Boolean?)pValue;
                    }
                    break;
                case EnumPBValueType.eCHAR_TYPE:
                    {
                        Char?[] elements = (Char?[])m_pElements;
                        elements[nIndex] = (Char?)pValue;
                    }
                    break;
                case EnumPBValueType.eSTRING_TYPE:
                    {
                        String[] elements = (String[])m_pElements;
                        elements[nIndex] = (String)pValue;
                    }
                    break;
                case EnumPBValueType.eFLOAT_TYPE:
                    {
                        float?[] elements = (float?[])m_pElements;
                        elements[nIndex] = (float?)pValue;
                    }
                    break;
                case EnumPBValueType.eDOUBLE_TYPE:
                    {
                        Double?[] elements = (Double?[])m_pElements;
                        elements[nIndex] = (Double?)pValue;
                    }
                    break;
                case EnumPBValueType.eDEC_TYPE:
                    {
                        Decimal?[] elements = (Decimal?[])m_pElements;
                        elements[nIndex] = (Decimal?)pValue;
                    }
                    break;
                case EnumPBValueType.eDATE_TYPE:
                    {
                        DateTime?[] elements = (DateTime?[])m_pElements;
                        elements[nIndex] = (DateTime?)pValue;
                    }
                    break;
                case EnumPBValueType.eTIME_TYPE:
                    {
                        DateTime?[] elements = (DateTime?[])m_pElements;
                        elements[nIndex] = (DateTime?)pValue;
                    }
                    break;
                case EnumPBValueType.eDATETIME_TYPE:
                    {
                        DateTime?[] elements = (DateTime?[])m_pElements;
                        elements[nIndex] = (DateTime?)pValue;
                    }
                    break;
                case EnumPBValueType.eBINARY_TYPE:
                    {
                        // Blob slots accept only byte[] or null, which is why ParseBlobElements
                        // stores raw bytes instead of the converter's Byte?[].
                        Byte[][] elements = (Byte[][])m_pElements;
                        elements[nIndex] = (Byte[])pValue;
                    }
                    break;

                case EnumPBValueType.eNO_TYPE:
                case EnumPBValueType.eANY_TYPE:
                case EnumPBValueType.eCURSOR_TYPE:
                case EnumPBValueType.ePROC_TYPE:
                case EnumPBValueType.eBASIC_TYPE:
                case EnumPBValueType.eSQLCA_TYPE:
                // Types with no array allocation, including eDotNetObject_TYPE, silently skip the
                // store.
                default:
                    //Won't get here....
                    break;
            }
        }

        /// <summary>
        /// Reshapes the flat m_pElements into a [rows, cols] array in column-major order: the flat
        /// index walks down each column before moving to the next column.
        /// </summary>
        private T[,] ConvertToTwoDimensionalArray<T>()
        {
            int nIndex = 0;
            T[,] twoDimensionalArray = new T[m_nRows, m_nCols];
            // Example with 2 rows and 3 columns and flat [a,b,c,d,e,f]: [0,0]=a, [1,0]=b, [0,1]=c,
            // [1,1]=d, [0,2]=e, [1,2]=f.
            for (int nCol = 0; nCol < m_nCols; nCol++)
            {
                for (int nRow = 0; nRow < m_nRows; nRow++)
                {
                    // The flat array must hold at least rows times columns entries;
                    // m_nElementCount is set to that product, so NewElements allocates exactly
                    // enough.
                    twoDimensionalArray[nRow, nCol] = ((T[])m_pElements)[nIndex++];
                }
            }
            return twoDimensionalArray;
        }

        /// <summary>
        /// Generic form of the per-type store: T must be the exact element type of m_pElements, and
        /// pValue must unbox or cast to T.
        /// </summary>
        private void SetElementValue<T>(ref int nIndex, ref object pValue)
        {
            T[] elements = (T[])m_pElements;
            elements[nIndex] = (T)pValue;
        }
    }
}
