// Stand-in for GrapeCity.Spreadsheet.AutoFilterOperator (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum AutoFilterOperator
    {
        And,
        ByColor,
        ByCellColor,
        ByCellIcon,
        Equal,
        Color,
        FontColor,
        Icon,
        EqualsOp,
        NotEqual,
        Values,
        Or,
        Top10,
        Top10Percent,
        Bottom10,
        Bottom10Percent,
    }
}
