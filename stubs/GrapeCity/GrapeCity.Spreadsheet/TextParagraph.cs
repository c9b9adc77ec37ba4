// Stand-in for GrapeCity.Spreadsheet.TextParagraph (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class TextParagraph
    {
        public global::GrapeCity.Drawing.TextFormat DefaultFormat { get; set; }
        public int TextRunCount { get; set; }
        public global::GrapeCity.Drawing.TextFormat GetRun(int j, out int runStart, out int runEnd) { runStart = default!; runEnd = default!; return default!; }
        public int Length { get; set; }
        public int Start { get; set; }
        public global::GrapeCity.Drawing.TextAlign TextAlign { get; set; }
        public global::GrapeCity.Drawing.TextFormat EndParagraphFormat { get; set; }
        public void Format(int arg0, int arg1, global::GrapeCity.Drawing.TextFormat endParagraphFormat) { }
    }
}
