/*
 * Brings a worksheet range up to date through EnsureCalculated, but skips the call while the
 * workbook set's calculation engine has calculation suspended.
 */
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal static class CalcHelper
    {
        public static void EnsureCalculated(GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, int row2, int column2)
        {
            if (worksheet.WorkbookSet.CalculationEngine.SuspendCalculation)
                return;
            worksheet.EnsureCalculated(row, column, row2, column2, false);
        }
    }
}
