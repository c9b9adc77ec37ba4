// Stand-in for GrapeCity.Spreadsheet.IIWorksheetColumns (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IIWorksheetColumns
    {
        global::GrapeCity.Spreadsheet.IP461Item this[int arg0] { get; set; }
        global::GrapeCity.Spreadsheet.IP461Item this[int row, int column, int row2, int column2] { get; }
        global::GrapeCity.Spreadsheet.IRange this[int column, int column2] { get; }
    }
}
