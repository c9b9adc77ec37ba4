// Stand-in for GrapeCity.Drawing.Rectangle (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class Rectangle
    {
        public bool IsInvalid { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Size { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public object Location { get; set; }
        public Rectangle(object x, object y, double right = default, double bottom = default) { }
        public global::System.Windows.Rect ToWpfRect() => default!;
        public void Offset(double arg0, double arg1) { }
        public static global::GrapeCity.Drawing.Rectangle Empty { get; set; }
        public static object Invalid { get; set; }
    }
}
