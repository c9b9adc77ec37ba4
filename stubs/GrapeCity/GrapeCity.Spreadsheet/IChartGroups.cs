// Stand-in for GrapeCity.Spreadsheet.IChartGroups (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IChartGroups
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.IChartGroup this[int i] { get; set; }
    }
}
