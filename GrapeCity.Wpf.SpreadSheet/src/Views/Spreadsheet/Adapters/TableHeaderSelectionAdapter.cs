/*
 * Worksheet selection adapter for table headers. AdjustSelectionRange passes the range to the
 * table control's header adjustment with false where the formula adapter passes true, plus whether
 * the click count exceeds one. It stores the returned mode and applies the base merged-cell
 * extension only when the control reports an adjustment. AdjustExtendSelection reads that stored
 * mode, so it reflects the latest AdjustSelectionRange call, and it falls back to the base
 * extension when the control declines.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Theming.Internal;
using GrapeCity.Wpf.SpreadSheet.UI.Models;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class TableHeaderSelectionAdapter : WorksheetSelectionAdapter
    {
        TableControl _tableControl;
        TableColumnSelectingMode _tableColumnSelectingMode;

        public TableHeaderSelectionAdapter(BelnoRex spread, TableControl tableControl) : base(spread, null)
        {
            _tableControl = tableControl;
        }

        protected override void AdjustSelectionRange(GrapeCity.Spreadsheet.Worksheet worksheet, ref int row, ref int column, ref int row2, ref int column2, bool startCellSelecting, int clickCount = 1)
        {
            bool adjusted;
            _tableColumnSelectingMode = _tableControl.AdjustTableHeaderSelectionRange(_spread, 
                ref row, ref column, ref row2, ref column2, startCellSelecting, false, out adjusted, (clickCount > 1));

            if (adjusted)
            {
                base.AdjustSelectionRange(worksheet, ref row, ref column, ref row2, ref column2, startCellSelecting, 1);
            }
        }

        protected override void AdjustExtendSelection(ref int row2, ref int column2)
        {
            if (!_tableControl.AdjustTableHeaderExtendSelection(_tableColumnSelectingMode, ref row2, ref column2))
            {
                base.AdjustExtendSelection(ref row2, ref column2);
            }
        }
    }
}
