/*
 * Sets or clears the active worksheet's print area from a two-item parameter array sent with
 * DesignerCommands.SetPageArea. The change runs through the workbook set's command manager, and
 * then the designer is marked dirty.
 */
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;

namespace ReportDesign.Views;

/// <summary>
/// 页面 區域
/// </summary>
internal class SetPageAreaCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 設置頁面區域構造函數
    /// </summary>
    public SetPageAreaCommandBinding()
    {
        base.Command = DesignerCommands.SetPageArea;
    }

    /// <summary>
    /// 判斷當前是否可以執行設置頁面區域方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // Enabled whenever a main spread control exists; the sheet itself is not checked here.
        var spread = SpreadUtility.GetMainSpread();
        e.CanExecute = spread != null;
    }

    /// <summary>
    /// 設置頁面區域方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        base.OnExecuted(sender, e);
        // parameter[0] holds the action text and parameter[1] the range. Any text other than "Set"
        // clears the area by passing Reference.Empty, so on that path the range is still cast but
        // its value goes unused.
        object[] parameter = (object[])e.Parameter;
        string text = (string)parameter[0];
        Reference printin = (Reference)parameter[1];
        Worksheet worksheet = (Worksheet)SpreadWrapper.Workbook.ActiveSheet;
        PrintAreaCommand printAreaCommand = ((text == "Set") ? new PrintAreaCommand(worksheet, printin) : new PrintAreaCommand(worksheet, Reference.Empty));
        worksheet.WorkbookSet.CommandManager.Execute(printAreaCommand, worksheet.Workbook, true);
        SpreadUtility.SetDesignerDirty(SpreadWrapper);
    }
}
