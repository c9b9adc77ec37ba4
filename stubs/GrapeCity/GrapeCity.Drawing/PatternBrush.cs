// Stand-in for GrapeCity.Drawing.PatternBrush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class PatternBrush : global::GrapeCity.Drawing.Brush
    {
        public global::GrapeCity.Core.SchemeColor BackgroundThemeColor { get; set; }
        public global::GrapeCity.Core.SchemeColor ForegroundThemeColor { get; set; }
        public global::GrapeCity.Drawing.PatternType Preset { get; set; }
    }
}
