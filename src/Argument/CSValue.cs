/*
 * Wraps one argument value as a boxed object together with a type tag from EnumPBValueType, a
 * by-reference flag and an array shape. The InitWith methods compare the exact runtime type of the
 * incoming object with their expected CLR types. On a match they call ResetValue or ResetArray to
 * set the tag, ref flag and shape, then store the object and its CLR type; a mismatch leaves all
 * fields as they were. The typed Get methods return the stored object only while the current tag
 * equals their own. SetValue takes any object and derives the tag and shape from its CLR type
 * through SetCSType, GetPBType and SetArrayDimensional, so the two routes can tag the same object
 * differently.
 */
namespace DotNetCoreInvoker.Argument
{
    using System;
    using DotNetCoreInvoker.Common;

    /// <summary>
    /// Before any InitWith or SetValue call, the fields hold their defaults: the value and CLR type
    /// are null, the flags are false, the tag and shape are the enums' zero values, and GetPBType
    /// returns eNO_TYPE. Later calls overwrite these fields in place, so each slot describes only
    /// its most recent initialization.
    /// </summary>
    internal class CSValue : ICSValue
    {
        #region InitWith And Get

        /// <summary>
        /// Accepts only a boxed Int16 and tags it eINT_TYPE; an Int32 or any other type is ignored
        /// and the previous state stays. The argument must not be null because GetType is called on
        /// it first. A boxed Nullable&lt;Int16&gt; arrives as a boxed Int16, so the Int16 test is
        /// the one that matches a scalar.
        /// </summary>
        public void InitWithInt(object nValue, bool bIsRef)
        {
            if (nValue.GetType() == typeof(System.Nullable<System.Int16>) || nValue.GetType() == typeof(System.Int16))
            {
                // ResetValue runs before the object is stored, so any rows, cols or array flag
                // left from an earlier array initialization are cleared for the new scalar.
                ResetValue(EnumPBValueType.eINT_TYPE, bIsRef);
                m_objValue = nValue;
                // m_tCSType keeps the exact runtime type, here System.Int16, which GetPBType later
                // maps back to eINT_TYPE if SetCSType runs.
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds only while the tag is eINT_TYPE and then returns the stored object itself. It
        /// does not check m_bIsArray, so an Int16 array stored through the array initializers is
        /// returned here too, and callers must consult IsArray. On false, nValue keeps whatever the
        /// caller passed in.
        /// </summary>
        public bool GetInt(ref object nValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eINT_TYPE == m_nPBType)
            {
                nValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts Int16[] or Nullable&lt;Int16&gt;[] by exact type, so an Int16[,] or an Int32[]
        /// is ignored. The value is recorded as a one-dimensional eINT_TYPE array.
        /// </summary>
        public void InitWithIntOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int16>[]) || arrayValue.GetType() == typeof(System.Int16[]))
            {
                // One-dimensional arrays keep no shape, so rows and cols are stored as 0;
                // GetArrayCount reads the length from the array instead.
                ResetArray(EnumPBValueType.eINT_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored object whenever the tag is eINT_TYPE, whether it was stored as a
        /// scalar or as an array of either rank; IsArray and GetArrayDimensional tell them apart.
        /// </summary>
        public bool GetIntOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eINT_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Stores an Int16[,] or Nullable&lt;Int16&gt;[,] as a two-dimensional eINT_TYPE array.
        /// lRows and lCols are kept as given and are not compared with the array's GetLength
        /// values. For example, a 3 by 4 array passed with 2 and 2 reports 2 and 2 from
        /// GetArrayRows and GetArrayCols.
        /// </summary>
        public void InitWithIntTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int16>[,]) || arrayValue.GetType() == typeof(System.Int16[,]))
            {

                ResetArray(EnumPBValueType.eINT_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Fills lRows and lCols from the stored shape, which comes from the InitWith arguments or
        /// from SetArrayDimensional, and returns the array object. If the tag does not match, all
        /// three ref arguments are left unchanged. A scalar tagged eINT_TYPE is also returned, with
        /// rows and cols of 0.
        /// </summary>
        public bool GetIntTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eINT_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed UInt16 and tags it eUINT_TYPE; a UInt32 or an Int16 does not match and
        /// leaves the slot unchanged.
        /// </summary>
        public void InitWithUInt(object unValue, bool bIsRef)
        {
            if (unValue.GetType() == typeof(System.Nullable<System.UInt16>) || unValue.GetType() == typeof(System.UInt16))
            {
                ResetValue(EnumPBValueType.eUINT_TYPE, bIsRef);
                m_objValue = unValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the object under eUINT_TYPE with no conversion, so the caller receives a boxed
        /// UInt16 or a UInt16 array exactly as stored.
        /// </summary>
        public bool GetUInt(ref object unValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eUINT_TYPE == m_nPBType)
            {
                unValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records UInt16[] or Nullable&lt;UInt16&gt;[] as a one-dimensional eUINT_TYPE array, with
        /// zero rows and cols.
        /// </summary>
        public void InitWithUIntOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.UInt16>[]) || arrayValue.GetType() == typeof(System.UInt16[]))
            {
                ResetArray(EnumPBValueType.eUINT_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eUINT_TYPE value, scalar or array, because only the tag is compared.
        /// </summary>
        public bool GetUIntOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eUINT_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a UInt16[,] or Nullable&lt;UInt16&gt;[,] with the caller's counts; for example,
        /// a 2 by 5 array is expected with lRows 2 and lCols 5.
        /// </summary>
        public void InitWithUIntTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.UInt16>[,]) || arrayValue.GetType() == typeof(System.UInt16[,]))
            {
                ResetArray(EnumPBValueType.eUINT_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Row and column counts are copied out only when the tag is eUINT_TYPE; otherwise the
        /// caller's variables stay as they were.
        /// </summary>
        public bool GetUIntTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eUINT_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Maps a boxed Int32 to eLONG_TYPE: the LONG tag stands for the 32-bit Int32, while the
        /// 64-bit Int64 uses eLONGLONG_TYPE.
        /// </summary>
        public void InitWithLong(object lValue, bool bIsRef)
        {
            if (lValue.GetType() == typeof(System.Nullable<System.Int32>) || lValue.GetType() == typeof(System.Int32))
            {
                ResetValue(EnumPBValueType.eLONG_TYPE, bIsRef);
                m_objValue = lValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Int32 or Int32 array under eLONG_TYPE. Because GetPBType also reports
        /// eLONG_TYPE for enums, a value placed through SetValue as an enum passes this check as
        /// well.
        /// </summary>
        public bool GetLong(ref object lValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eLONG_TYPE == m_nPBType)
            {
                lValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts Int32[] or Nullable&lt;Int32&gt;[] as a one-dimensional eLONG_TYPE array; an
        /// array of an enum type is not an Int32[] and does not match.
        /// </summary>
        public void InitWithLongOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int32>[]) || arrayValue.GetType() == typeof(System.Int32[]))
            {
                ResetArray(EnumPBValueType.eLONG_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eLONG_TYPE tag, not the array flag or rank.
        /// </summary>
        public bool GetLongOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eLONG_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records an Int32[,] or Nullable&lt;Int32&gt;[,] together with the caller-supplied row
        /// and column counts.
        /// </summary>
        public void InitWithLongTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int32>[,]) || arrayValue.GetType() == typeof(System.Int32[,]))
            {
                ResetArray(EnumPBValueType.eLONG_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies the stored rows and cols and the array when the tag is eLONG_TYPE.
        /// </summary>
        public bool GetLongTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eLONG_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed UInt32 as eULONG_TYPE; an Int32 carrying the same bits has a different
        /// runtime type and is ignored.
        /// </summary>
        public void InitWithULong(object ulValue, bool bIsRef)
        {
            if (ulValue.GetType() == typeof(System.Nullable<System.UInt32>) || ulValue.GetType() == typeof(System.UInt32))
            {
                ResetValue(EnumPBValueType.eULONG_TYPE, bIsRef);
                m_objValue = ulValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored UInt32 value or array under eULONG_TYPE.
        /// </summary>
        public bool GetULong(ref object ulValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eULONG_TYPE == m_nPBType)
            {
                ulValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records UInt32[] or Nullable&lt;UInt32&gt;[] as a one-dimensional eULONG_TYPE array.
        /// </summary>
        public void InitWithULongOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.UInt32>[]) || arrayValue.GetType() == typeof(System.UInt32[]))
            {
                ResetArray(EnumPBValueType.eULONG_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eULONG_TYPE value; the caller checks IsArray to learn whether an array
        /// came back.
        /// </summary>
        public bool GetULongOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eULONG_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a UInt32[,] or Nullable&lt;UInt32&gt;[,] with the given row and column counts.
        /// </summary>
        public void InitWithULongTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.UInt32>[,]) || arrayValue.GetType() == typeof(System.UInt32[,]))
            {
                ResetArray(EnumPBValueType.eULONG_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns rows, cols and the array under eULONG_TYPE; on a tag mismatch nothing is
        /// written.
        /// </summary>
        public bool GetULongTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eULONG_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Int64 as eLONGLONG_TYPE. UInt64 is not accepted here, although GetPBType
        /// maps UInt64 to eLONGLONG_TYPE when a value comes in through SetValue.
        /// </summary>
        public void InitWithLongLong(object llValue, bool bIsRef)
        {
            if (llValue.GetType() == typeof(System.Nullable<System.Int64>) || llValue.GetType() == typeof(System.Int64))
            {
                ResetValue(EnumPBValueType.eLONGLONG_TYPE, bIsRef);
                m_objValue = llValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Under eLONGLONG_TYPE the stored object can be an Int64, or a UInt64 placed through
        /// SetValue; GetCSType tells which.
        /// </summary>
        public bool GetLongLong(ref object llValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eLONGLONG_TYPE == m_nPBType)
            {
                llValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records Int64[] or Nullable&lt;Int64&gt;[] as a one-dimensional eLONGLONG_TYPE array.
        /// </summary>
        public void InitWithLongLongOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int64>[]) || arrayValue.GetType() == typeof(System.Int64[]))
            {
                ResetArray(EnumPBValueType.eLONGLONG_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored object whenever the tag is eLONGLONG_TYPE.
        /// </summary>
        public bool GetLongLongOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eLONGLONG_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records an Int64[,] or Nullable&lt;Int64&gt;[,] with the caller's row and column counts.
        /// </summary>
        public void InitWithLongLongTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int64>[,]) || arrayValue.GetType() == typeof(System.Int64[,]))
            {
                ResetArray(EnumPBValueType.eLONGLONG_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array out under eLONGLONG_TYPE.
        /// </summary>
        public bool GetLongLongTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eLONGLONG_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        public void InitWithLongPtr(object lValue, bool bIsRef)
        {
            // On 32-bit architecture both long and pointer are 32 bits in size, while on 64-bit
            // architecture a pointer is 64 bits, so both 32-bit and 64-bit integers are accepted here.

            if (lValue.GetType() == typeof(System.Nullable<System.Int32>) || lValue.GetType() == typeof(System.Int32) ||
                lValue.GetType() == typeof(System.Nullable<System.Int64>) || lValue.GetType() == typeof(System.Int64))
            {
                // The eHANDLE_TYPE tag is set whichever width matched, and m_tCSType keeps the
                // actual width. GetPBType works from that CLR type, so it reports eLONG_TYPE or
                // eLONGLONG_TYPE rather than eHANDLE_TYPE.
                ResetValue(EnumPBValueType.eHANDLE_TYPE, bIsRef);
                m_objValue = lValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Among the initializers, only the LongPtr ones set eHANDLE_TYPE. SetValue never produces
        /// it, because GetPBType has no branch that returns it, so a value stored that way fails
        /// this check.
        /// </summary>
        public bool GetLongPtr(ref object lValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eHANDLE_TYPE == m_nPBType)
            {
                lValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts one-dimensional arrays of Int32, Int64 or their nullable forms as eHANDLE_TYPE.
        /// An Int32[] and an Int64[] both pass, so callers read GetCSType to learn the element
        /// width.
        /// </summary>
        public void InitWithLongPtrOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int32>[]) || arrayValue.GetType() == typeof(System.Int32[]) ||
                arrayValue.GetType() == typeof(System.Nullable<System.Int64>[]) || arrayValue.GetType() == typeof(System.Int64[]))
            {
                ResetArray(EnumPBValueType.eHANDLE_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored array, or a scalar, while the tag is eHANDLE_TYPE.
        /// </summary>
        public bool GetLongPtrOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eHANDLE_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts two-dimensional Int32 or Int64 arrays, plain or nullable, as eHANDLE_TYPE, with
        /// the given row and column counts.
        /// </summary>
        public void InitWithLongPtrTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Int32>[,]) || arrayValue.GetType() == typeof(System.Int32[,]) ||
                arrayValue.GetType() == typeof(System.Nullable<System.Int64>[,]) || arrayValue.GetType() == typeof(System.Int64[,]))
            {
                ResetArray(EnumPBValueType.eHANDLE_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies the stored rows and cols and returns the array while the tag is eHANDLE_TYPE.
        /// </summary>
        public bool GetLongPtrTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eHANDLE_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Byte as a scalar eBYTE_TYPE; an SByte has a different runtime type and
        /// does not match.
        /// </summary>
        public void InitWithByte(object bValue, bool bIsRef)
        {
            if (bValue.GetType() == typeof(System.Nullable<byte>) || bValue.GetType() == typeof(byte))
            {
                ResetValue(EnumPBValueType.eBYTE_TYPE, bIsRef);
                m_objValue = bValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Byte value or byte array under eBYTE_TYPE; a byte[] stored as a blob
        /// carries eBINARY_TYPE and fails here.
        /// </summary>
        public bool GetByte(ref object bValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBYTE_TYPE == m_nPBType)
            {
                bValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a byte[] as a one-dimensional eBYTE_TYPE array. The same byte[] passed to
        /// InitWithBlob becomes a scalar eBINARY_TYPE instead, so the initializer chosen decides
        /// which reading applies.
        /// </summary>
        public void InitWithByteOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<byte>[]) || arrayValue.GetType() == typeof(byte[]))
            {
                ResetArray(EnumPBValueType.eBYTE_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eBYTE_TYPE value, scalar or array.
        /// </summary>
        public bool GetByteOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBYTE_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a byte[,] or Nullable&lt;byte&gt;[,] with the caller's row and column counts;
        /// GetPBType also gives eBYTE_TYPE for it, because a rank-2 byte array is never treated as
        /// binary.
        /// </summary>
        public void InitWithByteTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<byte>[,]) || arrayValue.GetType() == typeof(byte[,]))
            {
                ResetArray(EnumPBValueType.eBYTE_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eBYTE_TYPE.
        /// </summary>
        public bool GetByteTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBYTE_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Boolean as eBOOL_TYPE; integers such as 0 or 1 are not converted and do
        /// not match.
        /// </summary>
        public void InitWithBoolean(object bValue, bool bIsRef)
        {
            if (bValue.GetType() == typeof(System.Nullable<System.Boolean>) || bValue.GetType() == typeof(System.Boolean))
            {
                ResetValue(EnumPBValueType.eBOOL_TYPE, bIsRef);
                m_objValue = bValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Boolean value or array under eBOOL_TYPE.
        /// </summary>
        public bool GetBoolean(ref object bValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBOOL_TYPE == m_nPBType)
            {
                bValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records Boolean[] or Nullable&lt;Boolean&gt;[] as a one-dimensional eBOOL_TYPE array.
        /// </summary>
        public void InitWithBooleanOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Boolean>[]) || arrayValue.GetType() == typeof(System.Boolean[]))
            {
                ResetArray(EnumPBValueType.eBOOL_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eBOOL_TYPE tag.
        /// </summary>
        public bool GetBooleanOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBOOL_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a Boolean[,] or Nullable&lt;Boolean&gt;[,] with the given row and column counts.
        /// </summary>
        public void InitWithBooleanTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Boolean>[,]) || arrayValue.GetType() == typeof(System.Boolean[,]))
            {
                ResetArray(EnumPBValueType.eBOOL_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eBOOL_TYPE.
        /// </summary>
        public bool GetBooleanTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBOOL_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Char as eCHAR_TYPE. A one-character string is a String, not a Char, and
        /// is ignored here.
        /// </summary>
        public void InitWithChar(object cValue, bool bIsRef)
        {
            if (cValue.GetType() == typeof(System.Nullable<System.Char>) || cValue.GetType() == typeof(System.Char))
            {
                ResetValue(EnumPBValueType.eCHAR_TYPE, bIsRef);
                m_objValue = cValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Char value or array under eCHAR_TYPE.
        /// </summary>
        public bool GetChar(ref object cValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eCHAR_TYPE == m_nPBType)
            {
                cValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records Char[] or Nullable&lt;Char&gt;[] as a one-dimensional eCHAR_TYPE array; a char[]
        /// is kept as an array and is not turned into a string.
        /// </summary>
        public void InitWithCharOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Char>[]) || arrayValue.GetType() == typeof(System.Char[]))
            {
                ResetArray(EnumPBValueType.eCHAR_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eCHAR_TYPE value.
        /// </summary>
        public bool GetCharOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eCHAR_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a Char[,] or Nullable&lt;Char&gt;[,] with the caller's counts.
        /// </summary>
        public void InitWithCharTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Char>[,]) || arrayValue.GetType() == typeof(System.Char[,]))
            {
                ResetArray(EnumPBValueType.eCHAR_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eCHAR_TYPE.
        /// </summary>
        public bool GetCharTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eCHAR_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts only an exact System.String. There is no nullable form, and a null string cannot
        /// be passed because GetType is called on it.
        /// </summary>
        public void InitWithString(object strValue, bool bIsRef)
        {
            if (strValue.GetType() == typeof(System.String))
            {
                ResetValue(EnumPBValueType.eSTRING_TYPE, bIsRef);
                m_objValue = strValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored string or string array under eSTRING_TYPE.
        /// </summary>
        public bool GetString(ref object strValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eSTRING_TYPE == m_nPBType)
            {
                strValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a String[] as a one-dimensional eSTRING_TYPE array; null elements inside the
        /// array are allowed, since only the array's own type is checked.
        /// </summary>
        public void InitWithStringOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.String[]))
            {
                ResetArray(EnumPBValueType.eSTRING_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eSTRING_TYPE tag.
        /// </summary>
        public bool GetStringOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eSTRING_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a String[,] with the given row and column counts.
        /// </summary>
        public void InitWithStringTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.String[,]))
            {
                ResetArray(EnumPBValueType.eSTRING_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eSTRING_TYPE.
        /// </summary>
        public bool GetStringTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eSTRING_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Single as eFLOAT_TYPE; a Double has a different runtime type and is
        /// ignored.
        /// </summary>
        public void InitWithReal(object fValue, bool bIsRef)
        {
            if (fValue.GetType() == typeof(System.Nullable<System.Single>) || fValue.GetType() == typeof(System.Single))
            {
                ResetValue(EnumPBValueType.eFLOAT_TYPE, bIsRef);
                m_objValue = fValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Single value or array under eFLOAT_TYPE.
        /// </summary>
        public bool GetReal(ref object fValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eFLOAT_TYPE == m_nPBType)
            {
                fValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records Single[] or Nullable&lt;Single&gt;[] as a one-dimensional eFLOAT_TYPE array.
        /// </summary>
        public void InitWithRealOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Single>[]) || arrayValue.GetType() == typeof(System.Single[]))
            {
                ResetArray(EnumPBValueType.eFLOAT_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eFLOAT_TYPE value.
        /// </summary>
        public bool GetRealOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eFLOAT_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a Single[,] or Nullable&lt;Single&gt;[,] with the caller's counts.
        /// </summary>
        public void InitWithRealTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Single>[,]) || arrayValue.GetType() == typeof(System.Single[,]))
            {
                ResetArray(EnumPBValueType.eFLOAT_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eFLOAT_TYPE.
        /// </summary>
        public bool GetRealTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eFLOAT_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Double as eDOUBLE_TYPE.
        /// </summary>
        public void InitWithDouble(object dValue, bool bIsRef)
        {
            if (dValue.GetType() == typeof(System.Nullable<System.Double>) || dValue.GetType() == typeof(System.Double))
            {
                ResetValue(EnumPBValueType.eDOUBLE_TYPE, bIsRef);
                m_objValue = dValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Double value or array under eDOUBLE_TYPE.
        /// </summary>
        public bool GetDouble(ref object dValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDOUBLE_TYPE == m_nPBType)
            {
                dValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records Double[] or Nullable&lt;Double&gt;[] as a one-dimensional eDOUBLE_TYPE array.
        /// </summary>
        public void InitWithDoubleOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Double>[]) || arrayValue.GetType() == typeof(System.Double[]))
            {
                ResetArray(EnumPBValueType.eDOUBLE_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eDOUBLE_TYPE tag.
        /// </summary>
        public bool GetDoubleOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDOUBLE_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a Double[,] or Nullable&lt;Double&gt;[,] with the given row and column counts.
        /// </summary>
        public void InitWithDoubleTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Double>[,]) || arrayValue.GetType() == typeof(System.Double[,]))
            {
                ResetArray(EnumPBValueType.eDOUBLE_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eDOUBLE_TYPE.
        /// </summary>
        public bool GetDoubleTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDOUBLE_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a boxed Decimal as eDEC_TYPE; no conversion from Double or integer types is
        /// attempted.
        /// </summary>
        public void InitWithDecimal(object dValue, bool bIsRef)
        {
            if (dValue.GetType() == typeof(System.Nullable<System.Decimal>) || dValue.GetType() == typeof(System.Decimal))
            {
                ResetValue(EnumPBValueType.eDEC_TYPE, bIsRef);
                m_objValue = dValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored Decimal value or array under eDEC_TYPE.
        /// </summary>
        public bool GetDecimal(ref object dValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDEC_TYPE == m_nPBType)
            {
                dValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records Decimal[] or Nullable&lt;Decimal&gt;[] as a one-dimensional eDEC_TYPE array.
        /// </summary>
        public void InitWithDecimalOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Decimal>[]) || arrayValue.GetType() == typeof(System.Decimal[]))
            {
                ResetArray(EnumPBValueType.eDEC_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eDEC_TYPE value.
        /// </summary>
        public bool GetDecimalOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDEC_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a Decimal[,] or Nullable&lt;Decimal&gt;[,] with the caller's counts.
        /// </summary>
        public void InitWithDecimalTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<System.Decimal>[,]) || arrayValue.GetType() == typeof(System.Decimal[,]))
            {
                ResetArray(EnumPBValueType.eDEC_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eDEC_TYPE.
        /// </summary>
        public bool GetDecimalTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDEC_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Takes a DateTime under eDATE_TYPE. InitWithTime and InitWithDateTime accept the same CLR
        /// type, so only the tag records whether a date, a time or both was meant. Once the value
        /// passes through SetValue or SetCSType, GetPBType turns all three into eDATETIME_TYPE.
        /// </summary>
        public void InitWithDate(object dtDate, bool bIsRef)
        {
            if (dtDate.GetType() == typeof(System.DateTime) || dtDate.GetType() == typeof(System.Nullable<System.DateTime>))
            {
                ResetValue(EnumPBValueType.eDATE_TYPE, bIsRef);
                m_objValue = dtDate;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored DateTime only under eDATE_TYPE; a DateTime stored by InitWithTime or
        /// InitWithDateTime fails here despite having the same CLR type.
        /// </summary>
        public bool GetDate(ref object dtDate)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDATE_TYPE == m_nPBType)
            {
                dtDate = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records DateTime[] or Nullable&lt;DateTime&gt;[] as a one-dimensional eDATE_TYPE array.
        /// </summary>
        public void InitWithDateOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.DateTime[]) || arrayValue.GetType() == typeof(System.Nullable<System.DateTime>[]))
            {
                ResetArray(EnumPBValueType.eDATE_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eDATE_TYPE tag.
        /// </summary>
        public bool GetDateOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDATE_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a DateTime[,] or Nullable&lt;DateTime&gt;[,] as eDATE_TYPE with the given
        /// counts.
        /// </summary>
        public void InitWithDateTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.DateTime[,]) || arrayValue.GetType() == typeof(System.Nullable<System.DateTime>[,]))
            {
                ResetArray(EnumPBValueType.eDATE_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eDATE_TYPE.
        /// </summary>
        public bool GetDateTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDATE_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Takes a DateTime under eTIME_TYPE. The whole DateTime, including its date part, is kept
        /// unchanged.
        /// </summary>
        public void InitWithTime(object dtTime, bool bIsRef)
        {
            if (dtTime.GetType() == typeof(System.DateTime) || dtTime.GetType() == typeof(System.Nullable<System.DateTime>))
            {
                ResetValue(EnumPBValueType.eTIME_TYPE, bIsRef);
                m_objValue = dtTime;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored value only under eTIME_TYPE.
        /// </summary>
        public bool GetTime(ref object dtTime)
        {
            bool bReturn = false;
            if (EnumPBValueType.eTIME_TYPE == m_nPBType)
            {
                dtTime = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records DateTime[] or Nullable&lt;DateTime&gt;[] as a one-dimensional eTIME_TYPE array.
        /// </summary>
        public void InitWithTimeOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.DateTime[]) || arrayValue.GetType() == typeof(System.Nullable<System.DateTime>[]))
            {
                ResetArray(EnumPBValueType.eTIME_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eTIME_TYPE tag.
        /// </summary>
        public bool GetTimeOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eTIME_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a DateTime[,] or Nullable&lt;DateTime&gt;[,] as eTIME_TYPE with the caller's
        /// counts.
        /// </summary>
        public void InitWithTimeTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.DateTime[,]) || arrayValue.GetType() == typeof(System.Nullable<System.DateTime>[,]))
            {
                ResetArray(EnumPBValueType.eTIME_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eTIME_TYPE.
        /// </summary>
        public bool GetTimeTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eTIME_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Takes a DateTime under eDATETIME_TYPE, the only one of the three date tags that
        /// GetPBType can also produce.
        /// </summary>
        public void InitWithDateTime(object dtDateTime, bool bIsRef)
        {
            if (dtDateTime.GetType() == typeof(System.DateTime) || dtDateTime.GetType() == typeof(System.Nullable<System.DateTime>))
            {
                ResetValue(EnumPBValueType.eDATETIME_TYPE, bIsRef);
                m_objValue = dtDateTime;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the stored value under eDATETIME_TYPE, which also covers DateTime values placed
        /// through SetValue.
        /// </summary>
        public bool GetDateTime(ref object dtDateTime)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDATETIME_TYPE == m_nPBType)
            {
                dtDateTime = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records DateTime[] or Nullable&lt;DateTime&gt;[] as a one-dimensional eDATETIME_TYPE
        /// array.
        /// </summary>
        public void InitWithDateTimeOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.DateTime[]) || arrayValue.GetType() == typeof(System.Nullable<System.DateTime>[]))
            {
                ResetArray(EnumPBValueType.eDATETIME_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Checks only the eDATETIME_TYPE tag.
        /// </summary>
        public bool GetDateTimeOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDATETIME_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Records a DateTime[,] or Nullable&lt;DateTime&gt;[,] as eDATETIME_TYPE with the given
        /// counts.
        /// </summary>
        public void InitWithDateTimeTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.DateTime[,]) || arrayValue.GetType() == typeof(System.Nullable<System.DateTime>[,]))
            {
                ResetArray(EnumPBValueType.eDATETIME_TYPE, bIsRef, EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY, lRows, lCols);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Copies rows, cols and the array under eDATETIME_TYPE.
        /// </summary>
        public bool GetDateTimeTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            bool bReturn = false;
            if (EnumPBValueType.eDATETIME_TYPE == m_nPBType)
            {
                lRows = GetArrayRows();
                lCols = GetArrayCols();
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Treats a whole byte[] as one binary value. ResetValue leaves m_bIsArray false, so
        /// GetPBTypeString reports plain blob without an array suffix, even though the CLR type is
        /// an array. GetPBType keeps eBINARY_TYPE here only because its byte branch checks the
        /// stored tag first.
        /// </summary>
        public void InitWithBlob(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<byte>[]) || arrayValue.GetType() == typeof(byte[]))
            {
                ResetValue(EnumPBValueType.eBINARY_TYPE, bIsRef);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Returns the byte buffer under eBINARY_TYPE; the same tag also covers a jagged byte[][]
        /// from the blob array initializer, so IsArray tells them apart.
        /// </summary>
        public bool GetBlob(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBINARY_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Accepts a jagged byte[][] or Nullable&lt;byte&gt;[][], where each inner array is one
        /// binary value, and records it as a one-dimensional eBINARY_TYPE array. For example, a
        /// byte[][] holding three buffers gives GetArrayCount 3 and the type string blob-ar1.
        /// </summary>
        public void InitWithBlobOneDimensionalArray(object arrayValue, bool bIsRef)
        {
            if (arrayValue.GetType() == typeof(System.Nullable<byte>[][]) || arrayValue.GetType() == typeof(byte[][]))
            {
                ResetArray(EnumPBValueType.eBINARY_TYPE, bIsRef, EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY, 0, 0);
                m_objValue = arrayValue;
                if (m_objValue != null)
                {
                    m_tCSType = m_objValue.GetType();
                }
            }
        }

        /// <summary>
        /// Succeeds for any eBINARY_TYPE value, whether a single buffer or a jagged array of
        /// buffers.
        /// </summary>
        public bool GetBlobOneDimensionalArray(ref object arrayValue)
        {
            bool bReturn = false;
            if (EnumPBValueType.eBINARY_TYPE == m_nPBType)
            {
                arrayValue = m_objValue;
                bReturn = true;
            }
            return bReturn;
        }

        public void InitWithBlobTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef)
        {
        }

        public bool GetBlobTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols)
        {
            return false;
        }

        #endregion

        #region GetAndSet

        /// <summary>
        /// Stores any object without the type checks of the InitWith methods. When the object is
        /// not null, SetCSType re-derives the CLR type, tag and array shape from it. A null object
        /// only clears the value, and the previous CLR type, tag and shape remain. The value is
        /// assigned before SetCSType runs because SetArrayDimensional reads m_objValue to measure a
        /// two-dimensional array.
        /// </summary>
        public void SetValue(object objValue)
        {
            m_objValue = objValue;
            if (m_objValue != null)
            {
                SetCSType(m_objValue.GetType());
            }
        }

        /// <summary>
        /// Returns the stored object whatever the tag, unlike the typed getters.
        /// </summary>
        public object GetValue()
        {
            return m_objValue;
        }

        /// <summary>
        /// Derives the tag from the CLR type, using the innermost element type with Nullable
        /// unwrapped, so int?[,] is judged as Int32. Enums are checked first and report eLONG_TYPE
        /// whatever their underlying type. After that, the simple type Name is compared, not the
        /// full name. Value types not listed, such as TimeSpan or SByte, fall through to eNO_TYPE,
        /// while classes and interfaces become eDotNetObject_TYPE. Only the Byte branch reads the
        /// stored m_nPBType.
        /// </summary>
        public EnumPBValueType GetPBType()
        {
            // A null element type means no CLR type has been recorded, which ends in eNO_TYPE.
            Type tElementType = GetElementType();
            if (null != tElementType)
            {
                if (tElementType.IsEnum)
                {
                    return EnumPBValueType.eLONG_TYPE;
                }

                string strName = tElementType.Name;
                // DateTime always maps to eDATETIME_TYPE here, so the date-only and time-only tags
                // set by InitWithDate and InitWithTime are not reproduced by this method.
                if (strName.Equals("DateTime"))
                {
                    return EnumPBValueType.eDATETIME_TYPE;
                }
                // Byte needs the container shape to choose between byte and blob. A byte[] after
                // InitWithBlob keeps eBINARY_TYPE from the stored tag. A byte[][] has the name
                // Byte[][] and rank 1, so it becomes eBINARY_TYPE. A byte[,], a plain byte[]
                // otherwise, and a lone byte give eBYTE_TYPE. Because SetCSType calls this method
                // before overwriting m_nPBType, a byte[] passed to SetValue after a blob
                // initialization stays eBINARY_TYPE.
                if (strName.Equals("Byte"))
                {
                    if (m_tCSType.IsArray == true)
                    {
                        if (m_nPBType == EnumPBValueType.eBINARY_TYPE)
                            return m_nPBType;
                        // The outer array must have rank 1, so a jagged byte array whose outer
                        // level is two-dimensional falls through to eBYTE_TYPE.
                        if (IsArrayArray() && m_tCSType.GetArrayRank() == 1)
                            return EnumPBValueType.eBINARY_TYPE;

                        return EnumPBValueType.eBYTE_TYPE;
                    }
                    else
                    {
                        return EnumPBValueType.eBYTE_TYPE;
                    }
                }
                if (strName.Equals("Char"))
                {
                    return EnumPBValueType.eCHAR_TYPE;
                }
                if (strName.Equals("Int16"))
                {
                    return EnumPBValueType.eINT_TYPE;
                }
                if (strName.Equals("UInt16"))
                {
                    return EnumPBValueType.eUINT_TYPE;
                }
                // The LONG tag stands for the 32-bit Int32 here, matching InitWithLong.
                if (strName.Equals("Int32"))
                {
                    return EnumPBValueType.eLONG_TYPE;
                }
                if (strName.Equals("UInt32"))
                {
                    return EnumPBValueType.eULONG_TYPE;
                }
                if (strName.Equals("Int64"))
                {
                    return EnumPBValueType.eLONGLONG_TYPE;
                }
                // UInt64 shares eLONGLONG_TYPE with Int64, so the tag alone cannot tell signed
                // from unsigned; GetCSType keeps the difference.
                if (strName.Equals("UInt64"))
                {
                    return EnumPBValueType.eLONGLONG_TYPE;
                }
                if (strName.Equals("Single"))
                {
                    return EnumPBValueType.eFLOAT_TYPE;
                }
                if (strName.Equals("Double"))
                {
                    return EnumPBValueType.eDOUBLE_TYPE;
                }
                if (strName.Equals("Decimal"))
                {
                    return EnumPBValueType.eDEC_TYPE;
                }
                if (strName.Equals("String"))
                {
                    return EnumPBValueType.eSTRING_TYPE;
                }
                if (strName.Equals("Boolean"))
                {
                    return EnumPBValueType.eBOOL_TYPE;
                }
                // Reached only by types not matched above. String is a class but is handled
                // earlier, so this catches other reference types and interfaces, including arrays
                // of them through the element type; an object[] becomes eDotNetObject_TYPE.
                if (tElementType.IsClass || tElementType.IsInterface)
                {
                    return EnumPBValueType.eDotNetObject_TYPE;
                }
            }

            return EnumPBValueType.eNO_TYPE;
        }

        /// <summary>
        /// Overwrites the tag directly without touching the CLR type or shape. The next SetCSType
        /// or SetValue recomputes it, keeping only an eBINARY_TYPE tag on byte arrays.
        /// </summary>
        public void SetPBType(EnumPBValueType eType)
        {
            m_nPBType = eType;
        }

        /// <summary>
        /// Builds the type name from GetPBType, not from the stored tag. When the array flag is
        /// set, it appends -ar1 for a one-dimensional array and -ar2 otherwise. For example, an
        /// int[] stored through SetValue yields long-ar1, a short[,] yields int-ar2, and a lone
        /// string yields string.
        /// </summary>
        public void GetPBTypeString(ref string strType)
        {
            switch (GetPBType())
            {
                case EnumPBValueType.eINT_TYPE:
                    strType = "int"; break;
                case EnumPBValueType.eUINT_TYPE:
                    strType = "uint"; break;
                case EnumPBValueType.eLONG_TYPE:
                    strType = "long"; break;
                case EnumPBValueType.eULONG_TYPE:
                    strType = "ulong"; break;
                case EnumPBValueType.eLONGLONG_TYPE:
                    strType = "longlong"; break;
                case EnumPBValueType.eHANDLE_TYPE:
                    strType = "longptr"; break;
                case EnumPBValueType.eBYTE_TYPE:
                    strType = "byte"; break;
                case EnumPBValueType.eBOOL_TYPE:
                    strType = "boolean"; break;
                case EnumPBValueType.eCHAR_TYPE:
                    strType = "char"; break;
                case EnumPBValueType.eSTRING_TYPE:
                    strType = "string"; break;
                case EnumPBValueType.eFLOAT_TYPE:
                    strType = "real"; break;
                case EnumPBValueType.eDOUBLE_TYPE:
                    strType = "double"; break;
                case EnumPBValueType.eDEC_TYPE:
                    strType = "decimal"; break;
                case EnumPBValueType.eDATE_TYPE:
                    strType = "datetime"; break;
                case EnumPBValueType.eTIME_TYPE:
                    strType = "datetime"; break;
                case EnumPBValueType.eDATETIME_TYPE:
                    strType = "datetime"; break;
                case EnumPBValueType.eBINARY_TYPE:
                    strType = "blob"; break;
                case EnumPBValueType.eDotNetObject_TYPE:
                    strType = "DotNetObject"; break;
                default:
                    strType = "none"; break;
            }

            // The suffix depends on m_bIsArray, not on the CLR type, so a blob stored by
            // InitWithBlob stays plain blob. Any shape other than one-dimensional, including the
            // enum's zero value, takes -ar2.
            if (m_bIsArray)
            {
                if (m_nArrayDimensional == EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY)
                {
                    strType += "-ar1";
                }
                else
                {
                    strType += "-ar2";
                }
            }
        }

        /// <summary>
        /// Reports the flag from the last InitWith call or SetRef; SetValue and SetCSType leave it
        /// unchanged.
        /// </summary>
        public bool IsRef()
        {
            return m_bIsRef;
        }
        public void SetRef(bool bIsRef)
        {
            m_bIsRef = bIsRef;
        }

        /// <summary>
        /// True only when no object is stored; the tag, CLR type and shape can still describe a
        /// type, for example after SetNull.
        /// </summary>
        public bool IsNull()
        {
            return null == m_objValue ? true : false;
        }

        /// <summary>
        /// Clears only the object. The tag, CLR type, ref flag and shape are kept, so the slot
        /// still describes its type.
        /// </summary>
        public void SetNull()
        {
            m_objValue = null;
        }

        /// <summary>
        /// Records the CLR type, then recomputes the tag and array shape from it. GetPBType still
        /// sees the previous tag when it runs, which lets an eBINARY_TYPE byte array keep its tag.
        /// Called with null, GetPBType gives eNO_TYPE and SetArrayDimensional returns at once,
        /// leaving the array flag and shape as they were.
        /// </summary>
        public void SetCSType(Type tType)
        {
            m_tCSType = tType;

            m_nPBType = GetPBType();
            SetArrayDimensional();
        }

        /// <summary>
        /// Returns the exact runtime type last recorded, such as Int16[] rather than its element
        /// type; for a non-null nullable scalar this is the underlying type.
        /// </summary>
        public Type GetCSType()
        {
            return m_tCSType;
        }

        /// <summary>
        /// Set by ResetArray, cleared by ResetValue, and recomputed from the CLR type by SetCSType;
        /// a blob byte[] from InitWithBlob reports false.
        /// </summary>
        public bool IsArray()
        {
            return m_bIsArray;
        }

        /// <summary>
        /// Changes only the flag; the shape, rows and cols stay. GetPBTypeString reads this flag to
        /// choose the suffix.
        /// </summary>
        public void SetArray(bool bArray)
        {
            m_bIsArray = bArray;
        }

        /// <summary>
        /// Counts every element of the stored array, so a 3 by 4 two-dimensional array gives 12,
        /// not 3, and a jagged byte[][] counts only outer entries. Returns 0 for a null or
        /// non-array value. It looks at the object, not at m_bIsArray, so a 16-byte blob gives 16.
        /// </summary>
        public int GetArrayCount()
        {
            int nCount = 0;

            if (m_objValue != null && m_objValue.GetType().IsArray)
            {
                nCount = ((Array)m_objValue).Length;
            }

            return nCount;
        }

        /// <summary>
        /// Returns the shape last set by ResetArray, ResetValue or SetArrayDimensional; it matters
        /// only while IsArray is true.
        /// </summary>
        public EnumArrayDimensional GetArrayDimensional()
        {
            return m_nArrayDimensional;
        }

        /// <summary>
        /// Sets only the shape value; rows, cols and the array flag are not adjusted to match.
        /// </summary>
        public void SetArrayDimensional(EnumArrayDimensional eDimensional)
        {
            m_nArrayDimensional = eDimensional;
        }

        /// <summary>
        /// True only for eONE_DIMENSIONAL_ARRAY; a scalar holds the enum's zero value from
        /// ResetValue.
        /// </summary>
        public bool IsOneDimensionalArray()
        {
            if (m_nArrayDimensional == EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True only for eTWO_DIMENSIONAL_ARRAY, the one shape for which rows and cols carry
        /// counts.
        /// </summary>
        public bool IsTwoDimensionalArray()
        {
            if (m_nArrayDimensional == EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY)
                return true;
            else
                return false;
        }

        /// <summary>
        /// For a two-dimensional array, this is the first dimension's count. The scalar and
        /// one-dimensional initializers store 0.
        /// </summary>
        public uint GetArrayRows()
        {
            return m_lRows;
        }

        /// <summary>
        /// For a two-dimensional array, this is the second dimension's count, taken from the
        /// InitWith argument or from GetLength(1).
        /// </summary>
        public uint GetArrayCols()
        {
            return m_lCols;
        }

        /// <summary>
        /// Detects a jagged array by looking for [][] or [][,] in the CLR type's simple name, for
        /// example Byte[][] for byte[][]. m_tCSType must be set, since its Name is read directly;
        /// GetPBType calls this only after finding an element type, which requires it.
        /// </summary>
        public bool IsArrayArray()
        {
            string strName = m_tCSType.Name;
            if (strName.IndexOf("[][]", 0) >= 0 || strName.IndexOf("[][,]", 0) >= 0)
                return true;
            else
                return false;
        }
        #endregion

        #region Internal Data

        /// <summary>
        /// The type tag set by the InitWith methods, SetPBType or SetCSType. The typed getters
        /// compare against it, and GetPBType reads it only for byte arrays.
        /// </summary>
        private EnumPBValueType m_nPBType;
        /// <summary>
        /// By-reference flag; this class only stores and reports it.
        /// </summary>
        private bool m_bIsRef;
        /// <summary>
        /// Whether the value is treated as an array. It can differ from the CLR type, as with a
        /// blob byte[], where it stays false.
        /// </summary>
        private bool m_bIsArray;
        /// <summary>
        /// One- or two-dimensional shape, meaningful only while m_bIsArray is true; ResetValue sets
        /// it to the enum's zero value.
        /// </summary>
        private EnumArrayDimensional m_nArrayDimensional;
        /// <summary>
        /// Row count of a two-dimensional array, taken from the caller in the InitWith methods or
        /// from GetLength(0) in SetArrayDimensional.
        /// </summary>
        private uint m_lRows;
        /// <summary>
        /// Column count, paired with m_lRows and set in the same places.
        /// </summary>
        private uint m_lCols;
        /// <summary>
        /// The boxed value or array itself, held by reference; the getters return this same
        /// reference.
        /// </summary>
        private object m_objValue;
        /// <summary>
        /// The exact runtime type of the value as last recorded; SetNull and SetValue(null) do not
        /// clear it.
        /// </summary>
        private Type m_tCSType;

        #endregion

        #region Helper Method
        /// <summary>
        /// Prepares state for a scalar: sets the tag and ref flag, clears the array flag, rows and
        /// cols, and sets the shape to the enum's zero value. It does not touch m_objValue or
        /// m_tCSType, which the caller assigns afterwards.
        /// </summary>
        private void ResetValue(EnumPBValueType nDataType, bool bIsRef)
        {
            m_nPBType = nDataType;
            m_bIsRef = bIsRef;
            m_nArrayDimensional = (EnumArrayDimensional)0;
            m_lRows = 0;
            m_lCols = 0;
            m_bIsArray = false;
        }

        /// <summary>
        /// Prepares state for an array with the given tag, ref flag and shape. Rows and cols are
        /// stored without checks, and callers pass 0 and 0 for one-dimensional arrays.
        /// </summary>
        private void ResetArray(EnumPBValueType nDataType, bool bIsRef, EnumArrayDimensional nArrayDimensional, uint lRows, uint lCols)
        {
            m_nPBType = nDataType;
            m_bIsRef = bIsRef;
            m_nArrayDimensional = nArrayDimensional;
            m_lRows = lRows;
            m_lCols = lCols;
            m_bIsArray = true;
        }

        /// <summary>
        /// Peels every element level, including arrays and also pointers and by-ref types, since
        /// HasElementType covers them, then unwraps one Nullable. For example,
        /// Nullable&lt;Int32&gt;[,] becomes Nullable&lt;Int32&gt; and then Int32, and byte[][]
        /// becomes Byte. Returns null when no CLR type is recorded.
        /// </summary>
        private Type GetElementType()
        {
            Type tcsType = m_tCSType;
            if (null != tcsType)
            {
                while (tcsType.HasElementType)
                {
                    tcsType = tcsType.GetElementType();
                }

                // Nullable is recognized by its generic name Nullable`1 after the element levels
                // are stripped. Other generic types, such as List`1, are left as they are and
                // later count as classes.
                if (tcsType.IsGenericType == true &&
                    tcsType.Name.IndexOf("Nullable`1") >= 0)
                {
                    tcsType = tcsType.GetGenericArguments()[0];
                }
            }

            return tcsType;
        }

        /// <summary>
        /// Derives the array flag and shape from m_tCSType and measures rows and cols from
        /// m_objValue when the rank is 2. A non-array type clears only the flag. For rank 1, rows
        /// and cols are not reset. A rank above 2 sets the flag but leaves the shape as it was.
        /// </summary>
        private void SetArrayDimensional()
        {
            if (null == m_tCSType)
            {
                return;
            }
            Type tcsType = m_tCSType;

            m_bIsArray = tcsType.IsArray;

            if (tcsType.IsArray == true)
            {
                if (1 == tcsType.GetArrayRank())
                {
                    m_nArrayDimensional = EnumArrayDimensional.eONE_DIMENSIONAL_ARRAY;
                }
                else if (2 == tcsType.GetArrayRank())
                {
                    m_nArrayDimensional = EnumArrayDimensional.eTWO_DIMENSIONAL_ARRAY;
                    // Reads the stored object, so the value must already be assigned. When it is
                    // null, for example when SetCSType is called before any value is stored, the
                    // previous rows and cols are kept. An Int32[2,5] gives rows 2 and cols 5.
                    Array array = (Array)m_objValue;
                    if (array != null)
                    {
                        // GetLength returns a non-negative int for an existing array, so the cast
                        // to uint keeps the count unchanged.
                        m_lRows = (uint)array.GetLength(0);
                        m_lCols = (uint)array.GetLength(1);
                    }
                }
            }
        }
        #endregion
    }
}
