using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Holds extension methods for IEnumerable.
    ///</summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Returns true if source has at least one element otherwise false (when source is empty).
        /// </summary>
        /// <param name="enumerable"></param>
        public static bool HasItems(this System.Collections.IEnumerable enumerable)
        {
            // Returns at the first element, so at most one item is enumerated. A null sequence
            // throws NullReferenceException.
            foreach (object o in enumerable)
                return true;
            return false;
        }
        /// <summary>
        /// Returns count of the elements in sequence.
        /// </summary>
        /// <param name="enumerable"></param>
        public static int Count(this System.Collections.IEnumerable enumerable)
        {
            // Walks the whole sequence on every call; collections get no shortcut through their
            // Count property.
            int i = 0;
            foreach (var o in enumerable)
                i++;
            return i;
        }
    }
}
