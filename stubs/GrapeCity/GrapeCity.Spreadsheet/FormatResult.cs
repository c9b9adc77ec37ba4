// Stand-in for GrapeCity.Spreadsheet.FormatResult (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class FormatResult
    {
        public bool Success { get; set; }
        public string Text { get; set; }
        public global::GrapeCity.Spreadsheet.FormatColorEnum Color { get; set; }
        public int RepeatIndex { get; set; }
        public void RemoveRepeatChar() { }
        public global::GrapeCity.Spreadsheet.DisplayValueStyle DisplayStyle { get; set; }
        public string UnformattedText { get; set; }
        public char RepeatChar { get; set; }
        public int[] GetDynamicSpacePositions() => default!;
        public static global::GrapeCity.Spreadsheet.FormatResult Create(string text, global::GrapeCity.Spreadsheet.DisplayValueStyle displayStyle = default, global::GrapeCity.Spreadsheet.FormatColorEnum color = default)
            => new global::GrapeCity.Spreadsheet.FormatResult { Success = true, Text = text, UnformattedText = text, DisplayStyle = displayStyle, Color = color };
    }
}
