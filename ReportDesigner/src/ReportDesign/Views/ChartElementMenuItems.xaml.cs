/*
 * Builds the chart-element dropdown menus for the chart that is active in the main window's
 * spreadsheet and turns clicks on them into chart commands. The constructor loads the markup, then
 * wires each submenu. For gridlines, every item carries a Tag that names its target. When the
 * dropdown opens, the active chart's axes decide which items show and which are checked. A click
 * decodes the Tag into an AddGridlinesCommand, which the workbook's command manager runs. The
 * opening and clicking code both apply the same axis-swap mapping, so an item always reads from
 * and writes to the same axis. No chart state is cached: every handler fetches the active chart
 * again through Spread.
 */
using Fluent;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Control = System.Windows.Controls.Control;
using MenuItem = Fluent.MenuItem;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    internal partial class ChartElementMenuItems : UserControl, IComponentConnector
    {
        /// <summary>
        /// Control this menu was built for; it is used only to find the hosting window, from which
        /// Spread reaches the spreadsheet.
        /// </summary>
        private Control _parent;

        /// <summary>
        /// Pack URI prefix that points to the chart-layout icon folder inside the ReportDesigner
        /// assembly.
        /// </summary>
        private const string ADD_CHART_ELEMENT_ICON_RESOURCE_PATH = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement";

        /// <summary>
        /// InitializeComponent must run before the Init* calls, because it assigns the named menu
        /// fields they configure; otherwise they would dereference null.
        /// </summary>
        public ChartElementMenuItems(Control parent)
        {
            _parent = parent;
            InitializeComponent();
            InitResources();
            InitLegendMenuItem();
            InitMenuDataLabeltems();
            InitMenuAxisTitleItems();
            InitMenuChartTitleItems();
            InitMenuGridlinesItems();
            InitMenuLinesItems();
            InitErrorBarsMenuItem();
        }

        /// <summary>
        /// The eight plane items get a (isPrimary, isMajor, isHorizontal) tuple, and the two depth
        /// items a plain bool meaning "major". The click handler tells the two Tag shapes apart by
        /// type, so every item in mnuGridlines needs one of them.
        /// </summary>
        private void InitMenuGridlinesItems()
        {
            // (isPrimary, isMajor, isHorizontal)
            mnuGridlines_PrimaryMajorHorizontal.Tag = (true, true, true);
            mnuGridlines_PrimaryMajorVertical.Tag = (true, true, false);
            mnuGridlines_PrimaryMinorHorizontal.Tag = (true, false, true);
            mnuGridlines_PrimaryMinorVertical.Tag = (true, false, false);
            mnuGridlines_SecondaryMajorHorizontal.Tag = (false, true, true);
            mnuGridlines_SecondaryMajorVertical.Tag = (false, true, false);
            mnuGridlines_SecondaryMinorHorizontal.Tag = (false, false, true);
            mnuGridlines_SecondaryMinorVertical.Tag = (false, false, false);
            mnuGridlines_DepthMajor.Tag = true;
            mnuGridlines_DepthMinor.Tag = false;

            // Every child of mnuGridlines is cast to MenuItem and shares one click handler, which
            // reads the item's Tag to know what to add.
            for (int i = 0; i < mnuGridlines.Items.Count; i++)
            {
                ((MenuItem)mnuGridlines.Items[i]).Click += ChartMenuGridlinesItem_Click;
            }
        }

        /// <summary>
        /// If the chart type is one of Line, Scatter, or Bubble, show only the horizontal items.
        /// </summary>
        private void MnuGridlines_DropDownOpened(object sender, EventArgs e)
        {
            // With no active chart the method returns early, so the items keep whatever visibility
            // and checked state they last had.
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
            {
                return;
            }
            var type = chart.ChartType;
            // A chart that reports Unknown takes its type from GetChartTypeForSetting instead, so
            // the range test below still gets a concrete type.
            if (type == ChartType.Unknown)
            {
                type = GetChartTypeForSetting();
            }

            // Enum values 57 through 59 inclusive take the horizontal-only path. Any other value,
            // including the fallback result, checks all five axis slots.
            if (type is >= (ChartType)57 and <= (ChartType)59)
            {
                UpdateGridlinesElementsState(chart, true);
            }
            else
            {
                UpdateGridlinesElementsState(chart);
            }

            ((ItemsControl)sender).Items.Refresh();
        }

        private void ChartMenuGridlinesItem_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored when no chart is active.
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
            {
                return;
            }

            var clickedMenu = (MenuItem)sender;
            // The swap-orientation test needs a ChartObject. The chart is used directly when it is
            // one; otherwise its Shapes value is cast.
            var chartObj = chart as ChartObject ?? (ChartObject)chart.Shapes;
            var isSwapOrientation = ChartHelper.IsAxisSwapOrientation(chartObj);

            Command command;
            // Only the depth items have a bool Tag. They always target the primary depth axis,
            // with the bool choosing major or minor.
            if (clickedMenu.Tag is bool isDepthMajor)
            {
                command = ChartCommand.AddGridlinesCommand(chart, true, isDepthMajor, AxisType.Depth);
            }
            else
            {
                (bool isPrimary, bool isMajor, bool isHorizontal) = ((bool, bool, bool))clickedMenu.Tag;
                // Worked case: without a swap, tag (true, true, true) gives useVerticalAxis =
                // false, so primary major gridlines go to AxisType.Horizontal. With a swap, the
                // same item targets AxisType.Vertical. This matches the lookup in
                // UpdateGridlinesElementsState.
                bool useVerticalAxis = isSwapOrientation ? isHorizontal : !isHorizontal;
                command = ChartCommand.AddGridlinesCommand(
                    chart,
                    isPrimary,
                    isMajor,
                    useVerticalAxis ? AxisType.Vertical : AxisType.Horizontal);
            }

            // The change is run through the workbook set's command manager rather than by setting
            // axis properties directly.
            Spread.Workbook.WorkbookSet.CommandManager.Execute(
                command,
                Spread.Workbook,
                true
            );
        }

        /// <summary>
        /// Resources are loaded again on Loaded, in addition to the call in the constructor.
        /// </summary>
        private void ChartElementMenuItems_Loaded(object sender, RoutedEventArgs e)
        {
            InitResources();
        }

        /// <summary>
        /// The window is looked up from _parent on every access, so this needs the parent to be
        /// hosted in a MainWindow when a handler runs.
        /// </summary>
        private BelnoRex Spread => (Window.GetWindow(_parent) as MainWindow).MainSpread;

        /// <summary>
        /// Restores the baseline for all menus. Every top-level menu is enabled and visible, and
        /// every sub-item is visible except the three depth entries (axes, axis titles and
        /// gridlines), which start collapsed.
        /// </summary>
        private void ResetMenuItems()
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
            mnuAxes_SecondaryHorizontal.Visibility = Visibility.Visible;
            mnuAxes_SecondaryVertical.Visibility = Visibility.Visible;
            mnuAxes_Depth.Visibility = Visibility.Collapsed;

            mnuAxisTitles_PrimaryHorizontal.Visibility = Visibility.Visible;
            mnuAxisTitles_PrimaryVertical.Visibility = Visibility.Visible;
            mnuAxisTitles_SecondaryHorizontal.Visibility = Visibility.Visible;
            mnuAxisTitles_SecondaryVertical.Visibility = Visibility.Visible;
            mnuAxisTitles_Depth.Visibility = Visibility.Collapsed;

            mnuChartTitle_None.Visibility = Visibility.Visible;
            mnuChartTitle_AboveChart.Visibility = Visibility.Visible;
            mnuChartTitle_CenteredOverlay.Visibility = Visibility.Visible;

            mnuDataLabels_Above.Visibility = Visibility.Visible;
            mnuDataLabels_Below.Visibility = Visibility.Visible;
            mnuDataLabels_BestFit.Visibility = Visibility.Visible;
            mnuDataLabels_Center.Visibility = Visibility.Visible;
            mnuDataLabels_Show.Visibility = Visibility.Visible;
            mnuDataLabels_InsideBase.Visibility = Visibility.Visible;
            mnuDataLabels_InsideEnd.Visibility = Visibility.Visible;
            mnuDataLabels_Left.Visibility = Visibility.Visible;
            mnuDataLabels_None.Visibility = Visibility.Visible;
            mnuDataLabels_OutsideEnd.Visibility = Visibility.Visible;
            mnuDataLabels_Right.Visibility = Visibility.Visible;
            mnuDataLabels_Top.Visibility = Visibility.Visible;
            mnuDataLabels_Bottom.Visibility = Visibility.Visible;
            mnuDataLabels_DataCallout.Visibility = Visibility.Visible;

            mnuDataTable_None.Visibility = Visibility.Visible;
            mnuDataTable_WithLegendKeys.Visibility = Visibility.Visible;
            mnuDataTable_NoLegendKeys.Visibility = Visibility.Visible;

            mnuErrorBars_None.Visibility = Visibility.Visible;
            mnuErrorBars_StandardError.Visibility = Visibility.Visible;
            mnuErrorBars_Percentage.Visibility = Visibility.Visible;
            mnuErrorBars_StandardDeviation.Visibility = Visibility.Visible;

            mnuGridlines_PrimaryMajorHorizontal.Visibility = Visibility.Visible;
            mnuGridlines_PrimaryMajorVertical.Visibility = Visibility.Visible;
            mnuGridlines_PrimaryMinorHorizontal.Visibility = Visibility.Visible;
            mnuGridlines_PrimaryMinorVertical.Visibility = Visibility.Visible;
            mnuGridlines_SecondaryMajorHorizontal.Visibility = Visibility.Visible;
            mnuGridlines_SecondaryMajorVertical.Visibility = Visibility.Visible;
            mnuGridlines_SecondaryMinorHorizontal.Visibility = Visibility.Visible;
            mnuGridlines_SecondaryMinorVertical.Visibility = Visibility.Visible;
            mnuGridlines_DepthMajor.Visibility = Visibility.Collapsed;
            mnuGridlines_DepthMinor.Visibility = Visibility.Collapsed;

            mnuLegend_None.Visibility = Visibility.Visible;
            mnuLegend_Right.Visibility = Visibility.Visible;
            mnuLegend_Top.Visibility = Visibility.Visible;
            mnuLegend_Left.Visibility = Visibility.Visible;
            mnuLegend_Bottom.Visibility = Visibility.Visible;

            mnuLines_None.Visibility = Visibility.Visible;
            mnuLines_DropLines.Visibility = Visibility.Visible;
            mnuLines_SeriesLines.Visibility = Visibility.Visible;
            mnuLines_HighLowLines.Visibility = Visibility.Visible;
            mnuLines_DropHighLowLines.Visibility = Visibility.Visible;

            mnuTrendline_None.Visibility = Visibility.Visible;
            mnuTrendline_Linear.Visibility = Visibility.Visible;
            mnuTrendline_Exponential.Visibility = Visibility.Visible;
            mnuTrendline_LinearForecast.Visibility = Visibility.Visible;
            mnuTrendline_MovingAverage.Visibility = Visibility.Visible;

            mnuUpDownBars_None.Visibility = Visibility.Visible;
            mnuUpDownBars_UpDownBars.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// For each of five axis slots, the slot's two items are shown and checked from the axis's
        /// HasMajorGridlines and HasMinorGridlines when the axis exists; otherwise the pair is
        /// collapsed. Collapsed items keep the IsSelected value they had before.
        /// </summary>
        private void UpdateGridlinesElementsState(
            IChart chart,
            bool showHorizontalOnly = false)
        {
            var chartObj = chart as ChartObject ?? (ChartObject)chart.Shapes;
            bool isSwapOrientation = ChartHelper.IsAxisSwapOrientation(chartObj);

            // In horizontal-only mode, the vertical slots are forced to null, so their items
            // collapse whatever axes the chart has. With a swapped orientation, the "vertical"
            // slot reads the Horizontal axis type, mirroring the click handler.
            var primaryVerticalAxis = showHorizontalOnly
                ? null
                : chart.Axes[isSwapOrientation ? AxisType.Horizontal : AxisType.Vertical, AxisGroup.Primary];
            var primaryHorizontalAxis = chart.Axes[isSwapOrientation ? AxisType.Vertical : AxisType.Horizontal, AxisGroup.Primary];
            var secondaryVerticalAxis = showHorizontalOnly
                ? null
                : chart.Axes[isSwapOrientation ? AxisType.Horizontal : AxisType.Vertical, AxisGroup.Secondary];
            var secondaryHorizontalAxis = chart.Axes[isSwapOrientation ? AxisType.Vertical : AxisType.Horizontal, AxisGroup.Secondary];
            // The depth axis is always looked up in the primary group, even in horizontal-only
            // mode, so depth items show whenever the chart has one.
            var depthAxis = chart.Axes[AxisType.Depth, AxisGroup.Primary];

            if (primaryVerticalAxis != null)
            {
                mnuGridlines_PrimaryMajorVertical.Visibility = Visibility.Visible;
                mnuGridlines_PrimaryMinorVertical.Visibility = Visibility.Visible;

                // Checked state follows the chart, so reopening the dropdown after a click shows
                // the gridline just added.
                mnuGridlines_PrimaryMajorVertical.IsSelected = primaryVerticalAxis.HasMajorGridlines;
                mnuGridlines_PrimaryMinorVertical.IsSelected = primaryVerticalAxis.HasMinorGridlines;
            }
            else
            {
                mnuGridlines_PrimaryMajorVertical.Visibility = Visibility.Collapsed;
                mnuGridlines_PrimaryMinorVertical.Visibility = Visibility.Collapsed;
            }

            if (primaryHorizontalAxis != null)
            {
                mnuGridlines_PrimaryMajorHorizontal.Visibility = Visibility.Visible;
                mnuGridlines_PrimaryMinorHorizontal.Visibility = Visibility.Visible;

                mnuGridlines_PrimaryMajorHorizontal.IsSelected = primaryHorizontalAxis.HasMajorGridlines;
                mnuGridlines_PrimaryMinorHorizontal.IsSelected = primaryHorizontalAxis.HasMinorGridlines;
            }
            else
            {
                mnuGridlines_PrimaryMajorHorizontal.Visibility = Visibility.Collapsed;
                mnuGridlines_PrimaryMinorHorizontal.Visibility = Visibility.Collapsed;
            }

            if (secondaryVerticalAxis != null)
            {
                mnuGridlines_SecondaryMajorVertical.Visibility = Visibility.Visible;
                mnuGridlines_SecondaryMinorVertical.Visibility = Visibility.Visible;

                mnuGridlines_SecondaryMajorVertical.IsSelected = secondaryVerticalAxis.HasMajorGridlines;
                mnuGridlines_SecondaryMinorVertical.IsSelected = secondaryVerticalAxis.HasMinorGridlines;
            }
            else
            {
                mnuGridlines_SecondaryMajorVertical.Visibility = Visibility.Collapsed;
                mnuGridlines_SecondaryMinorVertical.Visibility = Visibility.Collapsed;
            }

            if (secondaryHorizontalAxis != null)
            {
                mnuGridlines_SecondaryMajorHorizontal.Visibility = Visibility.Visible;
                mnuGridlines_SecondaryMinorHorizontal.Visibility = Visibility.Visible;

                mnuGridlines_SecondaryMajorHorizontal.IsSelected = secondaryHorizontalAxis.HasMajorGridlines;
                mnuGridlines_SecondaryMinorHorizontal.IsSelected = secondaryHorizontalAxis.HasMinorGridlines;
            }
            else
            {
                mnuGridlines_SecondaryMajorHorizontal.Visibility = Visibility.Collapsed;
                mnuGridlines_SecondaryMinorHorizontal.Visibility = Visibility.Collapsed;
            }

            // This is the only place depth items become visible; ResetMenuItems collapses them
            // again.
            if (depthAxis != null)
            {
                mnuGridlines_DepthMajor.Visibility = Visibility.Visible;
                mnuGridlines_DepthMinor.Visibility = Visibility.Visible;

                mnuGridlines_DepthMajor.IsSelected = depthAxis.HasMajorGridlines;
                mnuGridlines_DepthMinor.IsSelected = depthAxis.HasMinorGridlines;
            }
            else
            {
                mnuGridlines_DepthMajor.Visibility = Visibility.Collapsed;
                mnuGridlines_DepthMinor.Visibility = Visibility.Collapsed;
            }
        }
    }
}
