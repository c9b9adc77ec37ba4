/*
 * Sets the active worksheet's print orientation from the combo box item passed as the parameter.
 * The item is matched by its Content text against the list from
 * PrintOrientationCombBoxItem.GetList(). The first entry in that list selects portrait and the
 * second selects landscape.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;

namespace ReportDesign.Views;

/// <summary>
/// 設置打印方向
/// </summary>
internal class SetPagePrintOrientationCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 設置打印方向构造函数
    /// </summary>
    public SetPagePrintOrientationCommandBinding()
    {
        base.Command = DesignerCommands.SetPagePrintOrientation;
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
    /// 設置打印方向方法執行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        base.OnExecuted(sender, e);
        if (e.Parameter is not PrintOrientationCombBoxItem printOrientationCombBoxItem)
        {
            return;
        }
        List<PrintOrientationCombBoxItem> list = PrintOrientationCombBoxItem.GetList();
        // Because the match depends on position, the list must have exactly two entries; any other
        // count leaves the orientation unchanged.
        if (list.Count != 2)
        {
            return;
        }
        IPageSetup pageSetup = ((Worksheet)SpreadWrapper.Workbook.ActiveSheet).PageSetup;
        // string.Compare here is case-sensitive and culture-aware. When the text matches neither
        // entry, nothing is set and the designer is not marked dirty.
        if (string.Compare(list[0].Content, printOrientationCombBoxItem.Content) == 0)
        {
            pageSetup.Orientation = PageOrientation.Portrait;
            SpreadUtility.SetDesignerDirty(SpreadWrapper);
        }
        else if (string.Compare(list[1].Content, printOrientationCombBoxItem.Content) == 0)
        {
            pageSetup.Orientation = PageOrientation.Landscape;
            SpreadUtility.SetDesignerDirty(SpreadWrapper);
        }
    }
}
