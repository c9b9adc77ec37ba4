// Stand-in for GrapeCity.Spreadsheet.Charts.IFormat (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IFormat
    {
        global::GrapeCity.Spreadsheet.Charts.ILine Line { get; }
    }
}
