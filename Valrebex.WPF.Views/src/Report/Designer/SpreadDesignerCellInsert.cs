/*
 * Routes a piece of text into whichever editor the user is working in, trying the targets in turn
 * and stopping at the first that accepts it. The formula bar is reached by reading non-public
 * members of the owning window through reflection. That route works only while those member names
 * exist on the runtime types, and any missing link falls through to editing the cell directly.
 * Text boxes get the text spliced over their current selection with the caret moved after it. The
 * cell fallback appends the text to the cell's formula or displayed text.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 將文字插入目前活動儲存格（供檢閱樣本工具面板使用）。
/// 優先插入目前焦點的文字輸入框；其次插入視窗公式列的編輯框；
/// 最後附加到活動儲存格。
/// null 表示清除活動儲存格。
/// </summary>
internal static class SpreadDesignerCellInsert
{
    /// <summary>
    /// Including NonPublic lets FindMemberValue reach private fields and properties as well as
    /// public ones.
    /// </summary>
    private const BindingFlags _instanceMembers =
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// 將文字插入焦點輸入框、公式列或活動儲存格
    /// </summary>
    internal static void InsertText(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, string? text)
    {
        if (spread is null)
        {
            return;
        }

        if (text is null)
        {
            ClearActiveCell(spread);
            return;
        }

        // Keyboard focus is global to the thread, so a focused TextBox anywhere takes precedence
        // over the formula bar, even one outside the spreadsheet.
        if (TryInsertIntoFocusedTextBox(text))
        {
            return;
        }

        if (TryInsertIntoFormulaBar(spread, text))
        {
            return;
        }

        AppendToActiveCell(spread, text);
    }

    /// <summary>
    /// 清除活動儲存格
    /// </summary>
    private static void ClearActiveCell(GrapeCity.Wpf.SpreadSheet.BelnoRex spread)
    {
        GrapeCity.Spreadsheet.IRange cell = spread.Workbook?.ActiveSheet?.ActiveCell;
        if (cell is null)
        {
            return;
        }

        // Clearing is requested with the Value option only.
        cell.Clear(GrapeCity.Spreadsheet.ManipulationOptions.Value);
    }

    /// <summary>
    /// 插入目前焦點的文字輸入框
    /// </summary>
    private static bool TryInsertIntoFocusedTextBox(string text)
    {
        TextBox textBox = Keyboard.FocusedElement as TextBox;
        if (textBox is null)
        {
            return false;
        }

        // The selected text is replaced and the caret is placed after the insert. For example,
        // "abcd" with selection start 2 and length 1, inserting "X", gives "abXd" with the caret
        // at 3.
        int selectionStart = textBox.SelectionStart;
        int selectionLength = textBox.SelectionLength;
        string current = textBox.Text ?? string.Empty;
        textBox.Text = current.Remove(selectionStart, selectionLength).Insert(selectionStart, text);
        textBox.SelectionStart = selectionStart + text.Length;
        textBox.SelectionLength = 0;
        return true;
    }

    /// <summary>
    /// 插入所在視窗公式列的編輯框（找不到時傳回 false，讓呼叫端改附加到儲存格）
    /// </summary>
    private static bool TryInsertIntoFormulaBar(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, string text)
    {
        Window window = Window.GetWindow(spread);
        if (window is null)
        {
            return false;
        }

        // The chain runs from the window's formulaBar member, to that object's own formulaBar
        // member, to an Editor or TextEditor TextBox; a null at any step returns false.
        object flowBar = FindMemberValue(window, "formulaBar");
        if (flowBar is null)
        {
            return false;
        }

        object barControl = FindMemberValue(flowBar, "formulaBar");
        if (barControl is null)
        {
            return false;
        }

        TextBox editor = FindMemberValue(barControl, "Editor") as TextBox
            ?? FindMemberValue(barControl, "TextEditor") as TextBox;

        if (editor is null)
        {
            return false;
        }

        // Focus is set before the selection is read, then the same splice used for a focused text
        // box is applied.
        editor.Focus();
        int selectionStart = editor.SelectionStart;
        int selectionLength = editor.SelectionLength;
        string current = editor.Text ?? string.Empty;
        editor.Text = current.Remove(selectionStart, selectionLength).Insert(selectionStart, text);
        editor.SelectionStart = selectionStart + text.Length;
        editor.SelectionLength = 0;
        return true;
    }

    /// <summary>
    /// 將文字附加到活動儲存格的公式（有公式時）或顯示文字之後
    /// </summary>
    private static void AppendToActiveCell(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, string text)
    {
        GrapeCity.Spreadsheet.IRange cell = spread.Workbook?.ActiveSheet?.ActiveCell;
        if (cell is null)
        {
            return;
        }

        spread.Focus();
        // A cell with a formula gets the text appended to the formula. Otherwise the displayed
        // text plus the insert is stored as the value, so a formatted number becomes its shown
        // text followed by the new text.
        string formula = cell.Formula;
        if (!string.IsNullOrEmpty(formula))
        {
            cell.Formula = formula + text;
            return;
        }

        string value = cell.Text ?? string.Empty;
        cell.Value = value + text;
    }

    /// <summary>
    /// 讀取物件中指定名稱欄位或屬性的值
    /// </summary>
    private static object FindMemberValue(object target, string memberName)
    {
        Type type = target.GetType();
        // Properties are tried before fields, so a property wins when both share the name; null
        // comes back when neither exists.
        PropertyInfo property = type.GetProperty(memberName, _instanceMembers);
        if (property is not null)
        {
            return property.GetValue(target);
        }

        FieldInfo field = type.GetField(memberName, _instanceMembers);
        return field?.GetValue(target);
    }
}
