/*
 * Declares a value container covering seventeen value kinds, each with scalar, one-dimensional and
 * two-dimensional pairs of InitWith and Get methods, followed by accessors for the PB type, the C#
 * Type, reference and null state, and array shape. Every InitWith method takes the value as object
 * plus a bIsRef flag. Every Get method returns a bool and passes the value out through a ref
 * object.
 */
using System;
using DotNetCoreInvoker.Common;

namespace DotNetCoreInvoker.Argument
{
    public interface ICSValue
    {
        /// <summary>
        /// The scalar value travels as object in both directions, so a Get caller must cast or
        /// unbox the result.
        /// </summary>
        void InitWithInt(object nValue, bool bIsRef);
        bool GetInt(ref object nValue);
        /// <summary>
        /// One-dimensional variants pass the whole array as a single object and take no length
        /// argument.
        /// </summary>
        void InitWithIntOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetIntOneDimensionalArray(ref object arrayValue);
        /// <summary>
        /// Two-dimensional variants carry the shape separately as unsigned row and column counts,
        /// and the getter returns them through ref parameters alongside the array.
        /// </summary>
        void InitWithIntTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetIntTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithUInt(object unValue, bool bIsRef);
        bool GetUInt(ref object unValue);
        void InitWithUIntOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetUIntOneDimensionalArray(ref object arrayValue);
        void InitWithUIntTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetUIntTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithLong(object lValue, bool bIsRef);
        bool GetLong(ref object lValue);
        void InitWithLongOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetLongOneDimensionalArray(ref object arrayValue);
        void InitWithLongTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetLongTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithULong(object ulValue, bool bIsRef);
        bool GetULong(ref object ulValue);
        void InitWithULongOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetULongOneDimensionalArray(ref object arrayValue);
        void InitWithULongTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetULongTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithLongLong(object llValue, bool bIsRef);
        bool GetLongLong(ref object llValue);
        void InitWithLongLongOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetLongLongOneDimensionalArray(ref object arrayValue);
        void InitWithLongLongTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetLongLongTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithLongPtr(object lValue, bool bIsRef);
        bool GetLongPtr(ref object lValue);
        void InitWithLongPtrOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetLongPtrOneDimensionalArray(ref object arrayValue);
        void InitWithLongPtrTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetLongPtrTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithByte(object bValue, bool bIsRef);
        bool GetByte(ref object bValue);
        void InitWithByteOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetByteOneDimensionalArray(ref object arrayValue);
        void InitWithByteTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetByteTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithBoolean(object bValue, bool bIsRef);
        bool GetBoolean(ref object bValue);
        void InitWithBooleanOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetBooleanOneDimensionalArray(ref object arrayValue);
        void InitWithBooleanTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetBooleanTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithChar(object cValue, bool bIsRef);
        bool GetChar(ref object cValue);
        void InitWithCharOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetCharOneDimensionalArray(ref object arrayValue);
        void InitWithCharTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetCharTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithString(object strValue, bool bIsRef);
        bool GetString(ref object strValue);
        void InitWithStringOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetStringOneDimensionalArray(ref object arrayValue);
        void InitWithStringTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetStringTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithReal(object fValue, bool bIsRef);
        bool GetReal(ref object fValue);
        void InitWithRealOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetRealOneDimensionalArray(ref object arrayValue);
        void InitWithRealTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetRealTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithDouble(object dValue, bool bIsRef);
        bool GetDouble(ref object dValue);
        void InitWithDoubleOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetDoubleOneDimensionalArray(ref object arrayValue);
        void InitWithDoubleTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetDoubleTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithDecimal(object dValue, bool bIsRef);
        bool GetDecimal(ref object dValue);
        void InitWithDecimalOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetDecimalOneDimensionalArray(ref object arrayValue);
        void InitWithDecimalTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetDecimalTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithDate(object dtDate, bool bIsRef);
        bool GetDate(ref object dtDate);
        void InitWithDateOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetDateOneDimensionalArray(ref object arrayValue);
        void InitWithDateTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetDateTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithTime(object dtTime, bool bIsRef);
        bool GetTime(ref object dtTime);
        void InitWithTimeOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetTimeOneDimensionalArray(ref object arrayValue);
        void InitWithTimeTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetTimeTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithDateTime(object dtDateTime, bool bIsRef);
        bool GetDateTime(ref object dtDateTime);
        void InitWithDateTimeOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetDateTimeOneDimensionalArray(ref object arrayValue);
        void InitWithDateTimeTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetDateTimeTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        void InitWithBlob(object arrayValue, bool bIsRef);
        bool GetBlob(ref object arrayValue);
        void InitWithBlobOneDimensionalArray(object arrayValue, bool bIsRef);
        bool GetBlobOneDimensionalArray(ref object arrayValue);
        void InitWithBlobTwoDimensionalArray(object arrayValue, uint lRows, uint lCols, bool bIsRef);
        bool GetBlobTwoDimensionalArray(ref object arrayValue, ref uint lRows, ref uint lCols);
        /// <summary>
        /// SetValue and GetValue handle the stored object directly, without a kind-specific method
        /// or a bIsRef flag.
        /// </summary>
        void SetValue(object objValue);
        object GetValue();
        /// <summary>
        /// The PB type is an EnumPBValueType; GetPBTypeString hands back a text form through a ref
        /// string instead of a return value.
        /// </summary>
        EnumPBValueType GetPBType();
        void SetPBType(EnumPBValueType eType);
        void GetPBTypeString(ref string strType);
        /// <summary>
        /// IsRef and SetRef expose a reference flag as a separate pair, alongside the bIsRef
        /// argument every InitWith method takes.
        /// </summary>
        bool IsRef();
        void SetRef(bool bIsRef);
        /// <summary>
        /// SetNull takes no argument, and IsNull is its query.
        /// </summary>
        bool IsNull();
        void SetNull();
        /// <summary>
        /// The C# Type has its own setter and getter, apart from the PB type, so the two are set
        /// independently.
        /// </summary>
        void SetCSType(Type tType);
        Type GetCSType();
        /// <summary>
        /// Array state is split across an on-off flag, a count, a dimension enum with one- and
        /// two-dimensional checks, and unsigned row and column getters.
        /// </summary>
        bool IsArray();
        void SetArray(bool bArray);
        int GetArrayCount();
        EnumArrayDimensional GetArrayDimensional();
        void SetArrayDimensional(EnumArrayDimensional eDimensional);
        bool IsOneDimensionalArray();
        bool IsTwoDimensionalArray();
        uint GetArrayRows();
        uint GetArrayCols();
        bool IsArrayArray();
    }
}
