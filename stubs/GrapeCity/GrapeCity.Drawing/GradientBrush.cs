// Stand-in for GrapeCity.Drawing.GradientBrush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class GradientBrush : global::GrapeCity.Drawing.Brush
    {
        public double Angle { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::GrapeCity.Drawing.IGradientStopsItem> GradientStops { get; set; }
        public bool RotateWithShape { get; set; }
        public global::GrapeCity.Drawing.Rect TileRect { get; set; }
        public global::GrapeCity.Drawing.Rectangle FillToRect { get; set; }
        public global::GrapeCity.Drawing.PathShadeType PathShadeType { get; set; }
    }
}
