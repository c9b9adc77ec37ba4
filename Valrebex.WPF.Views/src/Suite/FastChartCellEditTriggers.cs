/*
 * Lets a spreadsheet grid open chart editors in its cells and pass mouse presses, moves and
 * releases on to them. Attach subscribes to two selection coordinators and commits any open edit
 * when something other than the grid changes the selection. It subscribes again on each Loaded and
 * unsubscribes on Unloaded. Preview handlers record the current cell before each press, so the
 * bubbling handlers can tell whether a click landed on the cell that was already current. Each
 * mouse handler finds its editor through ResolveActiveEditor.
 */
using Fast.Chart;
using Fast.Grid;
using Valrebex.WPF.Views.Utilities;
using System;
using System.Windows;
using System.Windows.Input;
namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Hooks spreadsheet mouse events so chart cell editors open on click and receive mouse input.
/// </summary>
/// <remarks>
/// The grid's active editor is preferred. If it is not a chart editor, the supplied last-editor
/// accessors are consulted, so a chart editor that lags behind the grid stays interactive.
/// </remarks>
internal static class FastChartCellEditTriggers
{
    /// <summary>
    /// Every handler and local function below closes over grid, lastEditors and beforeDown, so each
    /// call to Attach builds its own set of handlers for that grid.
    /// </summary>
    public static void Attach(
        GridControl grid,
        params Func<IFastChartCellEditor>[] lastEditors)
    {
        void OnCoordinatorChanged(object? sender, EventArgs e)
        {
            if (!grid.IsEditing)
                return;

            // Selection changes raised by the grid itself keep the editor open.
            if (ReferenceEquals(sender, grid))
                return;

            // A chart drill-in that commits its domain must not close the editor that raised it.
            if (CoordinatorSelfOrigin.IsChartDomainCommit(sender))
                return;

            // Any other source of a coordinator change commits the open edit rather than
            // cancelling it.
            grid.CommitEdit();
        }

        void Subscribe()
        {
            // Removing before adding keeps one subscription per coordinator even though Subscribe
            // runs both at attach time and on every Loaded, and removing a handler that is not
            // attached does nothing.
            SampleSelectionCoordinator.Current.SelectionChanged -= OnCoordinatorChanged;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnCoordinatorChanged;
            SampleSelectionCoordinator.Current.SelectionChanged += OnCoordinatorChanged;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnCoordinatorChanged;
        }

        Subscribe();

        grid.Loaded += (_, _) => Subscribe();

        // While a coordinator stays alive, a subscribed handler keeps this closure, and with it
        // the grid, reachable.
        grid.Unloaded += (_, _) =>
        {
            SampleSelectionCoordinator.Current.SelectionChanged -= OnCoordinatorChanged;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnCoordinatorChanged;
        };

        FastChartHoverCursor.Attach(grid);

        // Holds the cell that was current just before the latest button press, and stays at its
        // default value until the first press.
        CellRef beforeDown = default;

        // Preview handlers run before the grid's own press handling, so this holds the cell as it
        // was before the click moved the selection.
        grid.PreviewMouseLeftButtonDown += delegate { beforeDown = grid.Selection.Current; };
        grid.PreviewMouseRightButtonDown += delegate { beforeDown = grid.Selection.Current; };

        // Returns true only when it opened an editor and handed it this press, and every early
        // return leaves the event to the grid.
        bool TryActivateChartEditor(
            MouseButtonEventArgs e,
            bool isRight)
        {
            if (e.OriginalSource is ChartControl)
                return false;

            if (e.ClickCount != 1)
                return false;

            // Presses with Shift or Control held are left to the grid's selection handling.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                return false;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return false;

            if (grid.IsEditing)
                return false;

            if (grid.IsResizing)
                return false;

            CellRef pos = grid.Selection.Current;
            // A negative row or column means there is no current cell.
            if (pos.Row < 0 || pos.Column < 0)
                return false;

            // The selection is held in view rows but values are read by model row, and a negative
            // result means the view row has no model row.
            int vm = grid.Model.ViewToModelRow(pos.Row);
            if (vm < 0 || pos.Column >= grid.Model.ColumnCount)
                return false;

            object? value = grid.Model.GetCellValue(vm, pos.Column);
            if (value == null || !IsChartCell(value))
                return false;

            // For example, clicking row 3, column 2 when that cell was already current gives true,
            // while clicking it from row 1 gives false.
            bool sameCellAsMouseDown =
                pos.Row == beforeDown.Row && pos.Column == beforeDown.Column;

            // Immediate-edit cells open on the first click; others only when the clicked
            // cell was already the current cell.
            if (!FastLayoutLive.ImmediateEdit(value) && !sameCellAsMouseDown)
                return false;

            // Capture is released and dragging suppressed before StartEdit, so the grid does not
            // treat this press as the start of a selection drag.
            grid.ReleaseMouseCapture();
            grid.SuppressSelectionDrag();
            grid.StartEdit(null);

            // StartEdit may leave no chart editor, in which case the press is not forwarded even
            // though an edit may already be open.
            IFastChartCellEditor? editor = ResolveActiveEditor(grid, lastEditors);
            if (!grid.IsEditing || editor == null)
                return false;

            // Layout is forced so the new editor element is sized and placed before the press is
            // replayed into it.
            grid.UpdateLayout();

            if (editor.Element is ChartControl hostChart)
                FastCompactChartSupport.WireHostContextMenu(hostChart);

            // The press that opened the editor is replayed into it, so a single click both opens
            // the chart and acts on it.
            editor.ForwardMouseDown(e);

            if (isRight)
            {
                // Suppress the grid's context menu for this gesture.
                grid.ContextMenu = null;
                grid.CancelPendingContextMenu();
            }

            e.Handled = true;
            return true;
        }

        // Repeated clicks on an open chart editor go to the chart; otherwise try to open the editor.
        grid.AddHandler(
            UIElement.MouseLeftButtonDownEvent,
            new MouseButtonEventHandler((_, e) =>
            {
                // TryActivateChartEditor rejects any press whose ClickCount is not 1, so double
                // clicks inside an open editor are handled here.
                if (grid.IsEditing && e.ClickCount >= 2)
                {
                    IFastChartCellEditor? editorRef = ResolveActiveEditor(grid, lastEditors);
                    if (editorRef != null && e.OriginalSource is not ChartControl)
                    {
                        editorRef.ForwardMouseDown(e);
                        e.Handled = true;
                        return;
                    }
                }

                TryActivateChartEditor(e, isRight: false);
            }),
            handledEventsToo: true);

        // handledEventsToo makes these handlers run even after the grid or a child has marked the
        // event handled.
        grid.AddHandler(
            UIElement.MouseRightButtonDownEvent,
            new MouseButtonEventHandler((_, e) => TryActivateChartEditor(e, isRight: true)),
            handledEventsToo: true);

        grid.AddHandler(
            UIElement.MouseMoveEvent,
            new MouseEventHandler((_, e) =>
            {
                if (!grid.IsEditing)
                    return;

                if (grid.IsResizing)
                    return;

                IFastChartCellEditor? editor = ResolveActiveEditor(grid, lastEditors);
                if (editor == null || editor.Element is not ChartControl hostChart)
                    return;

                // The chart counts as active while it holds capture or is dragging, so a drag that
                // leaves the chart's bounds still reaches it.
                bool chartActive =
                    hostChart.IsMouseCaptured ||
                    hostChart.Chart is ChartBase cb && cb.IsPointerDragging;

                if (!chartActive &&
                    e.OriginalSource is not ChartControl &&
                    !hostChart.IsMouseOver)
                {
                    return;
                }

                // Native bubbling moves already reach ChartControl's own cursor handler.
                if (e.OriginalSource is ChartControl)
                {
                    grid.Cursor = hostChart.Cursor;
                    return;
                }

                // The position is converted into the chart's own coordinates, and Control is the
                // only modifier passed on.
                editor.ForwardMouseMove(
                    e.GetPosition(hostChart),
                    Keyboard.Modifiers.HasFlag(ModifierKeys.Control));

                grid.Cursor = hostChart.Cursor;
                e.Handled = true;
            }),
            handledEventsToo: true);

        // A release is forwarded only while a chart editor is open and the event did not come from
        // the chart itself.
        void HandleChartButtonUp(MouseButtonEventArgs e)
        {
            if (!grid.IsEditing)
                return;

            if (grid.IsResizing)
                return;

            IFastChartCellEditor? editor = ResolveActiveEditor(grid, lastEditors);
            if (editor == null || editor.Element is not ChartControl)
                return;

            if (e.OriginalSource is ChartControl)
                return;

            editor.ForwardMouseButtonUp(e);
            e.Handled = true;
        }

        grid.AddHandler(
            UIElement.MouseLeftButtonUpEvent,
            new MouseButtonEventHandler((_, e) => HandleChartButtonUp(e)),
            handledEventsToo: true);

        grid.AddHandler(
            UIElement.MouseRightButtonUpEvent,
            new MouseButtonEventHandler((_, e) => HandleChartButtonUp(e)),
            handledEventsToo: true);
    }

    /// <summary>
    /// Returns the grid's editor if it is a chart editor. Otherwise it returns the first accessor
    /// result that wraps the grid's current editor element or still has a parent, and null if none
    /// does.
    /// </summary>
    private static IFastChartCellEditor? ResolveActiveEditor(
        GridControl grid,
        Func<IFastChartCellEditor>[] lastEditors)
    {
        // The grid's own editor wins when it is a chart editor.
        if (grid.ActiveEditor is IFastChartCellEditor fromGrid)
            return fromGrid;

        // Matching on this element finds the chart editor that shares the grid's current editor
        // element.
        FrameworkElement? staleElement = grid.ActiveEditor?.Element;

        // Accessors are tried in the order they were passed to Attach, and the first match wins.
        foreach (Func<IFastChartCellEditor> get in lastEditors)
        {
            IFastChartCellEditor? candidate = get();
            if (candidate == null)
                continue;

            if (staleElement != null && ReferenceEquals(candidate.Element, staleElement))
                return candidate;

            // An editor whose element is still hosted keeps receiving mouse input.
            if (candidate.Element.Parent != null)
                return candidate;
        }

        return null;
    }

    private static bool IsChartCell(object value)
    {
        // Only these five cell value types open a chart editor, and any other value gets the
        // grid's default handling.
        return value is SampleTicCell or
               AnalyteChromCell or
               IstdChromCell or
               QualifierChromCell or
               CalibrationCurveCell;
    }
}
