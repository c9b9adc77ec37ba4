/*
 * Builds the chart-style gallery for the ribbon's chart design tab and works out which chart type
 * that gallery should follow. CreateChartStyleGalleryItems reads the workbook's active chart and
 * switches on its chart type. With isCreate true it returns a list of GalleryItem objects, each
 * built from a fixed array of style indices. With isCreate false it returns only the chart type,
 * which GroupChartStyle casts back. GetChartType reduces a combo chart to one series type when it
 * can, using the hit-test result of the chart object. CreateGalleryItem builds a single item from
 * a group name and an index instead of a spreadsheet preview.
 */
using Fluent;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Wpf.SpreadSheet;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ReportDesign.Common;

namespace ReportDesign.Views
{
    partial class ChartDesignRibbonTabItem
    {
        /// <summary>
        /// Adds one gallery item per entry of styleIndexs, in array order, and returns the same
        /// list it was given so callers can return it directly. Order matters because each item's
        /// tooltip number comes from the list's size at the moment it is added.
        /// </summary>
        List<GalleryItem> AddChartStyleGalleryItem(List<GalleryItem> items, int[] styleIndexs)
        {
            foreach (var index in styleIndexs)
            {
                AddChartStyleGalleryItem(items, index);
            }
            return items;
        }

        /// <summary>
        /// Builds a single gallery item for one style index and appends it to items. The item's
        /// CommandParameter and Tag both hold the raw index, so a handler can read the selected
        /// style from either one.
        /// </summary>
        void AddChartStyleGalleryItem(List<GalleryItem> items, int styleIndex)
        {
            var group = new GalleryItem(true);
            var tip = new ScreenTip();
            group.ToolTip = tip;
            tip.Width = 72;
            tip.Height = 36;
            string rsTip = ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_QuickStyles.Style", false);
            // The tooltip number is the 1-based position the item is about to take. It is read
            // before the Add below, so with two items already present the title is formatted with
            // 3, whatever styleIndex is.
            tip.Title = string.Format(rsTip, items.Count + 1);
            group.CommandParameter = styleIndex;
            group.Tag = styleIndex;
            // The content is a preview built for this style index by
            // CreateChartStyleSpreadPreview, so each gallery entry shows its own rendered style
            // rather than a static image.
            group.Content = CreateChartStyleSpreadPreview(styleIndex);
            group.Margin = new Thickness(1, 2, 1, 2);
            items.Add(group);
        }

        /// <summary>
        /// Asks CreateChartStyleGalleryItems for the chart type only. The cast holds because every
        /// branch taken with isCreate false returns the ChartType, boxed as object.
        /// </summary>
        internal ChartType GroupChartStyle()
        {
            return (ChartType)CreateChartStyleGalleryItems(false);
        }

        /// <summary>
        /// Resolves the chart type the ribbon should treat as current. A non-combo chart, or a
        /// combo chart with no series, returns chart.ChartType directly. A combo chart whose series
        /// all share one type returns that shared type. Otherwise the selected element of the chart
        /// is used to pick a type.
        /// </summary>
        internal static ChartType GetChartType(IChart chart)
        {
            if (chart.ChartType == ChartType.Combo && chart.Series.Count > 0)
            {
                var charttype = chart.Series[0].ChartType;
                // Scans from the second series and compares each with the first. At the first
                // mismatch it settles on Combo and stops scanning. For example, series types Line,
                // Line, Line return Line, while Line, ColumnClustered return Combo.
                for (int i = 1, count = chart.Series.Count; i < count; i++)
                {
                    if (chart.Series[i].ChartType != charttype)
                    {
                        charttype = ChartType.Combo;
                        break;
                    }
                }
                if (charttype != ChartType.Combo)
                {
                    return charttype;
                }
                // For a true mixed combo, a ChartObject is needed for hit testing. It is taken
                // from chart itself when that cast works, and otherwise from chart.Shapes.
                var o = chart as ChartObject;
                if (o == null)
                {
                    o = (ChartObject)chart.Shapes;
                }

                // When FromElement returns null, the method falls through and returns
                // chart.ChartType, which is Combo at this point.
                var chartElement = ChartHitTestResult.FromElement(o);
                if (chartElement != null)
                {
                    // When the axes are selected, the first series' type is returned, so the
                    // choice does not depend on which series the axes belong to.
                    if (chartElement.Type == ChartHitTestType.Axes)
                    {
                        return chart.Series[0].ChartType;
                    }
                    var retcharttype = chartElement.GetSelectedChartType();
                    // A selected part whose type has no axes (pie, doughnut, treemap or sunburst)
                    // is reported as Combo rather than as that part's own type.
                    if (IsChartNotExistAxis(retcharttype))
                    {
                        return ChartType.Combo;
                    }
                    return retcharttype;
                }

            }
            return chart.ChartType;
        }

        /// <summary>
        /// True for the nine chart types listed here, all pie, doughnut, treemap and sunburst
        /// variants, and false for every other type, including Combo.
        /// </summary>
        static bool IsChartNotExistAxis(ChartType chartType)
        {
            return chartType == ChartType.Treemap ||
                chartType == ChartType.Sunburst ||
                chartType == ChartType.Pie ||
                chartType == ChartType.Pie3D ||
                chartType == ChartType.Pie3DExploded ||
                chartType == ChartType.PieExploded ||
                chartType == ChartType.PieOfPie ||
                chartType == ChartType.Doughnut ||
                chartType == ChartType.DoughnutExploded;
        }

        /// <summary>
        /// Returns object because it serves two callers. With isCreate true it returns the filled
        /// gallery list. With isCreate false it returns the active chart's ChartType, from every
        /// case including the default.
        /// </summary>
        object CreateChartStyleGalleryItems(bool isCreate = true)
        {
            // items stays null when isCreate is false. This works only because each case returns
            // the chart type before items is used.
            var items = default(List<GalleryItem>);
            if (isCreate)
            {
                items = new List<GalleryItem>();
            }
            // Needs an active chart: Series and ChartType are read from it with no null check.
            IChart chart = Spread.Workbook.ActiveChart;
            // Many types take a shorter index array when the chart has more than one series. For
            // example, ColumnClustered gives 16 items for one series and 14 for two or more,
            // dropping 204 and 214.
            bool hasMultiSeries = chart.Series.Count > 1;
            // The switch uses the raw ChartType, not GetChartType. A mixed combo chart therefore
            // always lands in the Combo case.
            var charttype = chart.ChartType;
            switch (charttype)
            {
                case ChartType.Area3D:
                case ChartType.Area3DStacked:
                case ChartType.Area3DStacked100:
                    if (!isCreate) return charttype;
                    // A single series adds 316 to the array, giving 10 items, while two or more
                    // series give 9.
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 276, 312, 313, 314, 280, 281, 282, 315, 316, 350 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 276, 312, 313, 314, 280, 281, 282, 315, 350 });
                    }
                case ChartType.Bar3DClustered:
                case ChartType.ConeBarClustered:
                case ChartType.CylinderBarClustered:
                case ChartType.PyramidBarClustered:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 286, 287, 288, 289, 290, 291, 292, 349, 294, 295, 296, 347 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 286, 287, 288, 289, 290, 291, 292, 349, 294, 296, 347 });
                    }
                case ChartType.Bar3DStacked:
                case ChartType.Bar3DStacked100:
                case ChartType.ConeBarStacked:
                case ChartType.ConeBarStacked100:
                case ChartType.PyramidBarStacked:
                case ChartType.PyramidBarStacked100:
                    if (!isCreate) return charttype;
                    // Stacked 3D bar, cone bar and pyramid bar types share one array whatever the
                    // series count, the same array the stacked 3D column group uses further down.
                    return AddChartStyleGalleryItem(items, new int[] { 286, 299, 310, 289, 290, 294, 296, 347 });
                case ChartType.Column3D:
                case ChartType.ConeCol:
                case ChartType.ConeColClustered:
                case ChartType.CylinderCol:
                case ChartType.CylinderColClustered:
                case ChartType.PyramidCol:
                case ChartType.PyramidColClustered:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 286, 287, 288, 289, 290, 291, 292, 293, 294, 295, 296, 347 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 286, 287, 288, 289, 290, 291, 292, 293, 294, 296, 347 });
                    }
                case ChartType.Column3DClustered:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 286, 287, 288, 289, 290, 291, 292, 293, 294, 295, 296, 347 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 286, 287, 288, 289, 290, 291, 292, 293, 294, 296, 347 });
                    }
                case ChartType.Column3DStacked:
                case ChartType.Column3DStacked100:
                case ChartType.ConeColStacked:
                case ChartType.ConeColStacked100:
                case ChartType.CylinderBarStacked:
                case ChartType.CylinderBarStacked100:
                case ChartType.CylinderColStacked:
                case ChartType.CylinderColStacked100:
                case ChartType.PyramidColStacked:
                case ChartType.PyramidColStacked100:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 286, 299, 310, 289, 290, 294, 296, 347 });
                case ChartType.Line3D:
                    if (!isCreate) return charttype;
                    // Line3D and the surface types further down use the same four indices.
                    return AddChartStyleGalleryItem(items, new int[] { 307, 311, 308, 309 });
                case ChartType.Pie3D:
                case ChartType.Pie3DExploded:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 262, 263, 264, 265, 266, 267, 268, 259, 261, 345 });
                case ChartType.Area:
                case ChartType.AreaStacked:
                case ChartType.AreaStacked100:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 276, 277, 278, 279, 280, 281, 282, 283, 284, 285, 346 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 276, 277, 278, 279, 280, 281, 282, 283, 284, 346 });
                    }
                case ChartType.BarClustered:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 216, 217, 218, 219, 220, 221, 222, 223, 224, 225, 339, 226, 341 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 216, 217, 218, 219, 220, 221, 222, 223, 224, 225, 339, 341 });
                    }
                case ChartType.BarOfPie:
                case ChartType.PieOfPie:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 333, 252, 334, 335, 336, 337, 338, 258, 259, 260, 261, 344 });
                case ChartType.BarStacked:
                case ChartType.BarStacked100:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 297, 298, 299, 300, 301, 302, 303, 304, 305, 306, 348 });
                case ChartType.Bubble:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 269, 270, 271, 272, 246, 242, 273, 248, 274, 275, 343 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 269, 270, 271, 272, 246, 242, 273, 248, 274, 343 });
                    }
                case ChartType.Bubble3DEffect:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 269, 270, 272, 246, 242, 273, 248, 275, 343 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 269, 270, 272, 246, 242, 273, 248, 343 });
                    }
                case ChartType.ColumnClustered:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 201, 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 212, 213, 214, 215, 340 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 201, 202, 203, 205, 206, 207, 208, 209, 210, 211, 212, 213, 215, 340 });
                    }
                case ChartType.ColumnStacked:
                case ChartType.ColumnStacked100:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 297, 298, 299, 300, 301, 302, 303, 304, 305, 306, 348 });
                case ChartType.Doughnut:
                case ChartType.DoughnutExploded:
                    if (!isCreate) return charttype;
                    // The condition here is the reverse of the other cases: the multi-series
                    // branch comes first and leaves out 260, giving 9 items against 10 for a
                    // single series.
                    if (hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 251, 252, 253, 254, 255, 256, 257, 258, 261 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 251, 252, 253, 254, 255, 256, 257, 258, 260, 261 });
                    }
                case ChartType.Line:
                case ChartType.LineMarkers:
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                case ChartType.LineStacked:
                case ChartType.LineStacked100:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        // One series gives 15 items. Two or more drop 229 and 238, giving 13.
                        return AddChartStyleGalleryItem(items, new int[] { 227, 228, 229, 230, 231, 232, 233, 234, 235, 236, 237, 238, 239, 332, 342 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 227, 228, 230, 231, 232, 233, 234, 235, 236, 237, 239, 332, 342 });
                    }

                case ChartType.Pie:
                case ChartType.PieExploded:

                    if (!isCreate) return charttype;
                    // Pie and PieExploded have no series-count branch. The shared array has 12
                    // entries.
                    return AddChartStyleGalleryItem(items, new int[] { 251, 252, 253, 254, 255, 256, 257, 258, 259, 260, 261, 344 });

                case ChartType.Radar:
                case ChartType.RadarFilled:
                case ChartType.RadarMarkers:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 317, 318, 206, 319, 320, 207, 321, 351 });
                case ChartType.StockHLC:
                case ChartType.StockOHLC:
                case ChartType.StockVHLC:
                case ChartType.StockVOHLC:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 322, 323, 324, 325, 326, 327, 328, 329, 330, 331, 352 });
                case ChartType.Surface:
                case ChartType.SurfaceTopView:
                case ChartType.SurfaceTopViewWireframe:
                case ChartType.SurfaceWireframe:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 307, 311, 308, 309 });
                case ChartType.XYScatter:
                case ChartType.XYScatterLines:
                case ChartType.XYScatterLinesNoMarkers:
                case ChartType.XYScatterSmooth:
                case ChartType.XYScatterSmoothNoMarkers:
                    if (!isCreate) return charttype;
                    if (!hasMultiSeries)
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 240, 241, 242, 243, 244, 245, 246, 247, 248, 249, 250, 343 });
                    }
                    else
                    {
                        return AddChartStyleGalleryItem(items, new int[] { 240, 241, 242, 243, 244, 245, 246, 248, 249, 250, 343 });
                    }
                case ChartType.BoxWhisker:
                    if (!isCreate) return charttype;
                    // BoxWhisker and the other chart types below draw their indices from a
                    // separate numeric range and have no series-count branch.
                    return AddChartStyleGalleryItem(items, new int[] { 406, 407, 408, 409, 373, 374 });
                case ChartType.Funnel:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 419, 423, 424, 425, 426, 427, 428, 429, 430 });
                case ChartType.Histogram:
                case ChartType.Pareto:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 366, 367, 368, 369, 370, 371 });
                case ChartType.Sunburst:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 381, 382, 383, 384, 385, 386, 387, 388 });
                case ChartType.Treemap:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 410, 411, 412, 413, 414, 415, 416, 417, 418 });
                case ChartType.Waterfall:
                    if (!isCreate) return charttype;
                    return AddChartStyleGalleryItem(items, new int[] { 395, 396, 397, 398, 399, 400, 372, 389 });
                case ChartType.Combo:
                    if (!isCreate) return charttype;
                    // Combo charts get a fixed mix of indices, several of which also appear in the
                    // stock and clustered bar arrays.
                    return AddChartStyleGalleryItem(items, new int[] { 322, 323, 325, 326, 221, 328, 225, 352 });
                // Chart types not listed return the list unchanged. With isCreate true that is an
                // empty gallery; with isCreate false the chart type itself is returned.
                default:
                    if (!isCreate) return charttype;
                    return items;
            }
        }


        /// <summary>
        /// Builds one gallery item from a group name and index without adding it to any list. The
        /// caller owns the returned item. Unlike the style items, its tooltip has no fixed size and
        /// only CommandParameter holds the index.
        /// </summary>
        private GalleryItem CreateGalleryItem(string groupName, int index)
        {
            var group = new GalleryItem(true);
            var tip = new ScreenTip();
            group.ToolTip = tip;
            // The image key joins the name and index with no separator, so a group name of "A" and
            // index 12 give the key "A12".
            string title = $"{groupName}{index}";
            // The tooltip title is formatted with the index itself, not with a position in a list.
            tip.Title = string.Format(rsTooltipTitle, index);
            group.CommandParameter = index;
            // The content comes from GetImageItem, keyed by the group and the combined title,
            // instead of a spreadsheet preview.
            group.Content = GetImageItem(groupName, title);
            group.Margin = new Thickness(3);
            return group;
        }
    }
}
