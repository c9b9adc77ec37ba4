// Stand-in for GrapeCity.Drawing.TextDocument (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class TextDocument
    {
        public string Text { get; set; }
        public global::GrapeCity.Spreadsheet.TextBodyProperties BodyProperties { get; set; }
        public int ParagraphCount { get; set; }
        public global::GrapeCity.Spreadsheet.TextParagraph this[int i] { get => default!; set { } }
        public global::GrapeCity.Drawing.TextDocument Clone() => default!;
    }
}
