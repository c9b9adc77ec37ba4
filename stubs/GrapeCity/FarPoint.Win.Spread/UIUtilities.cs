// Stand-in for FarPoint.Win.Spread.UIUtilities (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace FarPoint.Win.Spread
{
    public static class UIUtilities
    {
        public static global::GrapeCity.Spreadsheet.Color FromFocusCellColor(global::GrapeCity.Spreadsheet.IWorkbook workbook, global::GrapeCity.Core.SchemeColor focusCellColor) => default!;
        public static global::GrapeCity.Core.SchemeColor CreateFocusCellColor(global::GrapeCity.Spreadsheet.IWorkbook workbook, global::GrapeCity.Spreadsheet.Color color) => default!;
    }
}
