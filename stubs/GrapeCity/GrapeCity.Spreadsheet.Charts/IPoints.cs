// Stand-in for GrapeCity.Spreadsheet.Charts.IPoints (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IPoints
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.Charts.IPoint this[int index] { get; }
    }
}
