/*
 * Formula-reference adapter for table headers. Each range adjustment goes first to the table
 * control's header adjustment, along with whether the click count exceeds one, and the returned
 * column-selecting mode is stored. The base merged-cell extension runs afterwards, with a click
 * count of 1, only when the control reports that it adjusted the range.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Theming.Internal;
using GrapeCity.Wpf.SpreadSheet.UI.Models;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class TableHeaderFormulaSelectionAdapter : FormulaSelectionAdapter
    {
        TableControl _tableControl;
        TableColumnSelectingMode _tableColumnSelectingMode;

        public TableHeaderFormulaSelectionAdapter(BelnoRex spread, TableControl tableControl) : base(spread)
        {
            _tableControl = tableControl;
        }

        protected override void AdjustSelectionRange(GrapeCity.Spreadsheet.Worksheet worksheet, ref int row, ref int column, ref int row2, ref int column2, bool startCellSelecting, int clickCount = 1)
        {
            bool adjusted;
            _tableColumnSelectingMode = _tableControl.AdjustTableHeaderSelectionRange(_spread,
                ref row, ref column, ref row2, ref column2, startCellSelecting, true, out adjusted, (clickCount > 1));

            if (adjusted)
            {
                base.AdjustSelectionRange(worksheet, ref row, ref column, ref row2, ref column2, startCellSelecting, 1);
            }
        }
    }
}
