// Stand-in for GrapeCity.Spreadsheet.IColumns (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IColumns
    {
        global::GrapeCity.Spreadsheet.IRange this[int index] { get; set; }
        int Column2 { get; }
    }
}
