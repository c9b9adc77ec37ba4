// Stand-in for GrapeCity.Spreadsheet.PivotTables.IDataPivotField (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IDataPivotField : global::GrapeCity.Spreadsheet.PivotTables.IPivotField
    {
        global::GrapeCity.Spreadsheet.PivotTables.PivotFieldOrientation Orientation { get; }
        int Position { get; }
    }
}
