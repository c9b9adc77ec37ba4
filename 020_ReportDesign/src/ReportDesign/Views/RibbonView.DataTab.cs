using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views
{
    partial class RibbonView
    {
        /// <summary>
        /// The Data tab's outline buttons: Show and Hide Detail need an outline on the active sheet;
        /// inside a pivot table Group follows whether the active pivot cell can be grouped and
        /// Ungroup mirrors it, elsewhere Group is on and Ungroup needs an outline.
        /// </summary>
        private void UpdateDataTabRibbonBar(BelnoRex spread)
        {
            var sheet = spread.Workbook.ActiveSheet as Worksheet;
            if (sheet == null)
                return;
            bool hasOutline = sheet.LayoutManager.GetMaxOutlineLevel(true) != 0 || sheet.LayoutManager.GetMaxOutlineLevel(false) != 0;
            bool isPivot = sheet.ActiveCell.PivotTable != null;
            dataTabItem.btnGroup.IsEnabled = !isPivot || GrapeCity.Spreadsheet.PivotTables.PivotTableHelper.CanGroup(spread.ActiveSheet.ActiveCell.PivotCell);
            dataTabItem.btnUnGroup.IsEnabled = isPivot ? dataTabItem.btnGroup.IsEnabled : hasOutline;
            dataTabItem.btnShowDetail.IsEnabled = hasOutline;
            dataTabItem.btnHideDetail.IsEnabled = hasOutline;
        }
    }
}
