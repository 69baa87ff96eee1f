/*
 * Serializable descriptions of types, parameters and properties, plus helpers that render type
 * names. TypeModel is recursive: arrays nest through ElementType and generics through
 * GenericArguments. Most helpers walk that chain, e.g. counting array levels or reaching the
 * innermost element name. PropertyModel can turn itself into accessor MethodModels named get_X and
 * set_X, each linked back to the property through SetPropertyModel. TypeModelExpansion renders a
 * C#-style name built from the unqualified Name values.
 */
using System;
using System.Collections.Generic;

namespace DotNetCoreInvoker.DotNetGenerator
{
    [Serializable]
    public class ParameterModel
    {
        public string Name { get; set; }

        public TypeModel Type { get; set; }

        public bool IsByOut { get; set; }

        public bool IsByIn { get; set; }

    }

    [Serializable]
    public class PropertyModel
    {
        public string Name { get; set; }

        public TypeModel Type { get; set; }

        public bool IsReader { get; set; }

        public bool IsWrite { get; set; }

        /// <summary>
        /// Returns null unless IsReader; the getter takes no parameters and returns the property's
        /// own TypeModel.
        /// </summary>
        public MethodModel GetGetMethod()
        {
            if (IsReader)
            {
                MethodModel method = new MethodModel()
                {
                    Name = "get_" + Name,
                    ReturnType = Type,
                    ParameterModels = new List<ParameterModel>(),
                };
                method.SetPropertyModel(this, PropertyEnum.Get);
                return method;
            }
            return null;
        }
        public MethodModel GetSetMethod()
        {
            if (IsWrite)
            {
                MethodModel method = new MethodModel()
                {
                    Name = "set_" + Name,
                };
                // Setter returns void and takes one parameter named "value" of the property's
                // type.
                method.ReturnType = new TypeModel() { IsVoid=true};
                method.ParameterModels = new List<ParameterModel>();
                ParameterModel parameter = new ParameterModel();
                parameter.Name = "value";
                parameter.Type = Type;
                method.ParameterModels.Add(parameter);
                method.SetPropertyModel(this,PropertyEnum.Set);
                return method;
            }
            return null;
        }
        public bool IsEquals(PropertyModel model)
        {
            // Compares names only, ignoring case and type, so "Count" and "count" count as equal.
            if(Name.ToLower() != model.Name.ToLower())
            {
                return false;
            }
            return true;
        }
    }

    [Serializable]
    public class TypeModel
    {
        public string Name { get; set; }
        public bool IsByRef { get; set; }
        public bool IsArray { get; set; }
        public bool IsVoid { get; set; }
        public bool IsGenericType { get; set; }
        public bool IsValueType { get; set; }
        public bool IsClass { get; set; }
        public bool IsInterface { get; set; }
        public bool IsEnum { get; set; }
        public int ArrayRank { get; set; }
        public TypeModel ElementType { get; set; }
        public List<TypeModel> GenericArguments { get; set; }
        public string Namespace { get; set; }

        public override string ToString()
        {
            // Arrays collapse to their innermost element, so int[][] gives "System.Int32"; a
            // generic value type such as Nullable<int> reports its first argument instead of
            // itself.
            if (IsArray)
            {
                return ElementType.ToString();
            }
            else if(IsGenericType && IsValueType)
            {
                return GenericArguments[0].Namespace + "." + GenericArguments[0].Name;
            }
            return Namespace + "." + Name;
        }

        /// <summary>
        /// Arrays defer to their element type; otherwise only a generic model named exactly
        /// "Nullable" counts.
        /// </summary>
        public bool IsNullable()
        {
            if (IsArray)
            {
                return ElementType.IsNullable();
            }
            else if (IsGenericType)
            {
                if(Name == "Nullable")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool IsByteTwo()
        {
            // True only for jagged byte[][]: exactly two array levels, none multidimensional,
            // innermost type "System.Byte". byte[,][] is rejected here because one level has rank
            // 2.
            if(GetArrayRankCount() > 0)
            {
                return false;
            }
            if(GetArrayCount() == 2)
            {
                if(ToString() == "System.Byte")
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Counts nesting levels whose rank exceeds 1, e.g. int[,][] gives 1 and int[][] gives 0.
        /// </summary>
        public int GetArrayRankCount()
        {
            if (IsArray)
            {
                int count = 0;
                if(ArrayRank > 1)
                {
                    count++;
                }
                count += ElementType.GetArrayRankCount();
                return count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts every array level regardless of rank: int[][] gives 2, int[,] gives 1, a
        /// non-array gives 0.
        /// </summary>
        public int GetArrayCount()
        {
            int count = 0;
            if (IsArray)
            {        
                count++;
                return count + ElementType.GetArrayCount();
            }
            return count;
        }
    }

    public static class TypeModelExpansion
    {
        public static string GetFullName(this TypeModel typeModel)
        {
            if (typeModel.IsVoid)
            {
                return "void";
            }
            
            else if (typeModel.IsArray)
            {
                // Rank n yields n-1 commas, so rank 2 gives "[,]"; jagged arrays append one suffix
                // per level, giving e.g. "Int32[][]".
                string str = "[";
                for (int i = 0; i < typeModel.ArrayRank-1; i++)
                {
                    str += ",";
                }
                str += "]";
                return GetFullName(typeModel.ElementType) + str;
            }
            else if (typeModel.IsGenericType)
            {
                string ga = "";
                foreach (var g in typeModel.GenericArguments)
                {
                    ga += GetFullName(g);
                    ga += ",";
                }
                // Drops the trailing separator; with an empty argument list the result is
                // "Name<>".
                ga = ga.TrimEnd(new char[] { ',' });
                return typeModel.Name + "<" + ga + ">" ;
            }
            else
            {
                return GetDotNetTypeName(typeModel);
            }
        }

        private static string GetDotNetTypeName(TypeModel type)
        {
            // Only the bare Name is used, without Namespace.
            return type.Name;
        }
    }
   
}
