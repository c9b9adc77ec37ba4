// Stand-in for GrapeCity.Spreadsheet.StyleFormat (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class StyleFormat
    {
        public global::GrapeCity.Spreadsheet.Font Font { get; set; }
        public global::GrapeCity.Spreadsheet.Alignment Alignment { get; set; }
        public global::GrapeCity.Spreadsheet.Fill Fill { get; set; }
        public bool IsEmpty() => default!;
        public global::GrapeCity.Spreadsheet.NumberFormat NumberFormat { get; set; }
        public global::GrapeCity.Spreadsheet.Border Border { get; set; }
        public static global::GrapeCity.Spreadsheet.StyleFormat Empty { get; set; }
        public global::GrapeCity.Spreadsheet.CellProtection Protection { get; set; }
        public string NumberFormatCode { get; set; }
        public void ScaleFont(double arg0) { }
        public global::GrapeCity.Spreadsheet.IFormatter GetFormatter(global::GrapeCity.Spreadsheet.IWorkbook wb, global::System.Globalization.CultureInfo culture = default) => default!;
        public global::GrapeCity.Spreadsheet.StyleFormatApplyment Applyment { get; set; }
    }
}
