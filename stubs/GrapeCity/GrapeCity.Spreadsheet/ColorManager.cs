// Stand-in for GrapeCity.Spreadsheet.ColorManager (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ColorManager
    {
        public global::GrapeCity.Spreadsheet.Color ToArgbColor(global::GrapeCity.Spreadsheet.IWorkbook workbookInternal, global::GrapeCity.Spreadsheet.Color colorGC) => default!;
        public object ToArgb(global::GrapeCity.Spreadsheet.Workbook workbook, ref global::GrapeCity.Spreadsheet.Fill sortFill) => default!;
        public global::GrapeCity.Spreadsheet.Color ToArgbColor(global::GrapeCity.Spreadsheet.IWorkbook workbook, global::GrapeCity.Core.SchemeColor schemeColor) => default!;
    }
}
