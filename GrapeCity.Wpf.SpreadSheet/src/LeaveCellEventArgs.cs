/*
 * Routed event data for BelnoRex.LeaveCellEvent, holding the worksheet, the cell being left and
 * the target cell given by NewRow and NewColumn. Cancel is the only writable member, and
 * OnLeaveCell returns its value to its caller after the event has been raised.
 */
using System.Windows;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class LeaveCellEventArgs : RoutedEventArgs
    {
        private int row;
        private int column;
        private bool cancel;
        private IWorksheet worksheet;
        private int newRow = -1;
        private int newColumn = -1;

        public LeaveCellEventArgs(BelnoRex spread, IWorksheet worksheet, int row, int column, int newRow, int newColumn)
            : base(BelnoRex.LeaveCellEvent, spread)
        {
            this.row = row;
            this.column = column;
            this.newRow = newRow;
            this.newColumn = newColumn;
            this.worksheet = worksheet;
        }

        public int Column
        {
            get { return column; }
        }

        public int Row
        {
            get { return row; }
        }

        public int NewColumn
        {
            get { return newColumn; }
        }

        public int NewRow
        {
            get { return newRow; }
        }

        /// <summary>
        /// Starts as false; a handler sets it to true to cancel, and OnLeaveCell returns whatever
        /// value is left here once all handlers have run.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        public IWorksheet Worksheet
        {
            get { return worksheet; }
        }
    }
}
