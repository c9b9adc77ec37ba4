// Stand-in for GrapeCity.Spreadsheet.Commands.FormatOption (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public enum FormatOption
    {
        Font,
        Alignment,
        WrapText,
        Fill,
        FontProperty,
        Indent,
        NumberFormat,
        CellStyle,
    }
}
