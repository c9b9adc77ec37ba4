#pragma warning disable CS1591

namespace ReportDesign.Views {
    internal partial class ChartDesignRibbonTabItem : Fluent.RibbonTabItem, System.Windows.Markup.IComponentConnector {
        private System.Collections.Generic.List<Fluent.GalleryItem> CreateColumnBarStackedMenu(bool isColumn = true) {
            System.Collections.Generic.List<Fluent.GalleryItem> array = new System.Collections.Generic.List<Fluent.GalleryItem>();
            string type = isColumn ? "ColumnStacked" : "BarStacked";
            int num = 1;
            var item = this.CreateGalleryItem(type, num);
            var screenTip = (Fluent.ScreenTip)item.ToolTip;
            string separator = "\n- ";
            var values = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip.Text = string.Join(separator, values);
            array.Add(item);
            num = 2;
            var item2 = this.CreateGalleryItem(type, num);
            var screenTip2 = (Fluent.ScreenTip)item2.ToolTip;
            string separator2 = "\n- ";
            var values2 = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendTop),
                System.String.Format(this.dataLabels, this.dataLabelsCenter),
                isColumn ? this.horizontalAxis : this.verticalAxis
            };
            screenTip2.Text = string.Join(separator2, values2);
            array.Add(item2);
            num = 3;
            var item3 = this.CreateGalleryItem(type, num);
            var screenTip3 = (Fluent.ScreenTip)item3.ToolTip;
            string separator3 = "\n- ";
            var values3 = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendBottom),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip3.Text = string.Join(separator3, values3);
            array.Add(item3);
            num = 4;
            var item4 = this.CreateGalleryItem(type, num);
            var screenTip4 = (Fluent.ScreenTip)item4.ToolTip;
            string separator4 = "\n- ";
            var values4 = new string[] {
                this.firstRow,
                System.String.Format(this.legend, this.legendBottom),
                System.String.Format(this.dataLabels, this.dataLabelsCenter),
                this.horizontalAxis,
                this.verticalAxis
            };
            screenTip4.Text = string.Join(separator4, values4);
            array.Add(item4);
            num = 5;
            var item5 = this.CreateGalleryItem(type, num);
            var screenTip5 = (Fluent.ScreenTip)item5.ToolTip;
            string separator5 = "\n- ";
            var values5 = new string[] {
                this.firstRow,
                this.chartTitle,
                this.dataTable,
                isColumn ? this.verticalAxisTitle : this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip5.Text = string.Join(separator5, values5);
            array.Add(item5);
            num = 6;
            var item6 = this.CreateGalleryItem(type, num);
            var screenTip6 = (Fluent.ScreenTip)item6.ToolTip;
            string separator6 = "\n- ";
            var values6 = new string[] {
                this.firstRow,
                this.chartTitle,
                this.horizontalAxisTitle,
                this.verticalAxisTitle,
                System.String.Format(this.dataLabelsOnLastCategory, this.dataLabelsCenter),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines
            };
            screenTip6.Text = string.Join(separator6, values6);
            array.Add(item6);
            num = 7;
            var item7 = this.CreateGalleryItem(type, num);
            var screenTip7 = (Fluent.ScreenTip)item7.ToolTip;
            string separator7 = "\n- ";
            var values7 = new string[] {
                this.firstRow,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxisTitle,
                this.verticalAxisTitle,
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
                this.minorGridlines
            };
            screenTip7.Text = string.Join(separator7, values7);
            array.Add(item7);
            num = 8;
            var item8 = this.CreateGalleryItem(type, num);
            var screenTip8 = (Fluent.ScreenTip)item8.ToolTip;
            string separator8 = "\n- ";
            var values8 = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxisTitle,
                this.verticalAxisTitle,
                this.seriesLines,
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines
            };
            screenTip8.Text = string.Join(separator8, values8);
            array.Add(item8);
            num = 9;
            var item9 = this.CreateGalleryItem(type, num);
            var screenTip9 = (Fluent.ScreenTip)item9.ToolTip;
            string separator9 = "\n- ";
            var values9 = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendRight),
                System.String.Format(this.dataLabelsOnLastSeries, this.dataLabelsInsideEnd),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip9.Text = string.Join(separator9, values9);
            array.Add(item9);
            num = 10;
            int index = num;
            Fluent.GalleryItem galleryItem = this.CreateGalleryItem(type, index);
            Fluent.ScreenTip screenTip10 = (Fluent.ScreenTip)galleryItem.ToolTip;
            string separator10 = "\n- ";
            string[] values10 = new string[] {
                this.firstRow,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip10.Text = string.Join(separator10, values10);
            array.Add(galleryItem);
            return array;
        }
        private System.Collections.Generic.List<Fluent.GalleryItem> CreateColumnBar3DStackedMenu(bool isColumn = true) {
            System.Collections.Generic.List<Fluent.GalleryItem> array = new System.Collections.Generic.List<Fluent.GalleryItem>();
            string type = isColumn ? "Column3DStacked" : "Bar3DStacked";
            int num = 1;
            var item = this.CreateGalleryItem(type, num);
            var screenTip = (Fluent.ScreenTip)item.ToolTip;
            string separator = "\n- ";
            var values = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip.Text = string.Join(separator, values);
            array.Add(item);
            num = 2;
            var item2 = this.CreateGalleryItem(type, num);
            var screenTip2 = (Fluent.ScreenTip)item2.ToolTip;
            string separator2 = "\n- ";
            var values2 = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendTop),
                System.String.Format(this.dataLabels, this.dataLabelsCenter),
                isColumn ? this.horizontalAxis : this.verticalAxis
            };
            screenTip2.Text = string.Join(separator2, values2);
            array.Add(item2);
            num = 3;
            var item3 = this.CreateGalleryItem(type, num);
            var screenTip3 = (Fluent.ScreenTip)item3.ToolTip;
            string separator3 = "\n- ";
            var values3 = new string[] {
                this.firstRow,
                this.chartTitle,
                System.String.Format(this.legend, this.legendBottom),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip3.Text = string.Join(separator3, values3);
            array.Add(item3);
            num = 4;
            var item4 = this.CreateGalleryItem(type, num);
            var screenTip4 = (Fluent.ScreenTip)item4.ToolTip;
            string separator4 = "\n- ";
            var values4 = new string[] {
                this.firstRow,
                System.String.Format(this.legend, this.legendBottom),
                System.String.Format(this.dataLabels, this.dataLabelsCenter),
                this.horizontalAxis,
                this.verticalAxis
            };
            screenTip4.Text = string.Join(separator4, values4);
            array.Add(item4);
            num = 5;
            var item5 = this.CreateGalleryItem(type, num);
            var screenTip5 = (Fluent.ScreenTip)item5.ToolTip;
            string separator5 = "\n- ";
            var values5 = new string[] {
                this.firstRow,
                this.chartTitle,
                this.dataTable,
                isColumn ? this.verticalAxisTitle : this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip5.Text = string.Join(separator5, values5);
            array.Add(item5);
            num = 6;
            var item6 = this.CreateGalleryItem(type, num);
            var screenTip6 = (Fluent.ScreenTip)item6.ToolTip;
            string separator6 = "\n- ";
            var values6 = new string[] {
                this.firstRow,
                this.chartTitle,
                this.horizontalAxisTitle,
                this.verticalAxisTitle,
                System.String.Format(this.dataLabelsOnLastCategory, this.dataLabelsCenter),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines
            };
            screenTip6.Text = string.Join(separator6, values6);
            array.Add(item6);
            num = 7;
            var item7 = this.CreateGalleryItem(type, num);
            var screenTip7 = (Fluent.ScreenTip)item7.ToolTip;
            string separator7 = "\n- ";
            var values7 = new string[] {
                this.firstRow,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxisTitle,
                this.verticalAxisTitle,
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
                this.minorGridlines
            };
            screenTip7.Text = string.Join(separator7, values7);
            array.Add(item7);
            num = 8;
            var item8 = this.CreateGalleryItem(type, num);
            var screenTip8 = (Fluent.ScreenTip)item8.ToolTip;
            string separator8 = "\n- ";
            var values8 = new string[] {
                this.firstRow,
                System.String.Format(this.legend, this.legendRight),
                this.horizontalAxis,
                this.verticalAxis,
                this.majorGridlines,
            };
            screenTip8.Text = string.Join(separator8, values8);
            array.Add(item8);
            return array;
        }
    }
}

#pragma warning restore CS1591
