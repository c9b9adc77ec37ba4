// Stand-in for GrapeCity.Spreadsheet.PivotTables.PivotFieldOrientation (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public enum PivotFieldOrientation
    {
        PageField,
        Row,
        Column,
        Page,
        RowField,
        ColumnField,
        DataField,
        Undefined,
        None,
        Data,
        Hidden,
    }
}
