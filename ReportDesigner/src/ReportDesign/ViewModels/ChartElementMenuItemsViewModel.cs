using GrapeCity.Spreadsheet.Charts;

namespace ReportDesign.ViewModels
{
    /// <summary>
    /// The data context of the chart element menu: the chart whose elements it shows.
    /// </summary>
    internal class ChartElementMenuItemsViewModel : ViewModel
    {
        public ChartObject Chart { get; private set; }

        public void UpdateChart(ChartObject chart)
        {
            Chart = chart;
            OnPropertyChanged(nameof(Chart));
        }
    }
}
