// Stand-in for GrapeCity.Spreadsheet.IRows (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IRows
    {
        global::GrapeCity.Spreadsheet.IP462Item this[int arg0] { get; set; }
        global::GrapeCity.Spreadsheet.IRange this[int row, int column, int row2, int column2] { get; }
        global::GrapeCity.Spreadsheet.IRange this[int row, int row2] { get; }
    }
}
