// Stand-in for GrapeCity.Spreadsheet.Drawing.GraphicFrame (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class GraphicFrame : global::GrapeCity.Spreadsheet.Drawing.Shape
    {
        public object GraphicObject { get; set; }
    }
}
