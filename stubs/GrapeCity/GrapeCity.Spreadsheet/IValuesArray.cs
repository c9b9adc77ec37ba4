// Stand-in for GrapeCity.Spreadsheet.IValuesArray (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IValuesArray
    {
        int RowCount { get; }
        int ColumnCount { get; }
        object this[int y, int x] { get; set; }
    }
}
