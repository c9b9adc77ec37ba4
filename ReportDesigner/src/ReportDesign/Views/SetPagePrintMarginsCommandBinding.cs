/*
 * Applies a margin preset chosen from a combo box to the active worksheet's page setup and records
 * those values as the last custom margins. The item values are in pixels and are converted to
 * inches for the page setup.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Spreadsheet;

namespace ReportDesign.Views;

/// <summary>
/// 設置頁面打印邊距
/// </summary>
internal class SetPagePrintMarginsCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 設置頁面打印邊距構造函數
    /// </summary>
    public SetPagePrintMarginsCommandBinding()
    {
        base.Command = DesignerCommands.SetPagePrintMargins;
    }

    /// <summary>
    /// 所有繼承自Command類的命令在執行前，都會首先執行OnCanExecute方法，
    /// 以確認指定的命令是否可以在當前的Command物件狀態下執行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        var spread = SpreadUtility.GetMainSpread();
        e.CanExecute = spread != null;
    }

    /// <summary>
    /// 設置頁面打印邊距方法執行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        base.OnExecuted(sender, e);
        // Nothing happens unless the parameter is a PrintMarginsCombBoxItem and the active sheet
        // is a Worksheet. On either early return, the dirty flag and the stored margins stay
        // untouched.
        if (e.Parameter is not PrintMarginsCombBoxItem printMarginsCombBoxItem)
        {
            return;
        }
        if (SpreadWrapper.Workbook.ActiveSheet is not Worksheet worksheet)
        {
            return;
        }
        // Each inch value is rounded to two decimals with Math.Round's default round-half-to-even
        // rule. For example, 0.748 becomes 0.75 and 0.125 becomes 0.12.
        worksheet.PageSetup.LeftMargin = Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Left), 2);
        worksheet.PageSetup.RightMargin = Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Right), 2);
        worksheet.PageSetup.TopMargin = Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Top), 2);
        worksheet.PageSetup.BottomMargin = Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Bottom), 2);
        worksheet.PageSetup.HeaderMargin = Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.HeaderMargin), 2);
        worksheet.PageSetup.FooterMargin = Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.FooterMargin), 2);
        SpreadUtility.SetDesignerDirty(SpreadWrapper);
        // The stored copy keeps the item's original pixel values rather than the rounded inches.
        // They are placed in a new Thickness before being passed on.
        Thickness margin = new Thickness(printMarginsCombBoxItem.Margin.Left, printMarginsCombBoxItem.Margin.Top, printMarginsCombBoxItem.Margin.Right, printMarginsCombBoxItem.Margin.Bottom);
        PrintMarginsCombBoxItem.UpdateLastCustomMargins(margin, printMarginsCombBoxItem.HeaderMargin, printMarginsCombBoxItem.FooterMargin);
    }
}
