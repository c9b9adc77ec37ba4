// Stand-in for GrapeCity.Spreadsheet.Charts.ChartCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    /// <summary>
    /// Every static factory here returns default without reading its arguments, and so does the
    /// instance Execute, so no chart command is built or run. This covers AddChart,
    /// ChangeChartType, Delete, Modify, CopyToNewWorkbook, ApplyLayout and the AddChartElement
    /// methods. Only IsUIAction and the properties of the nested SeriesChartTypeData keep what is
    /// assigned to them.
    /// </summary>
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
        public static global::GrapeCity.Spreadsheet.Commands.Command AddChartElementChartTitle(global::GrapeCity.Spreadsheet.Charts.IChart chart, bool? overlay) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddChartElementDataLabel(global::GrapeCity.Spreadsheet.Charts.IChart chart, global::GrapeCity.Spreadsheet.Charts.DataLabelPosition position, global::GrapeCity.Spreadsheet.Drawing.AutoShapeType shape) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddChartElementErrorBar(global::GrapeCity.Spreadsheet.Charts.IChart chart, global::GrapeCity.Spreadsheet.Charts.ErrorBarType type, int seriesIndex) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddChartElementLegend(global::GrapeCity.Spreadsheet.Charts.IChart chart, global::GrapeCity.Spreadsheet.Charts.Position position) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddChartElementLines(global::GrapeCity.Spreadsheet.Charts.IChart chart, bool showSeriesLines, bool showDropLine, bool showHighLowLines) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddCombo(global::GrapeCity.Spreadsheet.Charts.ChartCommand.ComboChartType chartType, global::GrapeCity.Drawing.Rectangle bounds) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command AddGridlinesCommand(global::GrapeCity.Spreadsheet.Charts.IChart chart, bool isPrimary, bool isMajor, global::GrapeCity.Spreadsheet.Charts.AxisType axisType) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command ApplyChartStyle(global::GrapeCity.Spreadsheet.Charts.IChart chart, int arg1) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command ApplyLayout(global::GrapeCity.Spreadsheet.Charts.IChart chart, int cmdParam) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command ColorStyle(global::GrapeCity.Spreadsheet.Charts.IChart chart, int arg1) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command DeleteChartDataLabel(global::GrapeCity.Spreadsheet.Charts.IChart chart) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command ToggleAxisTitleElement(global::GrapeCity.Spreadsheet.Charts.IChart chart, global::GrapeCity.Spreadsheet.Charts.AxisType axisType, global::GrapeCity.Spreadsheet.Charts.AxisGroup axisGroup) => default!;
        public enum ComboChartType { ClusteredColumnLine, ClusteredColumnLineSecondaryAxis, StackedAreaClusteredColumn }
    }
}
