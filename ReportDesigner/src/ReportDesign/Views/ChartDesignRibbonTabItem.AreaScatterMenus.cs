/*
 * Builds the gallery entries for the area and scatter layouts of the chart design ribbon tab. Each
 * method walks a counter from 1 upward, asks CreateGalleryItem for the item with that header and
 * number, replaces the item's ScreenTip text with a bulleted list of the chart elements in that
 * layout, and appends the item. The list text is assembled from string fields kept elsewhere in
 * this partial class, with some of them used as format strings. Items are added in counter order,
 * so an item's list position is always its number minus one.
 */
using Fluent;

using System.Collections.Generic;
using System.Windows;

namespace ReportDesign.Views
{
    /// <summary>
    /// ChartDesignRibbonTabItem.xaml の相互作用ロジック
    /// </summary>
    partial class ChartDesignRibbonTabItem : RibbonTabItem
    {
        /// <summary>
        /// Returns eight area layout items numbered 1 to 8; the returned list is new on each call,
        /// so callers own it.
        /// </summary>
        private List<Fluent.GalleryItem> CreateAreaMenu()
        {
            // Filled in the same order as the counter advances, which keeps list position and
            // layout number aligned.
            List<Fluent.GalleryItem> items = new List<GalleryItem>();
            // Passed with the counter on every call, so all eight items share this header and
            // differ only by number.
            const string header = "Area";
            // Starts at 1, not 0, so the first layout is number 1; each later block increments it
            // before its CreateGalleryItem call.
            int i = 1;

            // The cast below expects CreateGalleryItem to put a ScreenTip in ToolTip; any other
            // tooltip type throws InvalidCastException. firstRow becomes the first line, and each
            // "\n- " starts a new bulleted line, so this layout shows seven lines: firstRow plus
            // six elements. The legend field is a format string whose placeholder receives the
            // position text.
            GalleryItem item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                verticalAxisTitle + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines;
            // Adds layout 1 at index 0.
            items.Add(item);

            // Each following block repeats the same create, set text and add steps, with only the
            // element list changed.
            i++;
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendTop) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines;
            items.Add(item);

            i++;
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendBottom) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines;
            items.Add(item);

            i++;
            // Layout 4 has no chart title and keeps only the dataLabels text before its first '('.
            // For example, "Data labels (x)" becomes "Data labels " with the trailing space kept.
            // If dataLabels holds no '(', IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                string.Format(legend, legendBottom) + "\n- " +
                dataLabels.Substring(0, dataLabels.IndexOf('(')) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis;
            items.Add(item);

            i++;
            // Layout 5 lists dataTable and has no legend or horizontalAxis line.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                dataTable + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines;
            items.Add(item);

            i++;
            // Layout 6 has the longest area list, with both axis titles and both major and minor
            // gridlines, nine lines in total.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines + "\n- " +
                minorGridlines;
            items.Add(item);

            i++;
            // Layout 7 ends with the dropLines element.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend,
                                legendRight) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines + "\n- " +
                dropLines;
            items.Add(item);

            i++;
            // Layout 8 is the only area layout with neither a chart title nor an axis title.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                majorGridlines;
            items.Add(item);

            // Holds eight items, one per increment of i from 1 to 8.
            return items;
        }

        /// <summary>
        /// Returns eleven scatter layout items numbered 1 to 11. It follows the same build pattern
        /// as the area menu but uses the axis-specific gridline strings.
        /// </summary>
        private List<Fluent.GalleryItem> CreateScatterMenu()
        {
            List<Fluent.GalleryItem> items = new List<GalleryItem>();
            const string header = "Scatter";
            int i = 1;

            // Layout 1 uses vertical-axis major gridlines only, plus both axis titles.
            GalleryItem item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                verticalAxisMajorGridlines;
            items.Add(item);

            i++;
            // Layout 2 fills xAndYDataLabels with the right-side data label position and ends with
            // horizontalAxis, so it has no vertical axis line.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendTop) + "\n- " +
                string.Format(xAndYDataLabels, dataLabelsRight) + "\n- " +
                horizontalAxis;
            items.Add(item);

            i++;
            // Layout 3 adds seriesTrendline and lists major and minor gridlines for both axes.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                seriesTrendline + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                horizontalAxisMajorAndMinorGridlines + "\n- " +
                verticalAxisMajorAndMinorGridlines;
            items.Add(item);

            i++;
            // Layout 4 keeps just the legend and the two axes after firstRow.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                string.Format(legend, legendBottom) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis;
            items.Add(item);

            i++;
            // Layout 5 is like layout 1 with X and Y data labels on the right added.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                string.Format(xAndYDataLabels, dataLabelsRight) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                verticalAxisMajorGridlines;
            items.Add(item);

            i++;
            // Layout 6 differs from layout 5 only by using the xDataLabels format instead of
            // xAndYDataLabels.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                string.Format(xDataLabels, dataLabelsRight) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                verticalAxisMajorGridlines;
            items.Add(item);

            i++;
            // The data label format here is given legendRight as its argument, so whatever that
            // string holds replaces the placeholder.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                string.Format(xAndYDataLabels, legendRight) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                horizontalAxisMajorGridlines + "\n- " +
                verticalAxisMajorGridlines;
            items.Add(item);

            i++;
            // Layout 8 has major gridlines on both axes and a bottom legend.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendBottom) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                horizontalAxisMajorGridlines + "\n- " +
                verticalAxisMajorGridlines;
            items.Add(item);

            i++;
            // Layout 9 lists seriesTrendlineWithEquation right after the legend.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                chartTitle + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                seriesTrendlineWithEquation + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                verticalAxisMajorAndMinorGridlines;
            items.Add(item);

            i++;
            // Layout 10 is layout 3 without the seriesTrendline line.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxisTitle + "\n- " +
                verticalAxisTitle + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                horizontalAxisMajorAndMinorGridlines + "\n- " +
                verticalAxisMajorAndMinorGridlines;
            items.Add(item);

            i++;
            // Layout 11 has no chart title and no axis titles.
            item = CreateGalleryItem(header, i);
            ((ScreenTip)item.ToolTip).Text =
                firstRow + "\n- " +
                string.Format(legend, legendRight) + "\n- " +
                horizontalAxis + "\n- " +
                verticalAxis + "\n- " +
                verticalAxisMajorGridlines;
            items.Add(item);

            // Holds eleven items, numbered 1 to 11 in list order.
            return items;
        }

    }
}
