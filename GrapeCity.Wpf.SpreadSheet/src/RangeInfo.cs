/*
 * Abstract base holding a rectangular cell range as four virtual integer bounds. Only
 * derived-class constructors set them, and they are hidden from designers and IntelliSense.
 */
using GrapeCity.Spreadsheet;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Base class for RangeInfo
    /// </summary>
    public abstract class RangeInfo : StyleObjectInfo
    {
        private protected RangeInfo() { }

        private protected RangeInfo(int row, int column, int row2, int column2)
        {
            Row = row;
            Column = column;
            Row2 = row2;
            Column2 = column2;
        }

        /// <summary>
        /// Single-cell form: (3, 5) gives Row 3, Column 5, Row2 3, Column2 5.
        /// </summary>
        private protected RangeInfo(int row, int column) : this(row, column, row, column) { }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int Row { get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int Row2 { get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int Column { get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int Column2 { get; private set; }
    }
}
