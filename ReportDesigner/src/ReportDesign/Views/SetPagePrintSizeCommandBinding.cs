/*
 * Applies the paper size carried by a PaperSizeCombBoxItem parameter to the active worksheet's
 * page setup, then marks the designer dirty.
 */
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;

namespace ReportDesign.Views;

/// <summary>
/// setPage纸张打印打开设置视图
/// </summary>
internal class SetPagePrintSizeCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// setPage纸张打印大小设置视图构造函数
    /// </summary>
    public SetPagePrintSizeCommandBinding()
    {
        base.Command = DesignerCommands.SetPagePrintSize;
    }

    /// <summary>
    /// 所有繼承自Command類的命令在執行前，都會首先執行OnCanExecute方法，
    /// 以確認指定的命令是否可以在當前的Command物件狀態下執行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // Enabled whenever a main spread control exists; the chosen paper size is not checked
        // here.
        var spread = SpreadUtility.GetMainSpread();
        e.CanExecute = spread != null;
    }

    /// <summary>
    /// setPage纸张打印大小设置执行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        base.OnExecuted(sender, e);
        // Any other parameter type, including null, returns before the sheet is touched, so the
        // dirty flag stays unchanged.
        if (e.Parameter is not PaperSizeCombBoxItem paperSizeCombBoxItem)
        {
            return;
        }
        ((Worksheet)SpreadWrapper.Workbook.ActiveSheet).PageSetup.PaperSize = paperSizeCombBoxItem.PaperSize;
        // The flag is set only after the new size has been assigned.
        SpreadUtility.SetDesignerDirty(SpreadWrapper);
    }
}
