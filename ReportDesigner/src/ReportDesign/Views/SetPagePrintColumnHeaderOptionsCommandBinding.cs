using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views;

/// <summary>
/// 設置打印纵列表头选项
/// </summary>
internal class SetPagePrintColumnHeaderOptionsCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 設置打印纵列表头選項构造函數
    /// </summary>
    public SetPagePrintColumnHeaderOptionsCommandBinding()
    {
        base.Command = DesignerCommands.SetPagePrintColumnHeaderOptions;
    }

    /// <summary>
    /// 所有繼承自Command類的命令在執行前，都會首先執行OnCanExecute方法，
    /// 以確認指定的命令是否可以在當前的Command物件狀態下執行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // This is enabled whenever a main spread exists, but execution changes nothing on the
        // sheet.
        var spread = SpreadUtility.GetMainSpread();
        e.CanExecute = spread != null;
    }

    /// <summary>
    /// 設置打印列表頭方法設置
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        // Only the base handling runs, so the sheet is not changed and the design is not marked
        // dirty.
        base.OnExecuted(sender, e);
    }
}
