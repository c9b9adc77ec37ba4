// Stand-in for GrapeCity.Spreadsheet.ITableStyles (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITableStyles
    {
        global::GrapeCity.Spreadsheet.ITableStyle this[string arg0] { get; set; }
        global::GrapeCity.Spreadsheet.ITableStyle this[int index] { get; }
        global::GrapeCity.Spreadsheet.ITableStyle Add(string arg0);
        int Count { get; set; }
        global::GrapeCity.Spreadsheet.ITableStyle this[global::GrapeCity.Spreadsheet.BuiltInPivotStyles style] { get; }
    }
}
