/*
 * Moves the active cell of a BelnoRex grid to a home or end cell and handles Ctrl+Home and
 * Ctrl+End, with Shift extending the selection from the current active cell. Key handling closes
 * any open editor, takes the target cell from the frozen panes or the used range, and defers the
 * actual cell change to the dispatcher at Background priority. The deferred work checks again that
 * the grid is loaded and that SpreadViewport.TryGet succeeds before it touches the sheet, and then
 * scrolls the active cell into view.
 */
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Viewport;

namespace Spreado.Navigation;

public static class SpreadActiveCell
{
    /// <summary>
    /// Returns at once without a loaded control or a target sheet. The default target is cell (0,0)
    /// on the active sheet, and the move itself happens later on the dispatcher.
    /// </summary>
    public static void GoTo(BelnoRex? spread, int row = 0, int column = 0, GrapeCity.Spreadsheet.IWorksheet? worksheet = null)
    {
        if (spread == null || !spread.IsLoaded)
            return;

        var targetSheet = worksheet ?? spread.Workbook?.ActiveSheet;
        if (targetSheet == null)
            return;

        spread.Dispatcher.BeginInvoke(() =>
        {
            GoToWhenReady(spread, targetSheet, row, column);
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    internal static void GoToHome(BelnoRex spread)
    {
        var worksheet = spread?.Workbook?.ActiveSheet;
        if (worksheet == null)
            return;

        var (row, column) = GetHomeCell(worksheet);
        GoTo(spread, row, column, worksheet);
    }

    internal static void GoToEnd(BelnoRex spread)
    {
        var worksheet = spread?.Workbook?.ActiveSheet;
        if (worksheet == null)
            return;

        var (row, column) = GetEndCell(worksheet);
        GoTo(spread, row, column, worksheet);
    }

    internal static void ExtendSelectionToHome(BelnoRex spread)
    {
        ExtendSelection(spread, GetHomeCell);
    }

    internal static void ExtendSelectionToEnd(BelnoRex spread)
    {
        ExtendSelection(spread, GetEndCell);
    }

    /// <summary>
    /// Acts only on Home or End with Control held and Alt not held. It then returns true and marks
    /// the event handled, so the grid's own handling of that key does not also run.
    /// </summary>
    internal static bool TryHandleNavigationKey(BelnoRex? spread, KeyEventArgs e)
    {
        if (spread == null || !spread.IsLoaded)
            return false;

        var isNavigationKey = e.Key is Key.Home or Key.End;
        var controlWasHeld = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        var alternateModifierWasHeld = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
        if (!isNavigationKey || !controlWasHeld || alternateModifierWasHeld)
            return false;

        e.Handled = true;
        // Closes an open editor first, then routes on Shift: with Shift the selection grows from
        // the active cell, otherwise the active cell moves.
        StopEditing(spread);
        var isExtendingSelection = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        if (e.Key == Key.Home)
        {
            if (isExtendingSelection)
                ExtendSelectionToHome(spread);
            else
                GoToHome(spread);
        }
        else
        {
            if (isExtendingSelection)
                ExtendSelectionToEnd(spread);
            else
                GoToEnd(spread);
        }
        return true;
    }

    private static void ExtendSelection(BelnoRex spread, Func<GrapeCity.Spreadsheet.IWorksheet, (int Row, int Column)> getTarget)
    {
        if (spread == null || !spread.IsLoaded)
            return;

        var worksheet = spread.Workbook?.ActiveSheet;
        if (worksheet == null)
            return;

        // The anchor is read now, before the work is deferred, so it reflects the active cell at
        // the moment of the key press.
        worksheet.View.GetActiveCell(out var activeRow, out var activeColumn);
        var (targetRow, targetColumn) = getTarget(worksheet);
        spread.Dispatcher.BeginInvoke(() =>
        {
            SelectWhenReady(spread, worksheet, activeRow, activeColumn, targetRow, targetColumn);
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private static (int Row, int Column) GetHomeCell(GrapeCity.Spreadsheet.IWorksheet worksheet)
    {
        var view = worksheet.View;
        // With frozen panes that are split, home is the first unfrozen cell: SplitRow 2 and
        // SplitColumn 1 give (2, 1). Otherwise home is (0, 0).
        if (view.FreezePanes && (view.SplitRow > 0 || view.SplitColumn > 0))
            return (view.SplitRow, view.SplitColumn);

        return (0, 0);
    }

    /// <summary>
    /// End is the bottom-right cell of the used range, or (0, 0) when the sheet has no used range.
    /// </summary>
    private static (int Row, int Column) GetEndCell(GrapeCity.Spreadsheet.IWorksheet worksheet)
    {
        var usedRange = worksheet.UsedRange;
        if (usedRange == null)
            return (0, 0);

        return (usedRange.Row2, usedRange.Column2);
    }

    private static void StopEditing(BelnoRex spread)
    {
        if (!spread.IsEditing)
            return;

        try
        {
            BuiltInCommands.StopEditing.Execute(null, spread);
        }
        catch (InvalidOperationException)
        {
            // The editor may close while the key command is still propagating.
        }
    }

    private static void GoToWhenReady(BelnoRex spread, GrapeCity.Spreadsheet.IWorksheet worksheet, int row, int column)
    {
        if (!spread.IsLoaded || spread.Workbook?.ActiveSheet == null)
            return;

        if (!SpreadViewport.TryGet(spread, 0, 0, out _))
            return;

        worksheet.View.SetActiveCell(row, column);
        try
        {
            spread.ScrollToActiveCell();
        }
        catch (InvalidOperationException)
        {
            // The grid can leave its rendering tree while this deferred command runs.
        }
    }

    private static void SelectWhenReady(
        BelnoRex spread,
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        int anchorRow,
        int anchorColumn,
        int targetRow,
        int targetColumn)
    {
        if (!spread.IsLoaded || spread.Workbook?.ActiveSheet == null)
            return;

        if (!SpreadViewport.TryGet(spread, 0, 0, out _))
            return;

        // Orders the corners so the range is valid in any direction. An anchor at (5, 4) and a
        // target at (0, 0) select rows 0–5 and columns 0–4, and then the active cell moves to the
        // target (0, 0).
        var rowStart = Math.Min(anchorRow, targetRow);
        var rowEnd = Math.Max(anchorRow, targetRow);
        var columnStart = Math.Min(anchorColumn, targetColumn);
        var columnEnd = Math.Max(anchorColumn, targetColumn);
        worksheet.Cells[rowStart, columnStart, rowEnd, columnEnd].Select();
        worksheet.View.SetActiveCell(targetRow, targetColumn);

        try
        {
            spread.ScrollToActiveCell();
        }
        catch (InvalidOperationException)
        {
            // The grid can leave its rendering tree while this deferred command runs.
        }
    }
}
