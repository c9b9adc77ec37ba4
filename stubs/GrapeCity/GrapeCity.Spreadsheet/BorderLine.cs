// Stand-in for GrapeCity.Spreadsheet.BorderLine (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class BorderLine
    {
        public static global::GrapeCity.Spreadsheet.BorderLine Empty { get; set; }
        public static global::GrapeCity.Spreadsheet.BorderLine NoLine { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLineStyle Style { get; set; }
        public global::GrapeCity.Spreadsheet.Color Color { get; set; }
        public BorderLine(object borderLineStyle, object borderLineColor) { }
    }
}
