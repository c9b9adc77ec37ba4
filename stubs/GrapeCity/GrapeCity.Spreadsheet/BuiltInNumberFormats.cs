// Stand-in for GrapeCity.Spreadsheet.BuiltInNumberFormats (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class BuiltInNumberFormats
    {
        public static global::GrapeCity.Spreadsheet.IFormatter GetBuiltInFormatter(global::GrapeCity.Spreadsheet.IWorkbook workbook, int arg1, object arg2 = default) => default!;
        public static global::GrapeCity.Spreadsheet.NumberFormat GetBuiltInNumberFormat(int arg0, object arg1 = default) => default!;
        public static int GetBuiltInId(string nfDef) => default!;
        public static global::GrapeCity.Spreadsheet.NumberFormat GetPredefinedNumberFormat(global::GrapeCity.Spreadsheet.PredefinedNumberFormats format, global::System.Globalization.CultureInfo culture, int arg2) => default!;
    }
}
