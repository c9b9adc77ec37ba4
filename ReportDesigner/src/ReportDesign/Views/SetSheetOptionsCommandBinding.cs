/*
 * Toggles one of four sheet options named by the string parameter: gridline and heading display in
 * the view, and gridline and heading printing in the page setup. Each call flips the current
 * value, so sending the same parameter twice restores the original setting.
 */
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;

namespace ReportDesign.Views;

/// <summary>
/// setSheet页面打印选项视图
/// </summary>
internal class SetSheetOptionsCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// parameter判断设置sheet打印选项试图
    /// </summary>
    public SetSheetOptionsCommandBinding()
    {
        base.Command = DesignerCommands.SetSheetOptions;
    }

    /// <summary>
    /// 命令執行前執行财OnCanExecute确实是否可以在当前command中执行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        var spread = SpreadUtility.GetMainSpread();
        e.CanExecute = spread != null;
    }

    /// <summary>
    /// 設置Sheet打印選項
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        base.OnExecuted(sender, e);
        // The sheet is cast to Worksheet for its page setup before the switch runs, even for the
        // two view-only cases.
        IPageSetup pageSetup = ((Worksheet)SpreadWrapper.Workbook.ActiveSheet).PageSetup;
        IWorksheet worksheet = SpreadWrapper.Workbook.ActiveSheet;
        // Matching is exact and case-sensitive; any other string, or null, changes nothing.
        switch ((string?)e.Parameter)
        {
            case "ViewGridlines":
                worksheet.View.DisplayGridlines = !worksheet.View.DisplayGridlines;
                break;
            case "ViewHeadings":
                worksheet.View.DisplayHeadings = !worksheet.View.DisplayHeadings;
                break;
            case "PrintGridlines":
                pageSetup.PrintGridlines = !pageSetup.PrintGridlines;
                break;
            case "PrintHeadings":
                pageSetup.PrintHeadings = !pageSetup.PrintHeadings;
                break;
        }
        // The dirty flag is set after the switch, whatever the parameter was.
        SpreadUtility.SetDesignerDirty(SpreadWrapper);
    }
}
