/*
 * Builds a Fluent drop-down menu of chart elements in code, with one top-level item per element
 * and a submenu of option items under each, and keeps every item in a field so the rest of the
 * class can reach it. When a submenu opens, its handler reads Spread.Workbook.ActiveChart and sets
 * check marks or icons to match the chart's current state before the user picks anything. Legend
 * and error bar clicks read the value stored in the clicked item's Tag and run the matching
 * ChartCommand through the workbook's CommandManager. The Init methods that fill those Tags and
 * attach click handlers dereference the item fields, so they must run after InitializeComponent
 * has assigned them.
 */
using Fluent;
using GrapeCity.Spreadsheet.Charts;
using ReportDesign.Common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MenuItem = System.Windows.Controls.MenuItem;

namespace ReportDesign.Views
{
    internal partial class ChartElementMenuItems : UserControl
    {
        #region Layout
        /// <summary>
        /// Root drop-down button that InitializeComponent assigns to Content; every other field
        /// below is a Fluent.MenuItem nested under it or under one of its direct children, and each
        /// stays null until InitializeComponent runs.
        /// </summary>
        internal DropDownButton menuItems;
        /// <summary>
        /// Top-level items and their option items; display order comes from the order of
        /// AddMenuItem calls in InitializeComponent, not from the order of these declarations.
        /// </summary>
        internal Fluent.MenuItem mnuAxes;
        internal Fluent.MenuItem mnuAxes_PrimaryHorizontal;
        internal Fluent.MenuItem mnuAxes_PrimaryVertical;
        internal Fluent.MenuItem mnuAxes_SecondaryHorizontal;
        internal Fluent.MenuItem mnuAxes_SecondaryVertical;
        internal Fluent.MenuItem mnuAxes_Depth;
        internal Fluent.MenuItem mnuAxes_More;
        internal Fluent.MenuItem mnuAxisTitles;
        internal Fluent.MenuItem mnuAxisTitles_PrimaryHorizontal;
        internal Fluent.MenuItem mnuAxisTitles_PrimaryVertical;
        internal Fluent.MenuItem mnuAxisTitles_SecondaryHorizontal;
        internal Fluent.MenuItem mnuAxisTitles_SecondaryVertical;
        internal Fluent.MenuItem mnuAxisTitles_Depth;
        internal Fluent.MenuItem mnuAxisTitles_More;
        internal Fluent.MenuItem mnuChartTitle;
        internal Fluent.MenuItem mnuChartTitle_None;
        internal Fluent.MenuItem mnuChartTitle_AboveChart;
        internal Fluent.MenuItem mnuChartTitle_CenteredOverlay;
        internal Fluent.MenuItem mnuChartTitle_More;
        internal Fluent.MenuItem mnuDataLabels;
        internal Fluent.MenuItem mnuDataLabels_None;
        internal Fluent.MenuItem mnuDataLabels_Center;
        internal Fluent.MenuItem mnuDataLabels_Left;
        internal Fluent.MenuItem mnuDataLabels_Right;
        internal Fluent.MenuItem mnuDataLabels_Top;
        internal Fluent.MenuItem mnuDataLabels_Bottom;
        internal Fluent.MenuItem mnuDataLabels_Above;
        internal Fluent.MenuItem mnuDataLabels_Below;
        internal Fluent.MenuItem mnuDataLabels_InsideEnd;
        internal Fluent.MenuItem mnuDataLabels_InsideBase;
        internal Fluent.MenuItem mnuDataLabels_OutsideEnd;
        internal Fluent.MenuItem mnuDataLabels_Show;
        internal Fluent.MenuItem mnuDataLabels_BestFit;
        internal Fluent.MenuItem mnuDataLabels_DataCallout;
        internal Fluent.MenuItem mnuDataLabels_More;
        internal Fluent.MenuItem mnuDataTable;
        internal Fluent.MenuItem mnuDataTable_None;
        internal Fluent.MenuItem mnuDataTable_WithLegendKeys;
        internal Fluent.MenuItem mnuDataTable_NoLegendKeys;
        internal Fluent.MenuItem mnuDataTable_More;
        internal Fluent.MenuItem mnuErrorBars;
        internal Fluent.MenuItem mnuErrorBars_None;
        internal Fluent.MenuItem mnuErrorBars_StandardError;
        internal Fluent.MenuItem mnuErrorBars_Percentage;
        internal Fluent.MenuItem mnuErrorBars_StandardDeviation;
        internal Fluent.MenuItem mnuErrorBars_More;
        internal Fluent.MenuItem mnuGridlines;
        internal Fluent.MenuItem mnuGridlines_PrimaryMajorHorizontal;
        internal Fluent.MenuItem mnuGridlines_PrimaryMajorVertical;
        internal Fluent.MenuItem mnuGridlines_PrimaryMinorHorizontal;
        internal Fluent.MenuItem mnuGridlines_PrimaryMinorVertical;
        internal Fluent.MenuItem mnuGridlines_SecondaryMajorHorizontal;
        internal Fluent.MenuItem mnuGridlines_SecondaryMajorVertical;
        internal Fluent.MenuItem mnuGridlines_SecondaryMinorHorizontal;
        internal Fluent.MenuItem mnuGridlines_SecondaryMinorVertical;
        internal Fluent.MenuItem mnuGridlines_DepthMajor;
        internal Fluent.MenuItem mnuGridlines_DepthMinor;
        internal Fluent.MenuItem mnuLegend;
        internal Fluent.MenuItem mnuLegend_None;
        internal Fluent.MenuItem mnuLegend_Right;
        internal Fluent.MenuItem mnuLegend_Top;
        internal Fluent.MenuItem mnuLegend_Left;
        internal Fluent.MenuItem mnuLegend_Bottom;
        internal Fluent.MenuItem mnuLines;
        internal Fluent.MenuItem mnuLines_None;
        internal Fluent.MenuItem mnuLines_DropLines;
        internal Fluent.MenuItem mnuLines_SeriesLines;
        internal Fluent.MenuItem mnuLines_HighLowLines;
        internal Fluent.MenuItem mnuLines_DropHighLowLines;
        internal Fluent.MenuItem mnuTrendline;
        internal Fluent.MenuItem mnuTrendline_None;
        internal Fluent.MenuItem mnuTrendline_Linear;
        internal Fluent.MenuItem mnuTrendline_Exponential;
        internal Fluent.MenuItem mnuTrendline_LinearForecast;
        internal Fluent.MenuItem mnuTrendline_MovingAverage;
        internal Fluent.MenuItem mnuTrendline_More;
        internal Fluent.MenuItem mnuUpDownBars;
        internal Fluent.MenuItem mnuUpDownBars_None;
        internal Fluent.MenuItem mnuUpDownBars_UpDownBars;
        internal Fluent.MenuItem mnuUpDownBars_More;

        /// <summary>
        /// Builds the chart element menu.
        /// </summary>
        public void InitializeComponent()
        {
            menuItems = new DropDownButton { DataContext = new ViewModels.ChartElementMenuItemsViewModel() };

            mnuAxes = AddMenuItem(menuItems);
            mnuAxes_PrimaryHorizontal = AddMenuItem(mnuAxes);
            mnuAxes_PrimaryVertical = AddMenuItem(mnuAxes);
            mnuAxes_SecondaryHorizontal = AddMenuItem(mnuAxes);
            mnuAxes_SecondaryVertical = AddMenuItem(mnuAxes);
            mnuAxes_Depth = AddMenuItem(mnuAxes);
            mnuAxes_More = AddMenuItem(mnuAxes);

            mnuAxisTitles = AddMenuItem(menuItems);
            mnuAxisTitles.SubmenuOpened += mnuAxisTitle_SubmenuOpened;
            mnuAxisTitles_PrimaryHorizontal = AddMenuItem(mnuAxisTitles);
            mnuAxisTitles_PrimaryVertical = AddMenuItem(mnuAxisTitles);
            mnuAxisTitles_SecondaryHorizontal = AddMenuItem(mnuAxisTitles);
            mnuAxisTitles_SecondaryVertical = AddMenuItem(mnuAxisTitles);
            mnuAxisTitles_Depth = AddMenuItem(mnuAxisTitles);
            mnuAxisTitles_More = AddMenuItem(mnuAxisTitles);

            mnuChartTitle = AddMenuItem(menuItems);
            mnuChartTitle.SubmenuOpened += mnuChartTitle_SubmenuOpened;
            mnuChartTitle_None = AddMenuItem(mnuChartTitle);
            mnuChartTitle_AboveChart = AddMenuItem(mnuChartTitle);
            mnuChartTitle_CenteredOverlay = AddMenuItem(mnuChartTitle);
            mnuChartTitle_More = AddMenuItem(mnuChartTitle);

            mnuDataLabels = AddMenuItem(menuItems);
            mnuDataLabels.SubmenuOpened += mnuDataLabels_SubmenuOpened;
            mnuDataLabels_None = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Center = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Left = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Right = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Top = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Bottom = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Above = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Below = AddMenuItem(mnuDataLabels);
            mnuDataLabels_InsideEnd = AddMenuItem(mnuDataLabels);
            mnuDataLabels_InsideBase = AddMenuItem(mnuDataLabels);
            mnuDataLabels_OutsideEnd = AddMenuItem(mnuDataLabels);
            mnuDataLabels_Show = AddMenuItem(mnuDataLabels);
            mnuDataLabels_BestFit = AddMenuItem(mnuDataLabels);
            mnuDataLabels_DataCallout = AddMenuItem(mnuDataLabels);
            mnuDataLabels_More = AddMenuItem(mnuDataLabels);

            mnuDataTable = AddMenuItem(menuItems);
            mnuDataTable.SubmenuOpened += mnuDataTable_SubmenuOpened;
            mnuDataTable_None = AddMenuItem(mnuDataTable);
            mnuDataTable_WithLegendKeys = AddMenuItem(mnuDataTable);
            mnuDataTable_NoLegendKeys = AddMenuItem(mnuDataTable);
            mnuDataTable_More = AddMenuItem(mnuDataTable);

            mnuErrorBars = AddMenuItem(menuItems);
            mnuErrorBars.SubmenuOpened += mnuErrorBars_SubmenuOpened;
            mnuErrorBars_None = AddMenuItem(mnuErrorBars);
            mnuErrorBars_StandardError = AddMenuItem(mnuErrorBars);
            mnuErrorBars_Percentage = AddMenuItem(mnuErrorBars);
            mnuErrorBars_StandardDeviation = AddMenuItem(mnuErrorBars);
            mnuErrorBars_More = AddMenuItem(mnuErrorBars);

            mnuGridlines = AddMenuItem(menuItems);
            mnuGridlines.DropDownOpened += MnuGridlines_DropDownOpened;
            mnuGridlines_PrimaryMajorHorizontal = AddMenuItem(mnuGridlines);
            mnuGridlines_PrimaryMajorVertical = AddMenuItem(mnuGridlines);
            mnuGridlines_PrimaryMinorHorizontal = AddMenuItem(mnuGridlines);
            mnuGridlines_PrimaryMinorVertical = AddMenuItem(mnuGridlines);
            mnuGridlines_SecondaryMajorHorizontal = AddMenuItem(mnuGridlines);
            mnuGridlines_SecondaryMajorVertical = AddMenuItem(mnuGridlines);
            mnuGridlines_SecondaryMinorHorizontal = AddMenuItem(mnuGridlines);
            mnuGridlines_SecondaryMinorVertical = AddMenuItem(mnuGridlines);
            mnuGridlines_DepthMajor = AddMenuItem(mnuGridlines);
            mnuGridlines_DepthMinor = AddMenuItem(mnuGridlines);

            mnuLegend = AddMenuItem(menuItems);
            mnuLegend.SubmenuOpened += mnuLegend_SubmenuOpened;
            mnuLegend_None = AddMenuItem(mnuLegend);
            mnuLegend_Right = AddMenuItem(mnuLegend);
            mnuLegend_Top = AddMenuItem(mnuLegend);
            mnuLegend_Left = AddMenuItem(mnuLegend);
            mnuLegend_Bottom = AddMenuItem(mnuLegend);

            mnuLines = AddMenuItem(menuItems);
            mnuLines_None = AddMenuItem(mnuLines);
            mnuLines_DropLines = AddMenuItem(mnuLines);
            mnuLines_SeriesLines = AddMenuItem(mnuLines);
            mnuLines_HighLowLines = AddMenuItem(mnuLines);
            mnuLines_DropHighLowLines = AddMenuItem(mnuLines);

            mnuTrendline = AddMenuItem(menuItems);
            mnuTrendline_None = AddMenuItem(mnuTrendline);
            mnuTrendline_Linear = AddMenuItem(mnuTrendline);
            mnuTrendline_Exponential = AddMenuItem(mnuTrendline);
            mnuTrendline_LinearForecast = AddMenuItem(mnuTrendline);
            mnuTrendline_MovingAverage = AddMenuItem(mnuTrendline);
            mnuTrendline_More = AddMenuItem(mnuTrendline);

            mnuUpDownBars = AddMenuItem(menuItems);
            mnuUpDownBars_None = AddMenuItem(mnuUpDownBars);
            mnuUpDownBars_UpDownBars = AddMenuItem(mnuUpDownBars);
            mnuUpDownBars_More = AddMenuItem(mnuUpDownBars);

            Content = menuItems;
        }

        // The menu is built in code: there is no markup to connect.
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }

        /// <summary>
        /// Creates a menu item and adds it to the given parent.
        /// </summary>
        private static Fluent.MenuItem AddMenuItem(ItemsControl parent)
        {
            // Each call appends, so calling in sequence on the same parent lays the items out top
            // to bottom in call order; returning the item lets the caller pass it back in as the
            // parent of the next level.
            var item = new Fluent.MenuItem();
            parent.Items.Add(item);
            return item;
        }
        #endregion

        #region Legend Menu
        /// <summary>
        /// Initializes the items of the legend menu.
        /// </summary>
        private void InitLegendMenuItem()
        {
            // The click handler unboxes these Tag values as Position, so every item in mnuLegend
            // must get a Position here; all five legend items are tagged.
            mnuLegend_None.Tag = Position.None;
            mnuLegend_Bottom.Tag = Position.Bottom;
            mnuLegend_Right.Tag = Position.Right;
            mnuLegend_Left.Tag = Position.Left;
            // The loop wires every item in mnuLegend.Items and does not check for earlier wiring,
            // so calling this method twice would attach the handler twice and run the command
            // twice per click.
            mnuLegend_Top.Tag = Position.Top;

            // Handles mouse button released event of legend menu items.
            for (int i = 0; i < mnuLegend.Items.Count; i++)
            {
                ((MenuItem)mnuLegend.Items[i]).Click += ChartLegendMenuItem_Click;
            }
        }

        /// <summary>
        /// Handles mouse button released event of legend menu items.
        /// </summary>
        private void ChartLegendMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // With no active chart the click does nothing and no command is queued.
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
                return;

            // The sender is the clicked legend item; its Tag was set to a boxed Position in
            // InitLegendMenuItem, and the cast to the WPF MenuItem works because Fluent.MenuItem
            // derives from it.
            var position = (Position)((MenuItem)sender).Tag;
            Spread.Workbook.WorkbookSet.CommandManager.Execute(ChartCommand.AddChartElementLegend(chart, position), Spread.Workbook, true);
        }
        #endregion

        #region Axis Title Menu
        /// <summary>
        /// Handles sub menu opening event of axis title menu.
        /// </summary>
        private void mnuAxisTitle_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // ActiveChart may itself be a ChartObject, or may expose one through its Shapes
            // property.
            var chart = Spread.Workbook.ActiveChart;
            ChartObject chartObject =chart as ChartObject;
            if (chartObject == null)
            {
                // Fallback when the active chart is not itself a ChartObject; this yields null if
                // there is no active chart or chart.Shapes is of another type.
                chartObject = chart?.Shapes as ChartObject;
            }
            
            // When no chart object is found or it has no axes, the handler returns and the items
            // keep whatever check state they had before.
            if (chartObject == null || chartObject.Chart.Axes.Count <= 0)
                return;

            // Only visible items are refreshed; a hidden item keeps its old IsChecked. The two
            // flags passed to HasTitle are (true, false) for the vertical items, (false, false)
            // for the horizontal items and (true, true) for the depth item, which always queries
            // the Primary group.
            if (mnuAxisTitles_PrimaryVertical.Visibility == Visibility.Visible)
                mnuAxisTitles_PrimaryVertical.IsChecked = ChartHelper.HasTitle(chartObject, AxisGroup.Primary, true, false);
            if (mnuAxisTitles_SecondaryVertical.Visibility == Visibility.Visible)
                mnuAxisTitles_SecondaryVertical.IsChecked = ChartHelper.HasTitle(chartObject, AxisGroup.Secondary, true, false);
            if (mnuAxisTitles_PrimaryHorizontal.Visibility == Visibility.Visible)
                mnuAxisTitles_PrimaryHorizontal.IsChecked = ChartHelper.HasTitle(chartObject, AxisGroup.Primary, false, false);
            if (mnuAxisTitles_SecondaryHorizontal.Visibility == Visibility.Visible)
                mnuAxisTitles_SecondaryHorizontal.IsChecked = ChartHelper.HasTitle(chartObject, AxisGroup.Secondary, false, false);
            if (mnuAxisTitles_Depth.Visibility == Visibility.Visible)
                mnuAxisTitles_Depth.IsChecked = ChartHelper.HasTitle(chartObject, AxisGroup.Primary, true, true);
        }

        #endregion

        #region Legend Menu
        /// <summary>
        /// Handles sub menu opening event of legend menu.
        /// </summary>
        private void mnuLegend_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // With no active chart there is nothing to reflect, so the items keep their state.
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
                return;

            // All items are cleared first so that at most one legend item ends up checked,
            // whichever branch runs next.
            for (int i = 0; i < mnuLegend.Items.Count; i++)
            {
                ((MenuItem)mnuLegend.Items[i]).IsChecked = false;
            }
            // A null Legend means the chart shows no legend, so None is the item checked.
            if (chart.Legend == null)
                mnuLegend_None.IsChecked = true;
            else
            {
                // Only these four positions map to an item; any other LegendPosition value leaves
                // every item unchecked after the clearing loop.
                switch (chart.Legend.Position)
                {
                    case LegendPosition.Right:
                        mnuLegend_Right.IsChecked = true;
                        break;
                    case LegendPosition.Bottom:
                        mnuLegend_Bottom.IsChecked = true;
                        break;
                    case LegendPosition.Left:
                        mnuLegend_Left.IsChecked = true;
                        break;
                    case LegendPosition.Top:
                        mnuLegend_Top.IsChecked = true;
                        break;
                }
            }
        }
        #endregion

        #region Chart Title Menu
        /// <summary>
        /// Handles sub menu opening event of Chart title menu.
        /// </summary>
        private void mnuChartTitle_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
                return;
            // No title checks None and clears the other two, so reopening the menu after the title
            // is removed does not leave a stale check.
            if (chart.ChartTitle == null)
            {
                mnuChartTitle_None.IsChecked = true;
                mnuChartTitle_AboveChart.IsChecked = false;
                mnuChartTitle_CenteredOverlay.IsChecked = false;
            }
            else
            {
                mnuChartTitle_None.IsChecked = false;

                // A title left out of the layout is shown as an overlay: IncludeInLayout true
                // gives AboveChart checked and CenteredOverlay unchecked, and false gives the
                // reverse.
                var isCenteredOverlay = !chart.ChartTitle.IncludeInLayout;

                mnuChartTitle_AboveChart.IsChecked = !isCenteredOverlay;
                mnuChartTitle_CenteredOverlay.IsChecked = isCenteredOverlay;
            }
        }
        #endregion

        #region Data Labels Menu
        /// <summary>
        /// Handles sub menu opening event of Data Labels menu.
        /// </summary>
        private void mnuDataLabels_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Without an active chart the icons and check states are left as they are.
            if (Spread.Workbook.ActiveChart == null)
                return;
            // The chart type returned by GetChartTypeForSetting picks the icon set for this menu.
            switch (GetChartTypeForSetting())
            {
                case ChartType.Line3D:
                case ChartType.Line:
                case ChartType.LineMarkers:
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                case ChartType.LineStacked:
                case ChartType.LineStacked100:
                case ChartType.XYScatter:
                case ChartType.XYScatterLines:
                case ChartType.XYScatterLinesNoMarkers:
                case ChartType.XYScatterSmooth:
                case ChartType.XYScatterSmoothNoMarkers:
                    // Each branch replaces only some icons and the rest keep whatever was set
                    // last; for example, opening on a pie chart and then on a doughnut chart
                    // leaves Center, InsideEnd and OutsideEnd with their pie icons, since the
                    // doughnut branch sets only None and DataCallout.
                    mnuDataLabels_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\NoneLine.ico";
                    mnuDataLabels_Left.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\Left.ico";
                    mnuDataLabels_Right.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\Right.ico";
                    mnuDataLabels_Center.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\CenterLine.ico";
                    mnuDataLabels_DataCallout.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\DataCalloutLine.ico";
                    break;
                case ChartType.Pie3D:
                case ChartType.Pie3DExploded:
                case ChartType.BarOfPie:
                case ChartType.Pie:
                case ChartType.PieExploded:
                case ChartType.PieOfPie:
                    mnuDataLabels_Center.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\CenterPie.ico";
                    mnuDataLabels_InsideEnd.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\InsideEndPie.ico";
                    mnuDataLabels_OutsideEnd.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\OutsideEndPie.ico";
                    mnuDataLabels_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\NonePie.ico";
                    mnuDataLabels_DataCallout.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\DataCalloutPie.ico";
                    break;
                // Doughnut types share the pie icons for None and DataCallout but set no others.
                case ChartType.Doughnut:
                case ChartType.DoughnutExploded:
                    mnuDataLabels_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\NonePie.ico";
                    mnuDataLabels_DataCallout.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\DataCalloutPie.ico";
                    break;
                // Box and whisker charts change only None, Left and Right.
                case ChartType.BoxWhisker:
                    mnuDataLabels_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\NoneBoxWhisker.ico";
                    mnuDataLabels_Left.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\LeftBoxWhisker.ico";
                    mnuDataLabels_Right.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\RightBoxWhisker.ico";
                    break;
                case ChartType.Sunburst:
                    mnuDataLabels_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\NoneSunburst.ico";
                    mnuDataLabels_Center.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\CenterSunburst.ico";
                    break;
                // Any chart type not listed above falls here and gets the general icons for five
                // items; Left and Right keep their previous icons.
                default:
                    mnuDataLabels_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\None.ico";
                    mnuDataLabels_Center.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\Center.ico";
                    mnuDataLabels_InsideEnd.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\InsideEnd.ico";
                    mnuDataLabels_OutsideEnd.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\OutsideEnd.ico";
                    mnuDataLabels_DataCallout.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\DataLabels\\DataCallout.ico";
                    break;
            }

            // Runs after the icons are set, whichever switch branch was taken.
            UpdateSelectedDataLabelItems();
        }
        #endregion

        #region Error Bars Menu
        /// <summary>
        /// Initializes the items of the Error bars menu.
        /// </summary>
        private void InitErrorBarsMenuItem()
        {
            mnuErrorBars_More.Visibility = Visibility.Collapsed; // Not support.
            // Item1 holds the number and Item2 the ErrorBarType; the click handler passes them to
            // AddChartElementErrorBar as (type, number), so Percentage sends
            // (ErrorBarType.Percentage, 5) and StandardDeviation sends
            // (ErrorBarType.StandardDeviation, 1).
            mnuErrorBars_None.Tag = new Tuple<int, ErrorBarType>(0, ErrorBarType.None);
            mnuErrorBars_Percentage.Tag = new Tuple<int, ErrorBarType>(5, ErrorBarType.Percentage);
            mnuErrorBars_StandardDeviation.Tag = new Tuple<int, ErrorBarType>(1, ErrorBarType.StandardDeviation);
            mnuErrorBars_StandardError.Tag = new Tuple<int, ErrorBarType>(0, ErrorBarType.StandardError);

            // Handles mouse button released event of error bars menu items.
            mnuErrorBars.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(ErrorBarsMenuItem_Click), true);
        }

        /// <summary>
        /// Handles mouse button released event of error bars menu items.
        /// </summary>
        private void ErrorBarsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // With no active chart the click does nothing.
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
                return;

            // Because the handler sits on the parent, sender is mnuErrorBars; the clicked option
            // item is e.OriginalSource, and its Tag must hold the tuple set in
            // InitErrorBarsMenuItem.
            var errorBarData = (Tuple<int, ErrorBarType>)((FrameworkElement)e.OriginalSource).Tag;
            Spread.Workbook.WorkbookSet.CommandManager.Execute(ChartCommand.AddChartElementErrorBar(chart, errorBarData.Item2, errorBarData.Item1), Spread.Workbook, true);
        }
        #endregion

        #region Data Table Menu
        /// <summary>
        /// Handles sub menu opening event of Data table menu.
        /// </summary>
        private void mnuDataTable_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
                return;
            // A null DataTable checks None and clears both legend-key items.
            if (chart.DataTable == null)
            {
                mnuDataTable_None.IsChecked = true;
                mnuDataTable_WithLegendKeys.IsChecked = mnuDataTable_NoLegendKeys.IsChecked = false;
            }
            else
            {
                mnuDataTable_None.IsChecked = false;

                // Exactly one of the two legend-key items is checked, e.g. ShowLegendKey true
                // checks WithLegendKeys and clears NoLegendKeys.
                var showLegendKey = chart.DataTable.ShowLegendKey;

                mnuDataTable_WithLegendKeys.IsChecked = showLegendKey;
                mnuDataTable_NoLegendKeys.IsChecked = !showLegendKey;
            }
        }
        #endregion

        #region Error Bars Menu
        /// <summary>
        /// Handles sub menu opening event of error bars menu.
        /// </summary>
        private void mnuErrorBars_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Without an active chart the error bar icons are left unchanged.
            if (Spread.Workbook.ActiveChart == null)
                return;
            // Every branch sets all four icons, so unlike the data labels menu no icon from an
            // earlier chart type remains after the switch.
            switch (GetChartTypeForSetting())
            {
                // Bar types get the Bar icon set.
                case ChartType.BarClustered:
                case ChartType.BarStacked:
                case ChartType.BarStacked100:
                    mnuErrorBars_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\NoneBar.ico";
                    mnuErrorBars_Percentage.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\PercentageBar.ico";
                    mnuErrorBars_StandardDeviation.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\StandardDeviationBar.ico";
                    mnuErrorBars_StandardError.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\StandardErrorBar.ico";
                    break;
                // Every XY scatter variant gets the Scatter icon set.
                case ChartType.XYScatter:
                case ChartType.XYScatterLines:
                case ChartType.XYScatterLinesNoMarkers:
                case ChartType.XYScatterSmooth:
                case ChartType.XYScatterSmoothNoMarkers:
                    mnuErrorBars_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\NoneScatter.ico";
                    mnuErrorBars_Percentage.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\PercentageScatter.ico";
                    mnuErrorBars_StandardDeviation.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\StandardDeviationScatter.ico";
                    mnuErrorBars_StandardError.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\StandardErrorScatter.ico";
                    break;
                // Any other chart type, including column and line charts, gets the general icon
                // set.
                default:
                    mnuErrorBars_None.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\None.ico";
                    mnuErrorBars_Percentage.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\Percentage.ico";
                    mnuErrorBars_StandardDeviation.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\StandardDeviation.ico";
                    mnuErrorBars_StandardError.Icon = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\AddChartElement\\ErrorBars\\StandardError.ico";
                    break;
            }
        }
        #endregion
    }
}
