// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.TypeExtensions: type and sequence tests of the private copy of a third-party control set.
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public static class TypeExtensions
    {
        /// <summary>True for a type that enumerates items (strings excepted, they enumerate characters).</summary>
        public static bool IsEnumerable(this Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        public static bool IsCollection(this Type type) => type != null && (typeof(ICollection).IsAssignableFrom(type) || type.GetInterfaces().Append(type).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)));

        public static bool IsList(this Type type) => type != null && typeof(IList).IsAssignableFrom(type);

        public static bool IsGenericList(this Type type) => type != null && type.GetInterfaces().Append(type).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));

        /// <summary>The item type of a collection type (its generic argument, or the element type of an array), else object.</summary>
        public static Type GetCollectionMemberType(this Type type)
        {
            if (type == null) return null;
            if (type.IsArray) return type.GetElementType();
            var generic = type.GetInterfaces().Append(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return generic?.GetGenericArguments()[0] ?? typeof(object);
        }

        public static bool HasItems(this IEnumerable items) => items != null && items.GetEnumerator().MoveNext();
    }
}
