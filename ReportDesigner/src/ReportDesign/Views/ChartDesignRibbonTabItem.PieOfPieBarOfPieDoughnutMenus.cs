/*
 * Builds the gallery entries for three chart-style menus, Pie of Pie, Bar of Pie and Doughnut, as
 * lists of GalleryItem in display order. Each method asks CreateGalleryItem for an item by a fixed
 * control name and a 1-based index. It then overwrites the text of that item's ScreenTip with a
 * bulleted list joined from resource strings that this class shares across the menus. The three
 * menus share the same first six tooltip layouts. The pie-of-pie and bar-of-pie menus differ only
 * in the size phrase of items 7 and 8.
 */
using Fluent;
using ReportDesign.Properties;
using ReportDesign.Views;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace ReportDesign.Views;

/// <summary>
/// ChartDesignRibbonTabItem.xaml の相互作用ロジック
/// </summary>
internal partial class ChartDesignRibbonTabItem : RibbonTabItem
{
    /// <summary>
    /// Returns nine items numbered 1 to 9; the list order is the order in which callers receive
    /// them.
    /// </summary>
    private List<GalleryItem> CreatePieOfPieMenu()
    {
        // A fresh list is built on every call, so repeated calls create new GalleryItem instances
        // rather than reusing earlier ones.
        List<GalleryItem> galleryItems = [];

        // Passed with each index to CreateGalleryItem; the three menus differ here by name only.
        const string controlName = "PieOfPie";

        // The ToolTip is cast straight to ScreenTip, so CreateGalleryItem must supply a ScreenTip
        // tooltip or the cast throws InvalidCastException. The "\n- " separator leaves firstRow
        // unprefixed and starts each later part on its own line with "- ". For example, item 3
        // becomes firstRow + "\n- " + string.Format(legend, legendBottom).
        GalleryItem item1 = CreateGalleryItem(controlName, 1);

        ((ScreenTip)item1.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(valueAndPercentageDataLabel, bestFit));

        // Items are added right after their tooltip is set, so index n lands at list position n-1.
        galleryItems.Add(item1);

        // string.Format fills legend's placeholder with the position string and
        // percentageDataLabel's placeholder with bestFit, giving four lines in all.
        GalleryItem item2 = CreateGalleryItem(controlName, 2);

        ((ScreenTip)item2.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), string.Format(percentageDataLabel, bestFit));

        galleryItems.Add(item2);

        // This item has only the first line and the legend line, with no title or data label part.
        GalleryItem item3 = CreateGalleryItem(controlName, 3);

        ((ScreenTip)item3.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendBottom));

        galleryItems.Add(item3);

        GalleryItem item4 = CreateGalleryItem(controlName, 4);

        ((ScreenTip)item4.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(categoryAndValueDataLabel, bestFit));

        galleryItems.Add(item4);

        GalleryItem item5 = CreateGalleryItem(controlName, 5);

        ((ScreenTip)item5.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryDataLabel, bestFit));

        galleryItems.Add(item5);

        GalleryItem item6 = CreateGalleryItem(controlName, 6);

        ((ScreenTip)item6.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), string.Format(percentageDataLabel, bestFit));

        galleryItems.Add(item6);

        // Same parts as item 8 except for the final size phrase, lagerSizedPie instead of
        // equalSizedPie.
        GalleryItem item7 = CreateGalleryItem(controlName, 7);

        ((ScreenTip)item7.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryAndPercentageDataLabel, bestFit), lagerSizedPie);

        galleryItems.Add(item7);

        GalleryItem item8 = CreateGalleryItem(controlName, 8);

        ((ScreenTip)item8.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryAndPercentageDataLabel, bestFit), equalSizedPie);

        galleryItems.Add(item8);

        // Matches item 3 except that the legend is placed with legendRight.
        GalleryItem item9 = CreateGalleryItem(controlName, 9);

        ((ScreenTip)item9.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight));

        galleryItems.Add(item9);

        // Always holds exactly nine entries.
        return galleryItems;
    }

    /// <summary>
    /// Mirrors CreatePieOfPieMenu item for item. Only the control name and the last part of items 7
    /// and 8 differ.
    /// </summary>
    private List<GalleryItem> CreateBarOfPieMenu()
    {
        List<GalleryItem> galleryItems = [];

        // Selects the bar-of-pie entries from CreateGalleryItem for indexes 1 to 9.
        const string controlName = "BarOfPie";

        GalleryItem item1 = CreateGalleryItem(controlName, 1);

        ((ScreenTip)item1.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(valueAndPercentageDataLabel, bestFit));

        galleryItems.Add(item1);

        GalleryItem item2 = CreateGalleryItem(controlName, 2);

        ((ScreenTip)item2.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), string.Format(percentageDataLabel, bestFit));

        galleryItems.Add(item2);

        GalleryItem item3 = CreateGalleryItem(controlName, 3);

        ((ScreenTip)item3.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendBottom));

        galleryItems.Add(item3);

        GalleryItem item4 = CreateGalleryItem(controlName, 4);

        ((ScreenTip)item4.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(categoryAndValueDataLabel, bestFit));

        galleryItems.Add(item4);

        GalleryItem item5 = CreateGalleryItem(controlName, 5);

        ((ScreenTip)item5.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryDataLabel, bestFit));

        galleryItems.Add(item5);

        GalleryItem item6 = CreateGalleryItem(controlName, 6);

        ((ScreenTip)item6.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), string.Format(percentageDataLabel, bestFit));

        galleryItems.Add(item6);

        // Ends with largeSizedBar, where the pie-of-pie menu ends this item with its own size
        // string.
        GalleryItem item7 = CreateGalleryItem(controlName, 7);

        ((ScreenTip)item7.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryAndPercentageDataLabel, bestFit), largeSizedBar);

        galleryItems.Add(item7);

        GalleryItem item8 = CreateGalleryItem(controlName, 8);

        ((ScreenTip)item8.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryAndPercentageDataLabel, bestFit), equalSizedBar);

        galleryItems.Add(item8);

        // Same tooltip as item 9 of the pie-of-pie menu.
        GalleryItem item9 = CreateGalleryItem(controlName, 9);

        ((ScreenTip)item9.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight));

        galleryItems.Add(item9);

        return galleryItems;
    }

    /// <summary>
    /// Builds only seven items. Items 1 to 6 match the other two menus, and item 7 takes the
    /// right-legend layout that those menus give to item 9.
    /// </summary>
    private List<GalleryItem> CreateDoughnutMenu()
    {
        List<GalleryItem> galleryItems = [];

        // Indexes 1 to 7 are requested under this name.
        const string controlName = "Doughnut";

        GalleryItem item1 = CreateGalleryItem(controlName, 1);

        ((ScreenTip)item1.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(valueAndPercentageDataLabel, bestFit));

        galleryItems.Add(item1);

        GalleryItem item2 = CreateGalleryItem(controlName, 2);

        ((ScreenTip)item2.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), string.Format(percentageDataLabel, bestFit));

        galleryItems.Add(item2);

        GalleryItem item3 = CreateGalleryItem(controlName, 3);

        ((ScreenTip)item3.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendBottom));

        galleryItems.Add(item3);

        GalleryItem item4 = CreateGalleryItem(controlName, 4);

        ((ScreenTip)item4.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(categoryAndValueDataLabel, bestFit));

        galleryItems.Add(item4);

        GalleryItem item5 = CreateGalleryItem(controlName, 5);

        ((ScreenTip)item5.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryDataLabel, bestFit));

        galleryItems.Add(item5);

        GalleryItem item6 = CreateGalleryItem(controlName, 6);

        ((ScreenTip)item6.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), string.Format(percentageDataLabel, bestFit));

        galleryItems.Add(item6);

        // It has no size phrase, unlike items 7 and 8 of the other menus.
        GalleryItem item7 = CreateGalleryItem(controlName, 7);

        ((ScreenTip)item7.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight));

        galleryItems.Add(item7);

        // Always holds exactly seven entries.
        return galleryItems;
    }
}
