// Stand-in for GrapeCity.Spreadsheet.BoundaryAdorner (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class BoundaryAdorner
    {
        public global::GrapeCity.Spreadsheet.Drawing.Shape GcShape { get; set; }
    }
}
