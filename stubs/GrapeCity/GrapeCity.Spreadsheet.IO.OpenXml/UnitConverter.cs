// Stand-in for GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.IO.OpenXml
{
    public class UnitConverter
    {
        public UnitConverter(int arg0) { }
        public static double InchesToPixels(double arg0) => default!;
        public static double CentimetersToPixels(double arg0) => default!;
        public static double PixelsToCentimeters(double value) => default!;
        public static double PixelsToInches(double value) => default!;
        public double PixelsToPoints(int fontSize) => default!;
        public double PointsToPixels(double size) => default!;
        public static int InchsToCentimeters(double topMargin) => default!;
        public static double CentimetersToInchs(double value) => default!;
        public static double InchesToPixels(double inches, double dpi) => inches * dpi;
    }
}
