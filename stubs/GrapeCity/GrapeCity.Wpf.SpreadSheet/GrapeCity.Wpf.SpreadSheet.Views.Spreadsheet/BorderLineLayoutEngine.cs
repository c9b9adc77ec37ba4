// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.BorderLineLayoutEngine (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class BorderLineLayoutEngine
    {
        public static global::GrapeCity.Spreadsheet.BorderLineData GetBorderLineData(ref global::GrapeCity.Spreadsheet.BorderLine borderLine) => default!;
        public static void DrawBorderGridLine(global::System.Windows.Controls.Panel arg0, object context, int startRow, int startColumn, int maxRow, int maxCol, global::System.Windows.Size availableSize) { }
        internal static global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ComboLine CreateComBoLine(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.BorderLine diagonalLine) => default!;
    }
}
