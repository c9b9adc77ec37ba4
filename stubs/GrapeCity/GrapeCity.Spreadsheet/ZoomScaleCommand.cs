// Stand-in for GrapeCity.Spreadsheet.ZoomScaleCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ZoomScaleCommand
    {
        public ZoomScaleCommand(global::GrapeCity.Spreadsheet.Worksheet sheet, int zoomScale) { }
    }
}
