// Stand-in for GrapeCity.Wpf.SpreadSheet.SpreadsheetHelper (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class SpreadsheetHelper
    {
        public static void GetLinearGradientPoints(double angle, out global::System.Windows.Point startPointFill, out global::System.Windows.Point endPointFill) { startPointFill = default!; endPointFill = default!; }
        public static global::System.IFormatProvider InvariantCulture { get; set; }
        public static global::System.Windows.Rect ToWpfRect(global::GrapeCity.Drawing.Rectangle bounds) => default!;
        public static double GetNumericValue(object cellValue) => default!;
        internal static T FindFirstVisualParent<T>(global::System.Windows.Controls.UserControl arg0, object arg1 = default) => default!;
        public static bool IsZero(object value) => default!;
        public static global::System.Windows.MessageBoxResult ValidateCell(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, ref global::GrapeCity.Wpf.SpreadSheet.CellType.EditingData editValue) => default!;
        public static global::System.Windows.Media.Color ToPlatformColor(global::GrapeCity.Spreadsheet.Color c, global::GrapeCity.Spreadsheet.IWorkbook workbook) => default!;
        public static global::GrapeCity.Drawing.LineStyle SolidLineStyle { get; set; }
        public static void CheckValidFormula(global::GrapeCity.Spreadsheet.Worksheet worksheet, string formula, int baseRow, int baseColumn, global::GrapeCity.Spreadsheet.CfValueType valueType, global::GrapeCity.Spreadsheet.FormatConditionType cellValue, bool arg6) { }
        public static global::System.Windows.Media.Color ToPlatformColor(global::GrapeCity.Spreadsheet.Color c, global::GrapeCity.Spreadsheet.Workbook workbook) => default!;
    }
}
