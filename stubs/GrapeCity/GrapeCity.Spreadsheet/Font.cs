// Stand-in for GrapeCity.Spreadsheet.Font (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Stub Font whose constructors ignore their arguments and whose IsEmpty, IsSet and Fallback
    /// give false or null, while the engine's Font keeps the given name, size and style.
    /// </summary>
    public class Font
    {
        public double Size { get; set; }
        public string Name { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public global::GrapeCity.Spreadsheet.Color Color { get; set; }
        public static global::GrapeCity.Spreadsheet.Font Empty { get; set; }
        public bool Strikethrough { get; set; }
        public global::GrapeCity.Spreadsheet.UnderlineStyle Underline { get; set; }
        public global::GrapeCity.Spreadsheet.ThemeFont ThemeFont { get; set; }
        public global::GrapeCity.Spreadsheet.VerticalTextAlignment VerticalAlign { get; set; }
        public bool IsEmpty() => default!;
        public void ApplyFont(global::GrapeCity.Spreadsheet.Font font) { }
        public bool IsSet(global::GrapeCity.Spreadsheet.FontAttributes underline) => default!;
        public void Reset(global::GrapeCity.Spreadsheet.FontAttributes underline) { }
        public Font(global::GrapeCity.Spreadsheet.Color fromArgb) { }
        public global::GrapeCity.Spreadsheet.Font Fallback() => default!;
        public global::GrapeCity.Spreadsheet.FontStyle Style { get; set; }
        public Font(string name, double size, global::GrapeCity.Spreadsheet.FontStyle style, global::GrapeCity.Spreadsheet.Color color, global::GrapeCity.Spreadsheet.UnderlineStyle underline, global::GrapeCity.Spreadsheet.VerticalTextAlignment verticalAlignment, global::GrapeCity.Spreadsheet.ThemeFont themeFont) { }
    }
}
