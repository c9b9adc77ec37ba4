// Stand-in for GrapeCity.Spreadsheet.FontStyle (enum, flags) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    [global::System.Flags]
    public enum FontStyle
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        Strikethrough = 4,
    }
}
