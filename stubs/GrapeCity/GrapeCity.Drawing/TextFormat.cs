// Stand-in for GrapeCity.Drawing.TextFormat (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    /// <summary>
    /// Every method here returns default values without using its arguments: GetRenderFontName
    /// gives null and a default themeFont, Clone and static Merge give null, IsSet gives false, and
    /// instance Merge changes nothing.
    /// </summary>
    public class TextFormat
    {
        public string GetRenderFontName(global::GrapeCity.Spreadsheet.Workbook workbookInternal, out global::GrapeCity.Spreadsheet.ThemeFont themeFont) { themeFont = default!; return default!; }
        public double Baseline { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
        public double FontSize { get; set; }
        public global::GrapeCity.Drawing.Brush Fill { get; set; }
        public global::GrapeCity.Drawing.Pen Stroke { get; set; }
        public object Tag { get; set; }
        public global::GrapeCity.Drawing.TextFormat Clone(bool arg0) => default!;
        public global::GrapeCity.Spreadsheet.TextCaps Capitalization { get; set; }
        public global::GrapeCity.Spreadsheet.TextUnderline Underline { get; set; }
        public string FontName { get; set; }
        public static global::GrapeCity.Drawing.TextFormat Empty { get; set; }
        public global::GrapeCity.Spreadsheet.TextStrike Strike { get; set; }
        public bool IsSet(global::GrapeCity.Spreadsheet.FontAttributes bold) => default!;
        public void Merge(global::GrapeCity.Drawing.TextFormat other) { }
        public static global::GrapeCity.Drawing.TextFormat Merge(global::GrapeCity.Drawing.TextFormat format, global::GrapeCity.Drawing.TextFormat baseFormat) => default!;
    }
}
