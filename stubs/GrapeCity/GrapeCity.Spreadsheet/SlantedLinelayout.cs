// Stand-in for GrapeCity.Spreadsheet.SlantedLinelayout (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Both methods compute nothing: they ignore every line passed in and return null for each out
    /// array.
    /// </summary>
    public class SlantedLinelayout
    {
        public static void LayoutDiagonal(bool isUp, global::GrapeCity.Spreadsheet.BorderLine mainLine, global::GrapeCity.Spreadsheet.BorderLine topLine, global::GrapeCity.Spreadsheet.BorderLine bottomLine, global::GrapeCity.Spreadsheet.BorderLine leftLine, global::GrapeCity.Spreadsheet.BorderLine rightLine, out double[] xAdjustData, out double[] yAdjustData, out double[] clipOffsetXAdjustData, out double[] clipOffsetYAdjustData) { xAdjustData = default!; yAdjustData = default!; clipOffsetXAdjustData = default!; clipOffsetYAdjustData = default!; }
        public static void Layout(global::GrapeCity.Spreadsheet.UI.BorderLayoutEngine borderLineLayoutEngine, global::GrapeCity.Spreadsheet.BordersIndex bordersIndex, global::GrapeCity.Spreadsheet.BorderLine mainLine, global::GrapeCity.Spreadsheet.BorderLine previousLine, global::GrapeCity.Spreadsheet.BorderLine nextLine, global::GrapeCity.Spreadsheet.BorderLine previousBreaker1, global::GrapeCity.Spreadsheet.BorderLine previousBreaker2, global::GrapeCity.Spreadsheet.BorderLine nextBreaker1, global::GrapeCity.Spreadsheet.BorderLine nextBreaker2, out double[] xAdjustData, out double[] yAdjustData) { xAdjustData = default!; yAdjustData = default!; }
    }
}
