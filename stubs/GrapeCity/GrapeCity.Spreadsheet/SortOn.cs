// Stand-in for GrapeCity.Spreadsheet.SortOn (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum SortOn
    {
        CellColor,
        FontColor,
        FontIcon,
        Value,
        Fill,
        Color,
        CFIcon,
        Icon,
        CellIcon,
        Text,
        ConditionalFormattingIcon,
    }
}
