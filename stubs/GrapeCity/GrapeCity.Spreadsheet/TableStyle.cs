// Stand-in for GrapeCity.Spreadsheet.TableStyle (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class TableStyle
    {
        public global::GrapeCity.Spreadsheet.IClone Clone(global::GrapeCity.Spreadsheet.Workbook workbook) => default!;
        public global::GrapeCity.Spreadsheet.TableStyleElement this[global::GrapeCity.Spreadsheet.TableStyleElementType @type] { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ITableStyleElements TableStyleElements { get; set; }
        public global::GrapeCity.Spreadsheet.GradientFillEffect GetGradientFillEffect(global::GrapeCity.Spreadsheet.TableStyleElementType element) => default!;
    }
}
