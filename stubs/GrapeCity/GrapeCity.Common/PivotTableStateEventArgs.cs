// Stand-in for GrapeCity.Common.PivotTableStateEventArgs (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Common
{
    public class PivotTableStateEventArgs : global::GrapeCity.Spreadsheet.UI.StateEventArgs
    {
        public bool PivotField { get; set; }
    }
}
