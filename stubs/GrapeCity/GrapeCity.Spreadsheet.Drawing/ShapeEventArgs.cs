// Stand-in for GrapeCity.Spreadsheet.Drawing.ShapeEventArgs (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class ShapeEventArgs
    {
        public global::GrapeCity.Spreadsheet.Drawing.ShapeChangeType Type { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.IShape Shape { get; set; }
        public global::GrapeCity.Spreadsheet.IShapes Shapes { get; set; }
    }
}
