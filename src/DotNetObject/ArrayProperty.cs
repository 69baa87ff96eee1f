/*
 * Reads and writes single elements of one- or two-dimensional array properties on a wrapped object
 * through reflection. The constructor caches the object's public properties. Each public get or
 * set method turns 1-based indices into 0-based ones and hands them to a private pipeline that
 * finds the property by case-insensitive name, checks for a public accessor, reads the current
 * array out of the property, and then reads or writes one slot in it. Element access is dispatched
 * on the array's exact runtime type, covering integer types, float, double, decimal, char, bool,
 * DateTime, their nullable forms and string. Results come back as integer codes (1 for success, a
 * negative value for each failure step), while element values travel in and out wrapped in
 * ICSValue.
 */
using System;
using System.Reflection;
using DotNetCoreInvoker.Argument;

namespace DotNetCoreInvoker.DotNetObject
{
    /// <summary>
    /// One instance is bound to a single target object for its lifetime. The object and its
    /// property list are fixed at construction and never refreshed, so every lookup runs against
    /// that snapshot.
    /// </summary>
    public class ArrayProperty
    {
        /// <summary>
        /// A null object leaves both fields null, which makes every later get or set return -5
        /// instead of throwing.
        /// </summary>
        public ArrayProperty(Object objClass)
        {
            m_clsClass = objClass;
            if (m_clsClass != null)
            {
                Type clsType = m_clsClass.GetType();
                // GetProperties() with no binding flags returns public instance and static
                // properties only, so a non-public property can never be found by name and yields
                // -11.
                m_allProperties = clsType.GetProperties();
            }
        }

        /// <summary>
        /// The class holds no resources to free. This method does nothing, and the instance stays
        /// usable after the call.
        /// </summary>
        public void Release()
        {
        }

        /// <summary>
        /// Public indices are 1-based: nIndex 1 addresses element 0, and nIndex N addresses the
        /// last element of an N-element array. A value of 0 or below, or above the length, becomes
        /// an out-of-range index that Array.SetValue rejects with an exception rather than a return
        /// code.
        /// </summary>
        public int SetOneDimensionalArrayProperty(String strPropertyName, int nIndex, ICSValue csValue)
        {
            // For example, nIndex = 3 yields arrIndex { 2 }; the single-entry array is what routes
            // SetArrayElement to its one-dimensional branch.
            int[] arrIndex = { nIndex - 1 };
            return SetArrayProperty(strPropertyName, arrIndex, csValue);
        }

        /// <summary>
        /// Uses the same 1-based convention as the setter. On codes -5, -11, -18 and -12,
        /// csReturnValue is left as the caller passed it; on success it is replaced with a new
        /// wrapper, and on -13 it is set to null.
        /// </summary>
        public int GetOneDimensionalArrayProperty(String strPropertyName, int nIndex, ref ICSValue csReturnValue)
        {
            // An out-of-range index surfaces as IndexOutOfRangeException from the typed array
            // indexer in the element readers, not as a negative code.
            int[] arrIndex = { nIndex - 1 };
            return GetArrayProperty(strPropertyName, arrIndex, ref csReturnValue);
        }

        /// <summary>
        /// Both indices are 1-based and address the row and column of a rectangular [,] array. A
        /// jagged array such as int[][] matches no supported type, so this returns -13.
        /// </summary>
        public int SetTwoDimensionalArrayProperty(String strPropertyName, int nFirstIndex, int nSecondIndex, ICSValue csValue)
        {
            // Example: (2, 3) becomes { 1, 2 }, the second row and third column. The two-entry
            // array selects the two-dimensional branch.
            int[] arrIndex = { nFirstIndex - 1, nSecondIndex - 1 };
            return SetArrayProperty(strPropertyName, arrIndex, csValue);
        }

        /// <summary>
        /// An unsupported array type, including a jagged one, matches no reader branch. The wrapper
        /// then comes back without an element value, and the return code is still 1, because the
        /// reader never returns null.
        /// </summary>
        public int GetTwoDimensionalArrayProperty(String strPropertyName, int nFirstIndex, int nSecondIndex, ref ICSValue csReturnValue)
        {
            int[] arrIndex = { nFirstIndex - 1, nSecondIndex - 1 };
            return GetArrayProperty(strPropertyName, arrIndex, ref csReturnValue);
        }

        /// <summary>
        /// Walks the failure checks in a fixed order and returns the first matching code: -5 no
        /// target, -11 unknown property, -18 no public setter, -12 property holds null, -13 null
        /// value or no matching array type, 1 success. The new element is written into the array
        /// instance the getter returns, and the property setter is never invoked. The write
        /// therefore reaches the object only when the getter hands out its own array rather than a
        /// copy.
        /// </summary>
        private int SetArrayProperty(String strPropertyName, int[] arrIndex, ICSValue csValue)
        {
            // m_allProperties is null only when the target was null, because GetProperties returns
            // an array, possibly empty, for any type.
            if ((null == m_clsClass) || (null == m_allProperties))
            {
                return -5;
            }

            // 1. Find property info.
            PropertyInfo propInfo = FindPropertyInfo(strPropertyName);
            // The lookup is case-insensitive, so the name "values" finds a property declared as
            // Values.
            if (null == propInfo)
            {
                return -11;
            }

            // 2. Check whether if can set.
            MethodInfo setInfo = propInfo.GetSetMethod();
            // GetSetMethod() with no argument returns only a public accessor. A get-only property
            // and one with a private setter therefore both give -18, even though the write below
            // goes through the getter's array.
            if (null == setInfo || !setInfo.IsPublic)
            {
                return -18;
            }

            // 3. Get the array object.
            object objArray = propInfo.GetValue(m_clsClass, BindingFlags.SetProperty, null, null, null);
            // Nothing here allocates an array, so the target must already hold one in this
            // property before any element can be written.
            if (null == objArray)
            {
                return -12;
            }

            // 4. Copy the passed in array to array in wrapper class.
            if (null == csValue)
            {
                // A missing wrapper and a failed element write share the code -13, so a caller
                // cannot tell them apart by the return value.
                return -13;
            }
            // The unwrapped value goes to Array.SetValue. A value the element type cannot accept
            // raises InvalidCastException from SetValue, which propagates to the caller instead of
            // becoming -13.
            if (false == SetArrayElement(objArray, arrIndex, csValue.GetValue()))
            {
                return -13;
            }

            // 1 is the only success code; every failure returned by this class is negative.
            return 1;
        }

        /// <summary>
        /// Uses the same check order and codes as SetArrayProperty, except that it requires a
        /// public getter. On success, csReturnValue receives a new wrapper built from the chosen
        /// element.
        /// </summary>
        private int GetArrayProperty(String strPropertyName, int[] arrIndex, ref ICSValue csReturnValue)
        {
            if ((null == m_clsClass) || (null == m_allProperties))
            {
                return -5;
            }

            // 1. Find property info.
            PropertyInfo propInfo = FindPropertyInfo(strPropertyName);
            if (null == propInfo)
            {
                return -11;
            }

            // 2. Check whether if can get.
            MethodInfo getInfo = propInfo.GetGetMethod();
            // A property with a public setter but no public getter returns -18 here, since
            // GetGetMethod() without arguments ignores non-public accessors.
            if (null == getInfo || !getInfo.IsPublic)
            {
                return -18;
            }

            // 3. Get the array object.
            object objArray = propInfo.GetValue(m_clsClass, null);
            // GetValue with a null index array reads an ordinary, non-indexed property. For a
            // static property the target argument is ignored.
            if (null == objArray)
            {
                return -12;
            }

            // 4. Get the value.
            csReturnValue = GetArrayElement(objArray, arrIndex);
            // The element readers always return a wrapper, so null (and -13) occurs only when the
            // index count is neither 1 nor 2, which the public methods never produce.
            if (null == csReturnValue)
            {
                return -13;
            }

            return 1;
        }

        /// <summary>
        /// Dispatches on the number of indices, not on the array's actual rank. A mismatch, such as
        /// one index against a [,] array, falls into a type list that cannot match, so it yields
        /// false rather than an exception.
        /// </summary>
        private bool SetArrayElement(object objArray, int[] arrIndex, object objValue)
        {
            bool bResultOK = false;

            switch (arrIndex.Length)
            {
                case 1:
                    bResultOK = SetOneDimensionalArrayElement(objArray, arrIndex[0], objValue);
                    break;

                case 2:
                    bResultOK = SetTwoDimensionalArrayElement(objArray, arrIndex[0], arrIndex[1], objValue);
                    break;

                // Any other index count reports failure without touching the array.
                default:
                    break;
            }

            return bResultOK;
        }

        /// <summary>
        /// Compares the exact runtime array type against a fixed list. Element types outside it,
        /// such as object[], enum arrays or arrays of user types, leave the array untouched and
        /// return false, which the caller turns into -13.
        /// </summary>
        private bool SetOneDimensionalArrayElement(object objArray, int iIndex, object objValue)
        {
            bool bResultOK = false;

            // The concrete type of the instance is used, which can differ from the property's
            // declared type. The declared type is never consulted.
            Type cSType = objArray.GetType();
            if (cSType == typeof(Byte[]))
            {
                Byte[] valueArray = (Byte[])objArray;
                // Array.SetValue performs the bounds check and the value conversion. The same
                // pattern repeats in every branch below, so adding a supported type means adding
                // one more exact-type branch.
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Char[]))
            {
                Char[] valueArray = (Char[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int16[]))
            {
                Int16[] valueArray = (Int16[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt16[]))
            {
                UInt16[] valueArray = (UInt16[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int32[]))
            {
                Int32[] valueArray = (Int32[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt32[]))
            {
                UInt32[] valueArray = (UInt32[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int64[]))
            {
                Int64[] valueArray = (Int64[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt64[]))
            {
                UInt64[] valueArray = (UInt64[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(float[]))
            {
                float[] valueArray = (float[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Double[]))
            {
                Double[] valueArray = (Double[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(decimal[]))
            {
                decimal[] valueArray = (decimal[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(String[]))
            {
                String[] valueArray = (String[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Boolean[]))
            {
                Boolean[] valueArray = (Boolean[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(DateTime[]))
            {
                DateTime[] valueArray = (DateTime[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Byte?[]))
            {
                Byte?[] valueArray = (Byte?[])objArray;
                // For nullable element arrays, a null objValue stores null in the slot.
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Char?[]))
            {
                Char?[] valueArray = (Char?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int16?[]))
            {
                Int16?[] valueArray = (Int16?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt16?[]))
            {
                UInt16?[] valueArray = (UInt16?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int32?[]))
            {
                Int32?[] valueArray = (Int32?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt32?[]))
            {
                UInt32?[] valueArray = (UInt32?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int64?[]))
            {
                Int64?[] valueArray = (Int64?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt64?[]))
            {
                UInt64?[] valueArray = (UInt64?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(float?[]))
            {
                float?[] valueArray = (float?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Double?[]))
            {
                Double?[] valueArray = (Double?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(decimal?[]))
            {
                decimal?[] valueArray = (decimal?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Boolean?[]))
            {
                Boolean?[] valueArray = (Boolean?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(DateTime?[]))
            {
                DateTime?[] valueArray = (DateTime?[])objArray;
                valueArray.SetValue(objValue, iIndex);
                bResultOK = true;
            }

            // false here means no branch matched, and SetArrayProperty maps that to -13.
            return bResultOK;
        }

        /// <summary>
        /// Uses the same exact-type list as the one-dimensional setter, but for rectangular [,]
        /// arrays. The first index selects the row and the second the column, both zero-based by
        /// this point.
        /// </summary>
        private bool SetTwoDimensionalArrayElement(object objArray, int iFirstIndex, int iSecondIndex, object objValue)
        {
            bool bResultOK = false;

            Type cSType = objArray.GetType();
            if (cSType == typeof(Byte[,]))
            {
                Byte[,] valueArray = (Byte[,])objArray;
                // An index past either dimension's bound raises IndexOutOfRangeException from
                // SetValue. For a 3×4 array, valid pairs run from (0,0) to (2,3).
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Char[,]))
            {
                Char[,] valueArray = (Char[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int16[,]))
            {
                Int16[,] valueArray = (Int16[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt16[,]))
            {
                UInt16[,] valueArray = (UInt16[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int32[,]))
            {
                Int32[,] valueArray = (Int32[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt32[,]))
            {
                UInt32[,] valueArray = (UInt32[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int64[,]))
            {
                Int64[,] valueArray = (Int64[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt64[,]))
            {
                UInt64[,] valueArray = (UInt64[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(float[,]))
            {
                float[,] valueArray = (float[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Double[,]))
            {
                Double[,] valueArray = (Double[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(decimal[,]))
            {
                decimal[,] valueArray = (decimal[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(String[,]))
            {
                String[,] valueArray = (String[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Boolean[,]))
            {
                Boolean[,] valueArray = (Boolean[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(DateTime[,]))
            {
                DateTime[,] valueArray = (DateTime[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Byte?[,]))
            {
                Byte?[,] valueArray = (Byte?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Char?[,]))
            {
                Char?[,] valueArray = (Char?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int16?[,]))
            {
                Int16?[,] valueArray = (Int16?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt16?[,]))
            {
                UInt16?[,] valueArray = (UInt16?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int32?[,]))
            {
                Int32?[,] valueArray = (Int32?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt32?[,]))
            {
                UInt32?[,] valueArray = (UInt32?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Int64?[,]))
            {
                Int64?[,] valueArray = (Int64?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(UInt64?[,]))
            {
                UInt64?[,] valueArray = (UInt64?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(float?[,]))
            {
                float?[,] valueArray = (float?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Double?[,]))
            {
                Double?[,] valueArray = (Double?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(decimal?[,]))
            {
                decimal?[,] valueArray = (decimal?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(Boolean?[,]))
            {
                Boolean?[,] valueArray = (Boolean?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }
            else if (cSType == typeof(DateTime?[,]))
            {
                DateTime?[,] valueArray = (DateTime?[,])objArray;
                valueArray.SetValue(objValue, iFirstIndex, iSecondIndex);
                bResultOK = true;
            }

            // false means the array is not one of the listed [,] types, and the caller reports
            // -13.
            return bResultOK;
        }

        /// <summary>
        /// Mirrors SetArrayElement: one index reads a [] array, two indices read a [,] array, and
        /// any other count returns null.
        /// </summary>
        private ICSValue GetArrayElement(object objArray, int[] pIndex)
        {
            ICSValue csValue = null;

            switch (pIndex.Length)
            {
                case 1:
                    csValue = GetOneDimensionalArrayElement(objArray, pIndex[0]);
                    break;
                case 2:
                    csValue = GetTwoDimensionalArrayElement(objArray, pIndex[0], pIndex[1]);
                    break;
                default:
                    break;
            }

            return csValue;
        }

        /// <summary>
        /// Reads the element by exact array type and wraps it. Nullable arrays are tested before
        /// plain ones, but since each test is exact equality, that order never changes which branch
        /// runs.
        /// </summary>
        private ICSValue GetOneDimensionalArrayElement(object objArray, int iIndex)
        {
            Type cSType = objArray.GetType();
            // A new wrapper is created on every call, so a returned object is never shared with an
            // earlier result.
            ICSValue csValue = new CSValue();
            if (cSType == typeof(Byte?[]))
            {
                Byte?[] valueArray = (Byte?[])objArray;
                // An out-of-range index throws IndexOutOfRangeException from the indexer before
                // the wrapper is filled.
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Char?[]))
            {
                Char?[] valueArray = (Char?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Int16?[]))
            {
                Int16?[] valueArray = (Int16?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(UInt16?[]))
            {
                UInt16?[] valueArray = (UInt16?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Int32?[]))
            {
                Int32?[] valueArray = (Int32?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(UInt32?[]))
            {
                UInt32?[] valueArray = (UInt32?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Int64?[]))
            {
                Int64?[] valueArray = (Int64?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(UInt64?[]))
            {
                UInt64?[] valueArray = (UInt64?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(float?[]))
            {
                float?[] valueArray = (float?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Double?[]))
            {
                Double?[] valueArray = (Double?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(decimal?[]))
            {
                decimal?[] valueArray = (decimal?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(String[]))
            {
                String[] valueArray = (String[])objArray;
                // A null string element reaches the wrapper as null and is then tagged by the type
                // fallback below.
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Boolean?[]))
            {
                Boolean?[] valueArray = (Boolean?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(DateTime?[]))
            {
                DateTime?[] valueArray = (DateTime?[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Byte[]))
            {
                Byte[] valueArray = (Byte[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Char[]))
            {
                Char[] valueArray = (Char[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Int16[]))
            {
                Int16[] valueArray = (Int16[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(UInt16[]))
            {
                UInt16[] valueArray = (UInt16[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Int32[]))
            {
                Int32[] valueArray = (Int32[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(UInt32[]))
            {
                UInt32[] valueArray = (UInt32[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Int64[]))
            {
                Int64[] valueArray = (Int64[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(UInt64[]))
            {
                UInt64[] valueArray = (UInt64[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(float[]))
            {
                float[] valueArray = (float[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Double[]))
            {
                Double[] valueArray = (Double[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(decimal[]))
            {
                decimal[] valueArray = (decimal[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(Boolean[]))
            {
                Boolean[] valueArray = (Boolean[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }
            else if (cSType == typeof(DateTime[]))
            {
                DateTime[] valueArray = (DateTime[])objArray;
                csValue.SetValue(valueArray[iIndex]);
            }

            // A null element carries no runtime type, so the wrapper is tagged with the array's
            // element type instead. If an unfilled wrapper also reports null, this tags results
            // for unsupported array types too.
            if (csValue.IsNull())
            {
                cSType = objArray.GetType();
                // Strips every array level. For int?[], one step gives Nullable<int>, which has no
                // element type, so the loop stops there; for string[] it stops at String.
                while (cSType.HasElementType)
                {
                    cSType = cSType.GetElementType();
                }
                csValue.SetCSType(cSType);
            }

            return csValue;
        }

        /// <summary>
        /// Two-dimensional counterpart of GetOneDimensionalArrayElement, with the same type list,
        /// branch order and null fallback. The indices are the zero-based row and column.
        /// </summary>
        private ICSValue GetTwoDimensionalArrayElement(object objArray, int iFirstIndex, int iSecondIndex)
        {
            Type cSType = objArray.GetType();
            ICSValue csValue = new CSValue();
            if (cSType == typeof(Byte?[,]))
            {
                Byte?[,] valueArray = (Byte?[,])objArray;
                // For a 2×5 int?[,] array, indices (1,4) read the last element, while (2,0) throws
                // IndexOutOfRangeException.
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Char?[,]))
            {
                Char?[,] valueArray = (Char?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Int16?[,]))
            {
                Int16?[,] valueArray = (Int16?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(UInt16?[,]))
            {
                UInt16?[,] valueArray = (UInt16?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Int32?[,]))
            {
                Int32?[,] valueArray = (Int32?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(UInt32?[,]))
            {
                UInt32?[,] valueArray = (UInt32?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Int64?[,]))
            {
                Int64?[,] valueArray = (Int64?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(UInt64?[,]))
            {
                UInt64?[,] valueArray = (UInt64?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(float?[,]))
            {
                float?[,] valueArray = (float?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Double?[,]))
            {
                Double?[,] valueArray = (Double?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(decimal?[,]))
            {
                decimal?[,] valueArray = (decimal?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(String[,]))
            {
                String[,] valueArray = (String[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Boolean?[,]))
            {
                Boolean?[,] valueArray = (Boolean?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(DateTime?[,]))
            {
                DateTime?[,] valueArray = (DateTime?[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Byte[,]))
            {
                Byte[,] valueArray = (Byte[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Char[,]))
            {
                Char[,] valueArray = (Char[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Int16[,]))
            {
                Int16[,] valueArray = (Int16[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(UInt16[,]))
            {
                UInt16[,] valueArray = (UInt16[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Int32[,]))
            {
                Int32[,] valueArray = (Int32[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(UInt32[,]))
            {
                UInt32[,] valueArray = (UInt32[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Int64[,]))
            {
                Int64[,] valueArray = (Int64[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(UInt64[,]))
            {
                UInt64[,] valueArray = (UInt64[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(float[,]))
            {
                float[,] valueArray = (float[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Double[,]))
            {
                Double[,] valueArray = (Double[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(decimal[,]))
            {
                decimal[,] valueArray = (decimal[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(Boolean[,]))
            {
                Boolean[,] valueArray = (Boolean[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }
            else if (cSType == typeof(DateTime[,]))
            {
                DateTime[,] valueArray = (DateTime[,])objArray;
                csValue.SetValue(valueArray[iFirstIndex, iSecondIndex]);
            }

            // Applies the same null handling as the one-dimensional reader: for DateTime?[,], a
            // null element yields a wrapper typed as Nullable<DateTime>.
            if (csValue.IsNull())
            {
                cSType = objArray.GetType();
                // HasElementType is true for the [,] array itself, so one step reaches its element
                // type.
                while (cSType.HasElementType)
                {
                    cSType = cSType.GetElementType();
                }
                csValue.SetCSType(cSType);
            }

            return csValue;
        }

        /// <summary>
        /// Scans the cached property list linearly with an ordinal, case-insensitive comparison.
        /// The first match wins, so two properties that differ only by case resolve to whichever
        /// one GetProperties listed first.
        /// </summary>
        private PropertyInfo FindPropertyInfo(String strPropertyName)
        {
            foreach (PropertyInfo pi in m_allProperties)
            {
                // strPropertyName is the receiver of Equals, so a null name throws
                // NullReferenceException here rather than returning null.
                if (strPropertyName.Equals(pi.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return pi;
                }
            }

            // No match makes both callers return -11.
            return null;
        }

        /// <summary>
        /// Target object for every read and write; it is assigned only in the constructor.
        /// </summary>
        private Object m_clsClass;
        /// <summary>
        /// Public properties of the target's runtime type, captured at construction. This is null
        /// exactly when the target is null.
        /// </summary>
        private PropertyInfo[] m_allProperties;
    }
}
