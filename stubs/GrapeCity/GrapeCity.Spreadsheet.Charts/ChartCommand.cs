// Stand-in for GrapeCity.Spreadsheet.Charts.ChartCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public class ChartCommand
    {
        public static global::GrapeCity.Spreadsheet.Commands.Command Delete(global::GrapeCity.Spreadsheet.Charts.ChartObject chart) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command SwitchRowColumn(global::GrapeCity.Spreadsheet.Charts.IChart chart) => default!;
        public bool IsUIAction { get; set; }
        public global::GrapeCity.Spreadsheet.Charts.IExecute Execute(global::GrapeCity.Spreadsheet.Workbook workbookInternal) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command Modify(global::GrapeCity.Spreadsheet.Charts.IChart chart, object backupCharts) => default!;
        public static global::GrapeCity.Spreadsheet.Charts.ICopyToNewWorkbook CopyToNewWorkbook(global::GrapeCity.Spreadsheet.WorkbookSet workbookSet, global::GrapeCity.Spreadsheet.Charts.IChart activeChart) => default!;
        public static global::GrapeCity.Spreadsheet.Charts.ChartCommand AddChart(global::GrapeCity.Spreadsheet.Charts.ChartCommand.SeriesChartTypeData[] settings, global::GrapeCity.Drawing.Rectangle rect) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddChart(int arg0, global::GrapeCity.Spreadsheet.Charts.ChartType arg1, global::GrapeCity.Drawing.Rectangle rect, global::GrapeCity.Spreadsheet.RowCol plotBy) => default!;
        public static global::GrapeCity.Spreadsheet.Charts.ChartCommand ChangeChartType(global::GrapeCity.Spreadsheet.Charts.IChart activeChart, global::GrapeCity.Spreadsheet.Charts.ChartCommand.SeriesChartTypeData[] arg1) => default!;
        public static global::GrapeCity.Spreadsheet.Charts.ChartCommand AddChart(int arg0, global::GrapeCity.Spreadsheet.Charts.ChartType chartType, object invalid, global::GrapeCity.Spreadsheet.RowCol plotBy, global::GrapeCity.Spreadsheet.IRange selection) => default!;
        public static global::GrapeCity.Spreadsheet.Charts.ChartCommand ChangeChartType(global::GrapeCity.Spreadsheet.Charts.IChart activeChart, global::GrapeCity.Spreadsheet.Charts.ChartType arg1, global::GrapeCity.Spreadsheet.RowCol newPlotBy = default) => default!;
        public static global::GrapeCity.Spreadsheet.Charts.ChartCommand AddChart(global::GrapeCity.Spreadsheet.Charts.ChartCommand.SeriesChartTypeData[] seriesOptions, object invalid, global::GrapeCity.Spreadsheet.IRange selection) => default!;
        public class SeriesChartTypeData
        {
            public int SeriesIndex { get; set; }
            public global::GrapeCity.Spreadsheet.Charts.ChartType Type { get; set; }
            public bool IsSecondaryAxis { get; set; }
        }
    }
}
