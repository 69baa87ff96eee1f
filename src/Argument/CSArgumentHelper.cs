/*
 * Decides whether a list of argument objects can be passed to a method's reflected parameters, and
 * reshapes the list so the call can go ahead. ArgumentListIsMatch pairs each non-null argument
 * with the parameter at the same position and tests it either exactly or through
 * ObjectTypeIsEqualWithFuzzy. That method's result code (0 no match, 1 usable as is, 2 number, 3
 * array, 4 enum) also drives DealFuzzyArgumentList, which replaces arguments with converted values
 * built by the ConvertTo methods. DealDefaultArgumentList pads a short list with the parameters'
 * raw default values. Most numeric converters clamp a value into the target range, while the ones
 * without a clamp can throw. Every member is static and there is no shared state.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Data;
using System.Xml.Serialization;

namespace DotNetCoreInvoker.Argument
{
    /// <summary>
    /// The CSArgumentHelper class matches invocation arguments against method parameters
    /// and converts them to the parameter types.
    /// </summary>
    /// <remarks>
    /// It handles the Argument and convert
    /// </remarks>
    internal class CSArgumentHelper
    {
        #region ObjectTypeIsEqual

        /// <summary>
        /// Check two type is equal except Enum
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="typeReal"></param>
        /// <param name="typePB"></param>
        /// <returns></returns>
        public static bool ObjectTypeIsEqual(Type typeReal, Type typePB)
        {
            // The parameter type may be by-ref, as ParameterInfo.ParameterType reports for a ref
            // or out parameter, but an argument's runtime type from GetType never is. The & is
            // therefore removed before any comparison, so an Int32& parameter matches a boxed int.
            Type typRef = typeReal;
            if (typRef.IsByRef)
                typRef = typRef.GetElementType();

            // Identical types match at once; the later checks only widen what counts as equal.
            if (typRef == typePB)
            {
                return true;
            }
            //处理typReal是可变类型?
            if (ObjectTypeIsEqualByNullable(typRef, typePB))
            { 
                // A Nullable<T> parameter matches a T argument, because a boxed T? that has a
                // value has the runtime type T. For example, a parameter of type int? and an
                // argument 5 agree here.
                return true;
            }

            // The remaining test compares simple names, not full names, so a type with one of
            // these names in any namespace qualifies.
            string typRefName = typRef.Name;
            string typPBName = typePB.Name;
            // This path is taken only when the parameter type is named IAdoConnectionProxy or
            // AdoConnectionProxy; every other pair that is still unmatched falls through to false.
            if (typRefName.Equals("IAdoConnectionProxy") ||
                typRefName.Equals("AdoConnectionProxy"))
            {
                // An argument whose runtime type is named __ComObject (the runtime's wrapper type
                // for COM objects), or that carries either proxy name, is accepted without any
                // assignability check.
                if (typPBName.Equals("__ComObject") ||
                    typPBName.Equals("IAdoConnectionProxy") ||
                    typPBName.Equals("AdoConnectionProxy"))
                {
                    return true;
                }
            }
            // False here makes ArgumentListIsMatch reject the candidate in exact mode; in fuzzy
            // mode ObjectTypeIsEqualWithFuzzy still tries its other rules after this call.
            return false;
        }

        /// <summary>
        /// Check two type is equal include Nullable
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="typeReal"></param>
        /// <param name="typePB"></param>
        /// <returns></returns>
        public static bool ObjectTypeIsEqualByNullable(Type typeReal, Type typePB)
        {
            // When called from ObjectTypeIsEqual, typeReal is the parameter type with its &
            // already removed.
            Type typRef = typeReal;
            // Type.Name of any closed Nullable<T> is Nullable`1, so the substring test detects it,
            // and the underlying T is compared instead. For int? the test holds and typRef becomes
            // Int32.
            if (typRef.Name.IndexOf("Nullable`1", 0) >= 0)
                typRef = typRef.GetGenericArguments()[0];
            // Both conditions must hold. In the unwrapped case typeReal is Nullable<T>, whose
            // IsArray is false, so typePB must be a plain, non-array T.
            if ((typRef == typePB) && (typeReal.IsArray == typePB.IsArray))
            {
                return true;
            }
            // Any other pair returns false, including a nullable against a different number such
            // as an int? parameter with a long argument; ObjectTypeIsEqualWithFuzzy's number rule
            // returns 2 for that pair.
            return false;
        }

        /// <summary>
        /// Check how the argument type matches the parameter type and return the match kind
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        public static int ObjectTypeIsEqualWithFuzzy(Type typeReal, Type typePB)
        {
            //処理タイプ１：　厳密な方法は（変数タイプ＝パラメーターのタイプ）である
            if (ObjectTypeIsEqual(typeReal, typePB))
            { 
                // Code 1 means the argument can be passed unchanged. The rules run in a fixed
                // order and the first one that holds decides. A pair that is both exact and
                // numeric, such as int with int, therefore gets 1, and DealFuzzyArgumentList
                // leaves it alone.
                return 1;
            }

            // 処理タイプ２　IsNumberなら
            if (IsNumber(typePB))
            { 
                // Code 2 needs the argument's runtime type to be one of the nine types IsNumber
                // accepts, and the parameter to be such a number, by-ref, nullable or both.
                // Type.GetTypeCode of an enum gives the code of its underlying type, so an enum
                // parameter based on Int32 with an int argument also returns 2 here. Byte and
                // SByte are in none of the lists, so a byte argument never gets 2.
                if (IsNumber(typeReal) ||
                    IsNumberRef(typeReal) ||
                    IsNumberNullable(typeReal) ||
                    IsNumberNullableRef(typeReal))
                    return 2;
            }

            //チェック
            if (typeReal.IsByRef)
                typeReal = typeReal.GetElementType();

             //処理タイプ３　配列リストの番号さえ合えば（変数タイプ＝パラメーターのタイプ）である
            if (typeReal.IsArray && typePB.IsArray &&
                typeReal.GetArrayRank() == typePB.GetArrayRank() &&
                typePB.GetGenericArguments().Length != 0 &&
                typeReal.GetElementType() == typePB.GetGenericArguments()[0])
            {
                // The & was removed just above, so an Int32[]& parameter is compared as Int32[].
                // Code 3 needs both sides to be arrays of the same rank. The element type it
                // compares is read from the argument type's first generic argument, so an argument
                // type that reports no generic arguments does not take this path.
                return 3;
            }

            //处理タイプ４　パラメーターがEnumの場合は
            // Only a number converts to an enum; a string or other value does not match.
            if (typeReal.BaseType == typeof(System.Enum) && IsNumber(typePB))
            { 
                // An enum parameter reaches code 4 only when the number rule above did not apply.
                // One case is a by-ref enum parameter, which the exact lists in IsNumberRef do not
                // contain. Another is an enum based on Byte, whose type code IsNumber rejects.
                // Because the & was removed above, BaseType is read from the enum type itself.
                return 4;
            }

            //処理タイプ５　パラメーターが　クラスやインターフェースのとき
            if (typeReal.IsClass || typeReal.IsInterface) 
            {
                // Code 5 covers class and interface parameters. A match still returns 1, so the
                // argument is passed unchanged; typRef here is the parameter type.
                Type typRef = typeReal;
                if (typRef.IsByRef)
                    typRef = typRef.GetElementType();
                // IsEquivalentTo also holds for types the runtime treats as equivalent even when
                // they are distinct Type objects, as with embedded COM interop types.
                if (typePB.IsEquivalentTo(typRef))
                { 
                    return 1;
                }
                // An argument whose class derives from the parameter's class matches; for example,
                // a Stream parameter accepts a FileStream argument.
                if (typePB.IsSubclassOf(typRef))
                { 
                    return 1;
                }
                // IsAssignableFrom also admits an argument whose class implements an interface
                // parameter, which IsSubclassOf does not detect.
                if (typRef.IsAssignableFrom(typePB))
                { 
                    return 1;
                }
                
            }

            //それ以外の場合は処理しない
            return 0;
        }

        /// <summary>
        /// Check type is number(exclude IsNumberRef and IsNumberNullable)
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="typeData"></param>
        /// <returns></returns>
        public static bool IsNumber(Type typeData)
        {
            // Type.GetTypeCode returns the underlying code for an enum and TypeCode.Object for
            // Nullable<T> and by-ref types. Enums therefore count as numbers here, while T? and T&
            // do not; the Ref and Nullable variants below cover those forms.
            TypeCode typeCode = System.Type.GetTypeCode(typeData);
            // Byte, SByte, Char, Boolean, DateTime and String are among the type codes left out,
            // so those types never count as numbers in the fuzzy match.
            if (
                (typeCode == TypeCode.UInt16) ||
                (typeCode == TypeCode.Int16) ||
                (typeCode == TypeCode.UInt32) ||
                (typeCode == TypeCode.Int32) ||
                (typeCode == TypeCode.UInt64) ||
                (typeCode == TypeCode.Int64) ||
                (typeCode == TypeCode.Single) ||
                (typeCode == TypeCode.Double) ||
                (typeCode == TypeCode.Decimal)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check type is number(Ref)
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="typeData"></param>
        /// <returns></returns>
        public static bool IsNumberRef(Type typeData)
        {
            // Type.GetType resolves each name on every call, and the & suffix names the by-ref
            // type, so System.Int32& equals typeof(int).MakeByRefType(). The list holds the same
            // nine numeric types as IsNumber.
            if (
                (typeData == System.Type.GetType("System.Single&")) ||
                (typeData == System.Type.GetType("System.Double&")) ||
                (typeData == System.Type.GetType("System.Decimal&")) ||

                (typeData == System.Type.GetType("System.Int16&")) ||
                (typeData == System.Type.GetType("System.UInt16&")) ||
                (typeData == System.Type.GetType("System.Int32&")) ||
                (typeData == System.Type.GetType("System.UInt32&")) ||
                (typeData == System.Type.GetType("System.Int64&")) ||
                (typeData == System.Type.GetType("System.UInt64&"))
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check type is number(Nullable)
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="typeData"></param>
        /// <returns></returns>
        public static bool IsNumberNullable(Type typeData)
        {
            // The comparison is by exact type, so a Nullable of Byte or of an enum is not counted;
            // the nine underlying types are the same as in IsNumber's list.
            if (
                (typeData == typeof(Nullable<UInt16>)) ||
                (typeData == typeof(Nullable<UInt32>)) ||
                (typeData == typeof(Nullable<UInt64>)) ||
                (typeData == typeof(Nullable<Int16>)) ||
                (typeData == typeof(Nullable<Int32>)) ||
                (typeData == typeof(Nullable<Int64>)) ||
                (typeData == typeof(Nullable<Single>)) ||
                (typeData == typeof(Nullable<Double>)) ||
                (typeData == typeof(Nullable<Decimal>))
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check type is number(Nullable + Ref)
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="typData"></param>
        /// <returns></returns>
        public static bool IsNumberNullableRef(Type typData)
        {
            // These are the same nine types as in IsNumberNullable, written with the & suffix so
            // that the type of a ref int? parameter matches.
            if (
                (typData == System.Type.GetType("System.Nullable`1[System.UInt16]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.UInt32]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.UInt64]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.Int16]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.Int32]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.Int64]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.Single]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.Double]&")) ||
                (typData == System.Type.GetType("System.Nullable`1[System.Decimal]&"))
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exact Check(typeParam == typeData)
        /// Fuzzy Check(typeParam == typeData || IsNumber)
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrRealParam"></param>
        /// <param name="arrParam"></param>
        /// <param name="bExact"></param>
        /// <returns></returns>
        public static bool ArgumentListIsMatch(ParameterInfo[] arrRealParam, object[] arrParam, bool bExact)
        {
            // The result stays false when there are more arguments than parameters. For example,
            // three arguments against a two-parameter method fail before any type check.
            bool blnRet = false;
            if (arrRealParam.Length >= arrParam.Length)
            {
                blnRet = true;
                // Arguments are paired with parameters purely by position, and only the first
                // arrParam.Length parameters take part in this loop.
                for (int i = 0; i < arrParam.Length; i++)
                {
                    ParameterInfo typParam = arrRealParam[i];
                    object objArg = arrParam[i];
                    // A null argument is accepted for any parameter, including a value-type one,
                    // because it has no runtime type to compare.
                    if (!(objArg is null))
                    {
                        if (bExact)
                        {
                            // Exact mode uses ObjectTypeIsEqual, so an int argument fails against
                            // a long parameter, while an int? parameter still accepts it.
                            if (!ObjectTypeIsEqual(typParam.ParameterType, objArg.GetType()))
                            {
                                blnRet = false;
                                break;
                            }
                        }
                        else
                        {
                            // Fuzzy mode accepts any nonzero code. DealFuzzyArgumentList
                            // recomputes the same code to choose the conversion, so the two
                            // methods must keep the same rules.
                            if (ObjectTypeIsEqualWithFuzzy(typParam.ParameterType, objArg.GetType()) == 0)
                            {
                                blnRet = false;
                                break;
                            }
                        }
                    }
                }

                // Every parameter beyond the supplied arguments, starting at index
                // arrParam.Length, must have a default value.
                if (blnRet)
                {
                    for (int i = arrParam.Length; i < arrRealParam.Length; i++)
                    {
                        // ParameterInfo.RawDefaultValue is DBNull.Value when a parameter has no
                        // default. For a method (int a, string b = "x"), the argument list [5]
                        // passes; for (int a, string b), the same list fails. A default of null is
                        // not DBNull, so it passes.
                        var objValue = arrRealParam[i].RawDefaultValue;
                        if (System.DBNull.Value == objValue)
                        {
                            blnRet = false;
                            break;
                        }
                    }
                }
            }
            return blnRet;
        }

        /// <summary>
        /// execute convert action
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrRealParam"></param>
        /// <param name="arrParam"></param>
        public static void DealFuzzyArgumentList(ParameterInfo[] arrRealParam, ref object[] arrParam)
        {
            // Elements of arrParam are replaced in place. Only positions that hold an argument are
            // visited, so trailing parameters without arguments are not touched here.
            for (int i = 0; i < arrParam.Length; i++)
            {
                // arrRealParam must have at least arrParam.Length entries, otherwise this indexing
                // throws. ArgumentListIsMatch guarantees that before the call.
                ParameterInfo typParam = arrRealParam[i];
                object objArg = arrParam[i];
                // Null arguments stay null, since no conversion can be chosen from a value that
                // has no runtime type.
                if (!(objArg is null))
                {
                    // For codes 0 and 1 no branch below runs and the argument stays as it is. Code
                    // 0 cannot occur for a non-null argument once a fuzzy ArgumentListIsMatch has
                    // succeeded with the same lists.
                    int result = ObjectTypeIsEqualWithFuzzy(typParam.ParameterType, objArg.GetType());
                    //ResultCode
                    //0;     処理しない
                    //1;     完全に適合
                    //2;     Number対Number
                    //3;     Array
                    //4;     Enum
                    if (2 == result)
                    {
                        // The full parameter type, possibly by-ref or nullable, is passed on
                        // because ConvertToObjectFromObject lists those forms by name. For
                        // example, a double 3.7 for a ref short parameter becomes the short 4.
                        arrParam[i] = CSArgumentHelper.ConvertToObjectFromObject(arrParam[i], typParam.ParameterType);
                    }
                    else if (3 == result)
                    {
                        // The array converter also receives the parameter type with any &, which
                        // matches its by-ref name checks. For a source of rank 3 or more it
                        // returns null, and that null is stored as the argument.
                        arrParam[i] = CSArgumentHelper.ConvertToArrayObjectFromArrayObject(arrParam[i], typParam.ParameterType);
                    }
                    else if (4 == result)
                    {
                        // The & is stripped inside the converter; for an argument 2 the result is
                        // the enum value 2 of the parameter's enum type.
                        arrParam[i] = CSArgumentHelper.ConvertToEnumFromInt32(arrParam[i], typParam.ParameterType);
                    }
                }
            }
        }

        /// <summary>
        /// Execute default argument
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrRealParam"></param>
        /// <param name="arrParam"></param>
        public static void DealDefaultArgumentList(ParameterInfo[] arrRealParam, ref object[] arrParam)
        {
            // Only a list shorter than the parameter list is rebuilt; a list of equal or greater
            // length is left alone.
            if (arrRealParam.Length > arrParam.Length)
            {
                // A C# array cannot grow, so a new array is built. arrParam is passed by ref so
                // that the caller sees the longer array.
                object[] arrNewParam = new object[arrRealParam.Length];
                for (int i = 0; i < arrParam.Length; i++)
                {
                    arrNewParam[i] = arrParam[i];
                }
                for (int i = arrParam.Length; i < arrRealParam.Length; i++)
                {
                    // Each missing position takes its parameter's RawDefaultValue. For parameters
                    // (int a, int b = 3, string c = null) and the argument list [1], the result is
                    // [1, 3, null]. A parameter with no default would contribute DBNull.Value,
                    // which ArgumentListIsMatch treats as a failed match.
                    arrNewParam[i] = arrRealParam[i].RawDefaultValue;
                }
                arrParam = arrNewParam;
            }
        }

        #endregion

        #region ConvertToObjectFromObject

        /// <summary>
        /// ConvertToObjectFromObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="objValue"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToObjectFromObject(object objValue, Type typConvert)
        {
            // A null value returns null for every target type. A non-null value that matches no
            // branch comes back unchanged.
            object result = null;
            // Name is the simple type name. It is Int32[] or Int32[]& for the array forms and
            // Nullable`1 for any T?, so only array names contain a bracket.
            string convertTypeName = typConvert.Name;
            if (objValue != null)
            {
                // Both tests are needed. A by-ref array type such as Int32[]& reports IsArray as
                // false, but its name contains [. Array targets of either form therefore go to the
                // unchanged branch below.
                if ((typConvert.IsArray == false) && (convertTypeName.IndexOf('[') == -1))
                {
                    //Int16
                    //UInt16
                    //Int32
                    //UInt32
                    //Int64
                    //UInt64
                    //Single
                    //Double
                    //Decimal
                    //--------------------------------
                    if (
                        (typConvert == System.Type.GetType("System.Int16")) ||
                        (typConvert == System.Type.GetType("System.Int16&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Int16]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Int16]&"))
                        )
                    {
                        // Widening to Int64 first lets an out-of-range value be detected before
                        // narrowing. A double is rounded by Convert.ToInt64, and a value outside
                        // the Int64 range throws OverflowException there. For example, 40000
                        // becomes 32767 and -40000 becomes -32768.
                        long ifValue = System.Convert.ToInt64(objValue);
                        if (ifValue > System.Int16.MaxValue)
                        {
                            objValue = System.Int16.MaxValue;
                        }
                        else if (ifValue < System.Int16.MinValue)
                        {
                            objValue = System.Int16.MinValue;
                        }
                        // Convert.ToInt16 runs on the original value when it is in range, so a
                        // double 12.6 becomes 13; otherwise it runs on the clamped bound.
                        result = System.Convert.ToInt16(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.UInt16")) ||
                        (typConvert == System.Type.GetType("System.UInt16&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.UInt16]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.UInt16]&"))
                        )
                    {
                        // Int64 is used here, as for UInt32, so that negative inputs reach the
                        // lower clamp 0. Values above 65535 become 65535.
                        long ifValue = System.Convert.ToInt64(objValue);
                        if (ifValue > System.UInt16.MaxValue)
                        {
                            objValue = System.UInt16.MaxValue;
                        }
                        else if (ifValue < System.UInt16.MinValue)
                        {
                            objValue = System.UInt16.MinValue;
                        }
                        result = System.Convert.ToUInt16(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.Int32")) ||
                        (typConvert == System.Type.GetType("System.Int32&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Int32]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Int32]&"))
                        )
                    {
                        // This follows the Int16 pattern with the Int32 bounds; a long 3000000000
                        // becomes 2147483647.
                        long ifValue = System.Convert.ToInt64(objValue);
                        if (ifValue > System.Int32.MaxValue)
                        {
                            objValue = System.Int32.MaxValue;
                        }
                        else if (ifValue < System.Int32.MinValue)
                        {
                            objValue = System.Int32.MinValue;
                        }
                        result = System.Convert.ToInt32(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.UInt32")) ||
                        (typConvert == System.Type.GetType("System.UInt32&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.UInt32]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.UInt32]&"))
                        )
                    {
                        // Reading through Int64 lets both ends be clamped: -1 becomes 0 and
                        // 5000000000 becomes 4294967295. A UInt64 value above Int64.MaxValue
                        // throws OverflowException in this read.
                        long ifValue = System.Convert.ToInt64(objValue);
                        if (ifValue > System.UInt32.MaxValue)
                        {
                            objValue = System.UInt32.MaxValue;
                        }
                        else if (ifValue < System.UInt32.MinValue)
                        {
                            objValue = System.UInt32.MinValue;
                        }
                        result = System.Convert.ToUInt32(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.Int64")) ||
                        (typConvert == System.Type.GetType("System.Int64&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Int64]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Int64]&"))
                        )
                    {
                        // No clamp is applied because the target has the width of the Int64 read
                        // itself. A value that does not fit, such as a UInt64 above
                        // Int64.MaxValue, throws OverflowException; a double is rounded.
                        result = System.Convert.ToInt64(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.UInt64")) ||
                        (typConvert == System.Type.GetType("System.UInt64&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.UInt64]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.UInt64]&"))
                        )
                    {
                        // There is no clamp here either. A negative value such as -1 throws
                        // OverflowException from Convert.ToUInt64 instead of becoming 0.
                        result = System.Convert.ToUInt64(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.Single")) ||
                        (typConvert == System.Type.GetType("System.Single&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Single]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Single]&"))
                        )
                    {
                        // The value is read as a double and clamped to the finite Single range, so
                        // 1e300 becomes Single.MaxValue rather than infinity. NaN fails both
                        // comparisons and stays NaN.
                        double ifValue = System.Convert.ToDouble(objValue);
                        if (ifValue > System.Single.MaxValue)
                        {
                            objValue = System.Single.MaxValue;
                        }
                        else if (ifValue < System.Single.MinValue)
                        {
                            objValue = System.Single.MinValue;
                        }
                        result = System.Convert.ToSingle(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.Double")) ||
                        (typConvert == System.Type.GetType("System.Double&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Double]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Double]&"))
                        )
                    {
                        // Any numeric input fits a double, so no clamp is applied, though a large
                        // Int64 or a Decimal can lose precision in the conversion.
                        result = System.Convert.ToDouble(objValue);
                    }
                    else if (
                        (typConvert == System.Type.GetType("System.Decimal")) ||
                        (typConvert == System.Type.GetType("System.Decimal&")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Decimal]")) ||
                        (typConvert == System.Type.GetType("System.Nullable`1[System.Decimal]&"))
                        )
                    {
                        // Decimal is clamped by comparing doubles against its bounds converted to
                        // double, about 7.9e28, so 1e30 becomes Decimal.MaxValue. Values inside
                        // the range are converted from the original object, so an Int64 argument
                        // becomes an exact Decimal rather than passing through the double.
                        double ifValue = System.Convert.ToDouble(objValue);
                        if (ifValue > System.Convert.ToDouble(System.Decimal.MaxValue))
                        {
                            objValue = System.Decimal.MaxValue;
                        }
                        else if (ifValue < System.Convert.ToDouble(System.Decimal.MinValue))
                        {
                            objValue = System.Decimal.MinValue;
                        }
                        result = System.Convert.ToDecimal(objValue);
                    }
                    else if (typConvert.IsEnum)
                    {
                        // An enum's type code is numeric, so a number for an enum parameter comes
                        // here; it becomes the member of that value.
                        result = ConvertToEnumFromInt32(objValue, typConvert);
                    }
                    else
                    {
                        // Any other target, such as String or Boolean, gets the original object
                        // back, so this method raises no conversion error for it.
                        result = objValue;
                    }
                }
                else
                {
                    // Array targets are not converted element by element here;
                    // ConvertToArrayObjectFromArrayObject and
                    // ConvertToNullableArrayObjectFromArrayObject do that work.
                    result = objValue;
                }
            }
            return result;
        }

        /// <summary>
        /// ConvertToArrayObjectFromArrayObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="objValue"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToArrayObjectFromArrayObject(object objValue, Type typConvert)
        {
            // The cast throws InvalidCastException if objValue is not an array.
            // DealFuzzyArgumentList calls this only for code 3, where the argument's runtime type
            // is an array.
            Array arrSource = (Array)objValue;
            // Dispatch is on the source rank, not the target's. Code 3 requires equal ranks, so
            // the two agree when the call comes from DealFuzzyArgumentList.
            if (arrSource.Rank == 1)
            {
                return ConvertToOneArrayObjectFromOneArrayObject(arrSource, typConvert);
            }
            else if (arrSource.Rank == 2)
            {
                return ConvertToTwoArrayObjectFromTwoArrayObject(arrSource, typConvert);
            }
            // For rank 3 or higher the result is null rather than the source array.
            return null;
        }

        /// <summary>
        /// ConvertToOneArrayObjectFromOneArrayObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrSource"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToOneArrayObjectFromOneArrayObject (Array arrSource, Type typConvert)
        {
            // Each branch builds a new array of the source length and converts it element by
            // element, leaving the source unmodified; an empty source gives an empty typed array.
            // Both the plain and the & names are checked because the parameter type arrives with
            // its & intact.
            object result = null;
            if (typConvert == System.Type.GetType("System.Int16[]" )||
                typConvert == System.Type.GetType("System.Int16[]&"))
            {
                short[] arrResult = new short[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    var objValue = arrSource.GetValue(i);
                    // A null element reads as 0 through Convert.ToInt64, and an element outside
                    // the Int64 range throws OverflowException. An element 500 stays 500, while
                    // 70000 clamps to 32767.
                    long ifValue = System.Convert.ToInt64(objValue);
                    if (ifValue > System.Int16.MaxValue)
                    {
                        objValue = System.Int16.MaxValue;
                    }
                    else if (ifValue < System.Int16.MinValue)
                    {
                        objValue = System.Int16.MinValue;
                    }
                    arrResult[i] = System.Convert.ToInt16(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.UInt16[]") ||
                typConvert == System.Type.GetType("System.UInt16[]&"))
            {
                ushort[] arrResult = new ushort[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    var objValue = arrSource.GetValue(i);
                    // The element is read through UInt64, so a negative element such as -1 throws
                    // OverflowException instead of being clamped; 70000 still clamps to 65535.
                    ulong ifValue = System.Convert.ToUInt64(objValue);
                    if (ifValue > System.UInt16.MaxValue)
                    {
                        objValue = System.UInt16.MaxValue;
                    }
                    else if (ifValue < System.UInt16.MinValue)
                    {
                        objValue = System.UInt16.MinValue;
                    }
                    arrResult[i] = System.Convert.ToUInt16(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Int32[]" )||
                typConvert == System.Type.GetType("System.Int32[]&"))
            {
                int[] arrResult = new int[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    var objValue = arrSource.GetValue(i);
                    // This is the Int16 clamp with the Int32 bounds; a long element 3000000000
                    // becomes 2147483647.
                    long ifValue = System.Convert.ToInt64(objValue);
                    if (ifValue > System.Int32.MaxValue)
                    {
                        objValue = System.Int32.MaxValue;
                    }
                    else if (ifValue < System.Int32.MinValue)
                    {
                        objValue = System.Int32.MinValue;
                    }
                    arrResult[i] = System.Convert.ToInt32(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.UInt32[]") ||
                typConvert == System.Type.GetType("System.UInt32[]&"))
            {
                uint[] arrResult = new uint[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    var objValue = arrSource.GetValue(i);
                    // As in the UInt16 branch, the UInt64 read throws OverflowException for a
                    // negative element, while 5000000000 clamps to 4294967295.
                    ulong ifValue = System.Convert.ToUInt64(objValue);
                    if (ifValue > System.UInt32.MaxValue)
                    { 
                        objValue = System.UInt32.MaxValue;
                    }
                    else if (ifValue < System.UInt32.MinValue)
                    {
                        objValue = System.UInt32.MinValue;
                    }
                    arrResult[i] = System.Convert.ToUInt32(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Int64[]") ||
                typConvert == System.Type.GetType("System.Int64[]&"))
            {
                long[] arrResult = new long[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // No clamp is applied. Convert.ToInt64 rounds a double element to the nearest
                    // even value at a tie, so 2.5 becomes 2, and an out-of-range element throws
                    // OverflowException.
                    arrResult[i] = System.Convert.ToInt64(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.UInt64[]") ||
                typConvert == System.Type.GetType("System.UInt64[]&"))
            {
                ulong[] arrResult = new ulong[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // A negative element throws OverflowException rather than being clamped to 0.
                    arrResult[i] = System.Convert.ToUInt64(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Single[]") ||
                typConvert == System.Type.GetType("System.Single[]&"))
            {
                Single[] arrResult = new Single[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    var objValue = arrSource.GetValue(i);
                    // The element is clamped to the finite Single range through a double read, so
                    // 1e300 becomes Single.MaxValue.
                    double ifValue = System.Convert.ToDouble(objValue);
                    if (ifValue > System.Single.MaxValue)
                    {
                        objValue = System.Single.MaxValue;
                    }
                    else if (ifValue < System.Single.MinValue)
                    {
                        objValue = System.Single.MinValue;
                    }
                    arrResult[i] = System.Convert.ToSingle(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Double[]") ||
                typConvert == System.Type.GetType("System.Double[]&"))
            {
                double[] arrResult = new double[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // Every numeric element fits a double, and a null element becomes 0.
                    arrResult[i] = System.Convert.ToDouble(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Decimal[]") ||
                typConvert == System.Type.GetType("System.Decimal[]&"))
            {
                decimal[] arrResult = new decimal[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    var objValue = arrSource.GetValue(i);
                    // The element is clamped against Decimal's bounds converted to double, and an
                    // in-range element is converted from the original object.
                    double ifValue = System.Convert.ToDouble(objValue);
                    if (ifValue > System.Convert.ToDouble(System.Decimal.MaxValue))
                    {
                        objValue = System.Decimal.MaxValue;
                    }
                    else if (ifValue < System.Convert.ToDouble(System.Decimal.MinValue))
                    {
                        objValue = System.Decimal.MinValue;
                    }
                    arrResult[i] = System.Convert.ToDecimal(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.DateTime[]") ||
                typConvert == System.Type.GetType("System.DateTime[]&"))
            {
                DateTime[] arrResult = new DateTime[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // Convert.ToDateTime accepts a DateTime or a parsable string. A null element
                    // gives DateTime.MinValue, and a numeric element throws InvalidCastException.
                    arrResult[i] = System.Convert.ToDateTime(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Boolean[]") ||
                typConvert == System.Type.GetType("System.Boolean[]&"))
            {
                bool[] arrResult = new bool[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // A numeric element is true when it is nonzero, a string must read as True or
                    // False, and a null element gives false.
                    arrResult[i] = System.Convert.ToBoolean(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Byte[]") ||
                typConvert == System.Type.GetType("System.Byte[]&"))
            {
                Byte[] arrResult = new Byte[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // There is no clamp here: an element outside 0 to 255, such as 300, throws
                    // OverflowException.
                    arrResult[i] = System.Convert.ToByte(objValue);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Char[]") ||
                typConvert == System.Type.GetType("System.Char[]&"))
            {
                Char[] arrResult = new Char[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    System.Object objValue = arrSource.GetValue(i);
                    // Convert.ToChar accepts integers in the Char range and one-character strings;
                    // a floating-point element throws InvalidCastException.
                    arrResult[i] = System.Convert.ToChar(objValue);
                }
                result = arrResult;
            }
            else
            {
                // Targets with no branch, such as String[] or Object[], get the source array
                // itself, not a copy.
                result = arrSource;
            }
            return result;
        }

        /// <summary>
        /// ConvertToTwoArrayObjectFromTwoArrayObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrSource"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToTwoArrayObjectFromTwoArrayObject(Array arrSource, Type typConvert)
        {
            // This mirrors the one-dimensional converter for rank-2 arrays, applying the same
            // per-element clamps and the same plain and & names. Indexing starts at 0 in both
            // dimensions, so the source is expected to be zero-based.
            object result = null;
            if (typConvert == System.Type.GetType("System.Int16[,]") ||
                typConvert == System.Type.GetType("System.Int16[,]&"))
            {
                // Array.CreateInstance with the element type and both lengths gives a zero-based
                // array, here the same as new short[rows, cols].
                Array arrResult = Array.CreateInstance(typeof(System.Int16), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // This is the same clamp as the one-dimensional Int16 case; an element
                        // 40000 is stored as 32767.
                        long ifValue = System.Convert.ToInt64(objValue);
                        if (ifValue > System.Int16.MaxValue)
                        {
                            objValue = System.Int16.MaxValue;
                        }
                        else if (ifValue < System.Int16.MinValue)
                        {
                            objValue = System.Int16.MinValue;
                        }
                        arrResult.SetValue(System.Convert.ToInt16(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.UInt16[,]") ||
                typConvert == System.Type.GetType("System.UInt16[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.UInt16), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // A negative element throws OverflowException from the UInt64 read, as in
                        // the one-dimensional version.
                        ulong ifValue = System.Convert.ToUInt64(objValue);
                        if (ifValue > System.UInt16.MaxValue)
                        {
                            objValue = System.UInt16.MaxValue;
                        }
                        else if (ifValue < System.UInt16.MinValue)
                        {
                            objValue = System.UInt16.MinValue;
                        }
                        arrResult.SetValue(System.Convert.ToUInt16(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Int32[,]" )||
                typConvert == System.Type.GetType("System.Int32[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Int32), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // Elements are clamped to the Int32 bounds; -3000000000 becomes
                        // -2147483648.
                        long ifValue = System.Convert.ToInt64(objValue);
                        if (ifValue > System.Int32.MaxValue)
                        {
                            objValue = System.Int32.MaxValue;
                        }
                        else if (ifValue < System.Int32.MinValue)
                        {
                            objValue = System.Int32.MinValue;
                        }
                        arrResult.SetValue(System.Convert.ToInt32(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.UInt32[,]") ||
                typConvert == System.Type.GetType("System.UInt32[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.UInt32), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // Negative elements throw as in the UInt16 branch, and values above
                        // 4294967295 are clamped.
                        ulong ifValue = System.Convert.ToUInt64(objValue);
                        if (ifValue > System.UInt32.MaxValue)
                        {
                            objValue = System.UInt32.MaxValue;
                        }
                        else if (ifValue < System.UInt32.MinValue)
                        {
                            objValue = System.UInt32.MinValue;
                        }
                        arrResult.SetValue(System.Convert.ToUInt32(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Int64[,]") ||
                typConvert == System.Type.GetType("System.Int64[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Int64), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // No clamp is applied; an out-of-range element throws OverflowException
                        // and a double element is rounded.
                        arrResult.SetValue(System.Convert.ToInt64(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.UInt64[,]") ||
                typConvert == System.Type.GetType("System.UInt64[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.UInt64), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // A negative element throws OverflowException.
                        arrResult.SetValue(System.Convert.ToUInt64(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Single[,]") ||
                typConvert == System.Type.GetType("System.Single[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Single), arrSource.GetLength(0), arrSource.GetLength(1));
                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // Elements are clamped to the finite Single range, so 1e300 is stored as
                        // Single.MaxValue.
                        double ifValue = System.Convert.ToDouble(objValue);
                        if (ifValue > System.Single.MaxValue)
                        { 
                            objValue = System.Single.MaxValue;
                        }
                        else if (ifValue < System.Single.MinValue)
                        { 
                            objValue = System.Single.MinValue;
                        }
                        arrResult.SetValue(System.Convert.ToSingle(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Double[,]" )||
                typConvert == System.Type.GetType("System.Double[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Double), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        arrResult.SetValue(System.Convert.ToDouble(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Decimal[,]") ||
                typConvert == System.Type.GetType("System.Decimal[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Decimal), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // Elements are clamped against Decimal's bounds converted to double, and
                        // in-range values come from the original object.
                        double ifValue = System.Convert.ToDouble(objValue);
                        if (ifValue > System.Convert.ToDouble(System.Decimal.MaxValue))
                        {
                            objValue = System.Decimal.MaxValue;
                        }
                        else if (ifValue < System.Convert.ToDouble(System.Decimal.MinValue))
                        {
                            objValue = System.Decimal.MinValue;
                        }
                        arrResult.SetValue(System.Convert.ToDecimal(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.DateTime[,]") ||
                typConvert == System.Type.GetType("System.DateTime[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.DateTime), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // The element rules are the same as in the one-dimensional DateTime case:
                        // null becomes DateTime.MinValue and numbers throw.
                        arrResult.SetValue(System.Convert.ToDateTime(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Boolean[,]") ||
                typConvert == System.Type.GetType("System.Boolean[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Boolean), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        arrResult.SetValue(System.Convert.ToBoolean(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Byte[,]" )||
                typConvert == System.Type.GetType("System.Byte[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Byte), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        // Values outside 0 to 255 throw OverflowException, as in the
                        // one-dimensional Byte case.
                        arrResult.SetValue(System.Convert.ToByte(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Char[,]") ||
                typConvert == System.Type.GetType("System.Char[,]&"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Char), arrSource.GetLength(0), arrSource.GetLength(1));
                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        var objValue = arrSource.GetValue(i, j);
                        arrResult.SetValue(System.Convert.ToChar(objValue), i, j);
                    }
                }
                result = arrResult;
            }
            else
            {
                // Unlisted element types get the source array itself.
                result = arrSource;
            }
            return result;            
        }

        /// <summary>
        /// ConvertToNullableArrayObjectFromArrayObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="objValue"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToNullableArrayObjectFromArrayObject(object objValue, Type typConvert)
        {
            // This uses the same rank dispatch as ConvertToArrayObjectFromArrayObject, but
            // produces arrays of Nullable<T>. The cast throws InvalidCastException for a value
            // that is not an array, and ranks above 2 give null.
            Array arrSource = (Array)objValue;
            if (arrSource.Rank == 1)
            {
                return ConvertToOneNullableArrayObjectFromOneArrayObject(arrSource, typConvert);
            }
            else if (arrSource.Rank == 2)
            {
                return ConvertToTwoNullableArrayObjectFromTwoArrayObject(arrSource, typConvert);
            }
            return null;
        }

        /// <summary>
        /// ConvertToOneNullableArrayObjectFromOneArrayObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrSource"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToOneNullableArrayObjectFromOneArrayObject(Array arrSource, Type typConvert)
        {
            // Only the plain Nullable`1[T][] names are checked, with no & forms, so a by-ref
            // target falls through and the source comes back unchanged.
            object result = null;
            if (typConvert == System.Type.GetType( "System.Nullable`1[System.Int16][]"))
            {
                Int16?[] arrResult = new Int16?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    // The cast is an unboxing, so each element must be a boxed Int16 exactly. An
                    // Int32 element throws InvalidCastException, and a null element throws
                    // NullReferenceException even though the target array could hold null.
                    arrResult[i] = (Int16)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.UInt16][]"))
            {
                UInt16?[] arrResult = new UInt16?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (UInt16)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Int32][]"))
            {
                Int32?[] arrResult = new Int32?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    // This is also an unboxing: an int[] source copies across, but a long[] source
                    // throws InvalidCastException.
                    arrResult[i] = (Int32)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.UInt32][]"))
            {
                UInt32?[] arrResult = new UInt32?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (UInt32)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Int64][]"))
            {
                Int64?[] arrResult = new Int64?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Int64)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.UInt64][]"))
            {
                UInt64?[] arrResult = new UInt64?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (UInt64)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Single][]"))
            {
                Single?[] arrResult = new Single?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Single)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Double][]"))
            {
                Double?[] arrResult = new Double?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Double)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Decimal][]"))
            {
                Decimal?[] arrResult = new Decimal?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Decimal)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.DateTime][]"))
            {
                DateTime?[] arrResult = new DateTime?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    // Each element must already be a boxed DateTime; a string element is not
                    // parsed here and throws InvalidCastException.
                    arrResult[i] = (DateTime)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Boolean][]"))
            {
                Boolean?[] arrResult = new Boolean?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Boolean)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Byte][]"))
            {
                Byte?[] arrResult = new Byte?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Byte)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Char][]"))
            {
                Char?[] arrResult = new Char?[arrSource.Length];
                for (int i = 0; i < arrSource.Length; i++)
                {
                    arrResult[i] = (Char)arrSource.GetValue(i);
                }
                result = arrResult;
            }
            else
            {
                // Other targets receive the source array unchanged.
                result = arrSource;
            }
            return result;
        }

        /// <summary>
        /// ConvertToTwoNullableArrayObjectFromTwoArrayObject
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="arrSource"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToTwoNullableArrayObjectFromTwoArrayObject(Array arrSource, Type typConvert)
        {
            // This builds a zero-based Nullable<T> array with the same two lengths and copies each
            // element with SetValue. SetValue applies no clamping and throws if an element cannot
            // be stored in the target element type.
            object result = null;
            if (typConvert == System.Type.GetType("System.Nullable`1[System.Int16][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(Int16?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        // There is no unboxing cast in this version; each element is handed to
                        // SetValue exactly as it was read.
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.UInt16][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.UInt16?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Int32][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Int32?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.UInt32][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.UInt32?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Int64][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Int64?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.UInt64][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.UInt64?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Single][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Single?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Double][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Double?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Decimal][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Decimal?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.DateTime][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.DateTime?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Boolean][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Boolean?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Byte][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Byte?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else if (typConvert == System.Type.GetType("System.Nullable`1[System.Char][,]"))
            {
                Array arrResult = Array.CreateInstance(typeof(System.Char?), arrSource.GetLength(0), arrSource.GetLength(1));

                for (int i = 0; i < arrSource.GetLength(0); i++)
                {
                    for (int j = 0; j < arrSource.GetLength(1); j++)
                    {
                        arrResult.SetValue(arrSource.GetValue(i, j), i, j);
                    }
                }
                result = arrResult;
            }
            else
            {
                // Unlisted targets get the source array itself.
                result = arrSource;
            }
            return result;
        }

        /// <summary>
        /// ConvertToEnumFromInt32
        /// </summary>
        /// <remarks>
        /// O32
        /// </remarks>
        /// <param name="objValue"></param>
        /// <param name="typConvert"></param>
        /// <returns></returns>
        public static object ConvertToEnumFromInt32(object objValue, Type typConvert)
        {
            // A null value returns null, with no lookup of the enum type.
            object result = null;
            if (objValue != null)
            {
                // The type of a ref enum parameter is by-ref, and Enum.ToObject needs the enum
                // type itself, so the & is removed first.
                Type typEnum = typConvert;
                if (typEnum.IsByRef)
                    typEnum = typConvert.GetElementType();
                // Enum.ToObject accepts any integral value, including one with no named member. A
                // Double or other number is first rounded to an integral value.
                result = System.Enum.ToObject(typEnum, System.Convert.ToInt64(objValue));
            }
            return result;
        }
        #endregion
    }
}
