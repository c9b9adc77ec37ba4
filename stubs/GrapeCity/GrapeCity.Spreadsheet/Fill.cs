// Stand-in for GrapeCity.Spreadsheet.Fill (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Fill
    {
        public global::GrapeCity.Spreadsheet.PatternType PatternType { get; set; }
        public global::GrapeCity.Spreadsheet.Color PatternColor { get; set; }
        public global::GrapeCity.Spreadsheet.Color BackgroundColor { get; set; }
        public bool HasGradientEffect { get; set; }
        public bool IsEmpty() => default!;
        public bool IsNoFill() => default!;
        public static global::GrapeCity.Spreadsheet.Fill Empty { get; set; }
        public static global::GrapeCity.Spreadsheet.Fill NoFill { get; set; }
        public Fill(object patternType, object patternColor = default, object backColor = default) { }
        public bool IsMatch(global::GrapeCity.Spreadsheet.IWorkbook workbook, ref global::GrapeCity.Spreadsheet.Fill arg1) => default!;
        public bool Equals(ref global::GrapeCity.Spreadsheet.Fill other) => default!;
    }
}
