// Stand-in for GrapeCity.Spreadsheet.IPivotItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IPivotItem
    {
        global::GrapeCity.Spreadsheet.PivotTables.IPivotField Field { get; }
        int Index { get; }
        object Caption { get; }
        bool ShowDetail { get; }
    }
}
