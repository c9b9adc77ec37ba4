// Stand-in for GrapeCity.Spreadsheet.IPivotCell (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IPivotCell
    {
        global::GrapeCity.Spreadsheet.IRange Range { get; }
        global::GrapeCity.Spreadsheet.API.PivotTables.PivotCellType PivotCellType { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotField PivotField { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotItems RowItems { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotItems ColumnItems { get; }
        global::GrapeCity.Spreadsheet.IPivotItem PivotItem { get; }
    }
}
