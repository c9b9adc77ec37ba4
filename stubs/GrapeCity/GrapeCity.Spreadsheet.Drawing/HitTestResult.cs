// Stand-in for GrapeCity.Spreadsheet.Drawing.HitTestResult (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class HitTestResult
    {
        public global::GrapeCity.Spreadsheet.Charts.ISeries Series { get; set; }
        public global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult CreateSeriesHitTest() => default!;
        public global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult CreateDataLabelHitTest() => default!;
        public global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult CreateSeriesLinesHitTest() => default!;
        public global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult CreateLegendHitTest() => default!;
        public global::GrapeCity.Spreadsheet.Charts.IChart Chart { get; set; }
    }
}
