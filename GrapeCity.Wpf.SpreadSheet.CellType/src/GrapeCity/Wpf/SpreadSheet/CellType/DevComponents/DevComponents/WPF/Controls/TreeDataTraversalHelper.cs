using System;
using System.Collections;
using System.Reflection;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Class that can help with enumerating tree shaped data.
    /// </summary>
    public class TreeDataTraversalHelper
    {
        /// <summary>
        /// Searches the data objects starting from root recursively discovering all public properties that are defined in objects that are of IEnumerable
        /// type. If object is not enumerable itself it looks at it's properties for IEnumerable properties. The method can be used to discover items
        /// in any shape and form particularly in trees provided the descendants are exposed as collections.
        /// </summary>
        /// <typeparam name="T">The type of the item to find.</typeparam>
        /// <param name="root">The root collection to look at.</param>
        /// <param name="itemMatch">The predicate that determines if item is found.</param>
        /// <param name="path">The path through which we got to the matched item.</param>
        /// <returns>Returns an instance of item found or default value if item is not found.</returns>
        public T FindItemInTree<T>(IEnumerable root, Predicate<T> itemMatch, ref Stack path)
        {
            // Depth-first, first match wins. The path is filled on the way back out, so after a
            // hit the top of the stack is the outermost ancestor and the matched item is at the
            // bottom. A null item in the collection would throw at GetType.
            foreach (object item in root)
            {
                if (item is T)
                {
                    var result = (T)item;
                    if (itemMatch(result))
                    {
                        path.Push(result);
                        return result;
                    }
                }

                // enumerate all public instance properties
                PropertyInfo[] properties = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var property in properties)
                {
                    if (TypeExtensions.IsEnumerable(property.PropertyType))
                    {
                        var value = property.GetValue(item, null) as IEnumerable;
                        if (value != null)
                        {
                            var retVal = FindItemInTree(value, itemMatch, ref path);
                            // A match that equals default(T), such as 0 for a value type or a
                            // null, is reported as not found, and the search then goes on.
                            if (!object.Equals(retVal, default(T)))
                            {
                                path.Push(item);
                                return retVal;
                            }
                        }
                    }
                }
            }
            return default(T);
        }
    }
}
