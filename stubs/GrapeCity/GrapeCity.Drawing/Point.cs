// Stand-in for GrapeCity.Drawing.Point (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class Point
    {
        public Point(double arg0, double arg1) { }
        public double X { get; set; }
        public double Y { get; set; }
        public Point() { }
    }
}
