// Stand-in for GrapeCity.Spreadsheet.SortOrientation (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum SortOrientation
    {
        TopToBottom,
        Row,
        Horizontal,
        Vertical,
        Column,
        Top,
        Columns,
        ByColumn,
        ByRow,
        RowSort,
        ColumnSort,
    }
}
