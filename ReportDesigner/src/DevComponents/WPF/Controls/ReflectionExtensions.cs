using System;
using System.ComponentModel;
using System.Reflection;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// This class provides extension methods specific to the framework's needs for Reflection.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Gets the specified attribte assigned to a <see cref="PropertyDescriptor"/> if it is available.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="Attribute"/> to look for.</typeparam>
        /// <param name="property"></param>
        /// <returns>The <see cref="Attribute"/> or <c>null</c> if one is not found.</returns>
        public static T GetAttribute<T>(this PropertyDescriptor property) where T : Attribute
        {
            // Returns the first match in attribute order; a type derived from T also counts.
            foreach (Attribute attribute in property.Attributes)
                if (attribute is T)
                    return (T)attribute;

            return null;
        }

        /// <summary>
        /// Checks if the specified source object has the property path specified.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static Boolean HasProperty(this object source, string propertyPath)
        {
            PropertyInfo property;
            object value, directSource;
            // The result is true even when the final value is null; it is false when any segment
            // is missing or an earlier segment is null.
            return ParseProperty(source, propertyPath, out property, out value, out directSource);
        }

        /// <summary>
        /// Retreives the <see cref="PropertyInfo"/> for the specified path, or <c>null</c> if it 
        /// is not valid.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static PropertyInfo GetProperty(this object source, string propertyPath)
        {
            PropertyInfo info;
            object value, directSource;
            if (!ParseProperty(source, propertyPath, out info, out value, out directSource))
                return null;
            return info;
        }

        /// <summary>
        /// Retreives the <see cref="PropertyInfo"/> for the specified path, or <c>null</c> if it 
        /// is not valid.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static PropertyInfo GetProperty(this object source, string propertyPath, out object directSource)
        {
            PropertyInfo info;
            object value;
            if (!ParseProperty(source, propertyPath, out info, out value, out directSource))
                return null;
            return info;
        }

        /// <summary>
        /// Retrieves the value of the path specified.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static object GetPropertyValue(this object source, string propertyPath)
        {
            object value, directSource;
            PropertyInfo info;
            // The success flag is dropped, so a missing path and a null value both return null.
            ParseProperty(source, propertyPath, out info, out value, out directSource);
            return value;
        }

        private static Boolean ParseProperty(Object source, String propertyPath, out PropertyInfo property, out object value, out object directSource)
        {
            property = null;
            value = null;
            directSource = null;

            // A null path throws here. An empty path gives one empty segment, which matches no
            // property and yields false.
            var path = propertyPath.Split('.');
            var current = source;

            for (int i = 0; i < path.Length && current != null; i++)
            {
                String prop = path[i];
                dynamic index = null;
                int indexStart = prop.IndexOf('[');
                // Expects "Name[key]" with ']' as the last character; for "Items[0]" the index
                // text is "0". "[..." at position 0 or an empty "[]" is not treated as an index.
                if (indexStart > 0 && indexStart < prop.Length - 2)
                {
                    string indexStr = prop.Substring(indexStart + 1, prop.Length - indexStart - 2);

                    Int32 intIndex;
                    Double doubleIndex;
                    // The key is tried as an int, then as a double parsed with the current
                    // culture, and otherwise used as a string.
                    index = int.TryParse(indexStr, out intIndex) ? intIndex :
                        (double.TryParse(indexStr, out doubleIndex) ? (Object)doubleIndex : indexStr);
                    prop = prop.Substring(0, indexStart);
                }
                property = current.GetType().GetProperty(prop);
                if (property == null)
                    return false;
                // directSource ends up as the object that owns the last property in the path.
                directSource = current;
                // The indexer call is dynamic, so a collection without an indexer for that key
                // type throws at run time instead of returning false.
                current = index != null ?
                    ((dynamic)(property.GetValue(current, null)))[index] :
                        property.GetValue(current, null);
                if (i + 1 >= path.Length)
                {
                    value = current;
                    return true;
                }
            }
            // Reached only when an intermediate value is null before the path ends.
            return false;
        }
    }
}
