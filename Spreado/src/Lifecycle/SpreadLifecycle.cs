/*
 * Wires a spread control's events: edits, column and row resizes, and drag-fills prune navigation
 * data for closed sheets, and key presses go to active-cell navigation. Hook state is kept per
 * control in a ConditionalWeakTable, so it lives only as long as the control. Repeated Attach
 * calls add no duplicate handlers.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Valrebex.Core.Infrastructure;
using Spreado.Navigation;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace Spreado.Lifecycle;

/// <summary>
/// Hooks spread events for key navigation and workbook cleanup.
/// </summary>
public static class SpreadLifecycle
{
    /// <summary>
    /// Weak keys let a discarded spread, and its hook state with it, be collected.
    /// </summary>
    private static readonly ConditionalWeakTable<BelnoRex, SpreadHookState> HookStates = new();

    public static void Attach(BelnoRex spread)
    {
        if (spread is null)
        {
            return;
        }

        HookStates.GetOrCreateValue(spread).Attach(spread);
    }

    public static void PruneClosedSheets(BelnoRex spread, IWorkbook workbook)
    {
        if (workbook is null)
        {
            return;
        }

        // Any exception from pruning is logged and swallowed, so the event handlers calling this
        // never pass it on to the control.
        try
        {
            CellNavigation.PruneClosedSheets(spread, workbook);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
        }
    }

    private sealed class SpreadHookState
    {
        private BelnoRex? _spread;
        private bool _isAttached;

        public void Attach(BelnoRex spread)
        {
            // The flag stops a second subscription for the same control; otherwise every event
            // would run the handlers twice.
            if (_isAttached)
            {
                return;
            }

            _spread = spread;
            _isAttached = true;
            spread.EditEnd += OnSpreadChanged;
            spread.ColumnWidthChanged += OnSpreadChanged;
            spread.RowHeightChanged += OnSpreadChanged;
            spread.DragFillCompleted += OnSpreadChanged;
            spread.PreviewKeyDown += OnPreviewKeyDown;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys already handled elsewhere are left alone.
            if (e.Handled || _spread is null)
            {
                return;
            }

            SpreadActiveCell.TryHandleNavigationKey(_spread, e);
        }

        private void OnSpreadChanged(object sender, EventArgs e)
        {
            // Pruning needs a workbook, so events that fire while none is loaded are ignored.
            if (_spread?.Workbook is null)
            {
                return;
            }

            PruneClosedSheets(_spread, _spread.Workbook);
        }
    }
}
