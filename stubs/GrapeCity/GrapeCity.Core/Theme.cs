// Stand-in for GrapeCity.Core.Theme (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Core
{
    public class Theme
    {
        public static void SetDefaultFontSize(double arg0) { }
        public void GetRenderFont(global::GrapeCity.Spreadsheet.IWorkbook workbook, ref global::GrapeCity.Spreadsheet.Font t) { }
        public global::GrapeCity.Core.IFontScheme FontScheme { get; set; }
        public string Name { get; set; }
    }
}
