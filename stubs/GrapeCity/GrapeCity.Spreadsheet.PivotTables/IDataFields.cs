// Stand-in for GrapeCity.Spreadsheet.PivotTables.IDataFields (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IDataFields : global::GrapeCity.Spreadsheet.PivotTables.IPivotFields
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotField this[int i] { get; set; }
    }
}
