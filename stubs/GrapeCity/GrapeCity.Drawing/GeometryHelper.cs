// Stand-in for GrapeCity.Drawing.GeometryHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class GeometryHelper
    {
        public static global::GrapeCity.Drawing.IIntersectionVector IntersectionVector(global::GrapeCity.Drawing.Point point0Top, global::GrapeCity.Drawing.Point point0Bottom, global::GrapeCity.Drawing.Point point1Top, global::GrapeCity.Drawing.Point point1Bottom) => default!;
        public static double ToRadians(double rotateAngle) => default!;
        public static object Rotate(global::GrapeCity.Drawing.Rectangle arg0, double arg1, double arg2, double arg3) => default!;
        public static void MinMax(object points, out double minX, out double maxX, out double minY, out double maxY) { minX = default!; maxX = default!; minY = default!; maxY = default!; }
    }
}
