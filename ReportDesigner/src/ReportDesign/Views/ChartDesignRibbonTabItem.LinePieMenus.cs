/*
 * Builds the preset gallery entries for line and pie charts in the chart design ribbon tab. Each
 * method asks CreateGalleryItem for one item per layout index under a fixed chart name. It then
 * overwrites that item's ScreenTip text with a list of the chart elements the layout contains. The
 * methods share the class's description fields, such as firstRow, chartTitle and legend, and
 * return the items in index order.
 */
#nullable disable
using Fluent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using ToolTip = Fluent.ScreenTip;

namespace ReportDesign.Views;

/// <summary>
/// ChartDesignRibbonTabItem.xaml 的交互逻辑
/// </summary>
internal partial class ChartDesignRibbonTabItem : RibbonTabItem
{
    /// <summary>
    /// Returns twelve line-chart items, and list position i holds layout index i + 1. Each tooltip
    /// is joined with "\n- ", so firstRow stays as an unprefixed heading and every later element
    /// sits on its own bulleted line. For example, joining firstRow and line11 gives "firstRow\n-
    /// line11".
    /// </summary>
    private List<GalleryItem> CreateLineMenu()
    {
        var lines = new List<GalleryItem>();

        // One name is shared by all twelve items, so only the index tells the items apart when
        // they are passed to CreateGalleryItem.
        string name = "Line";
        int idx = 1;
        // The cast on the next line expects CreateGalleryItem to have set ToolTip to a ScreenTip.
        // Any other tooltip type throws InvalidCastException, and a null tooltip throws
        // NullReferenceException on the Text assignment.
        var item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines);
        lines.Add(item);

        idx = 2;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), string.Format(dataLabels, legendRight), horizontalAxis);
        // Only this second line item gets a uniform margin of 3 on every side; the other items
        // keep their existing margin.
        item.Margin= new Thickness(3);
        lines.Add(item);

        idx = 3;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendBottom), horizontalAxis, verticalAxis, majorGridlines);
        lines.Add(item);

        idx = 4;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendBottom), horizontalAxis, verticalAxis);
        lines.Add(item);

        idx = 5;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, dataTable, verticalAxisTitle, verticalAxis, majorGridlines);
        lines.Add(item);

        idx = 6;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, verticalAxisTitle, string.Format(dataLabelsOnLastCategory, legendRight), horizontalAxis, verticalAxis, majorGridlines);
        lines.Add(item);

        idx = 7;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight), horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines, dropLines);
        lines.Add(item);

        idx = 8;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendBottom), string.Format(dataLabels, dataLabelsCenter), horizontalAxis);
        lines.Add(item);

        idx = 9;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), string.Format(dataLabels, legendRight), horizontalAxis, verticalAxis, majorGridlines);
        lines.Add(item);

        idx = 10;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), horizontalAxisTitle, verticalAxisTitle, horizontalAxis, verticalAxis, majorGridlines, highLowLines);
        lines.Add(item);

        idx = 11;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, line11);
        lines.Add(item);

        idx = 12;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight), horizontalAxis, verticalAxis, majorGridlines);
        lines.Add(item);

        return lines;
    }


    /// <summary>
    /// Returns seven pie-chart items built the same way as the line items. Most data-label entries
    /// are formatted with bestFit as their position. Layouts 3 and 7 list only a legend position,
    /// at the bottom and at the right.
    /// </summary>
    private List<GalleryItem> CreatePieMenu()
    {
        var pies = new List<GalleryItem>();

        string name = "Pie";
        int idx = 1;
        var item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(valueAndPercentageDataLabel, bestFit));
        pies.Add(item);

        idx = 2;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), string.Format(percentageDataLabel, bestFit));
        pies.Add(item);

        idx = 3;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendBottom));
        pies.Add(item);

        idx = 4;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(categoryAndValueDataLabel, bestFit));
        pies.Add(item);

        idx = 5;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(categoryDataLabel, bestFit));
        pies.Add(item);

        idx = 6;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), string.Format(percentageDataLabel, bestFit));
        pies.Add(item);

        idx = 7;
        item = CreateGalleryItem(name, idx);

        ((ScreenTip)item.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight));
        pies.Add(item);

        return pies;
    }
}
