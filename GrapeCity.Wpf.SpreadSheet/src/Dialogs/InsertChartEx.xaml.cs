/*
 * Runs a chart-type picker dialog that either inserts a new chart from the active selection or
 * changes the type of an existing chart. The constructor fills the category list and pre-selects a
 * category and subtype from the incoming chart type. Each subtype selection builds one or two live
 * previews: the workbook is copied with ChartCommand.CopyToNewWorkbook, and AddChart or
 * ChangeChartType then runs on that copy. The copy command is kept in the preview's Tag so it can
 * be undone when the preview is discarded. Combination charts add per-series option rows whose
 * edits rebuild the combo preview, and Execute applies the final choice to the real workbook
 * through the command manager. The _internalChanging flag stops the handlers from re-entering one
 * another when they change selections in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Drawing;
using GrapeCity.Spreadsheet.UI;
using System.Windows.Media.Animation;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using VerticalAlignment = System.Windows.VerticalAlignment;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class InsertChart : UserControl, IDialogControl
    {
        /// <summary>
        /// Host spreadsheet control. Its active sheet receives the new chart in Execute, and its
        /// workbook is the source copied for every preview.
        /// </summary>
        BelnoRex _spread;
        /// <summary>
        /// Set in AttachToDialogWindow. Until then it is null, which is why CreateSeriesOptions
        /// uses ?. before closing it.
        /// </summary>
        ModelessWindow _designerDialog;
        /// <summary>
        /// Re-entrancy guard shared by ChartTypes_SelectionChanged,
        /// cbbChartTypes_SelectedChartChanged and IsSecondaryAxisCheckedChange. While it is set,
        /// selection changes those handlers make in code (such as setting
        /// lsbChartTypes.SelectedIndex) return early instead of rebuilding previews. Each handler
        /// clears it in a finally block.
        /// </summary>
        bool _internalChanging = false;

        /// <summary>
        /// Null means insert mode; otherwise this is the chart being changed. It decides the dialog
        /// title, the Execute branch, whether previews run ChangeChartType or AddChart, and where
        /// combo handlers read series from.
        /// </summary>
        GrapeCity.Spreadsheet.Charts.IChart _activeChart = null;

        /// <summary>
        /// The Combo category is enabled only when there is no chart, or
        /// ChartSelectDataSource.IsChartEx reports false for it. The chartType argument picks the
        /// initially selected category and subtype.
        /// </summary>
        public InsertChart(BelnoRex spread, Spreadsheet.Charts.IChart chart = null, Spreadsheet.Charts.ChartType chartType = Spreadsheet.Charts.ChartType.ClusteredColumn)
        {
            InitializeComponent();
            _spread = spread;

            // Must run before the switch below, because setting lsbCharts.SelectedIndex raises
            // lsbCharts_SelectionChanged, which loads the matching subtype items into
            // lsbChartTypes. The control is not yet visible, so that handler leaves the subtype
            // index for this constructor to set.
            CreateListBoxCharts(chart == null || !ChartSelectDataSource.IsChartEx(chart));
            _activeChart = chart;

            var noChart = _activeChart == null;

            // Set front end label name
            this.lblSeriesName.Content = resourceManager.GetString("Custom.SeriesName");
            this.lblChartType.Content = resourceManager.GetString("Custom.ChartType");
            this.lblSecondaryAxis.Content = resourceManager.GetString("Custom.SecondaryAxis");

            // The category indexes follow the order of typeNames in CreateListBoxCharts (Column 0
            // through Combo last). Exploded pie and doughnut types are folded into their plain
            // type because ChartTypeToString has no non-combo name for the exploded ones. For
            // example, PieExploded becomes Pie, which maps to the "Pie" subtype item.
            switch (chartType)
            {
                case Spreadsheet.Charts.ChartType.Column3D:
                case Spreadsheet.Charts.ChartType.ClusteredColumn3D:
                case Spreadsheet.Charts.ChartType.StackedColumn3D:
                case Spreadsheet.Charts.ChartType.StackedColumn3D100:
                case Spreadsheet.Charts.ChartType.ClusteredColumn:
                case Spreadsheet.Charts.ChartType.StackedColumn:
                case Spreadsheet.Charts.ChartType.StackedColumn100:
                case Spreadsheet.Charts.ChartType.Column3DCone:
                case Spreadsheet.Charts.ChartType.Column3DConeClustered:
                case Spreadsheet.Charts.ChartType.Column3DConeStacked:
                case Spreadsheet.Charts.ChartType.Column3DConeStacked100:
                case Spreadsheet.Charts.ChartType.Column3DCylinder:
                case Spreadsheet.Charts.ChartType.Column3DCylinderClustered:
                case Spreadsheet.Charts.ChartType.Column3DCylinderStacked:
                case Spreadsheet.Charts.ChartType.Column3DCylinderStacked100:
                case Spreadsheet.Charts.ChartType.Column3DPyramid:
                case Spreadsheet.Charts.ChartType.Column3DPyramidClustered:
                case Spreadsheet.Charts.ChartType.Column3DPyramidStacked:
                case Spreadsheet.Charts.ChartType.Column3DPyramidStacked100:
                    lsbCharts.SelectedIndex = 0; // Column
                    break;
                case Spreadsheet.Charts.ChartType.Line3D:
                case Spreadsheet.Charts.ChartType.Line:
                case Spreadsheet.Charts.ChartType.StackedLine:
                case Spreadsheet.Charts.ChartType.StackedLine100:
                case Spreadsheet.Charts.ChartType.LineWithMarkers:
                case Spreadsheet.Charts.ChartType.StackedLineWithMarkers:
                case Spreadsheet.Charts.ChartType.StackedLineWithMarkers100:
                    lsbCharts.SelectedIndex = 1; // Line
                    break;
                case Spreadsheet.Charts.ChartType.Pie:
                case Spreadsheet.Charts.ChartType.PieExploded:
                    chartType = Spreadsheet.Charts.ChartType.Pie;
                    lsbCharts.SelectedIndex = 2; // Pie
                    break;
                case Spreadsheet.Charts.ChartType.Pie3D:
                case Spreadsheet.Charts.ChartType.Pie3DExploded:
                    chartType = Spreadsheet.Charts.ChartType.Pie3D;
                    lsbCharts.SelectedIndex = 2; // Pie
                    break;
                // Bar-of-pie and pie-of-pie keep their own type; each has its own subtype name in
                // ChartTypeToString.
                case Spreadsheet.Charts.ChartType.BarOfPie:
                    lsbCharts.SelectedIndex = 2; // Pie
                    break;
                case Spreadsheet.Charts.ChartType.PieOfPie:
                    lsbCharts.SelectedIndex = 2; // Pie
                    break;
                case Spreadsheet.Charts.ChartType.Doughnut:
                case Spreadsheet.Charts.ChartType.DoughnutExploded:
                    chartType = Spreadsheet.Charts.ChartType.Doughnut;
                    lsbCharts.SelectedIndex = 2; // Pie
                    break;
                case Spreadsheet.Charts.ChartType.ClusteredBar3D:
                case Spreadsheet.Charts.ChartType.StackedBar3D:
                case Spreadsheet.Charts.ChartType.StackedBar3D100:
                case Spreadsheet.Charts.ChartType.ClusteredBar:
                case Spreadsheet.Charts.ChartType.StackedBar:
                case Spreadsheet.Charts.ChartType.StackedBar100:
                case Spreadsheet.Charts.ChartType.Bar3DConeClustered:
                case Spreadsheet.Charts.ChartType.Bar3DConeStacked:
                case Spreadsheet.Charts.ChartType.Bar3DConeStacked100:
                case Spreadsheet.Charts.ChartType.Bar3DCylinderClustered:
                case Spreadsheet.Charts.ChartType.Bar3DCylinderStacked:
                case Spreadsheet.Charts.ChartType.Bar3DCylinderStacked100:
                case Spreadsheet.Charts.ChartType.Bar3DPyramidClustered:
                case Spreadsheet.Charts.ChartType.Bar3DPyramidStacked:
                case Spreadsheet.Charts.ChartType.Bar3DPyramidStacked100:
                    lsbCharts.SelectedIndex = 3; // Bar
                    break;
                case Spreadsheet.Charts.ChartType.Area3D:
                case Spreadsheet.Charts.ChartType.StackedArea3D:
                case Spreadsheet.Charts.ChartType.StackedArea3D100:
                case Spreadsheet.Charts.ChartType.Area:
                case Spreadsheet.Charts.ChartType.StackedArea:
                case Spreadsheet.Charts.ChartType.StackedArea100:
                    lsbCharts.SelectedIndex = 4; // Area
                    break;
                case Spreadsheet.Charts.ChartType.Scatter:
                case Spreadsheet.Charts.ChartType.ScatterWithSmoothLinesAndMarkers:
                case Spreadsheet.Charts.ChartType.ScatterWithSmoothLines:
                case Spreadsheet.Charts.ChartType.ScatterWithStraightLinesAndMarkers:
                case Spreadsheet.Charts.ChartType.ScatterWithStraightLines:
                case Spreadsheet.Charts.ChartType.Bubble:
                case Spreadsheet.Charts.ChartType.Bubble3D:
                    lsbCharts.SelectedIndex = 5; // Scatter
                    break;
                case Spreadsheet.Charts.ChartType.HighLowClose:
                case Spreadsheet.Charts.ChartType.OpenHighLowClose:
                case Spreadsheet.Charts.ChartType.VolumeHighLowClose:
                case Spreadsheet.Charts.ChartType.VolumeOpenHighLowClose:
                    lsbCharts.SelectedIndex = 6; // Stock
                    break;
                case Spreadsheet.Charts.ChartType.Surface3D:
                case Spreadsheet.Charts.ChartType.Surface3DFlat:
                case Spreadsheet.Charts.ChartType.Surface3DFlatWireFrame:
                case Spreadsheet.Charts.ChartType.Surface3DWireframe:
                    lsbCharts.SelectedIndex = 7; // Surface
                    break;
                case Spreadsheet.Charts.ChartType.Radar:
                case Spreadsheet.Charts.ChartType.FilledRadar:
                case Spreadsheet.Charts.ChartType.RadarWithMarkers:
                    lsbCharts.SelectedIndex = 8; // Radar
                    break;
                // The extended chart types get indexes 9 to 14. Histogram and Pareto share the
                // Histogram category, and the subtype lookup below then tells them apart by name.
                case ChartType.Treemap:
                    lsbCharts.SelectedIndex = 9;
                    break;
                case ChartType.Sunburst:
                    lsbCharts.SelectedIndex = 10;
                    break;
                case ChartType.Histogram:
                case ChartType.Pareto:
                    lsbCharts.SelectedIndex = 11;
                    break;
                case ChartType.BoxAndWhisker:
                    lsbCharts.SelectedIndex = 12;
                    break;
                case ChartType.Waterfall:
                    lsbCharts.SelectedIndex = 13;
                    break;
                case ChartType.Funnel:
                    lsbCharts.SelectedIndex = 14;
                    break;
                // Combo goes to the last category. In change mode it selects the last subtype and
                // fills the series options from the existing chart's series. It then returns
                // early, skipping the name lookup below, which has no entry for ComboChart.
                case Spreadsheet.Charts.ChartType.ComboChart:
                    lsbCharts.SelectedIndex = lsbCharts.Items.Count - 1; //Combo
                    lsbChartTypes.SelectedIndex = noChart ? 0 : lsbChartTypes.Items.Count - 1;
                    if (!noChart)
                    {
                        var settings = CreateSeriesOptions(spread, chart).ToArray();
                        UpdateSpreadPreviewCombo(settings);
                    }
                    return;

                // Any other type leaves no category or subtype selected.
                default:
                    return;
            }

            // Finds the subtype item whose Name equals the mapped string. If nothing matches,
            // including when ChartTypeToString returns null, the index stays 0 and the first
            // subtype is selected.
            var chartTypeName = ChartTypeToString(chartType);
            var items = lsbChartTypes.Items;
            var index = 0;
            for (int i = 0, c = items.Count; i < c; i++)
            {
                if (((ListBoxItem)items[i]).Name == chartTypeName)
                {
                    index = i;
                    break;
                }
            }
            this.lsbChartTypes.SelectedIndex = index;
        }

        /// <summary>
        /// Returns a disabled, view-only spreadsheet that shows a copy of the workbook with the
        /// requested chart applied, or null on any failure or exception. With seriesOptions it
        /// builds a per-series combo; otherwise it builds a single chartType, optionally forcing
        /// plotBy. Change mode edits the copy's first chart object. Insert mode adds a chart from
        /// the host sheet's current selection.
        /// </summary>
        private BelnoRex CreateSpreadPreview(Spreadsheet.Charts.ChartType chartType = Spreadsheet.Charts.ChartType.ComboChart, RowCol plotBy = RowCol.Invalid, ChartCommand.SeriesChartTypeData[] seriesOptions = null, double width = 220, double height = 196)
        {
            try
            {
                BelnoRex preview = new BelnoRex();
                // The copy becomes the preview's own workbook, so chart commands below never touch
                // the user's workbook.
                var copyToNewBookCommand = ChartCommand.CopyToNewWorkbook(_spread.Workbook.WorkbookSet, _activeChart);
                var result = copyToNewBookCommand.Execute((Workbook)_spread.WorkbookInternal);
                if (!result.Success)
                    return null;
                var newWorkbook = (IWorkbook)result.CustomData;
                preview.WorkbookInternal = (UI.WpfWorkbook)newWorkbook;
                var previewSheet = newWorkbook.ActiveSheet;
                // RemoveSpreadPreview and the failure branch rely on Tag holding this copy command
                // so the temporary workbook can be undone.
                preview.Tag = copyToNewBookCommand;
                preview.IsEnabled = false;
                preview.ShowHorizontalScroll = false;
                preview.ShowVerticalScroll = false;
                preview.HorizontalScrollable = false;
                preview.VerticalScrollable = false;
                // Scrolling, tabs, headers, gridlines and splits are all turned off so the preview
                // shows only the chart.
                preview.ShowSheetTabs = false;

                previewSheet.ColumnFooter.Visible = false;
                previewSheet.ColumnHeader.Visible = false;
                previewSheet.RowHeader.Visible = false;

                preview.VerticalAlignment = VerticalAlignment.Stretch;
                preview.HorizontalAlignment = HorizontalAlignment.Stretch;
                preview.ViewMode = ViewMode.ViewOnly;
                preview.SpreadSkin = new PreviewSpreadSkin();
                var view = previewSheet.View;
                view.DisplayGridlines = false;
                view.FreezePanes = false;
                view.SplitRow = 0;
                view.SplitColumn = 0;
                // Shares the host theme so preview colours match what the real chart will look
                // like.
                preview.Workbook.Theme = _spread.Workbook.Theme;
                ChartCommand command;
                if (_activeChart != null)
                    command = seriesOptions == null
                        ? ChartCommand.ChangeChartType(previewSheet.ChartObjects[0].Chart, chartType, plotBy)
                        : ChartCommand.ChangeChartType(previewSheet.ChartObjects[0].Chart, seriesOptions);
                else
                    command = seriesOptions == null ? ChartCommand.AddChart(-1, chartType, Rectangle.Invalid, plotBy, _spread.Workbook.ActiveSheet.Selection)
                        : ChartCommand.AddChart(seriesOptions, Rectangle.Invalid, _spread.Workbook.ActiveSheet.Selection);
                command.IsUIAction = false;
                // Executed directly against the preview workbook rather than through the host
                // command manager.
                if (command.Execute((Workbook)preview.WorkbookInternal).Success)
                {
                    // The first shape on the copied sheet is taken to be the chart just added or
                    // changed.
                    var shape = previewSheet.Shapes[0];
                    shape.Placement = Spreadsheet.Drawing.Placement.FreeFloating;
                    shape.Unselect();
                    shape.Top = shape.Left = 0;
                    preview.Height = height;
                    preview.Width = width;
                    // Fits the chart to the preview box. With a 220x196 box and a 495x305 shape,
                    // the ratios are 0.444 and 0.643. The minimum is 0.444, the zoom becomes
                    // floor(44.4) = 44, and the ratio is recomputed as 0.44 to match the integer
                    // zoom. With a visible chart-area border (adjust 2), the shape is resized to
                    // 218/0.44 ≈ 495.5 wide and 194/0.44 ≈ 440.9 high, so at 44% it fills the box
                    // exactly.
                    var ratio = Math.Min(preview.Height / shape.Height, preview.Width / shape.Width);
                    var zoom = (int)Math.Floor(100 * ratio);
                    ratio = zoom / 100.0;
                    var adjust = previewSheet.ChartObjects[0].Chart.ChartArea.Format.Line.Visible ? 2 : 0;
                    shape.Height = (preview.Height - adjust) / ratio;
                    shape.Width = (preview.Width - adjust) / ratio;
                    preview.ActiveSheet.View.SetZoomScale(zoom);
                    return preview;
                }
                else
                {
                    // Undoes the workbook copy so a failed preview leaves no temporary workbook
                    // behind.
                    copyToNewBookCommand.Undo(false);
                }
            }
            catch (Exception)
            {
            }
            // Callers treat null as "this chart cannot be built from the data" and show an error
            // note instead.
            return null;
        }

        /// <summary>
        /// Discards the main preview and every subtype preview by undoing the copy command kept in
        /// each Tag, then detaches them. The subtype previews are undone from last to first. Call
        /// it before replacing previews and when the dialog closes.
        /// </summary>
        private void RemoveSpreadPreview()
        {
            if (SpreadPreview.Content is BelnoRex previewSpread)
            {
                ((Command)previewSpread.Tag).Undo(false);
                SpreadPreview.Content = null;
            }
            if (lsbChartTypesSub.ItemsSource is List<ListBoxItem> items)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    if (items[i].Content is BelnoRex spread)
                        ((Command)spread.Tag).Undo(false);
                }
                lsbChartTypesSub.ItemsSource = null;
            }
        }

        #region Properties

        /// <summary>
        /// Source of localized labels and descriptions; most keys are built as "Charts." plus a
        /// subtype item name.
        /// </summary>
        System.Resources.ResourceManager resourceManager => UI.ResourceManagers.InsertChart;
        System.Resources.ResourceManager spreadContextMenuResourceManager => UI.ResourceManagers.SpreadContextMenu;

        #endregion

        #region Methods

        /// <summary>
        /// Always true. The OK button is instead enabled or disabled through the binding set up in
        /// AttachToDialogWindow.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Applies the choice to the host workbook through the workbook set's CommandManager and
        /// returns whether the command succeeded. When the series option list is visible (combo
        /// mode), per-series settings drive the command. Otherwise the selected subtype preview
        /// supplies the type and PlotBy, so choosing the row/column-swapped preview carries its
        /// orientation over.
        /// </summary>
        public bool Execute()
        {
            var worksheet = _spread.ActiveSheet;
            // Insert mode: the new chart is a 495 by 305 rectangle centred in the visible part of
            // the active pane.
            if (_activeChart == null)
            {
                //Add
                int paneRow, paneCol;
                worksheet.LayoutManager.GetActivePane(out paneRow, out paneCol);
                var viewport = ((SpreadsheetPane)_spread.GetPane(paneRow, paneCol)).Viewport;
                var zoom = _spread.LayoutData.Zoom;
                var offsetTop = viewport.OffsetY / zoom;
                var offsetLeft = viewport.OffsetX / zoom;
                // Offsets and sizes are divided by zoom to get sheet units. For example, with zoom
                // 1, OffsetX 0 and a 1000-wide viewport, left = (1000 - 495) / 2 = 252.5. If the
                // viewport is narrower than the chart, Math.Max gives 0 and the chart starts at
                // the left edge of the visible area.
                var left = offsetLeft + Math.Max(0, viewport.ActualWidth - 495 * zoom) / (2 * zoom);
                var top = offsetTop + Math.Max(0, viewport.ActualHeight - 305 * zoom) / (2 * zoom);
                var rect = new Rectangle(left, top, left + 495, top + 305);
                if (lsbSeriesOption.IsVisible)
                {
                    var settings = GetSeriesTypeDatas();
                    var command = ChartCommand.AddChart(settings, rect);
                    var result = worksheet.WorkbookSet.CommandManager
                        .Execute(command, (IWorkbook)worksheet.Workbook);
                    return result.Success;
                }
                else
                {
                    // Requires a subtype preview to be selected. Its chart is used only to read
                    // the PlotBy the user picked.
                    var item = (ListBoxItem)lsbChartTypesSub.SelectedItem;
                    var spread = (BelnoRex)item.Content;
                    var activeChart = (IChart)spread.Workbook.ActiveSheet.ChartObjects[0];
                    var command = ChartCommand.AddChart(-1, GetSelectedChartType(), rect, activeChart.PlotBy);
                    var result = worksheet.WorkbookSet.CommandManager.Execute(command, _spread.Workbook as IWorkbook);
                    return result.Success;
                }
            }
            else
            {
                if (lsbSeriesOption.IsVisible)
                {
                    var command = ChartCommand.ChangeChartType(_activeChart, GetSeriesTypeDatas());
                    var result = worksheet.WorkbookSet.CommandManager
                        .Execute(command, worksheet.Workbook as IWorkbook);
                    return result.Success;
                }
                else
                {
                    var chartType = GetSelectedChartType();
                    var item = (ListBoxItem)lsbChartTypesSub.SelectedItem;
                    var spread = (BelnoRex)item.Content;
                    GrapeCity.Spreadsheet.Charts.IChart activeChart = (IChart)spread.Workbook.ActiveSheet.ChartObjects[0];
                    // In change mode a command is issued only when the type or the orientation
                    // actually differs. Choosing the same preview, or a ComboChart outside combo
                    // mode, returns true without changing anything.
                    if (chartType != ChartType.ComboChart)
                    {
                        var newPlotBy = activeChart.PlotBy;
                        var isSameChartType = chartType == _activeChart.ChartType;
                        var isSamePlotBy = newPlotBy == _activeChart.PlotBy;
                        if (!isSameChartType || !isSamePlotBy)
                        {
                            // When the orientation is unchanged, the overload without PlotBy is
                            // used.
                            var command = isSamePlotBy
                                ? ChartCommand.ChangeChartType(_activeChart, chartType)
                                : ChartCommand.ChangeChartType(_activeChart, chartType, newPlotBy);
                            var result = worksheet.WorkbookSet.CommandManager
                                .Execute(command, worksheet.Workbook as IWorkbook);
                            return result.Success;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Snapshots the series option rows, in list order, into the settings array that the chart
        /// commands take. An empty list yields an empty array.
        /// </summary>
        private ChartCommand.SeriesChartTypeData[] GetSeriesTypeDatas()
        {
            var count = lsbSeriesOption.Items.Count;
            ChartCommand.SeriesChartTypeData[] settings = new ChartCommand.SeriesChartTypeData[count];
            for (int i = 0; i < count; i++)
            {
                var seriesOption = (SeriesOptions)lsbSeriesOption.Items[i];
                ChartCommand.SeriesChartTypeData data = new ChartCommand.SeriesChartTypeData();
                data.SeriesIndex = seriesOption.SeriesIndex;
                data.Type = seriesOption.Type;
                data.IsSecondaryAxis = seriesOption.IsSecondaryAxis;
                settings[i] = data;
            }
            return settings;
        }

        /// <summary>
        /// Expects lsbChartTypes to have a ListBoxItem selected. Its Name is translated back to a
        /// chart type.
        /// </summary>
        private Spreadsheet.Charts.ChartType GetSelectedChartType()
        {
            var name = ((lsbChartTypes.SelectedItem as ListBoxItem).Name);

            return FromChartName(name);
        }

        /// <summary>
        /// Inverse of ChartTypeToString for subtype item names. Any unmatched name falls to
        /// ComboChart, including combo preset names such as "ClusteredColumnLine" or
        /// "CustomCombination" and a null name. ChartTypes_SelectionChanged relies on that
        /// ComboChart result.
        /// </summary>
        private Spreadsheet.Charts.ChartType FromChartName(string name)
        {
            switch (name)
            {
                case "StackedColumn":
                    return Spreadsheet.Charts.ChartType.StackedColumn;
                case "StackedColumn100":
                    return Spreadsheet.Charts.ChartType.StackedColumn100;
                case "ClusteredColumn3D":
                    return Spreadsheet.Charts.ChartType.ClusteredColumn3D;
                case "StackedColumn3D":
                    return Spreadsheet.Charts.ChartType.StackedColumn3D;
                case "StackedColumn3D100":
                    return Spreadsheet.Charts.ChartType.StackedColumn3D100;
                case "Column3D":
                    return Spreadsheet.Charts.ChartType.Column3D;
                case "Line":
                    return Spreadsheet.Charts.ChartType.Line;
                case "StackedLine":
                    return Spreadsheet.Charts.ChartType.StackedLine;
                case "StackedLine100":
                    return Spreadsheet.Charts.ChartType.StackedLine100;
                case "LineWithMarkers":
                    return Spreadsheet.Charts.ChartType.LineWithMarkers;
                case "StackedLineWithMarkers":
                    return Spreadsheet.Charts.ChartType.StackedLineWithMarkers;
                case "StackedLineWithMarkers100":
                    return Spreadsheet.Charts.ChartType.StackedLineWithMarkers100;
                case "Line3D":
                    return Spreadsheet.Charts.ChartType.Line3D;
                case "Pie":
                    return Spreadsheet.Charts.ChartType.Pie;
                case "Pie3D":
                    return Spreadsheet.Charts.ChartType.Pie3D;
                case "PieOfPie":
                    return Spreadsheet.Charts.ChartType.PieOfPie;
                case "BarOfPie":
                    return Spreadsheet.Charts.ChartType.BarOfPie;
                case "Doughnut":
                    return Spreadsheet.Charts.ChartType.Doughnut;
                case "ClusteredBar":
                    return Spreadsheet.Charts.ChartType.ClusteredBar;
                case "StackedBar":
                    return Spreadsheet.Charts.ChartType.StackedBar;
                case "StackedBar100":
                    return Spreadsheet.Charts.ChartType.StackedBar100;
                case "ClusteredBar3D":
                    return Spreadsheet.Charts.ChartType.ClusteredBar3D;
                case "StackedBar3D":
                    return Spreadsheet.Charts.ChartType.StackedBar3D;
                case "StackedBar3D100":
                    return Spreadsheet.Charts.ChartType.StackedBar3D100;
                case "Area":
                    return Spreadsheet.Charts.ChartType.Area;
                case "StackedArea":
                    return Spreadsheet.Charts.ChartType.StackedArea;
                case "StackedArea100":
                    return Spreadsheet.Charts.ChartType.StackedArea100;
                case "Area3D":
                    return Spreadsheet.Charts.ChartType.Area3D;
                case "StackedArea3D":
                    return Spreadsheet.Charts.ChartType.StackedArea3D;
                case "StackedArea3D100":
                    return Spreadsheet.Charts.ChartType.StackedArea3D100;
                case "Scatter":
                    return Spreadsheet.Charts.ChartType.Scatter;
                case "ScatterWithSmoothLinesAndMarkers":
                    return Spreadsheet.Charts.ChartType.ScatterWithSmoothLinesAndMarkers;
                case "ScatterWithSmoothLines":
                    return Spreadsheet.Charts.ChartType.ScatterWithSmoothLines;
                case "ScatterWithStraightLinesAndMarkers":
                    return Spreadsheet.Charts.ChartType.ScatterWithStraightLinesAndMarkers;
                case "ScatterWithStraightLines":
                    return Spreadsheet.Charts.ChartType.ScatterWithStraightLines;
                case "Bubble":
                    return Spreadsheet.Charts.ChartType.Bubble;
                case "Bubble3D":
                    return Spreadsheet.Charts.ChartType.Bubble3D;
                case "HighLowClose":
                    return Spreadsheet.Charts.ChartType.HighLowClose;
                case "OpenHighLowClose":
                    return Spreadsheet.Charts.ChartType.OpenHighLowClose;
                case "VolumeHighLowClose":
                    return Spreadsheet.Charts.ChartType.VolumeHighLowClose;
                case "VolumeOpenHighLowClose":
                    return Spreadsheet.Charts.ChartType.VolumeOpenHighLowClose;
                case "Surface3D":
                    return Spreadsheet.Charts.ChartType.Surface3D;
                // The surface item names differ from the enum names, so these three strings must
                // stay in step with ChartTypeToString and the subtype item names.
                case "Wireframe3DSurface":
                    return Spreadsheet.Charts.ChartType.Surface3DWireframe;
                case "Contour":
                    return Spreadsheet.Charts.ChartType.Surface3DFlat;
                case "WireframeContour":
                    return Spreadsheet.Charts.ChartType.Surface3DFlatWireFrame;
                case "Radar":
                    return Spreadsheet.Charts.ChartType.Radar;
                case "RadarWithMarkers":
                    return Spreadsheet.Charts.ChartType.RadarWithMarkers;
                case "FilledRadar":
                    return Spreadsheet.Charts.ChartType.FilledRadar;
                case "Treemap":
                    return ChartType.Treemap;
                case "Sunburst":
                    return ChartType.Sunburst;
                case "Histogram":
                    return ChartType.Histogram;
                case "Pareto":
                    return ChartType.Pareto;
                case "BoxAndWhisker":
                    return ChartType.BoxAndWhisker;
                case "Waterfall":
                    return ChartType.Waterfall;
                case "Funnel":
                    return ChartType.Funnel;
                case "ClusteredColumn": //ClusteredColumn
                    return Spreadsheet.Charts.ChartType.ClusteredColumn;
                default:
                    return Spreadsheet.Charts.ChartType.ComboChart;

            }
        }

        /// <summary>
        /// Maps a chart type to a subtype item name, or to a combo gallery name when inCombo is
        /// set. The combo switch folds 3D columns into 2D, for example StackedColumn3D gives
        /// "StackedColumn" instead of "StackedColumn3D". It also folds every pie variant into "Pie"
        /// and exploded doughnuts into "Doughnut". Types it does not list fall through to the
        /// general switch.
        /// </summary>
        private string ChartTypeToString(ChartType chartType, bool inCombo = false)
        {
            if (inCombo)
            {
                switch (chartType)
                {
                    case ChartType.StackedColumn3D:
                    case ChartType.StackedColumn:
                        return "StackedColumn";
                    case ChartType.StackedColumn3D100:
                    case ChartType.StackedColumn100:
                        return "StackedColumn100";
                    case ChartType.ClusteredColumn3D:
                    case ChartType.ClusteredColumn:
                        return "ClusteredColumn";
                    case ChartType.Line:
                        return "Line";
                    case ChartType.StackedLine:
                        return "StackedLine";
                    case ChartType.StackedLine100:
                        return "StackedLine100";
                    case ChartType.LineWithMarkers:
                        return "LineWithMarkers";
                    case ChartType.StackedLineWithMarkers:
                        return "StackedLineWithMarkers";
                    case ChartType.StackedLineWithMarkers100:
                        return "StackedLineWithMarkers100";
                    case ChartType.Pie3D:
                    case ChartType.Pie:
                    case ChartType.Pie3DExploded:
                    case ChartType.PieExploded:
                        return "Pie";
                    case ChartType.PieOfPie:
                        return "PieOfPie";
                    case ChartType.BarOfPie:
                        return "BarOfPie";
                    case ChartType.DoughnutExploded:
                    case ChartType.Doughnut:
                        return "Doughnut";
                    case ChartType.ClusteredBar:
                        return "ClusteredBar";
                    case ChartType.StackedBar:
                        return "StackedBar";
                    case ChartType.StackedBar100:
                        return "StackedBar100";
                    case ChartType.Area:
                        return "Area";
                    case ChartType.StackedArea:
                        return "StackedArea";
                    case ChartType.StackedArea100:
                        return "StackedArea100";
                    case ChartType.Radar:
                        return "Radar";
                    case ChartType.RadarWithMarkers:
                        return "RadarWithMarkers";
                    case ChartType.FilledRadar:
                        return "FilledRadar";
                    case ChartType.Scatter:
                        return "Scatter";
                    case ChartType.ScatterWithSmoothLinesAndMarkers:
                        return "ScatterWithSmoothLinesAndMarkers";
                    case ChartType.ScatterWithSmoothLines:
                        return "ScatterWithSmoothLines";
                    case ChartType.ScatterWithStraightLinesAndMarkers:
                        return "ScatterWithStraightLinesAndMarkers";
                    case ChartType.ScatterWithStraightLines:
                        return "ScatterWithStraightLines";
                    default:
                        break;
                }
            }
            // The general switch folds the cylinder, cone and pyramid shapes into the plain 3D
            // column or bar names. It returns null for types with no item, such as PieExploded,
            // Pie3DExploded, DoughnutExploded and ComboChart.
            switch (chartType)
            {
                case ChartType.Column3DCylinder:
                case ChartType.Column3DCone:
                case ChartType.Column3DPyramid:
                case ChartType.Column3D:
                    return "Column3D";
                case ChartType.Column3DCylinderStacked:
                case ChartType.Column3DConeStacked:
                case ChartType.Column3DPyramidStacked:
                case ChartType.StackedColumn3D:
                    return "StackedColumn3D";
                case ChartType.Column3DCylinderStacked100:
                case ChartType.Column3DConeStacked100:
                case ChartType.Column3DPyramidStacked100:
                case ChartType.StackedColumn3D100:
                    return "StackedColumn3D100";
                case ChartType.Column3DCylinderClustered:
                case ChartType.Column3DConeClustered:
                case ChartType.Column3DPyramidClustered:
                case ChartType.ClusteredColumn3D:
                    return "ClusteredColumn3D";
                case ChartType.StackedColumn:
                    return "StackedColumn";
                case ChartType.StackedColumn100:
                    return "StackedColumn100";
                case ChartType.Line:
                    return "Line";
                case ChartType.Line3D:
                    return "Line3D";
                case ChartType.StackedLine:
                    return "StackedLine";
                case ChartType.StackedLine100:
                    return "StackedLine100";
                case ChartType.LineWithMarkers:
                    return "LineWithMarkers";
                case ChartType.StackedLineWithMarkers:
                    return "StackedLineWithMarkers";
                case ChartType.StackedLineWithMarkers100:
                    return "StackedLineWithMarkers100";
                case ChartType.Pie:
                    return "Pie";
                case ChartType.Pie3D:
                    return "Pie3D";
                case ChartType.PieOfPie:
                    return "PieOfPie";
                case ChartType.BarOfPie:
                    return "BarOfPie";
                case ChartType.Doughnut:
                    return "Doughnut";
                case ChartType.Bar3DCylinderClustered:
                case ChartType.Bar3DConeClustered:
                case ChartType.Bar3DPyramidClustered:
                case ChartType.ClusteredBar3D:
                    return "ClusteredBar3D";
                case ChartType.Bar3DCylinderStacked:
                case ChartType.Bar3DConeStacked:
                case ChartType.Bar3DPyramidStacked:
                case ChartType.StackedBar3D:
                    return "StackedBar3D";
                case ChartType.Bar3DCylinderStacked100:
                case ChartType.Bar3DConeStacked100:
                case ChartType.Bar3DPyramidStacked100:
                case ChartType.StackedBar3D100:
                    return "StackedBar3D100";
                case ChartType.ClusteredBar:
                    return "ClusteredBar";
                case ChartType.StackedBar:
                    return "StackedBar";
                case ChartType.StackedBar100:
                    return "StackedBar100";
                case ChartType.Area:
                    return "Area";
                case ChartType.StackedArea:
                    return "StackedArea";
                case ChartType.StackedArea100:
                    return "StackedArea100";
                case ChartType.Area3D:
                    return "Area3D";
                case ChartType.StackedArea3D:
                    return "StackedArea3D";
                case ChartType.StackedArea3D100:
                    return "StackedArea3D100";
                case ChartType.Scatter:
                    return "Scatter";
                case ChartType.ScatterWithSmoothLinesAndMarkers:
                    return "ScatterWithSmoothLinesAndMarkers";
                case ChartType.ScatterWithSmoothLines:
                    return "ScatterWithSmoothLines";
                case ChartType.ScatterWithStraightLinesAndMarkers:
                    return "ScatterWithStraightLinesAndMarkers";
                case ChartType.ScatterWithStraightLines:
                    return "ScatterWithStraightLines";
                case ChartType.Bubble:
                    return "Bubble";
                case ChartType.Bubble3D:
                    return "Bubble3D";
                case ChartType.HighLowClose:
                    return "HighLowClose";
                case ChartType.OpenHighLowClose:
                    return "OpenHighLowClose";
                case ChartType.VolumeHighLowClose:
                    return "VolumeHighLowClose";
                case ChartType.VolumeOpenHighLowClose:
                    return "VolumeOpenHighLowClose";
                case ChartType.Surface3D:
                    return "Surface3D";
                case ChartType.Surface3DWireframe:
                    return "Wireframe3DSurface";
                case ChartType.Surface3DFlatWireFrame:
                    return "WireframeContour";
                case ChartType.Surface3DFlat:
                    return "Contour";
                case ChartType.Radar:
                    return "Radar";
                case ChartType.RadarWithMarkers:
                    return "RadarWithMarkers";
                case ChartType.FilledRadar:
                    return "FilledRadar";
                case ChartType.Treemap:
                    return "Treemap";
                case ChartType.Sunburst:
                    return "Sunburst";
                case ChartType.Histogram:
                    return "Histogram";
                case ChartType.Pareto:
                    return "Pareto";
                case ChartType.BoxAndWhisker:
                    return "BoxAndWhisker";
                case ChartType.Waterfall:
                    return "Waterfall";
                case ChartType.Funnel:
                    return "Funnel";
                case ChartType.ClusteredColumn: //ClusteredColumn
                    return "ClusteredColumn";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Releases every temporary preview workbook when the dialog closes.
        /// </summary>
        public void OnClosing()
        {
            RemoveSpreadPreview();
        }

        public void OnShown()
        {
        }

        #endregion

        #region events

        /// <summary>
        /// The dialog must be a ModelessWindow, because the cast throws otherwise. The title
        /// depends on whether a chart is being inserted or changed.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            this._designerDialog = (ModelessWindow)dialog;
            dialog.Title = _activeChart == null ? resourceManager.GetString("Title") : resourceManager.GetString("ChangeChartType.Title");
            dialog.Width = dialog.MinWidth = 610;
            dialog.Height = dialog.MinHeight = 606;
            lblOptions.Content = resourceManager.GetString("Custom.Note");

            // OK is enabled exactly when txtNote is not visible. ShowError therefore blocks
            // confirmation while an error note is shown, and ClearError allows it again.
            var binding = new System.Windows.Data.Binding("IsVisible");
            binding.Source = txtNote;
            binding.Converter = new InvertedBoolConverter();
            System.Windows.Data.BindingOperations.SetBinding(_designerDialog.buttonOk, Button.IsEnabledProperty, binding);
        }

        /// <summary>
        /// Loads the subtype items from the resource named "Chart" + name + "s", for example
        /// "ChartColumns" for the Column category. It selects the first subtype only when the
        /// control is visible, so the constructor's own choice is not overwritten. It reads
        /// AddedItems[0], so it expects a selection to have been added.
        /// </summary>
        private void lsbCharts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = e.AddedItems[0] as ListBoxChartItem;
            this.lblChartDescriptions.Content = item.Text;
            lsbChartTypes.ItemsSource = (ListBoxItem[])FindResource("Chart" + item.Name + "s");
            if (this.IsVisible)
            {
                this.lsbChartTypes.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Create Chart Group
        /// </summary>
        private void CreateListBoxCharts(bool enableCombo)
        {
            // This order defines the category indexes the constructor's switch uses. Combo is last
            // and is the only item whose Enabled depends on enableCombo. Icons come from resources
            // named after each entry plus "Icon".
            var typeNames = new List<string> { "Column", "Line", "Pie", "Bar", "Area", "XYScatter", "Stock", "Surface", "Radar", "Treemap", "Sunburst", "Histogram", "BoxAndWhisker", "Waterfall", "Funnel", "Combo" };
            List<ListBoxChartItem> items = new List<ListBoxChartItem>();
            for (int i = 0; i <= typeNames.Count - 1; i++)
            {
                string value = typeNames[i];
                ListBoxChartItem item = new ListBoxChartItem(value);
                item.Icon = (Viewbox)FindResource(value + "Icon");
                item.Text = resourceManager.GetString(value);
                item.Enabled = i != typeNames.Count - 1 || enableCombo;
                items.Add(item);
            }
            this.lsbCharts.ItemsSource = items;
        }

        /// <summary>
        /// Create ListBox Item
        /// </summary>
        private List<SeriesOptions> CreateSeriesOptions(BelnoRex belnoRex, GrapeCity.Spreadsheet.Charts.IChart activeChart)
        {
            try
            {
                List<SeriesOptions> listSeriesOption = new List<SeriesOptions>();
                var sheet = belnoRex;
                string seriesNameStr = "Series";

                var seriesCol = activeChart.Series;
                string seriesName;
                {
                    // SeriesIndex keeps the position in the full series collection, so hidden
                    // series leave gaps. Handlers look rows up by SeriesIndex, not by list
                    // position.
                    for (int i = 0, c = seriesCol.Count; i < c; i++)
                    {
                        var series = seriesCol[i];
                        if (!series.Visible)
                            continue;

                        var chartType = series.ChartType;
                        var combo = new Controls.ComboChartInsertGallery(ChartTypeToString(chartType, true));
                        combo.SelectedChartChanged += this.cbbChartTypes_SelectedChartChanged;
                        var option = new SeriesOptions()
                        {
                            ComboChartGallery = combo
                        };
                        listSeriesOption.Add(option);
                        // Unnamed series get a numbered default. For example, the third unnamed
                        // series is shown as "Series3".
                        seriesName = string.IsNullOrEmpty(series.Name) ? seriesNameStr + (i + 1) : series.Name;
                        option.SeriesName = seriesName;
                        // Type is read back from the gallery's selection through FromChartName
                        // rather than taken from the series directly.
                        option.Type = FromChartName(combo.SelectedChart);

                        option.SeriesIndex = i;
                        (GrapeCity.Drawing.Brush legendBrush, GrapeCity.Drawing.Pen seriesLine) = UIHelper.GetLegendEntryColor(series);

                        // Swatch rule: the legend fill brush is used when present. A non-empty
                        // line brush becomes the fill when there is no fill, or the outline when
                        // there is one. Without a line brush, a 1-wide pen is made from the fill
                        // colour.
                        bool canUseFillColor = legendBrush != null;
                        if (canUseFillColor)
                        {
                            option.SeriesFillColor = sheet.SharedObjects.ShapeBrushConverter.ConvertCore(legendBrush);
                        }
                        var lineColor = seriesLine?.Brush;
                        if (lineColor != null && lineColor != GrapeCity.Drawing.Brush.Empty)
                        {
                            if (!canUseFillColor)
                                option.SeriesFillColor = sheet.SharedObjects.ShapeBrushConverter.ConvertCore(lineColor);
                            else
                                option.SeriesLine = DrawingHelper.GetPen(sheet, seriesLine);
                        }
                        else
                        {
                            option.SeriesLine = new System.Windows.Media.Pen(option.SeriesFillColor, 1);
                        }
                        option.IsSecondaryAxis = series.AxisGroup == AxisGroup.Secondary;
                    }
                }
                return listSeriesOption;
            }
            catch (Exception)
            {
                _designerDialog?.Close();
                return null;
            }
        }

        /// <summary>
        /// Builds the column-plus-line preset preview. The first ceil(n/2) series are clustered
        /// columns and the rest are lines, optionally on the secondary axis. For example, 5 series
        /// give 3 columns and 2 lines. Fewer than 2 series returns null, which makes the caller
        /// show an error note. In insert mode the count is detected from the current selection.
        /// </summary>
        private BelnoRex CreateSpreadPreviewColumnLine(bool isSecondaryAxis = false)
        {
            var seriesCount = _activeChart == null
                ? UIHelper.DetectSeriesCount(_spread.ActiveSheet.Selection, Spreadsheet.Charts.ChartType.ClusteredColumn)
                : _activeChart.Series.Count;
            if (seriesCount < 2)
                return null;
            var columnCount = (int)Math.Ceiling(seriesCount / 2.0);
            var settings = new List<ChartCommand.SeriesChartTypeData>();
            for (int i = 0; i < seriesCount; i++)
            {
                var data = new ChartCommand.SeriesChartTypeData();
                data.SeriesIndex = i;
                data.Type = i < columnCount ? Spreadsheet.Charts.ChartType.ClusteredColumn : Spreadsheet.Charts.ChartType.Line;
                data.IsSecondaryAxis = i < columnCount ? false : isSecondaryAxis;
                settings.Add(data);
            }
            return CreateSpreadPreview(Spreadsheet.Charts.ChartType.ComboChart, RowCol.Invalid, settings.ToArray(), SpreadPreview.Width, SpreadPreview.Height);
        }

        /// <summary>
        /// Builds the area-plus-column preset preview. The first floor(n/2) series are stacked
        /// areas and the rest are clustered columns, all on the primary axis. For example, 5 series
        /// give 2 areas and 3 columns, and 2 series give 1 of each.
        /// </summary>
        private BelnoRex CreateSpreadPreviewAreaColumn()
        {
            var seriesCount = _activeChart == null
                ? UIHelper.DetectSeriesCount(_spread.ActiveSheet.Selection, Spreadsheet.Charts.ChartType.ClusteredColumn)
                : _activeChart.Series.Count;
            if (seriesCount < 2)
                return null;
            var columnCount = seriesCount / 2;
            var settings = new List<ChartCommand.SeriesChartTypeData>();
            for (int i = 0; i < seriesCount; i++)
            {
                var data = new ChartCommand.SeriesChartTypeData();
                data.SeriesIndex = i;
                data.Type = i < columnCount ? Spreadsheet.Charts.ChartType.StackedArea : Spreadsheet.Charts.ChartType.ClusteredColumn;
                data.IsSecondaryAxis = false;
                settings.Add(data);
            }
            return CreateSpreadPreview(Spreadsheet.Charts.ChartType.ComboChart, RowCol.Invalid, settings.ToArray(), SpreadPreview.Width, SpreadPreview.Height);
        }

        /// <summary>
        /// Chooses the note text: stock types use a per-subtype key "Charts." + selected + ".Note",
        /// surface types share one key, and everything else uses the custom-combination note. It
        /// hides the subtype previews and shows the note, which through the binding also disables
        /// OK.
        /// </summary>
        private void ShowError(Spreadsheet.Charts.ChartType chartType, string selected)
        {
            if (chartType == ChartType.HighLowClose
                || chartType == ChartType.OpenHighLowClose
                || chartType == ChartType.VolumeHighLowClose
                || chartType == ChartType.VolumeOpenHighLowClose)
                txtNote.Text = resourceManager.GetString("Charts." + selected + ".Note");
            else if (chartType == ChartType.Surface3D
                || chartType == ChartType.Surface3DFlat
                || chartType == ChartType.Surface3DFlatWireFrame
                || chartType == ChartType.Surface3DWireframe)
                txtNote.Text = resourceManager.GetString("Charts.Surface.Note");
            else
                txtNote.Text = resourceManager.GetString("Charts.CustomCombination.Note");
            lsbChartTypesSub.Visibility = Visibility.Collapsed;
            txtNote.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hiding the note re-enables OK through the binding. The subtype list's visibility is left
        /// for the caller to restore.
        /// </summary>
        private void ClearError()
        {
            txtNote.Text = null;
            txtNote.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the new combo preview before removing the old one, so a configuration that cannot
        /// be built leaves the previous preview in place and returns false for the caller to retry
        /// or revert. On success it copies each setting back onto the row at the same position, so
        /// comboSettings must be at least as long as the option list.
        /// </summary>
        private bool UpdateSpreadPreviewCombo(ChartCommand.SeriesChartTypeData[] comboSettings)
        {
            var spread = CreateSpreadPreview(Spreadsheet.Charts.ChartType.ComboChart, RowCol.Invalid, comboSettings, SpreadPreview.Width, SpreadPreview.Height);
            if (spread == null)
                return false;
            RemoveSpreadPreview();
            ShowPreviewControl(spread);
            for (int i = 0, c = lsbSeriesOption.Items.Count; i < c; i++)
            {
                var option = (SeriesOptions)lsbSeriesOption.Items[i];
                var data = comboSettings[i];
                option.Type = data.Type;
                option.IsSecondaryAxis = data.IsSecondaryAxis;
                // If setting SelectedChart raises the gallery's change event, the handler returns
                // early while the calling handler holds _internalChanging.
                option.ComboChartGallery.SelectedChart = ChartTypeToString(data.Type, true);
            }
            return true;
        }

        /// <summary>
        /// Main subtype handler. It swallows any exception and always clears _internalChanging in
        /// finally. Combo presets replace the main preview with a combo preview, while
        /// CustomCombination only hides the subtype list and keeps the current preview and rows.
        /// Any other subtype discards all previews and builds one for the default orientation, plus
        /// one with rows and columns swapped when that makes sense.
        /// </summary>
        private void ChartTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count < 1 || _internalChanging)
                    return;
                _internalChanging = true;
                var item = (ListBoxItem)e.AddedItems[0];
                lsbChartTypesSub.Visibility = Visibility.Visible;
                this.lblChartDescriptions.Content = resourceManager.GetString("Charts." + item.Name);
                var type = GetSelectedChartType();
                // CustomCombination skips ClearError, so any note already shown stays visible.
                if (item.Name != "CustomCombination")
                    ClearError();
                switch (item.Name)
                {
                    case "ClusteredColumnLine":
                    case "ClusteredColumnLineOnSecondaryAxis":
                    case "StackedAreaClusteredColumn":
                    case "CustomCombination":
                        lsbChartTypesSub.Visibility = Visibility.Collapsed;

                        if (item.Name == "CustomCombination")
                            return;
                        var previewCombo = (item.Name == "ClusteredColumnLine" || item.Name == "ClusteredColumnLineOnSecondaryAxis")
                            ? CreateSpreadPreviewColumnLine(item.Name == "ClusteredColumnLineOnSecondaryAxis")
                            : CreateSpreadPreviewAreaColumn();
                        if (previewCombo == null)
                        {
                            ShowError(type, item.Name);
                            return;
                        }
                        gridCombo.Visibility = Visibility.Visible;
                        lblOptions.Visibility = Visibility.Visible;
                        // Clearing the rows makes ShowPreviewControl rebuild them from the new
                        // preset's chart.
                        lsbSeriesOption.ItemsSource = null;
                        RemoveSpreadPreview();
                        ShowPreviewControl(previewCombo);

                        break;
                    default:
                        RemoveSpreadPreview();
                        gridCombo.Visibility = Visibility.Collapsed;
                        lblOptions.Visibility = Visibility.Collapsed;
                        // ComboChart here means the item name was not recognised by FromChartName,
                        // so no preview is built.
                        if (type != Spreadsheet.Charts.ChartType.ComboChart && lsbChartTypesSub.Visibility != Visibility.Collapsed)
                        {
                            var items = new List<ListBoxItem>();
                            //create preview
                            var preview = CreateSpreadPreview(type, RowCol.Invalid);
                            if (preview == null)
                            {
                                ShowError(type, item.Name);
                                return;
                            }
                            ListBoxItem newItem = new ListBoxItem();
                            newItem.Content = preview;
                            newItem.MouseDoubleClick += Item_MouseDoubleClick;
                            items.Add(newItem);
                            var chart = preview.Workbook.ActiveSheet.ChartObjects[0].Chart;
                            // These flags decide whether a second, orientation-swapped preview is
                            // offered.
                            var singlePoint = type == ChartType.Pie || type == ChartType.Pie3D
                                || type == ChartType.Pie3DExploded || type == ChartType.PieExploded
                                || type == ChartType.PieOfPie || type == ChartType.BarOfPie;
                            var canSwitchRowCol = !singlePoint
                                && type != ChartType.Bubble && type != ChartType.Bubble3D
                                && type != ChartType.Surface3D && type != ChartType.Surface3DFlat
                                && type != ChartType.Surface3DFlatWireFrame && type != ChartType.Surface3DWireframe
                                && type != ChartType.BoxAndWhisker && type != ChartType.Funnel
                                && type != ChartType.Histogram && type != ChartType.Pareto
                                && type != ChartType.Sunburst && type != ChartType.Treemap
                                && type != ChartType.Waterfall;
                            var hasOpenClosePoints = type == ChartType.HighLowClose
                                || type == ChartType.OpenHighLowClose
                                || type == ChartType.VolumeHighLowClose
                                || type == ChartType.VolumeOpenHighLowClose;
                            var hasZeroPoints = type == Spreadsheet.Charts.ChartType.Area3D
                                               || type == Spreadsheet.Charts.ChartType.Area
                                               || type == Spreadsheet.Charts.ChartType.StackedArea3D
                                               || type == Spreadsheet.Charts.ChartType.StackedArea
                                               || type == Spreadsheet.Charts.ChartType.StackedArea3D100
                                               || type == Spreadsheet.Charts.ChartType.StackedArea100;
                            var has100Point = type == ChartType.StackedBar100 || type == ChartType.StackedBar3D100
                                               || type == ChartType.StackedColumn3D100 || type == ChartType.StackedColumn100;
                            var isScatter = type == ChartType.Scatter
                                || type == ChartType.ScatterWithStraightLinesAndMarkers
                                || type == ChartType.ScatterWithStraightLines
                                || type == ChartType.ScatterWithSmoothLinesAndMarkers
                                || type == ChartType.ScatterWithSmoothLines
                                || type == ChartType.Bubble || type == ChartType.Bubble3D;
                            var isRadar = type == ChartType.Radar || type == ChartType.FilledRadar || type == ChartType.RadarWithMarkers;
                            var isLine = type == ChartType.Line || type == ChartType.Line3D
                                || type == ChartType.LineWithMarkers
                                || type == ChartType.StackedLineWithMarkers
                                || type == ChartType.StackedLineWithMarkers100
                                || type == ChartType.StackedLine
                                || type == ChartType.StackedLine100;
                            if (canSwitchRowCol)
                            {
                                // For example, one ClusteredColumn series offers a swap but one
                                // Line series does not. One StackedColumn100 series offers a swap
                                // only with more than 2 points. Multiple series offer it for any
                                // switchable type except the stock types.
                                if ((chart.Series.Count == 1
                                        && ((!hasOpenClosePoints && !has100Point && !hasZeroPoints && !isScatter && !isRadar && !isLine && type != ChartType.Doughnut)
                                            || (has100Point && chart.Series[0].Points.Count > 2)))
                                    || (chart.Series.Count > 1 && !hasOpenClosePoints))
                                {
                                    var plotBy = chart.PlotBy;
                                    // Invalid PlotBy means the orientation is unknown, so no
                                    // alternative is built.
                                    if (plotBy != RowCol.Invalid)
                                    {
                                        // Rows becomes Columns, and any other orientation becomes
                                        // Rows.
                                        var newType = CreateSpreadPreview(type,
                                            plotBy == RowCol.Rows ? RowCol.Columns : RowCol.Rows);
                                        if (newType == null)
                                        {
                                            ShowError(type, item.Name);
                                            return;
                                        }
                                        ListBoxItem newType1 = new ListBoxItem();
                                        newType1.Content = newType;
                                        newType1.MouseDoubleClick += Item_MouseDoubleClick;
                                        items.Add(newType1);
                                    }
                                }
                            }
                            // The default-orientation preview is selected first. Execute reads
                            // PlotBy from whichever preview is selected.
                            lsbChartTypesSub.ItemsSource = items;
                            lsbChartTypesSub.SelectedIndex = 0;
                        }

                        break;
                }
            }
            catch
            {
                //Ignore front error
            }
            finally
            {
                _internalChanging = false;
            }
        }

        /// <summary>
        /// Double-clicking a preview confirms the dialog as if OK were pressed.
        /// </summary>
        private void Item_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _designerDialog.buttonOk_Click(null, null);
        }

        /// <summary>
        /// Shows a preview as the main content. The series rows are built from its chart only when
        /// none exist, so rows and the user's edits survive later combo preview rebuilds.
        /// </summary>
        private void ShowPreviewControl(BelnoRex preview)
        {
            var chartObjects = preview.Workbook.ActiveSheet.ChartObjects;
            var seriesOptionList = lsbSeriesOption;
            if (seriesOptionList.ItemsSource == null)
            {
                seriesOptionList.ItemsSource = CreateSeriesOptions(preview, chartObjects[0].Chart);
            }

            SpreadPreview.Content = preview;

            gridCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs when a series' type changes in its gallery. It finds that series' row by
        /// SeriesIndex and merges the new type into a settings snapshot via
        /// UIHelper.UpdateComboChartData. In insert mode the series is taken from the current
        /// preview chart, otherwise from _activeChart. If the preview cannot be built, it retries
        /// with that series on the other axis. If that also fails, it shows a message and resets
        /// the gallery to the row's previous type.
        /// </summary>
        private void cbbChartTypes_SelectedChartChanged(object sender, RoutedEventArgs e)
        {
            if (_internalChanging)
                return;
            try
            {
                _internalChanging = true;
                var combo = e.OriginalSource as Controls.ComboChartInsertGallery;
                if (combo.SelectedChart != null)
                {
                    int index = ((SeriesOptions)combo.DataContext).SeriesIndex;
                    var chartType = FromChartName(combo.SelectedChart);
                    var option = ((System.Windows.Data.CollectionView)lsbSeriesOption.Items).SourceCollection.Cast<SeriesOptions>().Where(m => m.SeriesIndex == index).First();
                    lsbSeriesOption.SelectedItem = option;

                    var settings = GetSeriesTypeDatas();
                    var series = (_activeChart ?? ((BelnoRex)SpreadPreview.Content).Workbook.ActiveSheet.ChartObjects[0].Chart).Series[option.SeriesIndex];
                    UIHelper.UpdateComboChartData(settings, series, chartType, option.IsSecondaryAxis);

                    // The subtype selection made here does not rebuild previews, because
                    // ChartTypes_SelectionChanged returns early while _internalChanging is set.
                    lsbChartTypes.SelectedIndex = 3;

                    var createChartType = (ListBoxItem)lsbChartTypes.Items[3];
                    lblChartDescriptions.Content = resourceManager.GetString("Charts." + createChartType.Name);
                    if (!UpdateSpreadPreviewCombo(settings))
                    {
                        settings = GetSeriesTypeDatas();
                        UIHelper.UpdateComboChartData(settings, series, chartType, !option.IsSecondaryAxis);
                        if (!UpdateSpreadPreviewCombo(settings))
                        {
                            System.Windows.MessageBox.Show(resourceManager.GetString("ChangeChartTypeError"), resourceManager.GetString("ChangeChartTypeErrorCaption"));
                            // option.Type is updated only by a successful
                            // UpdateSpreadPreviewCombo, so after two failures it still holds the
                            // previous type.
                            combo.SelectedChart = ChartTypeToString(option.Type, true);
                        }
                    }
                }
            }
            catch
            {
                //Ignore front error
            }
            finally
            {
                _internalChanging = false;
            }
        }

        /// <summary>
        /// Sets the tooltip of the first subtype item whose bounds contain the pointer to that
        /// item's localized description, then stops.
        /// </summary>
        private void lsbChartTypes_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            for (int i = 0; i < lsbChartTypes.Items.Count; i++)
            {
                if (lsbChartTypes.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item)
                {
                    var bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(item);
                    if (bounds.Contains(e.GetPosition(item)))
                    {
                        item.ToolTip = new EnhancedToolTip()
                        {
                            Content = resourceManager.GetString("Charts." + item.Name)
                        };
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Moves one series to or from the secondary axis. It selects that series' row and the last
        /// subtype, merges the checkbox state into the settings and rebuilds the combo preview. If
        /// the rebuild fails, it shows a message and flips the checkbox back; if that flip raises
        /// this handler again, the guard makes it return.
        /// </summary>
        private void IsSecondaryAxisCheckedChange(object sender, RoutedEventArgs e)
        {
            if (_internalChanging)
                return;
            _internalChanging = true;
            try
            {
                var checkbox = (CheckBox)sender;
                var option = ((System.Windows.Data.CollectionView)lsbSeriesOption.Items).SourceCollection.Cast<SeriesOptions>().Where(m => m.SeriesIndex == ((SeriesOptions)checkbox.DataContext).SeriesIndex).First();
                lsbSeriesOption.SelectedItem = option;
                lsbChartTypes.SelectedIndex = lsbChartTypes.Items.Count - 1;
                var isChecked = checkbox.IsChecked.HasValue && checkbox.IsChecked.Value;
                var settings = GetSeriesTypeDatas();
                UIHelper.UpdateComboChartData(settings, (_activeChart ?? ((BelnoRex)SpreadPreview.Content).Workbook.ActiveSheet.ChartObjects[0].Chart).Series[option.SeriesIndex], option.Type, isChecked);
                if (!UpdateSpreadPreviewCombo(settings))
                {
                    System.Windows.MessageBox.Show(resourceManager.GetString("ChangeChartTypeError"), resourceManager.GetString("ChangeChartTypeErrorCaption"));
                    checkbox.IsChecked = !isChecked;
                }
            }
            finally
            {
                _internalChanging = false;
            }
        }

        /// <summary>
        /// Negates a bool in both directions. It backs the binding that enables OK only while the
        /// note is hidden, and any non-bool value makes the cast throw.
        /// </summary>
        private class InvertedBoolConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return !(bool)value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return !(bool)value;
            }
        }

        #endregion
    }
}
