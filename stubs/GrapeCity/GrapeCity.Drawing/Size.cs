// Stand-in for GrapeCity.Drawing.Size (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class Size
    {
        public Size(double width, double height) { }
        public double Width { get; set; }
        public double Height { get; set; }
        public static global::GrapeCity.Drawing.Size Empty { get; set; }
        public Size() { }
    }
}
