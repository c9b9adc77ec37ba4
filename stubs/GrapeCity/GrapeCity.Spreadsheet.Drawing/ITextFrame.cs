// Stand-in for GrapeCity.Spreadsheet.Drawing.ITextFrame (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface ITextFrame
    {
        global::GrapeCity.Spreadsheet.Drawing.ITextRange TextRange { get; }
        bool HorizontalOverflow { get; }
        bool VerticalOverflow { get; }
        double MarginLeft { get; }
        double MarginTop { get; }
    }
}
