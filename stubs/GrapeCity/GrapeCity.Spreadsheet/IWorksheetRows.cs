// Stand-in for GrapeCity.Spreadsheet.IWorksheetRows (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorksheetRows
    {
        global::GrapeCity.Spreadsheet.IP767Item this[int arg0] { get; set; }
        int Row2 { get; }
    }
}
