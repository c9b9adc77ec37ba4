// Stand-in for GrapeCity.Spreadsheet.UI.CellStateEventArgs (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public class CellStateEventArgs : global::GrapeCity.Spreadsheet.UI.StateEventArgs
    {
        public bool PivotTable { get; set; }
    }
}
