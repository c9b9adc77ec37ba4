/*
 * Routed event data for BelnoRex.EnterCellEvent. OnEnterCell creates it with the active sheet and
 * the row and column being entered. All values are fixed at construction and cannot be changed
 * afterwards.
 */
using System.Windows;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class EnterCellEventArgs : RoutedEventArgs
    {
        private int row;
        private int column;
        private IWorksheet worksheet;

        public EnterCellEventArgs(BelnoRex spread, IWorksheet worksheet, int row, int column)
            : base(BelnoRex.EnterCellEvent, spread)
        {
            this.row = row;
            this.column = column;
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

        public IWorksheet Worksheet
        {
            get { return worksheet; }
        }
    }
}
