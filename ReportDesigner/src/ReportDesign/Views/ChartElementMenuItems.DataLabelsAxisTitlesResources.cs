/*
 * Builds part of the chart "add element" menu: it gives the data-label and axis-title menu items
 * their tags and click handlers, and sets localized headers on all the element submenus. Each
 * data-label item carries a label position and a shape value in its Tag, and its click turns that
 * into a chart command on the workbook's active chart. An item with no tag issues a delete
 * instead. Axis-title items carry an axis type and group, which the click handler remaps when the
 * chart's axes are swapped before toggling the title. Each click runs its command through the
 * workbook set's CommandManager, and nothing happens when no chart is active.
 */
using GrapeCity.Spreadsheet.Drawing;
using ReportDesign.Common;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;

namespace ReportDesign.Views
{
    partial class ChartElementMenuItems : UserControl, System.Windows.Markup.IComponentConnector
    {
        #region 数据标签（DataLabel）
        /// <summary>
        /// Tags each data-label item with a (position, shape) tuple that the shared click handler
        /// reads back. The named menu fields must already be assigned when this runs, or the
        /// assignments throw NullReferenceException. Call it only once: each call adds another
        /// Click subscription, so a second call would run every command twice per click.
        /// </summary>
        private void InitMenuDataLabeltems()
        {
            // Every plain position item pairs its DataLabelPosition with the same cast value 255
            // as the shape. Only the callout item below uses a real AutoShapeType member.
            mnuDataLabels_Top.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Top, (AutoShapeType)255);
            mnuDataLabels_Right.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Right, (AutoShapeType)255);
            mnuDataLabels_Left.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Left, (AutoShapeType)255);
            mnuDataLabels_Bottom.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Bottom, (AutoShapeType)255);
            mnuDataLabels_BestFit.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.BestFit, (AutoShapeType)255);
            mnuDataLabels_Center.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Center, (AutoShapeType)255);
            // Above and Below reuse the Top and Bottom positions, so they send the same command as
            // the Top and Bottom items.
            mnuDataLabels_Above.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Top, (AutoShapeType)255);
            mnuDataLabels_Below.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Bottom, (AutoShapeType)255);
            mnuDataLabels_InsideEnd.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.InsideEnd, (AutoShapeType)255);
            mnuDataLabels_InsideBase.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.InsideBase, (AutoShapeType)255);
            mnuDataLabels_OutsideEnd.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.OutsideEnd, (AutoShapeType)255);
            // The callout item is the only one that pairs Reserved with WedgeRoundRectCallout. The
            // handler passes both values to AddChartElementDataLabel unchanged.
            mnuDataLabels_DataCallout.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Reserved, AutoShapeType.WedgeRoundRectCallout);
            // Show also uses Reserved, but with the 255 shape value, so it differs from the
            // callout item only in Item2.
            mnuDataLabels_Show.Tag = new Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>(GrapeCity.Spreadsheet.Charts.DataLabelPosition.Reserved, (AutoShapeType)255);
            // The "More" item is hidden but stays in Items, so the loop below still subscribes it.
            mnuDataLabels_More.Visibility = Visibility.Collapsed;
            // Every entry in mnuDataLabels.Items must be a MenuItem, or the cast throws
            // InvalidCastException. Items that got no tag above, such as the None item, also
            // receive the handler, and that is how they reach the delete branch.
            for (int index = 0; index < mnuDataLabels.Items.Count; ++index)
                ((MenuItem)mnuDataLabels.Items[index]).Click += ChartMenuDataLabelsItem_Click;
        }

        /// <summary>
        /// Shared Click handler for every data-label item. The sender's Tag decides whether labels
        /// are added at a position or removed.
        /// </summary>
        private void ChartMenuDataLabelsItem_Click(object sender, RoutedEventArgs e)
        {
            // The command acts on the workbook's current ActiveChart, not on a chart stored in
            // this control.
            var chart = Spread.Workbook.ActiveChart;
            // With no active chart the click does nothing.
            if (chart == null)
                return;
            // `as` gives null when the Tag is missing or of another type. For example, the
            // untagged None item gets null here.
            var tag = ((FrameworkElement)sender).Tag as Tuple<GrapeCity.Spreadsheet.Charts.DataLabelPosition, AutoShapeType>;
            // A non-null tag such as (Center, 255) becomes AddChartElementDataLabel(chart, Center,
            // 255). A null tag becomes DeleteChartDataLabel(chart). Either command is run through
            // the CommandManager rather than applied to the chart directly.
            Spread.Workbook.WorkbookSet.CommandManager.Execute(tag != null
                ? GrapeCity.Spreadsheet.Charts.ChartCommand.AddChartElementDataLabel(chart, tag.Item1, tag.Item2)
                : GrapeCity.Spreadsheet.Charts.ChartCommand.DeleteChartDataLabel(chart), Spread.Workbook, true);
        }
        #endregion
        #region 坐标轴标题（AxisTitle）
        /// <summary>
        /// Tags each axis-title item with an (AxisType, AxisGroup) pair and subscribes every item
        /// to one toggle handler. The same run-once and MenuItem-only rules apply as in the
        /// data-label setup.
        /// </summary>
        private void InitMenuAxisTitleItems()
        {
            // The tags describe an unswapped chart: "vertical" items map to the Value axis and
            // "horizontal" items to Category. The handler corrects this at click time. The
            // ValueTuple is boxed into Tag.
            mnuAxisTitles_PrimaryVertical.Tag = new ValueTuple<GrapeCity.Spreadsheet.Charts.AxisType, GrapeCity.Spreadsheet.Charts.AxisGroup>(GrapeCity.Spreadsheet.Charts.AxisType.Value, GrapeCity.Spreadsheet.Charts.AxisGroup.Primary);
            mnuAxisTitles_SecondaryVertical.Tag = new ValueTuple<GrapeCity.Spreadsheet.Charts.AxisType, GrapeCity.Spreadsheet.Charts.AxisGroup>(GrapeCity.Spreadsheet.Charts.AxisType.Value, GrapeCity.Spreadsheet.Charts.AxisGroup.Secondary);
            mnuAxisTitles_SecondaryHorizontal.Tag = new ValueTuple<GrapeCity.Spreadsheet.Charts.AxisType, GrapeCity.Spreadsheet.Charts.AxisGroup>(GrapeCity.Spreadsheet.Charts.AxisType.Category, GrapeCity.Spreadsheet.Charts.AxisGroup.Secondary);
            mnuAxisTitles_PrimaryHorizontal.Tag = new ValueTuple<GrapeCity.Spreadsheet.Charts.AxisType, GrapeCity.Spreadsheet.Charts.AxisGroup>(GrapeCity.Spreadsheet.Charts.AxisType.Category, GrapeCity.Spreadsheet.Charts.AxisGroup.Primary);
            // Depth maps to the Series axis in the primary group, which the handler never remaps.
            mnuAxisTitles_Depth.Tag = new ValueTuple<GrapeCity.Spreadsheet.Charts.AxisType, GrapeCity.Spreadsheet.Charts.AxisGroup>(GrapeCity.Spreadsheet.Charts.AxisType.Series, GrapeCity.Spreadsheet.Charts.AxisGroup.Primary);
            mnuAxisTitles_More.Visibility = Visibility.Collapsed;
            // Each item in mnuAxisTitles.Items is cast to MenuItem and subscribed, including the
            // collapsed "More" item.
            for (int index = 0; index < mnuAxisTitles.Items.Count; ++index)
                ((MenuItem)mnuAxisTitles.Items[index]).Click += ChartMenuAxisTitleItem_Click;
            mnuAxisTitles_More.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the axis title that matches the clicked item. When the chart's axes are swapped,
        /// the tagged horizontal/vertical meaning is first translated into the real axis type.
        /// </summary>
        private void ChartMenuAxisTitleItem_Click(object sender, RoutedEventArgs e)
        {
            // As with data labels, the target is whatever chart is active when the click happens.
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
                return;

            // The orientation check needs a ChartObject. When the active chart is not one itself,
            // the chart's Shapes value is cast to ChartObject through object instead.
            GrapeCity.Spreadsheet.Charts.ChartObject chartShape = chart as GrapeCity.Spreadsheet.Charts.ChartObject;
            if (chartShape == null)
                chartShape = (GrapeCity.Spreadsheet.Charts.ChartObject)(object)chart.Shapes;

            // Unboxes the Tag as a nullable ValueTuple. Item1 holds the axis type and Item2 the
            // group.
            var tag = ((FrameworkElement)sender).Tag as ValueTuple<GrapeCity.Spreadsheet.Charts.AxisType, GrapeCity.Spreadsheet.Charts.AxisGroup>?;
            // The result of ChartHelper.IsAxisSwapOrientation decides whether Category and Value
            // trade places below.
            var opp = ChartHelper.IsAxisSwapOrientation(chartShape);
            // Series and unswapped charts keep the tagged type; otherwise Category and Value swap.
            // Example: on a swapped chart, PrimaryVertical's (Value, Primary) becomes Category,
            // and PrimaryHorizontal's (Category, Primary) becomes Value. Depth's Series is always
            // kept.
            var axisType = tag.Value.Item1 == GrapeCity.Spreadsheet.Charts.AxisType.Series || !opp ? tag.Value.Item1 : (tag.Value.Item1 == GrapeCity.Spreadsheet.Charts.AxisType.Category ? GrapeCity.Spreadsheet.Charts.AxisType.Value : GrapeCity.Spreadsheet.Charts.AxisType.Category);
            // Only the axis type is remapped; the primary or secondary group is taken from the tag
            // unchanged.
            var axisGroup = tag.Value.Item2;

            // ToggleAxisTitleElement receives the remapped type, so the title lands on the axis
            // the user sees in that position.
            Spread.Workbook.WorkbookSet.CommandManager.Execute(GrapeCity.Spreadsheet.Charts.ChartCommand.ToggleAxisTitleElement(chart, axisType, axisGroup), Spread.Workbook, true);
        }
        #endregion


        /// <summary>
        /// Sets the Header of every add-element submenu and item from resource strings. It only
        /// assigns text; tags and click handlers are set up separately. The named menu fields must
        /// exist before it runs.
        /// </summary>
        private void InitResources()
        {
            // Axes submenu headers. The axis-title submenu below reads the same keys for its
            // matching items.
            mnuAxes.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Axes", false);
            mnuAxes_PrimaryHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_PrimaryHorizontal", false);
            mnuAxes_PrimaryVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_PrimaryVertical", false);
            mnuAxes_Depth.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Depth", false);
            mnuAxes_SecondaryHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_SecondaryHorizontal", false);
            mnuAxes_SecondaryVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_SecondaryVertical", false);
            mnuAxes_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Axes_More", false);


            // Axis-title headers reuse the Axes keys for the primary, secondary and depth items.
            // Only the parent and "More" entries have keys of their own.
            mnuAxisTitles.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_AxisTitles", false);
            mnuAxisTitles_PrimaryHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_PrimaryHorizontal", false);
            mnuAxisTitles_PrimaryVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_PrimaryVertical", false);
            mnuAxisTitles_Depth.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Depth", false);
            mnuAxisTitles_SecondaryHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_SecondaryHorizontal", false);
            mnuAxisTitles_SecondaryVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_SecondaryVertical", false);
            mnuAxisTitles_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_AxisTitles_More", false);


            // Chart-title headers. The "None" key here is shared by the None item of nearly every
            // submenu in this method.
            mnuChartTitle.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ChartTitle", false);
            mnuChartTitle_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);
            mnuChartTitle_AboveChart.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ChartTitle_AboveChart", false);
            mnuChartTitle_CenteredOverlay.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ChartTitle_CenteredOverlay", false);
            mnuChartTitle_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ChartTitle_More", false);


            // Data-label headers for the items tagged with positions earlier. Center uses the
            // shared Center key rather than a DataLabels-specific one.
            mnuDataLabels.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels", false);
            mnuDataLabels_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);
            mnuDataLabels_Center.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Center", false);
            mnuDataLabels_Above.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_Above", false);
            mnuDataLabels_Below.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_Below", false);
            mnuDataLabels_InsideEnd.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_InsideEnd", false);
            mnuDataLabels_InsideBase.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_InsideBase", false);
            mnuDataLabels_OutsideEnd.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_OutsideEnd", false);
            mnuDataLabels_DataCallout.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_DataCallout", false);
            mnuDataLabels_BestFit.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_BestFit", false);
            mnuDataLabels_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_More", false);


            // Headers for the Top, Bottom and Show items, which carry the Top, Bottom and Reserved
            // tags.
            mnuDataLabels_Top.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_Top", false);
            mnuDataLabels_Bottom.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_Bottom", false);
            mnuDataLabels_Show.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataLabels_Show", false);


            // Data-table submenu and its None entry.
            mnuDataTable.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataTable", false);
            mnuDataTable_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);

            // The data-label Left and Right items share the generic Left and Right keys with the
            // legend items below.
            mnuDataLabels_Left.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Left", false);
            mnuDataLabels_Right.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Right", false);
            mnuDataTable_WithLegendKeys.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataTable_WithLegendKeys", false);
            mnuDataTable_NoLegendKeys.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataTable_NoLegendKeys", false);
            mnuDataTable_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_DataTable_More", false);


            // Error-bars submenu and its None entry.
            mnuErrorBars.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ErrorBars", false);
            mnuErrorBars_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);


            // Error-bar kinds and the "More" entry each have a dedicated key.
            mnuErrorBars_StandardError.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ErrorBars_StandardError", false);
            mnuErrorBars_Percentage.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ErrorBars_Percentage", false);
            mnuErrorBars_StandardDeviation.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ErrorBars_StandardDeviation", false);
            mnuErrorBars_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_ErrorBars_More", false);


            // Gridline headers: one key per primary, secondary or depth gridline item, with no
            // shared keys.
            mnuGridlines.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines", false);
            mnuGridlines_PrimaryMajorHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_PrimaryMajorHorizontal", false);
            mnuGridlines_PrimaryMajorVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_PrimaryMajorVertical", false);
            mnuGridlines_PrimaryMinorHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_PrimaryMinorHorizontal", false);
            mnuGridlines_PrimaryMinorVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_PrimaryMinorVertical", false);
            mnuGridlines_SecondaryMajorHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_SecondaryMajorHorizontal", false);
            mnuGridlines_SecondaryMajorVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_SecondaryMajorVertical", false);
            mnuGridlines_SecondaryMinorHorizontal.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_SecondaryMinorHorizontal", false);
            mnuGridlines_SecondaryMinorVertical.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_SecondaryMinorVertical", false);
            mnuGridlines_DepthMajor.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_DepthMajor", false);
            mnuGridlines_DepthMinor.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Gridlines_DepthMinor", false);


            // Legend headers reuse the generic None, Right, Top, Left and Bottom keys.
            mnuLegend.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Legend", false);
            mnuLegend_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);
            mnuLegend_Right.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Right", false);
            mnuLegend_Top.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Top", false);
            mnuLegend_Left.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Left", false);
            mnuLegend_Bottom.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Bottom", false);


            // Lines submenu and its None entry.
            mnuLines.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Lines", false);
            mnuLines_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);


            // The SeriesLines item reads a key without the "Lines_" prefix, unlike its siblings.
            mnuLines_DropLines.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Lines_DropLines", false);
            mnuLines_SeriesLines.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_SeriesLines", false);
            mnuLines_HighLowLines.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Lines_HighLowLines", false);
            mnuLines_DropHighLowLines.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Lines_DropHighLowLines", false);


            // Trendline submenu and its None entry.
            mnuTrendline.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Trendline", false);
            mnuTrendline_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);


            // Headers for the trendline kinds and the "More" entry.
            mnuTrendline_Linear.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Trendline_Linear", false);
            mnuTrendline_Exponential.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Trendline_Exponential", false);
            mnuTrendline_LinearForecast.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Trendline_LinearForecast", false);
            mnuTrendline_MovingAverage.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Trendline_MovingAverage", false);
            mnuTrendline_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_Trendline_More", false);


            // The parent menu and its UpDownBars child read the same key, so both show identical
            // text.
            mnuUpDownBars.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_UpDownBars", false);
            mnuUpDownBars_None.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_None", false);
            mnuUpDownBars_UpDownBars.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_UpDownBars", false);
            mnuUpDownBars_More.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement_UpDownBars_More", false);


        }
    }
}
