// Stand-in for GrapeCity.Spreadsheet.Charts.IChart (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IChart
    {
        global::GrapeCity.Spreadsheet.DisplayBlanksAs DisplayBlanksAs { get; set; }
        bool DisplayValueNotAvailableAsBlank { get; set; }
        bool PlotVisibleOnly { get; set; }
        global::GrapeCity.Spreadsheet.Charts.ChartType ChartType { get; }
        object Perspective { get; }
        bool RightAngleAxes { get; }
        global::GrapeCity.Spreadsheet.Charts.ISeries Series { get; }
        global::GrapeCity.Spreadsheet.RowCol PlotBy { get; }
        global::GrapeCity.Spreadsheet.IChartGroups ChartGroups { get; }
        global::GrapeCity.Spreadsheet.Charts.IAxes Axes { get; }
        void SetSourceData(string text, global::GrapeCity.Spreadsheet.RowCol? arg1);
        global::GrapeCity.Spreadsheet.Charts.IChartArea ChartArea { get; }
        int ChartColor { get; set; }
        int ChartStyle { get; set; }
        global::GrapeCity.Spreadsheet.Charts.IChartTitle ChartTitle { get; set; }
        global::GrapeCity.Spreadsheet.Charts.IDataTable DataTable { get; set; }
        global::GrapeCity.Spreadsheet.Charts.ILegend Legend { get; set; }
        object Shapes { get; set; }
    }
}
