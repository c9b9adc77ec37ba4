// Stand-in for GrapeCity.Drawing.Pen (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class Pen
    {
        public global::GrapeCity.Drawing.Brush Brush { get; set; }
        public static global::GrapeCity.Drawing.IAttributes Attributes { get; set; }
        public int Width { get; set; }
        public global::GrapeCity.Drawing.ILineEndHead LineEndHead { get; set; }
        public global::GrapeCity.Drawing.ILineEndTail LineEndTail { get; set; }
        public global::GrapeCity.Drawing.LineStyle Style { get; set; }
        public global::GrapeCity.Drawing.LineJoin LineJoin { get; set; }
        public double MiterLimit { get; set; }
        public bool Visible { get; set; }
        public global::GrapeCity.Drawing.DashStyle DashStyle { get; set; }
        public global::GrapeCity.Drawing.LineCap LineCap { get; set; }
        public global::GrapeCity.Spreadsheet.DashStop[] DashPattern { get; set; }
        public bool IsSet(object width) => default!;
    }
}
