// Stand-in for GrapeCity.Spreadsheet.IChartObjects (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IChartObjects
    {
        global::GrapeCity.Spreadsheet.IP882Item this[int arg0] { get; set; }
        int Count { get; set; }
    }
}
