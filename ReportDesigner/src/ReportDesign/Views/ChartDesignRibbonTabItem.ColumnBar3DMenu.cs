#pragma warning disable CS1591

namespace ReportDesign.Views {
    using System.Collections.Generic;
    using Fluent;
    
    
    /// <summary>
    /// ChartDesignRibbonTabItem
    /// </summary>
    internal partial class ChartDesignRibbonTabItem : global::Fluent.RibbonTabItem, global::System.Windows.Markup.IComponentConnector {
        private System.Collections.Generic.List<Fluent.GalleryItem> CreateColumnBar3DMenu(bool isColumn = true)
        {
            List<Fluent.GalleryItem> galleryItemList = [];
            string graphType = (isColumn) ? "Column3D" : "Bar3D";
            int index = 1;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, legendRight)
                        , horizontalAxis, verticalAxis, majorGridlines]);
                galleryItemList.Add(galleryItem);
            }
            index = 2;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, legendTop),
                        string.Format(dataLabels, dataLabelsOutsideEnd), (isColumn) ? horizontalAxis : verticalAxis]);
                galleryItemList.Add(galleryItem);
            }
            index = 3;
            _ = new GalleryItem(true);
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, legendBottom), horizontalAxis
                        , verticalAxis, majorGridlines]);
                galleryItemList.Add(galleryItem);
            }
            index = 4;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, string.Format(legend, legendBottom)
                        , string.Format(dataLabels, dataLabelsOutsideEnd), horizontalAxis, verticalAxis]);
                galleryItemList.Add(galleryItem);
            }
            index = 5;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, dataTable
                        , (isColumn) ? verticalAxisTitle : horizontalAxis, verticalAxis, majorGridlines]);
                galleryItemList.Add(galleryItem);
            }
            index = 6;
            _ = new GalleryItem(true);
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, (isColumn) ? verticalAxisTitle : horizontalAxisTitle
                        , string.Format(dataLabelsOnLastCategory, dataLabelsOutsideEnd), horizontalAxis, verticalAxis, majorGridlines]);
                galleryItemList.Add(galleryItem);
            }
            index = 7;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, string.Format(legend, legendRight)
                        , horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines, minorGridlines]);
                galleryItemList.Add(galleryItem);
            }
            if (isColumn)
            {
                index++;
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis]);
                galleryItemList.Add(galleryItem);
            }
            index++;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, chartTitle, string.Format(legend, legendRight)
                        , horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines]);
                galleryItemList.Add(galleryItem);
            }
            index++;
            {
                var galleryItem = this.CreateGalleryItem(graphType, index);
                var screenTip = (galleryItem.ToolTip as ScreenTip)!;
                screenTip.Text = string.Join("\n- ", [firstRow, string.Format(legend, legendRight), horizontalAxis
                        , verticalAxis, majorGridlines]);
                galleryItemList.Add(galleryItem);
            }
			return galleryItemList;
        }

    }
}

#pragma warning restore CS1591
