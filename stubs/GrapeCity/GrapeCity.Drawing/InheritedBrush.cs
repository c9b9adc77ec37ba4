// Stand-in for GrapeCity.Drawing.InheritedBrush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class InheritedBrush : global::GrapeCity.Drawing.Brush
    {
        public global::GrapeCity.Drawing.Brush Brush { get; set; }
        public global::GrapeCity.Drawing.IBounds Bounds { get; set; }
    }
}
