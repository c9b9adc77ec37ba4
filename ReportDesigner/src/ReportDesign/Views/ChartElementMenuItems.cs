/*
 * Configures the chart-element menu for the chart being edited. UpdateStateElements passes the
 * chart to the menu's view model, works out a chart type, and then sets IsEnabled and Visibility
 * on each top-level menu item and its sub-items for that type. The steps run in a fixed order: the
 * four _More items are collapsed, ResetMenuItems runs, one switch case applies its settings,
 * secondary-axis items are collapsed when the chart has no secondary value axis, and
 * InvalidateMenuItems runs last. Several cases return early and skip both final steps. Visibility
 * and IsEnabled are set separately, so an item can be shown yet greyed out.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet.Charts;
using ReportDesign;
using ReportDesign.ViewModels;

namespace ReportDesign.Views
{
    internal partial class ChartElementMenuItems : UserControl
    {
        /// <summary>
        /// The chart must not be null, because it is dereferenced for ChartType, Axes and the
        /// ChartObject conversion. Nothing is returned. The whole effect lands on the view model
        /// and on the menu item controls of this partial class, and a later call rewrites that
        /// state in the same fixed order.
        /// </summary>
        internal void UpdateStateElements(IChart chart)
        {
            // The as cast yields null when menuItems.DataContext is not a
            // ChartElementMenuItemsViewModel. UpdateChart below dereferences the result without a
            // check, so the data context has to be set to that type before this method runs.
            var viewModel = menuItems.DataContext as ChartElementMenuItemsViewModel;
            // A chart that is itself a ChartObject is used as it is. Otherwise its Shapes property
            // is cast to ChartObject, and that explicit cast throws InvalidCastException when
            // Shapes is some other type. One of the two must hold for any chart passed in.
            var chartObject = chart as ChartObject;
            if (chartObject == null)
                chartObject = (ChartObject)chart.Shapes;

            // The view model gets the resolved ChartObject before any menu item is touched. It is
            // therefore updated on every path, including the early returns for Line3D, the stacked
            // line types, Histogram and Pareto further down.
            viewModel.UpdateChart(chartObject);
            // This is read from chart.ChartType, not from the resolved chartType below, and the
            // two are kept apart. Only the Doughnut case reads it: when chart.ChartType is Combo
            // but GetChartType still yields Doughnut, the Show data-label item is hidden.
            var isComboChart = chart.ChartType == ChartType.Combo;

            // The switch keys on this value from ChartDesignRibbonTabItem.GetChartType, not on
            // chart.ChartType. A value that matches no case falls to default and keeps whatever
            // state the items had when the switch began.
            var chartType = ChartDesignRibbonTabItem.GetChartType(chart);
            // The four _More items are collapsed on every call, before ResetMenuItems and before
            // any case runs. No case in the switch sets them again, so their final state depends
            // on this step together with ResetMenuItems and the helper methods called from the
            // switch.
            mnuAxes_More.Visibility = Visibility.Collapsed;
            mnuDataTable_More.Visibility = Visibility.Collapsed;
            mnuUpDownBars_More.Visibility = Visibility.Collapsed;
            mnuTrendline_More.Visibility = Visibility.Collapsed;

            // This runs before the switch so that each case starts from the same baseline. The
            // Line3D, stacked-line and Surface cases set only a few items and leave every other
            // item as this call left it. Changing what this call sets therefore changes what those
            // chart types show.
            ResetMenuItems();
            // Each case writes the state for one family of chart types. Cases that end in break go
            // on to the secondary-axis check and InvalidateMenuItems. Cases that end in return
            // (Line3D, the four stacked line types, Histogram and Pareto) skip both steps.
            switch (chartType)
            {
                // Covers the three 3-D area types. Every top-level item is made visible further
                // down, but ErrorBars, Trendline and UpDownBars are disabled here, so those three
                // appear greyed out rather than hidden.
                case ChartType.Area3D:
                case ChartType.Area3DStacked:
                case ChartType.Area3DStacked100:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = true;
                    mnuErrorBars.IsEnabled = false;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = true;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    // Visibility is set independently of IsEnabled. ErrorBars, Trendline and
                    // UpDownBars were disabled just above and are still made Visible here, which
                    // is what makes them show as unavailable entries.
                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Visible;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

                    // Secondary axis items are collapsed for all 3-D area types. The check after
                    // the switch would collapse them again if the chart lacks a secondary value
                    // axis, so both steps agree for these types.
                    mnuAxes_PrimaryHorizontal.Visibility = Visibility.Visible;
                    mnuAxes_PrimaryVertical.Visibility = Visibility.Visible;
                    mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;
                    // The depth axis is offered only for plain Area3D. For example, Area3DStacked
                    // makes the test false and its Depth item is collapsed, while Area3D makes it
                    // true and the item is shown. The Depth axis-title item four lines below
                    // follows the same rule.
                    mnuAxes_Depth.Visibility = (chartType == ChartType.Area3D) ? Visibility.Visible : Visibility.Collapsed;

                    mnuAxisTitles_PrimaryHorizontal.Visibility = Visibility.Visible;
                    mnuAxisTitles_PrimaryVertical.Visibility = Visibility.Visible;
                    mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;
                    mnuAxisTitles_Depth.Visibility = (chartType == ChartType.Area3D) ? Visibility.Visible : Visibility.Collapsed;

                    mnuChartTitle_None.Visibility = Visibility.Visible;
                    mnuChartTitle_AboveChart.Visibility = Visibility.Visible;
                    mnuChartTitle_CenteredOverlay.Visibility = Visibility.Visible;

                    // For 3-D area charts only Show and None are offered among data-label choices.
                    // Every positional option (Above, Below, BestFit, Center, InsideBase,
                    // InsideEnd, Left, OutsideEnd, Right, Top, Bottom) is collapsed.
                    mnuDataLabels_Above.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Below.Visibility = Visibility.Collapsed;
                    mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Show.Visibility = Visibility.Visible;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

                    mnuDataTable_None.Visibility = Visibility.Visible;
                    mnuDataTable_WithLegendKeys.Visibility = Visibility.Visible;
                    mnuDataTable_NoLegendKeys.Visibility = Visibility.Visible;

                    // The error-bar sub-items are filled in as visible even though mnuErrorBars
                    // itself was disabled above. They remain reachable only if the parent is later
                    // enabled.
                    mnuErrorBars_None.Visibility = Visibility.Visible;
                    mnuErrorBars_StandardError.Visibility = Visibility.Visible;
                    mnuErrorBars_Percentage.Visibility = Visibility.Visible;
                    mnuErrorBars_StandardDeviation.Visibility = Visibility.Visible;

                    mnuLegend_None.Visibility = Visibility.Visible;
                    mnuLegend_Right.Visibility = Visibility.Visible;
                    mnuLegend_Top.Visibility = Visibility.Visible;
                    mnuLegend_Left.Visibility = Visibility.Visible;
                    mnuLegend_Bottom.Visibility = Visibility.Visible;

                    // Lines is enabled for this family, and drop lines are the only option besides
                    // None. Series, high-low and drop-high-low lines are collapsed.
                    mnuLines_None.Visibility = Visibility.Visible;
                    mnuLines_DropLines.Visibility = Visibility.Visible;
                    mnuLines_SeriesLines.Visibility = Visibility.Collapsed;
                    mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                    mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;

                    mnuTrendline_None.Visibility = Visibility.Visible;
                    mnuTrendline_Linear.Visibility = Visibility.Visible;
                    mnuTrendline_Exponential.Visibility = Visibility.Visible;
                    mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
                    mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

                    mnuUpDownBars_None.Visibility = Visibility.Visible;
                    mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

                    // break lets the secondary-axis check and InvalidateMenuItems run for the 3-D
                    // area types.
                    break;

                // Covers 3-D bar and column charts together with their cone, cylinder and pyramid
                // shapes, clustered, stacked and 100% stacked. The if block below is the only
                // place where these types differ from one another.
                case ChartType.Bar3DClustered:
                case ChartType.Bar3DStacked:
                case ChartType.Bar3DStacked100:
                case ChartType.Column3D:
                case ChartType.Column3DClustered:
                case ChartType.Column3DStacked:
                case ChartType.Column3DStacked100:
                case ChartType.ConeBarClustered:
                case ChartType.ConeBarStacked:
                case ChartType.ConeBarStacked100:
                case ChartType.ConeCol:
                case ChartType.ConeColClustered:
                case ChartType.ConeColStacked:
                case ChartType.ConeColStacked100:
                case ChartType.CylinderBarClustered:
                case ChartType.CylinderBarStacked:
                case ChartType.CylinderBarStacked100:
                case ChartType.CylinderCol:
                case ChartType.CylinderColClustered:
                case ChartType.CylinderColStacked:
                case ChartType.CylinderColStacked100:
                case ChartType.PyramidBarClustered:
                case ChartType.PyramidBarStacked:
                case ChartType.PyramidBarStacked100:
                case ChartType.PyramidCol:
                case ChartType.PyramidColClustered:
                case ChartType.PyramidColStacked:
                case ChartType.PyramidColStacked100:
                    // Only the four plain column shapes (Column3D, ConeCol, CylinderCol,
                    // PyramidCol) get the Depth axis and Depth axis-title items shown. For
                    // example, ConeColClustered fails all four tests and skips the block, while
                    // ConeCol passes the second. For every other type in this case the Depth items
                    // are not written, so they keep the state they had on entering the switch.
                    if (chartType == ChartType.Column3D ||
                        chartType == ChartType.ConeCol ||
                        chartType == ChartType.CylinderCol ||
                        chartType == ChartType.PyramidCol)
                    {
                        mnuAxes_Depth.Visibility = Visibility.Visible;
                        mnuAxisTitles_Depth.Visibility = Visibility.Visible;
                    }

                    // ErrorBars, Lines, Trendline and UpDownBars are disabled here, yet all eleven
                    // top-level items are made visible below. Those four therefore show as
                    // greyed-out entries.
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = true;
                    mnuErrorBars.IsEnabled = false;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Visible;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

                    // Only the primary axes and primary axis titles are offered. Secondary ones
                    // are collapsed here, and again after the switch when there is no secondary
                    // value axis.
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
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    // Unlike the 3-D area case, Show is collapsed as well. None is the only
                    // data-label option left visible for these 3-D bar and column types.
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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

                    // The line options are filled in even though mnuLines was disabled above.
                    // Drop, series and high-low lines are set visible under a parent the user
                    // cannot open.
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
                    // break means the secondary-axis check and InvalidateMenuItems still run for
                    // every 3-D bar and column type.
                    break;

                // Line3D sets only a few items. It disables ErrorBars and UpDownBars, shows the
                // Depth axis and its axis title, and hides five label positions and high-low
                // lines. Every other item stays as ResetMenuItems left it.
                case ChartType.Line3D:
                    mnuErrorBars.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    // Line3D always shows the Depth axis, with no test on a sub-type as in the 3-D
                    // area and column cases.
                    mnuAxes_Depth.Visibility = Visibility.Visible;

                    mnuDataLabels_Above.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Below.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;

                    mnuLines_HighLowLines.Visibility = Visibility.Collapsed;

                    mnuAxisTitles_Depth.Visibility = Visibility.Visible;

                    // This is return, not break. The secondary-axis check and InvalidateMenuItems
                    // are skipped for Line3D, so the secondary items keep their pre-switch state
                    // even when the chart has no secondary value axis.
                    return;

                // Covers flat and 3-D pies, exploded or not. Axes, axis titles, error bars and
                // gridlines are collapsed at the top level, and the data table is visible but
                // disabled.
                case ChartType.Pie3D:
                case ChartType.Pie3DExploded:
                case ChartType.Pie:
                case ChartType.PieExploded:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = false;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    // Collapsing a parent hides its sub-items from the user. The axis, axis-title
                    // and error-bar sub-items below are still written while their parents are
                    // collapsed, so they carry a defined state either way.
                    mnuAxes.Visibility = Visibility.Collapsed;
                    mnuAxisTitles.Visibility = Visibility.Collapsed;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuGridlines.Visibility = Visibility.Collapsed;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

                    // These axis sub-items sit under the collapsed mnuAxes and mnuAxisTitles.
                    // Setting them keeps the pie path consistent with the other cases rather than
                    // leaving them at their reset values.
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
                    // Pie labels offer BestFit, Center, InsideEnd and OutsideEnd, plus None. Among
                    // the cases that write BestFit, only this one and BarOfPie/PieOfPie make it
                    // visible.
                    mnuDataLabels_BestFit.Visibility = Visibility.Visible;
                    mnuDataLabels_Center.Visibility = Visibility.Visible;
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Visible;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Visible;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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

                    // Lines is disabled for pies above, while its sub-items here are still given
                    // the drop, series and high-low layout.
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

                    // break lets the secondary-axis collapse and InvalidateMenuItems run for the
                    // four pie types.
                    break;

                // Flat area types match the 3-D area case, with two differences: ErrorBars is
                // enabled and no Depth item is touched. The Depth items keep the state they had on
                // entering the switch.
                case ChartType.Area:
                case ChartType.AreaStacked:
                case ChartType.AreaStacked100:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = true;
                    // Enabling ErrorBars here is the single IsEnabled difference from the 3-D area
                    // case, where it was false.
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = true;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Visible;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Show.Visibility = Visibility.Visible;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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

                    // As in the 3-D area case, only drop lines are offered besides None.
                    mnuLines_None.Visibility = Visibility.Visible;
                    mnuLines_DropLines.Visibility = Visibility.Visible;
                    mnuLines_SeriesLines.Visibility = Visibility.Collapsed;
                    mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                    mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;

                    mnuTrendline_None.Visibility = Visibility.Visible;
                    mnuTrendline_Linear.Visibility = Visibility.Visible;
                    mnuTrendline_Exponential.Visibility = Visibility.Visible;
                    mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
                    mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

                    mnuUpDownBars_None.Visibility = Visibility.Visible;
                    mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

                    break;

                // Clustered bar and column charts are the flat-bar case with Trendline enabled and
                // Lines disabled. The stacked bar and column case further down reverses both
                // settings.
                case ChartType.BarClustered:
                case ChartType.ColumnClustered:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = true;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = true;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Visible;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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
                    // Clustered bars offer Center, InsideBase, InsideEnd and OutsideEnd. The
                    // stacked case further down shows the same set without OutsideEnd.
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

                    // The line sub-items are set visible even though mnuLines is disabled above
                    // for clustered types.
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

                    break;

                // Bar-of-pie and pie-of-pie use the pie layout for the top-level items, with one
                // change: Lines is enabled here.
                case ChartType.BarOfPie:
                case ChartType.PieOfPie:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = false;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = true;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    // As for pies, Axes, AxisTitles, ErrorBars and Gridlines are collapsed.
                    // DataTable is visible but was disabled above.
                    mnuAxes.Visibility = Visibility.Collapsed;
                    mnuAxisTitles.Visibility = Visibility.Collapsed;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuGridlines.Visibility = Visibility.Collapsed;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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
                    // The label positions match the pie case exactly: BestFit, Center, InsideEnd,
                    // OutsideEnd and None.
                    mnuDataLabels_BestFit.Visibility = Visibility.Visible;
                    mnuDataLabels_Center.Visibility = Visibility.Visible;
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Visible;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Visible;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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
                    // Series lines are the only line type besides None that is visible for these
                    // chart types. Drop and high-low lines are collapsed, unlike the pie case
                    // where all three show under a disabled parent.
                    mnuLines_DropLines.Visibility = Visibility.Collapsed;
                    mnuLines_SeriesLines.Visibility = Visibility.Visible;
                    mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                    mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;

                    mnuTrendline_None.Visibility = Visibility.Visible;
                    mnuTrendline_Linear.Visibility = Visibility.Visible;
                    mnuTrendline_Exponential.Visibility = Visibility.Visible;
                    mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
                    mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

                    mnuUpDownBars_None.Visibility = Visibility.Visible;
                    mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

                    break;

                // Covers stacked and 100% stacked bars and columns. Lines is enabled with series
                // lines only, and Trendline is disabled.
                case ChartType.BarStacked:
                case ChartType.BarStacked100:
                case ChartType.ColumnStacked:
                case ChartType.ColumnStacked100:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = true;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = true;
                    // Trendline is disabled for stacked types, while the clustered case enables
                    // it.
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Visible;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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
                    // OutsideEnd is collapsed here, while the clustered case shows it. The rest of
                    // the label set is the same.
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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
                    // Only series lines are offered besides None, matching the bar-of-pie layout
                    // rather than the clustered one.
                    mnuLines_DropLines.Visibility = Visibility.Collapsed;
                    mnuLines_SeriesLines.Visibility = Visibility.Visible;
                    mnuLines_HighLowLines.Visibility = Visibility.Collapsed;
                    mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;

                    mnuTrendline_None.Visibility = Visibility.Visible;
                    mnuTrendline_Linear.Visibility = Visibility.Visible;
                    mnuTrendline_Exponential.Visibility = Visibility.Visible;
                    mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
                    mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

                    mnuUpDownBars_None.Visibility = Visibility.Visible;
                    mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

                    break;

                // Covers bubble and XY scatter types. The data table is disabled, Trendline is
                // enabled, and Lines is disabled but visible.
                case ChartType.Bubble:
                case ChartType.Bubble3DEffect:
                case ChartType.XYScatter:
                case ChartType.XYScatterLines:
                case ChartType.XYScatterLinesNoMarkers:
                case ChartType.XYScatterSmooth:
                case ChartType.XYScatterSmoothNoMarkers:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = false;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = true;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Visible;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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

                    // Labels can be placed Above, Below, Center, Left or Right of a point. The
                    // bar-style positions (InsideBase, InsideEnd, OutsideEnd) and BestFit are
                    // collapsed.
                    mnuDataLabels_Above.Visibility = Visibility.Visible;
                    mnuDataLabels_Below.Visibility = Visibility.Visible;
                    mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Center.Visibility = Visibility.Visible;
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Visible;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Visible;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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

                    // break lets the scatter and bubble types reach the secondary-axis check and
                    // InvalidateMenuItems.
                    break;

                // Doughnut types mirror the pie top-level layout. The data table is disabled, and
                // Lines is disabled but still visible.
                case ChartType.Doughnut:
                case ChartType.DoughnutExploded:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = false;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Collapsed;
                    mnuAxisTitles.Visibility = Visibility.Collapsed;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuGridlines.Visibility = Visibility.Collapsed;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    // This is the only line in the switch that reads isComboChart. For example, if
                    // chart.ChartType is Combo and GetChartType returns Doughnut, isComboChart is
                    // true and Show is collapsed. A plain Doughnut chart makes it false, so Show
                    // is visible.
                    mnuDataLabels_Show.Visibility = isComboChart ? Visibility.Collapsed : Visibility.Visible;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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

                    break;

                // Line and LineMarkers enable every top-level item, UpDownBars included, and show
                // all eleven.
                case ChartType.Line:
                case ChartType.LineMarkers:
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
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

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

                    // The label positions match the scatter case: Above, Below, Center, Left and
                    // Right.
                    mnuDataLabels_Above.Visibility = Visibility.Visible;
                    mnuDataLabels_Below.Visibility = Visibility.Visible;
                    mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Center.Visibility = Visibility.Visible;
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Visible;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Visible;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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
                    // Drop lines and high-low lines are offered, series lines are not.
                    mnuLines_DropLines.Visibility = Visibility.Visible;
                    mnuLines_SeriesLines.Visibility = Visibility.Collapsed;
                    mnuLines_HighLowLines.Visibility = Visibility.Visible;
                    mnuLines_DropHighLowLines.Visibility = Visibility.Collapsed;

                    mnuTrendline_None.Visibility = Visibility.Visible;
                    mnuTrendline_Linear.Visibility = Visibility.Visible;
                    mnuTrendline_Exponential.Visibility = Visibility.Visible;
                    mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
                    mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

                    mnuUpDownBars_None.Visibility = Visibility.Visible;
                    mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

                    // break lets Line and LineMarkers get the secondary-axis check and
                    // InvalidateMenuItems.
                    break;

                // The stacked line types set only eight items. ErrorBars and UpDownBars are
                // enabled, five label positions and high-low lines are shown, and the Depth axis
                // title is hidden. All other items keep their state from ResetMenuItems.
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                case ChartType.LineStacked:
                case ChartType.LineStacked100:
                    mnuErrorBars.IsEnabled = true;
                    mnuUpDownBars.IsEnabled = true;

                    mnuDataLabels_Above.Visibility = Visibility.Visible;
                    mnuDataLabels_Below.Visibility = Visibility.Visible;
                    mnuDataLabels_Center.Visibility = Visibility.Visible;
                    mnuDataLabels_Left.Visibility = Visibility.Visible;
                    mnuDataLabels_Right.Visibility = Visibility.Visible;

                    mnuLines_HighLowLines.Visibility = Visibility.Visible;

                    // The Depth axis title is collapsed for stacked lines, but the Depth axis item
                    // itself is not written here.
                    mnuAxisTitles_Depth.Visibility = Visibility.Collapsed;

                    // As with Line3D, return skips the secondary-axis check and
                    // InvalidateMenuItems. Secondary items for stacked line charts are never
                    // collapsed by this method.
                    return;

                // Radar types keep Axes visible but collapse AxisTitles and ErrorBars. The data
                // table is visible but disabled.
                case ChartType.Radar:
                case ChartType.RadarFilled:
                case ChartType.RadarMarkers:
                    mnuAxes.IsEnabled = true;
                    mnuAxisTitles.IsEnabled = true;
                    mnuChartTitle.IsEnabled = true;
                    mnuDataLabels.IsEnabled = true;
                    mnuDataTable.IsEnabled = false;
                    mnuErrorBars.IsEnabled = true;
                    mnuGridlines.IsEnabled = true;
                    mnuLegend.IsEnabled = true;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes.Visibility = Visibility.Visible;
                    mnuAxisTitles.Visibility = Visibility.Collapsed;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

                    // Of the four axis entries, only PrimaryVertical is left visible for radar
                    // charts. The horizontal axis is collapsed while both primary axis-title items
                    // stay visible under the collapsed mnuAxisTitles.
                    mnuAxes_PrimaryHorizontal.Visibility = Visibility.Collapsed;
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
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    // Radar charts get the same minimal label set as the area cases: Show and None
                    // only.
                    mnuDataLabels_Show.Visibility = Visibility.Visible;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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
                    // break lets the secondary-axis check run after the radar settings.
                    break;

                // Stock types enable and show every top-level item.
                case ChartType.StockHLC:
                case ChartType.StockOHLC:
                case ChartType.StockVHLC:
                case ChartType.StockVOHLC:
                    // HLC and OHLC collapse all secondary axis and axis-title items here. VHLC and
                    // VOHLC skip this block, so their secondary items keep their state and are
                    // collapsed after the switch only when the chart has no secondary value axis.
                    // For example, a StockVOHLC chart with a secondary value axis keeps them as
                    // they were, while a StockOHLC chart always has them collapsed.
                    if (chartType == ChartType.StockHLC || chartType == ChartType.StockOHLC)
                    {
                        mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                        mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;
                        mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                        mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;
                    }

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
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Visible;
                    mnuErrorBars.Visibility = Visibility.Visible;
                    mnuGridlines.Visibility = Visibility.Visible;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Visible;
                    mnuTrendline.Visibility = Visibility.Visible;
                    mnuUpDownBars.Visibility = Visibility.Visible;

                    // Only the primary axis items are written in this case. The secondary ones
                    // were handled by the if block above.
                    mnuAxes_PrimaryHorizontal.Visibility = Visibility.Visible;
                    mnuAxes_PrimaryVertical.Visibility = Visibility.Visible;

                    mnuAxisTitles_PrimaryHorizontal.Visibility = Visibility.Visible;
                    mnuAxisTitles_PrimaryVertical.Visibility = Visibility.Visible;

                    mnuChartTitle_None.Visibility = Visibility.Visible;
                    mnuChartTitle_AboveChart.Visibility = Visibility.Visible;
                    mnuChartTitle_CenteredOverlay.Visibility = Visibility.Visible;

                    mnuDataLabels_Above.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Below.Visibility = Visibility.Collapsed;
                    mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    // Stock charts get the minimal label set: Show and None only.
                    mnuDataLabels_Show.Visibility = Visibility.Visible;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Top.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Bottom.Visibility = Visibility.Collapsed;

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
                    mnuLines_SeriesLines.Visibility = Visibility.Collapsed;
                    mnuLines_HighLowLines.Visibility = Visibility.Visible;
                    // This is the only case in the switch that shows drop-high-low lines. Every
                    // other case that writes this item collapses it.
                    mnuLines_DropHighLowLines.Visibility = Visibility.Visible;

                    mnuTrendline_None.Visibility = Visibility.Visible;
                    mnuTrendline_Linear.Visibility = Visibility.Visible;
                    mnuTrendline_Exponential.Visibility = Visibility.Visible;
                    mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
                    mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

                    mnuUpDownBars_None.Visibility = Visibility.Visible;
                    mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;

                    break;

                // Surface types set a short list and break. ErrorBars has its Visibility collapsed
                // rather than its IsEnabled cleared as the neighbouring items do, so it is hidden
                // rather than greyed. Axes, axis titles, chart title, gridlines and legend are not
                // touched and keep their reset state.
                case ChartType.Surface:
                case ChartType.SurfaceTopView:
                case ChartType.SurfaceTopViewWireframe:
                case ChartType.SurfaceWireframe:
                    mnuDataLabels.IsEnabled = false;
                    mnuDataTable.IsEnabled = false;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuLines.IsEnabled = false;
                    mnuTrendline.IsEnabled = false;
                    mnuUpDownBars.IsEnabled = false;

                    mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;
                    // The Depth axis and its title are shown for all four surface types, with no
                    // sub-type test.
                    mnuAxes_Depth.Visibility = Visibility.Visible;

                    mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;
                    mnuAxisTitles_Depth.Visibility = Visibility.Visible;
                    // Unlike Line3D, surface types break. The secondary items, already collapsed
                    // here, go through the check after the switch as well.
                    break;

                // Box-and-whisker enables every top-level item but hides the data table, error
                // bars, lines, trendline and up/down bars. For those five, only Visibility decides
                // what the user sees.
                case ChartType.BoxWhisker:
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
                    mnuDataLabels.Visibility = Visibility.Visible;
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
                    mnuDataLabels_Center.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    // Labels go Left, Right, Top or Bottom. This case is the only one in the
                    // switch that shows Top and Bottom.
                    mnuDataLabels_Left.Visibility = Visibility.Visible;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Right.Visibility = Visibility.Visible;
                    mnuDataLabels_Top.Visibility = Visibility.Visible;
                    mnuDataLabels_Bottom.Visibility = Visibility.Visible;
                    // DataCallout is written only by the BoxWhisker, Funnel, Sunburst/Treemap and
                    // Waterfall cases, and always as collapsed. Every other case leaves it as it
                    // was on entering the switch.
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
                    break;

                // Funnel shows Axes and AxisTitles but collapses gridlines, along with the data
                // table, error bars, lines, trendline and up/down bars.
                case ChartType.Funnel:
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
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Collapsed;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuGridlines.Visibility = Visibility.Collapsed;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Collapsed;
                    mnuTrendline.Visibility = Visibility.Collapsed;
                    mnuUpDownBars.Visibility = Visibility.Collapsed;

                    // Only the vertical axis and its title stay visible for funnel charts. Both
                    // horizontal and both secondary entries are collapsed.
                    mnuAxes_PrimaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxes_PrimaryVertical.Visibility = Visibility.Visible;
                    mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;

                    mnuAxisTitles_PrimaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxisTitles_PrimaryVertical.Visibility = Visibility.Visible;
                    mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                    mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;

                    mnuChartTitle_None.Visibility = Visibility.Visible;
                    mnuChartTitle_AboveChart.Visibility = Visibility.Visible;
                    mnuChartTitle_CenteredOverlay.Visibility = Visibility.Visible;

                    mnuDataLabels_Above.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Below.Visibility = Visibility.Collapsed;
                    mnuDataLabels_BestFit.Visibility = Visibility.Collapsed;
                    // Center is the only label position offered besides None.
                    mnuDataLabels_Center.Visibility = Visibility.Visible;
                    mnuDataLabels_Show.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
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
                    break;

                // Histogram hands the work to ApplyHistogramParetoMenuState with Visible and
                // returns. The secondary-axis check and InvalidateMenuItems do not run on this
                // path.
                case ChartType.Histogram:
                    ApplyHistogramParetoMenuState(Visibility.Visible, chart);
                    return;

                case ChartType.Pareto:
                    // Pareto starts from Visible and narrows it by the selected series before
                    // calling the same helper as Histogram.
                    var visibility = Visibility.Visible;

                    // chartObject is the value resolved at the top of the method. The selection is
                    // read from it whether the chart was a ChartObject itself or was reached
                    // through Shapes.
                    var selectedElement = chartObject.SelectedElement;
                    if (selectedElement != null)
                    {
                        var series = selectedElement.Series;
                        // An odd plot order leads to Collapsed. For example, a selected series
                        // with PlotOrder 1 gives 1 % 2 = 1, so visibility becomes Collapsed, while
                        // PlotOrder 2 gives 0 and it stays Visible. No selection, or a selection
                        // with no series, also leaves it Visible.
                        if (series != null && series.PlotOrder % 2 != 0)
                            visibility = Visibility.Collapsed;
                    }

                    // This uses the same helper as Histogram and then returns, so the steps after
                    // the switch do not run for Pareto either.
                    ApplyHistogramParetoMenuState(visibility, chart);
                    return;

                // Sunburst and Treemap enable all top-level items but show only chart title, data
                // labels and legend.
                case ChartType.Sunburst:
                case ChartType.Treemap:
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

                    mnuAxes.Visibility = Visibility.Collapsed;
                    mnuAxisTitles.Visibility = Visibility.Collapsed;
                    mnuChartTitle.Visibility = Visibility.Visible;
                    mnuDataLabels.Visibility = Visibility.Visible;
                    mnuDataTable.Visibility = Visibility.Collapsed;
                    mnuErrorBars.Visibility = Visibility.Collapsed;
                    mnuGridlines.Visibility = Visibility.Collapsed;
                    mnuLegend.Visibility = Visibility.Visible;
                    mnuLines.Visibility = Visibility.Collapsed;
                    mnuTrendline.Visibility = Visibility.Collapsed;
                    mnuUpDownBars.Visibility = Visibility.Collapsed;

                    // The axis sub-items are written even though mnuAxes and mnuAxisTitles are
                    // collapsed above for these hierarchy charts.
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
                    // Center and Show are mutually exclusive here. Sunburst shows Center and
                    // collapses Show, and Treemap does the reverse. With None, each type ends up
                    // with exactly two visible label options.
                    mnuDataLabels_Center.Visibility = (chartType == ChartType.Sunburst) ? Visibility.Visible : Visibility.Collapsed;
                    mnuDataLabels_Show.Visibility = (chartType == ChartType.Sunburst) ? Visibility.Collapsed : Visibility.Visible;
                    mnuDataLabels_InsideBase.Visibility = Visibility.Collapsed;
                    mnuDataLabels_InsideEnd.Visibility = Visibility.Collapsed;
                    mnuDataLabels_Left.Visibility = Visibility.Collapsed;
                    mnuDataLabels_None.Visibility = Visibility.Visible;
                    mnuDataLabels_OutsideEnd.Visibility = Visibility.Collapsed;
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
                    break;

                // Waterfall shows axes, axis titles, gridlines, chart title, labels and legend.
                // The data table, error bars, lines, trendline and up/down bars are enabled but
                // collapsed.
                case ChartType.Waterfall:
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
                    mnuDataLabels.Visibility = Visibility.Visible;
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
                    // The label positions match the clustered bar case: Center, InsideBase,
                    // InsideEnd and OutsideEnd, plus None.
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
                    break;

                // Combo hands the work to UpdateMenuComboChart and then breaks. The secondary-axis
                // check and InvalidateMenuItems still run after the helper, so the helper's
                // secondary settings can be collapsed again below.
                case ChartType.Combo:
                    UpdateMenuComboChart();
                    break;

                // A type matched by no case changes nothing in the switch. It keeps the state left
                // by ResetMenuItems and still goes through the steps below.
                default:
                    break;
            }

            // This runs only after cases that break, and after default. When the chart has no
            // secondary value axis, all four secondary axis and axis-title items are collapsed,
            // whatever the case set. No case in the switch sets any of them to Visible, so on
            // these paths they stay visible only when the secondary value axis exists and earlier
            // steps left them visible.
            if (chart.Axes[AxisType.Value, AxisGroup.Secondary] == null)
            {
                mnuAxes_SecondaryVertical.Visibility = Visibility.Collapsed;
                mnuAxes_SecondaryHorizontal.Visibility = Visibility.Collapsed;
                mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Collapsed;
                mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Collapsed;
            }

            // This is the final step, reached only by cases that break and by default. The Line3D,
            // stacked-line, Histogram and Pareto paths return before it.
            InvalidateMenuItems();
        }
    }
}
