/*
 * Small helpers: a linear, Equals-based index search over any Array, a reverse lookup from value
 * to key, and a reposition operation for non-generic lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevComponents.WPF.Controls
{
    public static class CollectionExtensions
    {
        public static int IndexOf(this Array array, object value)
        {
            var index = 0;
            // Null elements are skipped, so they never match.
            foreach (var item in array)
            {
                if (item != null && item.Equals(value))
                    return index;

                index++;
            }

            return -1;
        }

        /// <summary>
        /// This is a linear scan that returns the first matching key, or default(K) when none
        /// matches, which cannot be told apart from a real default key.
        /// </summary>
        public static K KeyFromValue<K, V>(this IDictionary<K, V> dictionary, V value)
        {
            foreach (K k in dictionary.Keys)
            {
                V v = dictionary[k];
                if (v != null && v.Equals(value))
                    return k;
            }

            return default(K);
        }

        /// <summary>
        /// newIndex counts positions before removal. Example: with [A,B,C,D], Move(A,3) lowers the
        /// target to 2, removes A to give [B,C,D], and inserts it there, giving [B,C,A,D].
        /// </summary>
        public static void Move(this IList list, object item, int newIndex)
        {
            var index = list.IndexOf(item);

            if (index == newIndex)
            {
                return;
            }

            if (index < newIndex)
            {
                newIndex--;
            }

            list.RemoveAt(index);
            list.Insert(newIndex, item);
        }
    }
}
