// Stand-in for GrapeCity.Spreadsheet.UI.PivotTableStateEventArgs (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public class PivotTableStateEventArgs : global::GrapeCity.Spreadsheet.UI.StateEventArgs
    {
    }
}
