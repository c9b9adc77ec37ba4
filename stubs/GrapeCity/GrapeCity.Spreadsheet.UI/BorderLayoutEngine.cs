// Stand-in for GrapeCity.Spreadsheet.UI.BorderLayoutEngine (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    /// <summary>
    /// The constructor arguments are ignored and StartPainting and StopPainting are empty. Every
    /// query returns its type's default, so IsEmptyOrNoLine and both CanLink overloads give false
    /// and no border line is ever computed.
    /// </summary>
    public class BorderLayoutEngine
    {
        public void StartPainting() { }
        public void StopPainting() { }
        public BorderLayoutEngine(global::GrapeCity.Spreadsheet.Worksheet worksheet, double arg1, bool arg2, bool arg3) { }
        public global::GrapeCity.Spreadsheet.BorderLine GetBorderLine(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Printing.IMergeCellSupport mergeCellSupport, global::GrapeCity.Spreadsheet.IWorksheetNavigator visibleLayoutSupport, int modelRowIndex, int modelColumnIndex, global::GrapeCity.Spreadsheet.BordersIndex borderIndex, bool forLayout, global::GrapeCity.Spreadsheet.BordersIndex layoutPositionIndex) => default!;
        public static global::GrapeCity.Spreadsheet.BorderLineData GetBorderLineData(global::GrapeCity.Spreadsheet.BorderLine borderLine) => default!;
        public global::GrapeCity.Spreadsheet.BorderLine GetBorderLine(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.LayoutManager mergeCellSupport, global::GrapeCity.Spreadsheet.IWorksheetNavigator visibleLayoutSupport, int modelRowIndex, int modelColumnIndex, global::GrapeCity.Spreadsheet.BordersIndex borderIndex, bool forLayout, global::GrapeCity.Spreadsheet.BordersIndex layoutPositionIndex) => default!;
        public static bool IsEmptyOrNoLine(global::GrapeCity.Spreadsheet.BorderLineStyle style) => default!;
        public static bool CanLink(ref global::GrapeCity.Spreadsheet.BorderLine line1, ref global::GrapeCity.Spreadsheet.BorderLine line2) => default;
        public bool CanLink(global::GrapeCity.Spreadsheet.BorderLine line1, global::GrapeCity.Spreadsheet.BorderLine line2, global::GrapeCity.Spreadsheet.BorderLine line3) => default;
    }
}
