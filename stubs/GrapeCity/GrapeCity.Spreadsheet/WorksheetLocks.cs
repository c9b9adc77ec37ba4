// Stand-in for GrapeCity.Spreadsheet.WorksheetLocks (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum WorksheetLocks
    {
        UsePivotTableReports,
        ResizeShapes,
        SelectProtection,
        AllowPivotTablesChange,
        Content,
        Selection,
    }
}
