// Stand-in for GrapeCity.Spreadsheet.Utils (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Utils
    {
        public static void Swap(ref int startPage, ref int endPage) { }
        public static double ZoomScaleIncludeDpi(global::System.Windows.Controls.Panel arg0) => default!;
    }
}
