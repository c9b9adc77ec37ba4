// Stand-in for GrapeCity.Spreadsheet.UI.IChartCategoryItems (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public interface IChartCategoryItems
    {
        global::GrapeCity.Spreadsheet.UI.I443Item Item2 { get; }
    }
}
