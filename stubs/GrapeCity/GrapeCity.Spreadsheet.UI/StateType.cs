// Stand-in for GrapeCity.Spreadsheet.UI.StateType (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public enum StateType
    {
        RowHeightChanged,
        ColumnWidthChanged,
        TableChanged,
        PivotTableChanged,
        NameChanged,
        SelectionChanged,
        EditingChanged,
    }
}
