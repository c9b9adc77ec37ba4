/*
 * Shows, hides, enables and checks the entries of a chart designer's chart-element drop-down menus
 * to suit the active chart, and connects some entries to workbook commands.
 * ApplyHistogramParetoMenuState sets a full Visibility and IsEnabled state on the named items and
 * then repaints them. UpdateMenuComboChart only narrows that state, based on the chart type that
 * GetChartTypeForSetting picks out; for combo charts this type comes from the selected element or
 * the first series. Lines and chart-title entries carry their command arguments in Tag, which the
 * Init methods set and the click handlers read back. Data-label check marks follow the selected
 * point, the selected series or the first series.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Drawing;
using MenuItem = Fluent.MenuItem;

namespace ReportDesign.Views;

/// <summary>
/// ChartElementMenuItems.xaml 的互動邏輯
/// </summary>
internal partial class ChartElementMenuItems : UserControl
{
    /// <summary>
    /// Sets every top-level menu's enabled flag and every sub-item's visibility in one pass, so no
    /// state from an earlier chart carries over. The data-labels menu alone takes its visibility
    /// from the caller; data table, error bars, lines, trendline and up/down bars are collapsed
    /// regardless. It ends by repainting the sub-items, because their visibility has just changed.
    /// </summary>
    private void ApplyHistogramParetoMenuState(Visibility visibility, IChart chart)
    {
        mnuAxes.IsEnabled = true;
        mnuAxisTitles.IsEnabled = true;
        mnuChartTitle.IsEnabled = true;
        mnuDataLabels.IsEnabled = true;
        mnuDataTable.IsEnabled = true;
        mnuErrorBars.IsEnabled = true;
        mnuGridlines.IsEnabled = true;
        mnuLegend.IsEnabled = true;
        mnuLines.IsEnabled = true;
        mnuTrendline.IsEnabled = true;
        mnuUpDownBars.IsEnabled = true;
        mnuAxes.Visibility = Visibility.Visible;
        mnuAxisTitles.Visibility = Visibility.Visible;
        mnuChartTitle.Visibility = Visibility.Visible;
        mnuDataLabels.Visibility = visibility;
        mnuDataTable.Visibility = Visibility.Collapsed;
        mnuErrorBars.Visibility = Visibility.Collapsed;
        mnuGridlines.Visibility = Visibility.Visible;
        mnuLegend.Visibility = Visibility.Visible;
        mnuLines.Visibility = Visibility.Collapsed;
        mnuTrendline.Visibility = Visibility.Collapsed;
        mnuUpDownBars.Visibility = Visibility.Collapsed;
        mnuAxes_PrimaryHorizontal.Visibility = Visibility.Visible;
        mnuAxes_PrimaryVertical.Visibility = Visibility.Visible;
        mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
        mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;
        mnuAxisTitles_PrimaryHorizontal.Visibility = Visibility.Visible;
        mnuAxisTitles_PrimaryVertical.Visibility = Visibility.Visible;
        mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
        mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;
        mnuChartTitle_None.Visibility = Visibility.Visible;
        mnuChartTitle_AboveChart.Visibility = Visibility.Visible;
        mnuChartTitle_CenteredOverlay.Visibility = Visibility.Visible;
        mnuDataLabels_Above.Visibility = Visibility.Collapsed;
        mnuDataLabels_Below.Visibility = Visibility.Collapsed;
        mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
        mnuDataLabels_Center.Visibility = Visibility.Visible;
        mnuDataLabels_Show.Visibility = Visibility.Collapsed;
        mnuDataLabels_InsideBase.Visibility = Visibility.Visible;
        mnuDataLabels_InsideEnd.Visibility = Visibility.Visible;
        mnuDataLabels_Left.Visibility = Visibility.Collapsed;
        mnuDataLabels_None.Visibility = Visibility.Visible;
        mnuDataLabels_OutsideEnd.Visibility = Visibility.Visible;
        mnuDataLabels_Right.Visibility = Visibility.Collapsed;
        mnuDataLabels_Top.Visibility = Visibility.Collapsed;
        mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;
        mnuDataLabels_DataCallout.Visibility = Visibility.Collapsed;
        mnuDataTable_None.Visibility = Visibility.Visible;
        mnuDataTable_WithLegendKeys.Visibility = Visibility.Visible;
        mnuDataTable_NoLegendKeys.Visibility = Visibility.Visible;
        mnuErrorBars_None.Visibility = Visibility.Visible;
        mnuErrorBars_StandardError.Visibility = Visibility.Visible;
        mnuErrorBars_Percentage.Visibility = Visibility.Visible;
        mnuErrorBars_StandardDeviation.Visibility = Visibility.Visible;
        mnuLegend_None.Visibility = Visibility.Visible;
        mnuLegend_Right.Visibility = Visibility.Visible;
        mnuLegend_Top.Visibility = Visibility.Visible;
        mnuLegend_Left.Visibility = Visibility.Visible;
        mnuLegend_Bottom.Visibility = Visibility.Visible;
        mnuLines_None.Visibility = Visibility.Visible;
        mnuLines_DropLines.Visibility = Visibility.Visible;
        mnuLines_SeriesLines.Visibility = Visibility.Visible;
        mnuLines_HighLowLines.Visibility = Visibility.Visible;
        mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;
        mnuTrendline_None.Visibility = Visibility.Visible;
        mnuTrendline_Linear.Visibility = Visibility.Visible;
        mnuTrendline_Exponential.Visibility = Visibility.Visible;
        mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
        mnuTrendline_MovingAverage.Visibility = Visibility.Visible;
        mnuUpDownBars_None.Visibility = Visibility.Visible;
        mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

        // With no secondary value axis, the secondary axis and axis-title entries are collapsed,
        // keeping those options off the menus.
        if (chart.Axes[AxisType.Value, AxisGroup.Secondary] == null)
        {
            mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;
            mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
            mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;
            mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
        }

        InvalidateMenuItems();
    }

    /// <summary>
    /// Repaints the children of each of the eleven top-level chart-element menus after their
    /// visibility or enabled state has changed.
    /// </summary>
    private void InvalidateMenuItems()
    {
        InvalidateMenuItems(mnuAxes);
        InvalidateMenuItems(mnuAxisTitles);
        InvalidateMenuItems(mnuChartTitle);
        InvalidateMenuItems(mnuDataLabels);
        InvalidateMenuItems(mnuDataTable);
        InvalidateMenuItems(mnuErrorBars);
        InvalidateMenuItems(mnuGridlines);
        InvalidateMenuItems(mnuLegend);
        InvalidateMenuItems(mnuLines);
        InvalidateMenuItems(mnuTrendline);
        InvalidateMenuItems(mnuUpDownBars);
    }

    /// <summary>
    /// Each child is cast to UIElement, so every entry placed in these menus must be one, or the
    /// cast throws InvalidCastException.
    /// </summary>
    private void InvalidateMenuItems(MenuItem menuItem)
    {
        foreach (var item in menuItem.Items)
            ((UIElement)item).InvalidateVisual();
    }

    /// <summary>
    /// Adjusts the menus for the chart type that governs the current selection. Every assignment
    /// here disables or collapses, and none enables or shows, so the result depends on the state
    /// applied before the call. Most cases return directly after their own changes. Line and
    /// XY-scatter types break out of the switch instead and then share the data-label collapsing at
    /// the end. Unlisted types return with only the drop/high-low and axis adjustments applied.
    /// </summary>
    private void UpdateMenuComboChart()
    {
        var setting = GetChartTypeForSetting();
        mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;
        // A chart without axes has no use for the axes, axis-titles or gridlines menus, so all
        // three are hidden up front, whatever the chart type.
        if (Spread.Workbook.ActiveChart.Axes.Count == 0)
        {
            mnuAxes.Visibility = Visibility.Collapsed;
            mnuAxisTitles.Visibility = Visibility.Collapsed;
            mnuGridlines.Visibility = Visibility.Collapsed;
        }

        switch (setting)
        {
            case ChartType.Area:
            case ChartType.AreaStacked:
            case ChartType.AreaStacked100:
                mnuTrendline.IsEnabled = false;
                mnuUpDownBars.IsEnabled = false;
                mnuLines_SeriesLines.Visibility = Visibility.Collapsed;
                mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                HideDataLabelPositions();
                return;
            case ChartType.BarClustered:
            case ChartType.ColumnClustered:
                mnuUpDownBars.IsEnabled = false;
                mnuLines.IsEnabled = false;
                mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;
                mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                mnuDataLabels_Above.Visibility = Visibility.Collapsed;
                mnuDataLabels_Below.Visibility = Visibility.Collapsed;
                return;
            case ChartType.BarOfPie:
            case ChartType.PieOfPie:
                mnuDataTable.IsEnabled = false;
                mnuErrorBars.Visibility = Visibility.Collapsed;
                mnuTrendline.IsEnabled = false;
                mnuUpDownBars.IsEnabled = false;
                mnuLines_DropLines.Visibility = Visibility.Collapsed;
                mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                HidePieDataLabelPositions();
                return;
            case ChartType.BarStacked:
            case ChartType.BarStacked100:
            case ChartType.ColumnStacked:
            case ChartType.ColumnStacked100:
                mnuUpDownBars.IsEnabled = false;
                mnuTrendline.IsEnabled = false;
                mnuLines_DropLines.Visibility = Visibility.Collapsed;
                mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;
                mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                mnuDataLabels_Above.Visibility = Visibility.Collapsed;
                mnuDataLabels_Below.Visibility = Visibility.Collapsed;
                mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                return;
            case ChartType.Doughnut:
            case ChartType.DoughnutExploded:
            case ChartType.Pie:
            case ChartType.PieExploded:
            // Radar types share this branch with pie and doughnut but also lose axis titles. Only
            // Pie and PieExploded get the pie-specific label positions; doughnut and radar get the
            // general hiding helper.
            case ChartType.Radar:
            case ChartType.RadarFilled:
            case ChartType.RadarMarkers:
                if (setting == ChartType.Radar || setting == ChartType.RadarFilled || setting == ChartType.RadarMarkers)
                    mnuAxisTitles.Visibility = Visibility.Collapsed;
                mnuDataTable.IsEnabled = false;
                mnuErrorBars.Visibility = Visibility.Collapsed;
                mnuTrendline.IsEnabled = false;
                mnuLines.IsEnabled = false;
                mnuUpDownBars.IsEnabled = false;
                if (setting == ChartType.Pie || setting == ChartType.PieExploded)
                    HidePieDataLabelPositions();
                else
                    HideDataLabelPositions();
                return;
            case ChartType.Line:
            case ChartType.LineMarkers:
            case ChartType.LineMarkersStacked:
            case ChartType.LineMarkersStacked100:
            case ChartType.LineStacked:
            case ChartType.LineStacked100:
                // Only plain Line and LineMarkers keep the trendline menu enabled. For example,
                // LineStacked disables it, collapses series lines, then falls through to collapse
                // Show, Top, Bottom, BestFit, InsideEnd, InsideBase and OutsideEnd, leaving Left,
                // Right, Center, Above, Below, None and DataCallout as they were.
                if (setting != ChartType.Line && setting != ChartType.LineMarkers)
                    mnuTrendline.IsEnabled = false;
                mnuLines_SeriesLines.Visibility = Visibility.Collapsed;
                break;
            case ChartType.XYScatter:
            case ChartType.XYScatterLines:
            case ChartType.XYScatterLinesNoMarkers:
            case ChartType.XYScatterSmooth:
            case ChartType.XYScatterSmoothNoMarkers:
                mnuDataTable.IsEnabled = false;
                mnuLines.IsEnabled = false;
                mnuUpDownBars.IsEnabled = false;
                break;
            default:
                return;
        }

        // Reached only from the Line and XY-scatter cases, which use break instead of return.
        mnuDataLabels_Show.Visibility = Visibility.Collapsed;
        mnuDataLabels_Top.Visibility = Visibility.Collapsed;
        mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;
        mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
        mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
        mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
        mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
        return;

        // Collapses all eleven positional label entries, leaving None, Show and DataCallout to the
        // prior state.
        void HideDataLabelPositions()
        {
            mnuDataLabels_Top.Visibility = Visibility.Collapsed;
            mnuDataLabels_Right.Visibility = Visibility.Collapsed;
            mnuDataLabels_Left.Visibility = Visibility.Collapsed;
            mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;
            mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
            mnuDataLabels_Center.Visibility = Visibility.Collapsed;
            mnuDataLabels_Above.Visibility = Visibility.Collapsed;
            mnuDataLabels_Below.Visibility = Visibility.Collapsed;
            mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
            mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
            mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
        }

        // Collapses positions that this code treats as unsuitable for pie-style charts, leaving
        // Center, InsideEnd, OutsideEnd, BestFit, None and DataCallout untouched.
        void HidePieDataLabelPositions()
        {
            mnuDataLabels_Show.Visibility = Visibility.Collapsed;
            mnuDataLabels_Above.Visibility = Visibility.Collapsed;
            mnuDataLabels_Below.Visibility = Visibility.Collapsed;
            mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
            mnuDataLabels_Left.Visibility = Visibility.Collapsed;
            mnuDataLabels_Right.Visibility = Visibility.Collapsed;
            mnuDataLabels_Top.Visibility = Visibility.Collapsed;
            mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Finds the chart type that the menus should follow. A non-combo chart returns its own type.
    /// For a combo chart, the type comes from the selected element; if nothing is selected, or the
    /// selection still reports Combo, it is the type of series 0 in group 0. For example, a combo
    /// of columns and a line with the line series selected yields Line. The active chart must be a
    /// ChartObject or have Shapes castable to one, or the cast throws.
    /// </summary>
    private ChartType GetChartTypeForSetting()
    {
        var activeChart = Spread.Workbook.ActiveChart;
        var worksheetObject = activeChart as ChartObject;
        if (worksheetObject == null)
            worksheetObject = (ChartObject)activeChart.Shapes;
        var chartType = activeChart.ChartType;
        if (chartType != ChartType.Combo)
            return chartType;
        if (worksheetObject.SelectedElement == null)
            return activeChart.ChartGroups[0].Series[0].ChartType;
        var selectedChartType = worksheetObject.SelectedElement.GetSelectedChartType();
        return selectedChartType == ChartType.Combo ? activeChart.ChartGroups[0].Series[0].ChartType : selectedChartType;
    }

    /// <summary>
    /// Stores each lines entry's arguments as a (seriesLines, dropLines, highLowLines) tuple in
    /// Tag, in the order the click handler unpacks them, and subscribes every child of the lines
    /// menu. Handlers are added with +=, so a second call would make each click run the handler
    /// twice.
    /// </summary>
    private void InitMenuLinesItems()
    {
        var chart = Spread.Workbook.ActiveChart;
        mnuLines_None.Tag = (false, false, false);
        mnuLines_HighLowLines.Tag = (false, false, true);
        mnuLines_DropLines.Tag = (false, true, false);
        mnuLines_SeriesLines.Tag = (true, false, false);
        mnuLines_DropHighLowLines.Tag = (false, true, true);
        for (var index = 0; index < mnuLines.Items.Count; ++index)
            ((System.Windows.Controls.MenuItem)mnuLines.Items[index]).Click += ChartMenuLinesItem_Click;
    }

    /// <summary>
    /// Unboxes the clicked entry's tag into the three flags and runs the lines command through the
    /// workbook set's command manager. For example, the drop/high-low entry carries (false, true,
    /// true): no series lines, with drop lines and high-low lines. Any entry without a three-bool
    /// tag makes the unboxing throw.
    /// </summary>
    private void ChartMenuLinesItem_Click(object sender, RoutedEventArgs e)
    {
        var chart = Spread.Workbook.ActiveChart;
        var tag = ((System.Windows.Controls.MenuItem)sender).Tag;
        var valueTuple = ((bool, bool, bool))tag;
        var showSeriesLines = valueTuple.Item1;
        var showDropLine = valueTuple.Item2;
        var showHighLowLines = valueTuple.Item3;
        Spread.Workbook.WorkbookSet.CommandManager.Execute(ChartCommand.AddChartElementLines(chart, showSeriesLines, showDropLine, showHighLowLines), Spread.Workbook, true);
    }

    /// <summary>
    /// Tags are null for None, false for AboveChart and true for CenteredOverlay; the click handler
    /// reads them as bool?. The More entry is collapsed here but is still subscribed by the loop.
    /// </summary>
    private void InitMenuChartTitleItems()
    {
        var chart = Spread.Workbook.ActiveChart;
        mnuChartTitle_None.Tag = null;
        mnuChartTitle_AboveChart.Tag = false;
        mnuChartTitle_CenteredOverlay.Tag = true;
        mnuChartTitle_More.Visibility = Visibility.Collapsed;
        for (var index = 0; index < mnuChartTitle.Items.Count; ++index)
            ((System.Windows.Controls.MenuItem)mnuChartTitle.Items[index]).Click += ChartMenuChartTitleItem_Click;
    }

    /// <summary>
    /// Casting the tag to bool? accepts null, so None passes null to the chart-title command while
    /// the other entries pass their flag.
    /// </summary>
    private void ChartMenuChartTitleItem_Click(object sender, RoutedEventArgs e)
    {
        var tag = ((System.Windows.Controls.MenuItem)sender).Tag;
        var addChartElementChartTitle = ChartCommand.AddChartElementChartTitle(Spread.Workbook.ActiveChart, (bool?)tag);
        Spread.Workbook.WorkbookSet.CommandManager.Execute(addChartElementChartTitle, Spread.Workbook, true);
    }

    /// <summary>
    /// Checks the data-labels entry that matches the current label state. All checks are cleared
    /// first so at most one entry ends up checked, and every early return leaves them all
    /// unchecked. Those returns cover a missing chart, no chart groups, and a first group without
    /// series.
    /// </summary>
    private void UpdateSelectedDataLabelItems()
    {
        var activeChart = Spread.Workbook.ActiveChart;
        for (var index = 0; index < mnuDataLabels.Items.Count; ++index)
            ((System.Windows.Controls.MenuItem)mnuDataLabels.Items[index]).IsChecked = false;
        if (activeChart == null)
            return;
        var chartGroups = activeChart.ChartGroups;
        if (chartGroups.Count <= 0)
            return;
        var series = chartGroups[0].Series;
        if (series.Count <= 0)
            return;
        var worksheetObject = activeChart as ChartObject ?? (ChartObject)activeChart.Shapes;
        var selectedElement = worksheetObject.SelectedElement;
        DataLabelPosition dataLabelPosition;
        bool showDataLabel;
        // Label state comes from the most specific selection. A selected point uses that point's
        // label position and visibility. A selected series without a point uses series-level
        // values. A selection without a series, or no selection at all, falls back to series 0 of
        // group 0.
        if (selectedElement != null)
        {
            var selectedSeries = selectedElement.Series;
            if (selectedSeries != null)
            {
                if (selectedElement.DataPointIndex >= 0)
                {
                    dataLabelPosition = selectedSeries.DataLabels[selectedElement.DataPointIndex].Position;
                    showDataLabel = selectedSeries.Points[selectedElement.DataPointIndex].ShowDataLabel;
                }
                else
                {
                    dataLabelPosition = selectedSeries.DataLabels.Position;
                    showDataLabel = selectedSeries.ShowDataLabels;
                }
            }
            else
            {
                dataLabelPosition = series[0].DataLabels.Position;
                showDataLabel = series[0].ShowDataLabels;
            }
        }
        else
        {
            var firstSeries = series[0];
            dataLabelPosition = firstSeries.DataLabels.Position;
            showDataLabel = firstSeries.ShowDataLabels;
        }

        // When labels are shown, a visible Show entry takes the check in place of any position
        // entry. Otherwise the visible entry whose tag matches the position is checked, and if
        // none matches, nothing is checked.
        if (showDataLabel)
        {
            if (mnuDataLabels_Show.Visibility == Visibility.Visible)
            {
                mnuDataLabels_Show.IsChecked = true;
            }
            else
            {
                var menuDataLabelItems = GetMenuDataLabelItems(dataLabelPosition);
                if (menuDataLabelItems == null)
                    return;
                menuDataLabelItems.IsChecked = true;
            }
        }
        else
        {
            // When labels are hidden, the first child of the data-labels menu is checked.
            if (mnuDataLabels.Items.Count <= 0)
                return;
            ((System.Windows.Controls.MenuItem)mnuDataLabels.Items[0]).IsChecked = true;
        }
    }

    /// <summary>
    /// Returns the first visible data-labels entry whose tag's position equals the given one, or
    /// null. Collapsed entries are skipped, so a position whose entry the chart type has hidden
    /// yields null. Entries without a tag are passed over. Every child must be a Fluent MenuItem,
    /// and any tag that is set must be a Tuple of DataLabelPosition and AutoShapeType, or a cast
    /// throws.
    /// </summary>
    private MenuItem GetMenuDataLabelItems(DataLabelPosition dataLabelPosition)
    {
        for (var index = 0; index < mnuDataLabels.Items.Count; ++index)
        {
            var mnuItem = (MenuItem)mnuDataLabels.Items[index];
            var tuple = (Tuple<DataLabelPosition, AutoShapeType>)mnuItem.Tag;
            if (mnuItem.Visibility == Visibility.Visible && tuple != null && tuple.Item1 == dataLabelPosition)
                return mnuItem;
        }

        return null;
    }
}
