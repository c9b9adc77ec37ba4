/*
 * Formula-reference selection adapter tied to a table control. Unless the control's selection mode
 * is Worksheet, the control adjusts the dragged range and returns a column-selecting mode, which
 * is stored. In Worksheet mode, the base merged-cell extension applies with a click count of 1.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Theming.Internal;
using GrapeCity.Wpf.SpreadSheet.UI.Models;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class TableFormulaSelectionAdapter : FormulaSelectionAdapter
    {
        TableControl _tableControl;
        TableColumnSelectingMode _tableColumnSelectingMode;

        public TableFormulaSelectionAdapter(BelnoRex spread, TableControl tableControl) : base(spread)
        {
            _tableControl = tableControl;
        }

        protected override void AdjustSelectionRange(GrapeCity.Spreadsheet.Worksheet worksheet, ref int row, ref int column, ref int row2, ref int column2, bool startCellSelecting, int clickCount = 1)
        {
            if (_tableControl.SelectionMode != TableSelectionMode.Worksheet)
            {
                _tableColumnSelectingMode = _tableControl.AdjustTableSelectionRange(_spread,
                    ref row, ref column, ref row2, ref column2, startCellSelecting, true);
            }
            else
            {
                base.AdjustSelectionRange(worksheet, ref row, ref column, ref row2, ref column2, startCellSelecting, 1);
            }
        }
    }
}
