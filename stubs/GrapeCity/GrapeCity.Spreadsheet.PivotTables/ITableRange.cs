// Stand-in for GrapeCity.Spreadsheet.PivotTables.ITableRange (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface ITableRange : global::GrapeCity.Spreadsheet.IRange
    {
        global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; }
        object Column { get; }
        int Row { get; }
    }
}
