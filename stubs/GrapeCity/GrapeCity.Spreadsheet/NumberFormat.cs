// Stand-in for GrapeCity.Spreadsheet.NumberFormat (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class NumberFormat
    {
        public static global::GrapeCity.Spreadsheet.NumberFormat General { get; set; }
        public global::GrapeCity.Spreadsheet.IFormatter GetFormatter(global::GrapeCity.Spreadsheet.IWorkbook owner, global::System.Globalization.CultureInfo culture = default) => default!;
        public bool IsEmpty() => default!;
        public static global::GrapeCity.Spreadsheet.NumberFormat Empty { get; set; }
        public NumberFormat(object nfDef) { }
        public string FormatCode { get; set; }
        public global::GrapeCity.Spreadsheet.ICellType CellType { get; set; }
    }
}
