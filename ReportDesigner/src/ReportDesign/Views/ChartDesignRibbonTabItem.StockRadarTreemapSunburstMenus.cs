/*
 * Builds the gallery entries for four chart families in the chart design ribbon tab: stock, radar,
 * treemap and sunburst. Each method calls CreateGalleryItem once per layout, passing a group ID
 * string and a 1-based image index. It then replaces the text of that item's ScreenTip with a
 * bulleted summary of the chart elements the layout includes. The summary parts are string fields
 * shared across the partial class: some are format templates filled with a position string, and
 * some are cut at their first '('. Each method returns its items in image-index order.
 */
using Fluent;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for ChartDesignRibbonTabItem.xaml
    /// </summary>
    internal partial class ChartDesignRibbonTabItem : RibbonTabItem
    {
        /// <summary>
        /// Returns seven stock layouts, image indices 1 through 7, each described by the firstRow
        /// heading followed by the elements that layout shows.
        /// </summary>
        private List<GalleryItem> CreateStockMenu()
        {
            var list = new List<GalleryItem>();
            // Every item in this method is created under this one group ID, and only imageIndex
            // changes between calls.
            string groupID = "Stock";
            int imageIndex = 1;
            // The cast requires CreateGalleryItem to have set ToolTip to a ScreenTip. Another type
            // throws InvalidCastException, and null causes a NullReferenceException on Text.
            // string.Join puts "\n- " only between parts, so firstRow becomes an unbulleted
            // heading and each later part a bullet: joining "A", "B", "C" gives "A\n- B\n- C".
            var menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , horizontalAxis
                    , verticalAxis
                    , majorGridlines);
            // Adding each item right after its text is set keeps its list position equal to
            // imageIndex minus one.
            list.Add(menuItem);

            // Reassigning imageIndex and menuItem for the next layout changes only the local
            // variables, so the item already added stays in list unchanged.
            imageIndex = 2;
            // Here dataLabels serves as a format template: string.Format puts legendRight into its
            // {0} slot. If the field holds a malformed template, or one with placeholders beyond
            // {0}, a FormatException is thrown.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(dataLabels, legendRight)
                    , horizontalAxis
                    , verticalAxis);
            list.Add(menuItem);

            imageIndex = 3;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , horizontalAxis
                    , verticalAxis
                    , majorGridlines);
            list.Add(menuItem);

            imageIndex = 4;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , dataTable
                    , verticalAxis
                    , majorGridlines);
            list.Add(menuItem);

            imageIndex = 5;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , horizontalAxisTitle
                    , verticalAxisTitle
                    , horizontalAxis
                    , verticalAxis
                    , majorAndMinorGridlines);
            list.Add(menuItem);

            imageIndex = 6;
            // At eight parts, this is the longest stock tooltip, and the legend position is
            // formatted into dataLabelsOnLastSeries.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , horizontalAxisTitle
                    , verticalAxisTitle
                    , string.Format(dataLabelsOnLastSeries, legendRight)
                    , horizontalAxis
                    , verticalAxis
                    , majorGridlines);
            list.Add(menuItem);

            imageIndex = 7;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(legend, legendRight)
                    , horizontalAxis
                    , verticalAxis
                    , majorGridlines);
            list.Add(menuItem);

            // The caller receives a new list on each call, so rebuilding the menu does not share
            // items between calls.
            return list;
        }

        /// <summary>
        /// Returns four radar layouts. All of them list category labels and the radar axis, and
        /// they differ in title, legend position, data labels and gridline density.
        /// </summary>
        private List<GalleryItem> CreateRadarMenu()
        {
            var list = new List<GalleryItem>();
            string groupID = "Radar";
            int imageIndex = 1;

            var menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendRight)
                    , categoryLabels
                    , radarAxis
                    , majorGridlines);
            list.Add(menuItem);

            imageIndex = 2;
            // The dataLabels.Substring(0, dataLabels.IndexOf('(')) part keeps only the text before
            // the first '('. If the field has no '(', IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException. For "X (Y)" the result is "X ", with the trailing space
            // kept.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendTop)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    , categoryLabels
                    , radarAxis
                    , majorGridlines);
            list.Add(menuItem);

            imageIndex = 3;
            // Matches index 2 except that the gridlines entry becomes majorAndMinorGridlines.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendTop)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    , categoryLabels
                    , radarAxis
                    , majorAndMinorGridlines);
            list.Add(menuItem);

            imageIndex = 4;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(legend, legendRight)
                    , categoryLabels
                    , radarAxis
                    , majorAndMinorGridlines);
            list.Add(menuItem);

            return list;
        }

        /// <summary>
        /// Returns seven treemap layouts. branchDataLabels is a template filled with either
        /// overlapping or banner, which changes how the branch labels are described.
        /// </summary>
        private List<GalleryItem> CreateTreemapMenu()
        {
            var list = new List<GalleryItem>();
            string groupID = "Treemap";
            int imageIndex = 1;

            // Here the closing parenthesis of string.Join sits on its own line after the last
            // part, which does not affect the joined text.
            var menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendTop)
                    , string.Format(branchDataLabels, overlapping)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 2;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(branchDataLabels, banner)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 3;
            // Index 3 has only the heading and a bottom legend, so its tooltip is two lines,
            // "firstRow" and "- " plus the formatted legend.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(legend, legendBottom)
                    );
            list.Add(menuItem);

            imageIndex = 4;
            // Same parts as index 5 minus the chart title.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(branchDataLabels, overlapping)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 5;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(branchDataLabels, overlapping)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 6;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendRight)
                    , string.Format(branchDataLabels, banner)
                    , dataLabels.Substring(0, dataLabels.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 7;
            // Like index 3, this tooltip has just two lines, with the legend placed on the right.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(legend, legendRight)
                    );
            list.Add(menuItem);

            return list;
        }

        /// <summary>
        /// Returns six sunburst layouts. categoryDataLabels is used whole, while
        /// categoryAndValueDataLabel is cut at its first '(' in the same way as dataLabels above,
        /// so that field must contain '('.
        /// </summary>
        private List<GalleryItem> CreateSunburstMenu()
        {
            var list = new List<GalleryItem>();
            string groupID = "Sunburst";
            int imageIndex = 1;

            var menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , categoryDataLabels
                    );
            list.Add(menuItem);

            imageIndex = 2;
            // Cutting categoryAndValueDataLabel at '(' drops everything from the parenthesis on,
            // leaving only the leading label text in the bullet.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , categoryAndValueDataLabel.Substring(0, categoryAndValueDataLabel.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 3;
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendTop)
                    , categoryAndValueDataLabel.Substring(0, categoryAndValueDataLabel.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 4;
            // A two-line tooltip: the heading plus a bottom legend.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , string.Format(legend, legendBottom)
                    );
            list.Add(menuItem);

            imageIndex = 5;
            // The only sunburst layout with neither title nor legend, just the heading and the cut
            // category-and-value label.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , categoryAndValueDataLabel.Substring(0, categoryAndValueDataLabel.IndexOf('('))
                    );
            list.Add(menuItem);

            imageIndex = 6;
            // The only sunburst layout with a right-side legend, shown together with the full
            // categoryDataLabels text.
            menuItem = CreateGalleryItem(groupID, imageIndex);
            ((ScreenTip)menuItem.ToolTip).Text = string.Join("\n- "
                    , firstRow
                    , chartTitle
                    , string.Format(legend, legendRight)
                    , categoryDataLabels
                    );
            list.Add(menuItem);

            return list;
        }
    }
}
