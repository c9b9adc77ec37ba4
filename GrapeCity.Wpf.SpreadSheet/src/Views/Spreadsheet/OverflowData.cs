using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Threading;
using GrapeCity.Spreadsheet.UndoRedo;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// A list of column ranges that text overflows into. Each range includes Column and excludes
    /// Column2. GetIntersectedRange expects the ranges to be sorted by Column.
    /// </summary>
    internal sealed class OverflowData : List<OverflowData.OverflowRange>
    {
        public struct OverflowRange
        {
            internal OverflowRange(int index1, int index2)
            {
                this.Column = index1;
                this.Column2 = index2;
            }

            public int Column { get; set; }

            public int Column2 { get; set; }

            public bool IsEmpty() =>this.Column < 0;

            public bool Contains(int index) => this.Column <= index && index < this.Column2;

            /// <summary>
            /// A negative Column marks a range as empty.
            /// </summary>
            public static readonly OverflowRange Empty = new OverflowRange(-1, -1);
        }

        public void Add(int index, int index2)
        {
            this.Add(new OverflowRange(index, index2));
        }

        public bool Contains(int column)
        {
            for (int i = 0, iCount = this.Count; i < iCount; i++)
            {
                if (this[i].Contains(column)) return true;
            }
            return false;
        }
        /// <summary>
        /// Starts at the first range that reaches column, then returns the span from that range's
        /// start to the end of the last range that starts at or before column2. Example: with ranges
        /// [1,3), [5,8), [10,12), the call (2,6) returns [1,8). Returns Empty when no range reaches column, or when the first such
        /// range starts after column2.
        /// </summary>
        internal OverflowRange GetIntersectedRange(int column, int column2)
        {
            for (int i = 0, iCount = this.Count; i < iCount; i++)
            {
                var ov = this[i];
                if (ov.Column2 >= column)
                {
                    column = ov.Column;
                    if (ov.Column > column2) return OverflowRange.Empty;
                    for (int j = i + 1; j < iCount; j++)
                    {
                        ov = this[j];

                        // Returns on the first later range that starts past column2, so the
                        // previous range's end is used.
                        if (ov.Column > column2) return new OverflowRange(column, this[j - 1].Column2);
                    }
                    return new OverflowRange(column, this[iCount - 1].Column2);
                }
            }
            return OverflowRange.Empty;
        }
    }
}
