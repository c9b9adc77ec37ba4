// Stand-in for GrapeCity.Wpf.SpreadSheet.ArrayHelper, the array helper of GrapeCity.Wpf.SpreadSheet's commands, dialogs and 3-D shapes.
#nullable disable
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal static class ArrayHelper
    {
        public static T[] Clone<T>(T[] array, int index, int length)
        {
            if (array == null) return null;
            var copy = new T[length];
            Array.Copy(array, index, copy, 0, length);
            return copy;
        }

        public static void FindTopLeft(global::GrapeCity.Spreadsheet.Reference[] references, out int row, out int column)
        {
            row = 0; column = 0;
            if (references == null || references.Length == 0) return;
            row = int.MaxValue; column = int.MaxValue;
            foreach (var reference in references)
            {
                if (reference == null) continue;
                row = Math.Min(row, reference.Row);
                column = Math.Min(column, reference.Column);
            }
            if (row == int.MaxValue) row = 0;
            if (column == int.MaxValue) column = 0;
        }

        /// <summary>Indexes 0..count-1 ordered by their values, smallest first; equal values keep their order.</summary>
        public static int[] GetSortedIndexes(int[] values, int count, bool arg2, bool arg3)
        {
            var indexes = new int[count];
            for (int i = 0; i < count; i++) indexes[i] = i;
            var keys = new int[count];
            Array.Copy(values, keys, count);
            Array.Sort(keys, indexes);
            // Array.Sort is not stable: restore the original order among equal values
            for (int start = 0; start < count;)
            {
                int end = start + 1;
                while (end < count && keys[end] == keys[start]) end++;
                Array.Sort(indexes, start, end - start);
                start = end;
            }
            return indexes;
        }
    }
}
