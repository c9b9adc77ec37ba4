// Stand-in for GrapeCity.Spreadsheet.Charts.ChartHitTestResult (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public class ChartHitTestResult : global::GrapeCity.Spreadsheet.Drawing.HitTestResult
    {
        public static global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult FromElement(global::GrapeCity.Spreadsheet.Drawing.Shape shape) => default!;
        public global::GrapeCity.Spreadsheet.Charts.ChartHitTestType Type { get; set; }
        public static global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult FromElement(global::GrapeCity.Spreadsheet.Charts.ChartObject shape) => default!;
        public global::GrapeCity.Spreadsheet.Charts.ChartType GetSelectedChartType() => default!;
        public int DataPointIndex { get; set; }
    }
}
