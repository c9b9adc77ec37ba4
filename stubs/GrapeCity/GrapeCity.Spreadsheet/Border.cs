// Stand-in for GrapeCity.Spreadsheet.Border (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Border
    {
        public global::GrapeCity.Spreadsheet.BorderLine Top { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLine Left { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLine Right { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLine Bottom { get; set; }
        public bool DiagonalDown { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLine Diagonal { get; set; }
        public bool DiagonalUp { get; set; }
        public static global::GrapeCity.Spreadsheet.Border Empty { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLine Horizontal { get; set; }
        public global::GrapeCity.Spreadsheet.BorderLine Vertical { get; set; }
        public Border(global::GrapeCity.Spreadsheet.BorderLine borderline) { }
        public static global::GrapeCity.Spreadsheet.Border NoBorder { get; set; }
        public bool IsEmpty() => default!;
        public bool IsDisplayable() => default!;
    }
}
