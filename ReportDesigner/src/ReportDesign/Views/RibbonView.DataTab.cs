using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views
{
    partial class RibbonView
    {
        /// <summary>
        /// The Data tab's outline buttons, for the active sheet (see DataRibbonTabItem.UpdateOutlineButtons).
        /// </summary>
        private void UpdateDataTabRibbonBar(BelnoRex spread)
        {
            var sheet = spread.Workbook.ActiveSheet as Worksheet;
            if (sheet == null)
                return;
            dataTabItem.UpdateOutlineButtons(spread, sheet, sheet.ActiveCell.PivotTable != null);
        }
    }
}
