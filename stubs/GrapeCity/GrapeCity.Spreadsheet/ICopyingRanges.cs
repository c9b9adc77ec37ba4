// Stand-in for GrapeCity.Spreadsheet.ICopyingRanges (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICopyingRanges
    {
        global::GrapeCity.Spreadsheet.IP258Item this[int arg0] { get; set; }
    }
}
