/*
 * Inserts, removes or clears page breaks on the active worksheet, keyed by a string parameter.
 * "Insert" and "Remove" act at the active cell and choose row breaks, column breaks or both from
 * the shape of the selection. Any other value sends commands covering every row and column. Each
 * change runs as a command through the workbook set's command manager, and then the designer is
 * marked dirty.
 */
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views;

/// <summary>
/// 分页符 DesignerCommands.SetPageBreak
/// </summary>
internal class SetPageBreakCommandBinding : SpreadCommandBinding
{
    /// <summary>
    /// 接收并处理命令的 构造函数
    /// </summary>
    public SetPageBreakCommandBinding()
    {
        base.Command = DesignerCommands.SetPageBreak;
    }

    /// <summary>
    /// sender 事件源 e 相关联的路由事件数据 用来确认指定的命令是否可以在当前的Command对象状态下执行
    /// </summary>
    /// <param name="sender">sender 事件源</param>
    /// <param name="e">e 相应的路由事件数据</param>
    protected override void OnCanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // For "Reset" the command is enabled only when the active sheet is a Worksheet that
        // already holds at least one row or column break, so with no breaks there is nothing to
        // clear.
        if ((string)e.Parameter! == "Reset")
        {
            if (SpreadWrapper.Workbook.ActiveSheet is not Worksheet worksheet2)
            {
                e.CanExecute = false;
                return;
            }
            LayoutManager layoutManager = worksheet2.LayoutManager;
            e.CanExecute = layoutManager.ColumnBreaks.Count > 0 || layoutManager.RowBreaks.Count > 0;
        }
        else
        {
            BelnoRex? spread = SpreadUtility.GetMainSpread();
            IWorksheet? worksheet = spread?.Workbook.ActiveSheet;
            // Other parameters need an active cell away from the sheet's first cell. For example,
            // row 0 column 3 or row 2 column 0 qualifies, but row 0 column 0 does not.
            e.CanExecute = worksheet?.ActiveCell != null && (worksheet.ActiveCell.Row > 0 || worksheet.ActiveCell.Column > 0);
        }
    }

    /// <summary>
    /// 判断分页符要  插入、移除或移除所有
    /// </summary>
    /// <param name="sender">sender 事件源</param>
    /// <param name="e">e 相关事件的路由数据</param>
    protected override void OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        base.OnExecuted(sender, e);
        IWorksheet worksheet = SpreadWrapper.Workbook.ActiveSheet;
        Worksheet worksheet2 = (Worksheet)worksheet;
        string pagebreak = (string)e.Parameter!;
        // Any parameter other than "Insert", including "Reset", yields PageBreak.Remove.
        PageBreak breaktype = ((pagebreak == "Insert") ? PageBreak.Insert : PageBreak.Remove);
        if (pagebreak == "Insert" || pagebreak == "Remove")
        {
            // wholeRows means the selection starts below the first row and spans every column.
            // wholeColumns means it starts right of the first column and spans every row. The
            // non-short-circuit & evaluates both sides but gives the same result as && here.
            bool wholeRows = (worksheet.Selection.Row > 0) & (worksheet.Selection.ColumnCount == worksheet.ColumnCount);
            bool wholeColumns = (worksheet.Selection.Column > 0) & (worksheet.Selection.RowCount == worksheet.RowCount);
            // If both are true, the row branch runs with wholeColumns set, so whole-row selection takes
            // priority.
            if (wholeRows)
            {
                RowColumnActionsCommand commandRow = new RowColumnActionsCommand(wholeColumns, worksheet2, new Reference[] { new Reference(worksheet.ActiveCell.Row, -1, -1, -1) }, breaktype);
                worksheet2.WorkbookSet.CommandManager.Execute(commandRow, worksheet2.Workbook, true);
            }
            else if (wholeColumns)
            {
                RowColumnActionsCommand commandRow = new RowColumnActionsCommand(wholeColumns, worksheet2, new Reference[] { new Reference(-1, worksheet.ActiveCell.Column, -1, -1) }, breaktype);
                worksheet2.WorkbookSet.CommandManager.Execute(commandRow, worksheet2.Workbook, true);
            }
            else
            {
                // With a partial selection both breaks are placed: first a row command (first
                // argument false) at the active cell's row, then a column command (first argument
                // true) at its column.
                RowColumnActionsCommand commandRow = new RowColumnActionsCommand(false, worksheet2, new Reference[] { new Reference(worksheet.ActiveCell.Row, -1, -1, -1) }, breaktype);
                worksheet2.WorkbookSet.CommandManager.Execute(commandRow, worksheet2.Workbook, true);
                RowColumnActionsCommand col = new RowColumnActionsCommand(true, worksheet2, new Reference[] { new Reference(-1, worksheet.ActiveCell.Column, -1, -1) }, breaktype);
                worksheet2.WorkbookSet.CommandManager.Execute(col, worksheet2.Workbook, true);
            }
            SpreadUtility.SetDesignerDirty(SpreadWrapper);
        }
        else
        {
            // The clear path sends a row command and then a column command, both with the Remove
            // type and a reference whose every component is -1.
            RowColumnActionsCommand commandRow2 = new RowColumnActionsCommand(false, worksheet2, new Reference[] { new Reference(-1, -1, -1, -1) }, breaktype);
            worksheet2.WorkbookSet.CommandManager.Execute(commandRow2, worksheet2.Workbook, true);
            RowColumnActionsCommand col2 = new RowColumnActionsCommand(true, worksheet2, new Reference[] { new Reference(-1, -1, -1, -1) }, breaktype);
            worksheet2.WorkbookSet.CommandManager.Execute(col2, worksheet2.Workbook, true);
            SpreadUtility.SetDesignerDirty(SpreadWrapper);
        }
    }
}
