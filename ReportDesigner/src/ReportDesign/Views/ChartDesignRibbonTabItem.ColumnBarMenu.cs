/*
 * Builds the layout gallery for column or bar charts. Each entry comes from CreateGalleryItem with
 * the chart-type name and a running number. Its ScreenTip text is assembled from the class's
 * shared description strings. Column charts get one extra layout, so the two lists differ in
 * length and numbering.
 */
using Fluent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ReportDesign.Views
{
    partial class ChartDesignRibbonTabItem : RibbonTabItem
    {
        #region CreateColumnBarMenus

        /// <summary>
        /// Returns 11 items for columns and 10 for bars, numbered from 1 upward with no gaps.
        /// Calling it with no argument builds the column list.
        /// </summary>
        private List<GalleryItem> CreateColumnBarMenu(bool isColumn = true)
        {
            List<GalleryItem> list = new List<GalleryItem>();
            string t = isColumn ? "Column" : "Bar";
            int i;
            i = 1;
            GalleryItem item;
            item = CreateGalleryItem(t, i);
            ScreenTip scrToolTip;
            // The cast throws InvalidCastException unless CreateGalleryItem has set a ScreenTip as
            // the item's ToolTip.
            scrToolTip = (ScreenTip)item.ToolTip;
            // Joining with "\n- " keeps firstRow as the opening line and starts each later part on
            // its own "- " line, so [firstRow, chartTitle] becomes "firstRow\n- chartTitle". The
            // legend text is a format string filled with a position string.
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, this.legendRight), horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);
            i = 2;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            // Only one axis is listed: horizontal for columns, vertical for bars.
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, this.legendTop), string.Format(dataLabels, this.dataLabelsOutsideEnd), isColumn ? horizontalAxis : verticalAxis]);
            list.Add(item);
            i = 3;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, this.legendBottom), horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);
            i = 4;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            scrToolTip.Text = string.Join("\n- ", [firstRow, string.Format(legend, this.legendBottom), string.Format(dataLabels, this.dataLabelsOutsideEnd), horizontalAxis, verticalAxis]);
            list.Add(item);
            i = 5;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            // Columns list the vertical axis title here, while bars list the horizontal axis in
            // its place, so the bar tooltip names both axes and no axis title.
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, dataTable, isColumn ? verticalAxisTitle : horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);
            i = 6;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, isColumn ? verticalAxisTitle : horizontalAxisTitle, string.Format(dataLabelsOnLastCategory, dataLabelsOutsideEnd), horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);
            i = 7;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            scrToolTip.Text = string.Join("\n- ", [firstRow, string.Format(legend, legendRight), horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines, minorGridlines, ]);
            list.Add(item);

            // Layout 8 exists only for columns. The three layouts after it are numbered 8 to 10
            // for bars and 9 to 11 for columns.
            if (isColumn)
            {
                i++;
                item = CreateGalleryItem(t, i);
                scrToolTip = (ScreenTip)item.ToolTip;
                scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis]);
                list.Add(item);
            }

            // Incrementing i, rather than assigning a fixed number, keeps the numbering
            // consecutive whichever branch ran above.
            i++;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, legendRight), horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);

            i++;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            // Here the last-series data labels use the inside-end position, unlike the outside-end
            // labels in layouts 2, 4 and 6.
            scrToolTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, legendRight), string.Format(dataLabelsOnLastSeries, dataLabelsInsideEnd), horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);

            i++;
            item = CreateGalleryItem(t, i);
            scrToolTip = (ScreenTip)item.ToolTip;
            scrToolTip.Text = string.Join("\n- ", [firstRow, string.Format(legend, legendRight), horizontalAxis, verticalAxis, majorGridlines]);
            list.Add(item);

            // A new list is built on every call.
            return list;
        }

        #endregion CreateColumnBarMenus
    }
}
