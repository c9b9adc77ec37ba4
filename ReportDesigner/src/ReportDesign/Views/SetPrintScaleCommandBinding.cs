/*
 * Reads and sets the active worksheet's print zoom. OnCanExecute also serves as a query: a caller
 * that passes a List<double> gets the current zoom appended to it. OnExecuted takes an int
 * percentage, clamps it to the range 10–400 and stores it.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;

namespace ReportDesign.Views;

/// <summary>
/// 设置打印缩放
/// </summary>
internal class SetPrintScaleCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 設置打印缩放构造函数
    /// </summary>
    public SetPrintScaleCommandBinding()
    {
        base.Command = DesignerCommands.SetPrintScale;
    }

    /// <summary>
    /// Command命令（所有繼承自Command類的命令）在執行前，都會首先執行OnCanExecute方法，以確認指定的命令是否可以在當前的Command物件狀態下執行。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // The base result for CanExecute is kept, and this override only appends data. Nothing is
        // added when the parameter is not a List<double>, when the active sheet is not a
        // Worksheet, or when the sheet has no page setup.
        base.OnCanExecute(sender, e);
        if (e.Parameter is not List<double> printScaleItems)
        {
            return;
        }
        if (SpreadWrapper.Workbook.ActiveSheet is not Worksheet worksheet || worksheet.PageSetup == null)
        {
            return;
        }
        printScaleItems.Add(worksheet.PageSetup.Zoom);
    }

    /// <summary>
    /// 执行打印缩放设置
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="e">传入相关路由事件参数</param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        if (e.Parameter == null)
        {
            return;
        }
        int cnt = (int)e.Parameter;
        // Out-of-range values are clamped. For example, 5 becomes 10, 500 becomes 400, and 150 is
        // kept as is.
        if (cnt >= 10 && cnt <= 400)
        {
            ((Worksheet)SpreadWrapper.Workbook.ActiveSheet).PageSetup.Zoom = cnt;
        }
        else if (cnt < 10)
        {
            ((Worksheet)SpreadWrapper.Workbook.ActiveSheet).PageSetup.Zoom = 10;
        }
        else
        {
            ((Worksheet)SpreadWrapper.Workbook.ActiveSheet).PageSetup.Zoom = 400;
        }
        SpreadUtility.SetDesignerDirty(SpreadWrapper);
    }
}
