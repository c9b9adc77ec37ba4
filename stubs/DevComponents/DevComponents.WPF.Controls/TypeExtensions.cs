// Stand-in for the DevComponents WPF controls' type helpers (DevComponents.WPF.Controls.TypeExtensions): written from their callers in the report designer's copy of the controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevComponents.WPF.Controls
{
    public static class TypeExtensions
    {
        public static bool IsNullable(this Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);

        static Type Underlying(Type type) => Nullable.GetUnderlyingType(type) ?? type;

        public static bool IsNumericIntegral(this Type type)
        {
            switch (Type.GetTypeCode(Underlying(type)))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    return true;
            }
            return false;
        }

        public static bool IsNumeric(this Type type)
        {
            var code = Type.GetTypeCode(Underlying(type));
            return IsNumericIntegral(type) || code == TypeCode.Single || code == TypeCode.Double || code == TypeCode.Decimal;
        }

        public static bool IsEnumerable(this Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        public static bool IsCollection(this Type type) => typeof(ICollection).IsAssignableFrom(type) || type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));

        public static bool IsList(this Type type) => typeof(IList).IsAssignableFrom(type);

        public static bool IsGenericList(this Type type) => type.GetInterfaces().Append(type).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));

        public static bool IsReadOnlyCollection(this Type type) => type.IsArray || type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReadOnlyCollection<>)) && !IsList(type) && !IsCollection(type);

        /// <summary>The element type of a collection type (object when it cannot tell).</summary>
        public static Type GetCollectionMemberType(this Type type)
        {
            if (type.IsArray) return type.GetElementType();
            var enumerable = type.GetInterfaces().Append(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }
    }
}
