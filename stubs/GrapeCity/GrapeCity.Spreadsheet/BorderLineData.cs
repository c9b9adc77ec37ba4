// Stand-in for GrapeCity.Spreadsheet.BorderLineData (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class BorderLineData
    {
        public int Thickness { get; set; }
        public global::System.Collections.Generic.IEnumerable<double> FarDash { get; set; }
        public global::System.Collections.Generic.IEnumerable<double> MiddleDash { get; set; }
        public int DrawingThickness { get; set; }
        public double StrokeDashOffset { get; set; }
    }
}
