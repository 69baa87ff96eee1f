/*
 * Picks a public constructor of a type that fits a given argument list and calls it. Invoke tries
 * an exact match first and falls back to a fuzzy match. Both scans walk the constructors in
 * GetConstructors order, judge each with CSArgumentHelper.ArgumentListIsMatch, take the first one
 * whose parameter count equals the argument count, and otherwise keep the first match found. The
 * argument array is passed by ref so the helpers can convert it or pad it with default values
 * before the call. Invoke yields null when nothing matches.
 */
using DotNetCoreInvoker.Argument;
using System;
using System.Reflection;

namespace DotNetCoreInvoker.DotNetAssembly
{
    internal class ConstructorMethod
    {
        private Type m_typClass;
        private ConstructorInfo[] m_arrAllConstructors = new ConstructorInfo[1];
        public ConstructorMethod(Type typClass)
        {
            m_typClass = typClass;
            // The array initializer is discarded here; the field stays null when no type is given.
            m_arrAllConstructors = null;
            if (null != typClass)
            {
                m_arrAllConstructors = typClass.GetConstructors();
            }
        }
        ~ConstructorMethod()
        {

        }

        public Object Invoke(ICSArgumentList inArgumentList)
        {
            object[] tArrParam = null;
            ConstructorInfo method = null;
            object result = null;

            // inArgumentList must be non-null; the array built here may be replaced by the lookups
            // before it reaches the constructor.
            tArrParam = inArgumentList.ToArray();
            method = ExactLookUpMethod(ref tArrParam);
            if (null == method)
            {
                method = FuzzyLookUpMethod(ref tArrParam);
            }
            if (null != method)
            {
                // Exceptions thrown by the constructor itself are not caught here and reach the
                // caller.
                result = method.Invoke(tArrParam);
            }
            return result;
        }

        /// <summary>
        /// With two arguments and constructors (a,b,c) then (a,b), both matching, the first is held
        /// as a candidate and the second replaces it and ends the scan because its count equals 2.
        /// </summary>
        public ConstructorInfo ExactLookUpMethod(ref object[] arrParam)
        {
            ConstructorInfo method = null;
            foreach (ConstructorInfo currentMethod in m_arrAllConstructors)
            {
                ParameterInfo[] arrParameterInfo = currentMethod.GetParameters();
                if (CSArgumentHelper.ArgumentListIsMatch(arrParameterInfo, arrParam, true))
                {
                    if (arrParameterInfo.Length == arrParam.Length)
                    {
                        method = currentMethod;
                        break;
                    }
                    if (null == method)
                    {
                        method = currentMethod;
                    }
                }
            }
            if (null != method)
            {
                ParameterInfo[] infos;
                infos = method.GetParameters();
                if (infos.Length > arrParam.Length)
                {
                    // Only runs when the chosen constructor has more parameters than arguments, so
                    // the array can be padded with defaults to the full length.
                    CSArgumentHelper.DealDefaultArgumentList(infos, ref arrParam);
                }
            }
            return method;
        }

        public ConstructorInfo FuzzyLookUpMethod(ref object[] arrParam)
        {
            ConstructorInfo method = null;
            foreach (ConstructorInfo currentMethod in m_arrAllConstructors)
            {
                ParameterInfo[] arrParameterInfo = currentMethod.GetParameters();
                if (CSArgumentHelper.ArgumentListIsMatch(arrParameterInfo, arrParam, false))
                {
                    if (arrParameterInfo.Length == arrParam.Length)
                    {
                        method = currentMethod;
                        break;
                    }
                    else
                    {
                        if (null == method)
                        {
                            method = currentMethod;
                        }
                    }
                }
            }

            if (null != method)
            {
                ParameterInfo[] arrParameters;
                arrParameters = method.GetParameters();
                // Fuzzy conversion is applied even when the counts are equal; default padding
                // happens afterwards, only for a shorter array.
                CSArgumentHelper.DealFuzzyArgumentList(arrParameters, ref arrParam);
                if (arrParameters.Length > arrParam.Length)
                {
                    CSArgumentHelper.DealDefaultArgumentList(arrParameters, ref arrParam);
                }
            }
            return method;
        }
    }
}
