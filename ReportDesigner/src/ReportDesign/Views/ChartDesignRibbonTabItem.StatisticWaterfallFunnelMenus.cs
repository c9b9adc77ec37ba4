/*
 * Builds the gallery entries for five chart families (Histogram, Pareto, BoxWhisker, Waterfall and
 * Funnel), each returned as a list of GalleryItem objects in ascending style number. Each entry
 * comes from CreateGalleryItem, given the family's header string and a style number. Its tooltip
 * is then cast to ScreenTip and given text that starts with firstRow and names the chart elements
 * that style shows, one per line after a dash. Those element names are shared string members of
 * the class, and dataLabels and legend serve as format strings whose placeholder takes a position
 * value such as dataLabelsOutsideEnd or legendTop. The methods hold no state of their own, so they
 * can be called in any order and each call builds a new list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Fluent;

namespace ReportDesign.Views
{
    partial class ChartDesignRibbonTabItem : RibbonTabItem
    {
        /// <summary>
        /// Returns three histogram styles, numbered 1 to 3, kept in the order they are added, so
        /// style 1 is first in the gallery.
        /// </summary>
        List<GalleryItem> CreateHistogramMenu()
        {
            List<GalleryItem> galleryItems = new List<GalleryItem>();

            // The same header goes to CreateGalleryItem with every style number, so all entries in
            // this list share it.
            string header = "Histogram";

            // styleId is reassigned before each entry; when adding or reordering styles, keep each
            // number paired with the tooltip text written for it.
            int styleId = 1;
            GalleryItem item1 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item1.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {horizontalAxis}\n- {verticalAxis}\n- {majorGridlines}";
            galleryItems.Add(item1);

            styleId = 2;
            GalleryItem item2 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item2.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsOutsideEnd)}\n- {horizontalAxis}";
            galleryItems.Add(item2);

            styleId = 3;
            GalleryItem item3 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item3.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsInsideEnd)}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item3);

            return galleryItems;
        }

        /// <summary>
        /// Three Pareto styles; style 2 is the only one here that lists a horizontal axis title,
        /// and it places data labels at dataLabelsInsideBase.
        /// </summary>
        private List<GalleryItem> CreateParetoMenu()
        {
            List<GalleryItem> galleryItems = new List<GalleryItem>();
            
            string header = "Pareto";

            int styleId = 1;
            GalleryItem item1 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item1.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {horizontalAxis}\n- {verticalAxis}\n- {majorGridlines}";
            galleryItems.Add(item1);

            styleId = 2;
            GalleryItem item2 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item2.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsInsideBase)}\n- {horizontalAxisTitle}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item2);

            styleId = 3;
            GalleryItem item3 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item3.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsOutsideEnd)}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item3);

            return galleryItems;
        }

        /// <summary>
        /// Five BoxWhisker styles, built the same way, with one tooltip per style number from 1 to
        /// 5.
        /// </summary>
        private List<GalleryItem> CreateBoxWhiskerMenu()
        {
            List<GalleryItem> galleryItems = new List<GalleryItem>();
            
            string header = "BoxWhisker";

            int styleId = 1;
            GalleryItem item1 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item1.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {horizontalAxis}\n- {verticalAxis}\n- {majorGridlines}";
            galleryItems.Add(item1);

            styleId = 2;
            GalleryItem item2 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item2.ToolTip).Text = $"{firstRow}\n- {string.Format(dataLabels,legendRight)}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item2);

            styleId = 3;
            GalleryItem item3 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item3.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {horizontalAxis}\n- {majorGridlines}";
            galleryItems.Add(item3);

            styleId = 4;
            GalleryItem item4 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item4.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {horizontalAxisTitle}\n- {verticalAxisTitle}\n- {horizontalAxis}\n- {verticalAxis}\n- {majorAndMinorGridlines}";
            galleryItems.Add(item4);

            styleId = 5;
            GalleryItem item5 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item5.ToolTip).Text = $"{firstRow}\n- {string.Format(legend, legendRight)}\n- {horizontalAxis}\n- {verticalAxis}\n- {majorGridlines}";
            galleryItems.Add(item5);

            return galleryItems;
        }

        /// <summary>
        /// Five waterfall styles; styles 1, 2 and 4 mention connectorLines, and the legend sits at
        /// legendTop except in style 4, which uses legendBottom.
        /// </summary>
        private List<GalleryItem> CreateWaterfallMenu()
        {
            List<GalleryItem> galleryItems = new List<GalleryItem>();
            
            string header = "Waterfall";

            int styleId = 1;
            GalleryItem item1 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item1.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(legend, legendTop)}\n- {string.Format(dataLabels, dataLabelsOutsideEnd)}\n- {connectorLines}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item1);

            styleId = 2;
            GalleryItem item2 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item2.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(legend, legendTop)}\n- {horizontalAxisTitle}\n- {verticalAxisTitle}\n- {connectorLines}\n- {horizontalAxis}\n- {verticalAxis}\n- {majorGridlines}";
            galleryItems.Add(item2);

            styleId = 3;
            GalleryItem item3 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item3.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsOutsideEnd)}\n- {horizontalAxis}";
            galleryItems.Add(item3);

            styleId = 4;
            GalleryItem item4 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item4.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(legend, legendBottom)}\n- {connectorLines}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item4);

            styleId = 5;
            GalleryItem item5 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item5.ToolTip).Text = $"{firstRow}\n- {string.Format(legend, legendTop)}\n- {horizontalAxisTitle}\n- {verticalAxisTitle}\n- {string.Format(dataLabels, dataLabelsOutsideEnd)}\n- {horizontalAxis}\n- {verticalAxis}";
            galleryItems.Add(item5);

            return galleryItems;
        }

        /// <summary>
        /// Four funnel styles; only vertical axis elements appear, never a horizontal axis, and
        /// style 3 lists no axis at all.
        /// </summary>
        private List<GalleryItem> CreateFunnelMenu()
        {
            List<GalleryItem> galleryItems = new List<GalleryItem>();
            
            string header = "Funnel";

            int styleId = 1;
            GalleryItem item1 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item1.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsCenter)}\n- {verticalAxis}";
            galleryItems.Add(item1);

            styleId = 2;
            GalleryItem item2 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item2.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {verticalAxisTitle}\n- {verticalAxis}";
            galleryItems.Add(item2);

            styleId = 3;
            GalleryItem item3 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item3.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {string.Format(dataLabels, dataLabelsCenter)}";
            galleryItems.Add(item3);

            styleId = 4;
            GalleryItem item4 = CreateGalleryItem(header, styleId);
            ((ScreenTip)item4.ToolTip).Text = $"{firstRow}\n- {chartTitle}\n- {verticalAxisTitle}";
            galleryItems.Add(item4);

            // The caller receives a new list on every call; nothing here keeps a reference to it.
            return galleryItems;
        }
    }
}
