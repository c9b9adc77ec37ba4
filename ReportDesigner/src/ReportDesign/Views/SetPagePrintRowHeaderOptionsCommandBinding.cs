using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views;

/// <summary>
/// 設置打印橫列列表頭
/// </summary>
internal class SetPagePrintRowHeaderOptionsCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 設置打印橫列列表頭构造函数
    /// </summary>
    public SetPagePrintRowHeaderOptionsCommandBinding()
    {
        base.Command = DesignerCommands.SetPagePrintRowHeaderOptions;
    }

    /// <summary>
    /// 事件源 傳入相關路由事件數據
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // This is enabled whenever a main spread exists, but execution does nothing, not even the
        // base handling.
        var spread = SpreadUtility.GetMainSpread();
        e.CanExecute = spread != null;
    }

    /// <summary>
    /// 設置打印橫列列表頭方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
    }
}
