// Stand-in for GrapeCity.Spreadsheet.GradientStop (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class GradientStop
    {
        public GradientStop(double arg0, global::GrapeCity.Spreadsheet.Color color1) { }
    }
}
