using System.Windows;
using System.Windows.Input;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid;

public sealed partial class GridControl
{
    /// <summary>
    /// In device pixels: hit testing multiplies the logical distance by the zoom before comparing.
    /// </summary>
    private const double ResizeGrip = 4;

    private enum HitArea { None, Corner, ColumnHeader, RowHeader, Body }

    private double? _rowDropLineY;
    private double? _colDropLineX;
    private bool _selecting;
    private int _resizeColumn = -1;
    private double _resizeStartX;
    private double _resizeStartWidth;
    /// <summary>
    /// Set again on every right press; CancelPendingContextMenu clears it before the release.
    /// </summary>
    private bool _contextMenuPending = true;

    /// <summary>True while a column is being resized with the mouse.</summary>
    public bool IsResizing => _resizeColumn >= 0;

    /// <summary>Ends the selection drag that the current mouse press started, so the following moves go elsewhere (a cell editor).</summary>
    public void SuppressSelectionDrag() => _selecting = false;

    /// <summary>Drops a context menu that a right click queued but has not shown yet.</summary>
    public void CancelPendingContextMenu() => _contextMenuPending = false;

    /// <summary>Cursor for the body cell under the pointer (view row, column, viewport point); null keeps the default.</summary>
    public Func<int, int, Point, Cursor?>? ResolveBodyCellCursor { get; set; }

    /// <summary>The cursor for a device point over the grid: resize arrows on a header edge, the body hook over a cell, else none.</summary>
    private Cursor? ResolveCursor(Point devicePoint)
    {
        var area = HitTest(devicePoint, out var row, out var col, out var edge);
        if (area == HitArea.ColumnHeader && edge >= 0)
            return Cursors.SizeWE;
        return area == HitArea.Body ? ResolveBodyCellCursor?.Invoke(row, col, devicePoint) : null;
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        // Clicks inside the live editor belong to the editor.
        if (ActiveEditor?.Element.IsMouseOver == true)
            return;
        var point = e.GetPosition(Viewport);
        var area = HitTest(point, out var row, out var col, out var edge);
        if (area == HitArea.None)
            return;
        Focus();
        // Clicking elsewhere commits first; a refused value is still closed.
        if (IsEditing)
            CommitEdit();

        var extend = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        var toggle = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        switch (area)
        {
            // A resize edge wins over sorting and selection in the header.
            case HitArea.ColumnHeader when edge >= 0:
                _resizeColumn = edge;
                _resizeStartX = point.X;
                _resizeStartWidth = Engine.GetColWidth(edge);
                CaptureMouse();
                break;
            // Shift-clicks and repeat clicks skip sorting and fall through to column selection.
            case HitArea.ColumnHeader when Model.Config.AllowSort && e.ClickCount == 1 && !extend:
                Model.ToggleSort(col, toggle);
                break;
            case HitArea.ColumnHeader:
                if (toggle) Selection.AddColumn(col); else Selection.SelectColumn(col, extend);
                break;
            case HitArea.RowHeader:
                if (toggle) Selection.AddRow(row); else Selection.SelectRow(row, extend);
                _selecting = true;
                CaptureMouse();
                break;
            case HitArea.Corner:
                Selection.SelectAll();
                break;
            case HitArea.Body:
                var cell = new CellRef(row, col);
                if (e.ClickCount == 2)
                {
                    CellDoubleClicked?.Invoke(cell, Model.GetCellValueAtView(row, col));
                    // The first click of the pair already made this cell current, so StartEdit
                    // opens it.
                    StartEdit();
                    break;
                }

                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                {
                    // Alt+click starts a character selection in the column's text.
                    var at = TextBlockLayout.CharIndexAtX(this, row, col, point.X / Zoom - Engine.RowHeaderTotalWidth + ColumnScroll(col));
                    TextBlock = new TextBlockSelection { Column = col, AnchorRow = row, FocusRow = row, AnchorChar = at, FocusChar = at,
                        AnchorLength = TextBlockLayout.DisplayText(this, row, col).Length };
                }
                else
                {
                    TextBlock = null;
                }

                if (extend) Selection.ExtendTo(cell);
                else if (toggle) Selection.AddCurrent(cell);
                else Selection.SetCurrent(cell);
                OpenLinkIfAsked(row, col);
                _selecting = true;
                CaptureMouse();
                break;
        }

        e.Handled = true;
        Viewport.InvalidateVisual();
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);
        var point = e.GetPosition(Viewport);
        if (_resizeColumn >= 0)
        {
            // Drag distance is unzoomed: 30 device pixels at zoom 1.5 adds 20; width never goes
            // below 8.
            var width = Math.Max(8, _resizeStartWidth + (point.X - _resizeStartX) / Zoom);
            Model.SetColumnWidth(_resizeColumn, width);
            Refresh();
            return;
        }

        if (!_selecting || e.LeftButton != MouseButtonState.Pressed)
        {
            // Outside a drag only the cursor changes.
            Cursor = ResolveCursor(point);
            return;
        }

        // clamp keeps yielding the nearest cell while the pointer is dragged past the viewport.
        var area = HitTest(point, out var row, out var col, out _, clamp: true);
        if (area is HitArea.Body or HitArea.RowHeader)
        {
            if (TextBlock is { } text)
            {
                text.FocusRow = row;
                text.FocusChar = TextBlockLayout.CharIndexAtX(this, row, text.Column, point.X / Zoom - Engine.RowHeaderTotalWidth + ColumnScroll(text.Column));
                Viewport.InvalidateVisual();
            }
            else if (Selection.Kind == SelectionKind.Rows)
            {
                // A row-header drag keeps extending whole rows.
                Selection.SelectRow(row, true);
            }
            else
            {
                Selection.ExtendTo(new CellRef(row, col));
            }

            EnsureVisible(row, col);
        }
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);
        if (_resizeColumn >= 0)
        {
            _resizeColumn = -1;
            // Raised once on release rather than for every move of the drag.
            UserLayoutChanged?.Invoke();
        }

        _selecting = false;
        if (IsMouseCaptured)
            ReleaseMouseCapture();
    }

    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseRightButtonDown(e);
        var point = e.GetPosition(Viewport);
        // A right click on a selected cell keeps the selection so the menu acts on all of it.
        if (HitTest(point, out var row, out var col, out _) == HitArea.Body && !Selection.IsSelected(row, col))
            Selection.SetCurrent(new CellRef(row, col));
        _contextMenuPending = true;
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
        base.OnMouseRightButtonUp(e);
        // No menu while editing, or when the pending flag was cleared between press and release.
        if (!_contextMenuPending || IsEditing)
            return;
        e.Handled = true;
        ShowContextMenu(e.GetPosition(this));
    }

    /// <summary>Opens the grid's context menu at a point of the control.</summary>
    public void ShowContextMenu(Point? at = null)
    {
        var menu = ContextMenuFactory.Build(this, Languages ?? new DefaultLanguageProvider());
        menu.Show(this, at);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (e.Handled)
            return;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            StepZoom(e.Delta);
        else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            ScrollX -= e.Delta / 120.0 * 48;
        else
            ScrollY -= e.Delta / 120.0 * 3 * Palette.DefaultRowHeight;
        e.Handled = true;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        if (e.Handled)
            return;
        if (IsEditing)
        {
            HandleEditingKey(e);
            return;
        }

        var ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        var shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        // With Alt held WPF reports Key.System and puts the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        switch (key)
        {
            case Key.Up: Move(-1, 0, shift); break;
            case Key.Down: Move(1, 0, shift); break;
            case Key.Left: Move(0, -1, shift); break;
            case Key.Right: Move(0, 1, shift); break;
            case Key.Tab: Move(0, shift ? -1 : 1, false); break;
            case Key.Enter: Move(shift ? -1 : 1, 0, false); break;
            case Key.PageDown: Move(PageRows(), 0, shift); break;
            case Key.PageUp: Move(-PageRows(), 0, shift); break;
            case Key.Home: MoveTo(ctrl ? 0 : Selection.Current.Row, 0, shift); break;
            case Key.End: MoveTo(ctrl ? Model.RowCount - 1 : Selection.Current.Row, Model.ColumnCount - 1, shift); break;
            case Key.F2: StartEdit(); break;
            case Key.Delete: ClearSelectedValues(); break;
            case Key.Escape: TextBlock = null; Viewport.InvalidateVisual(); break;
            case Key.A when ctrl: Selection.SelectAll(); break;
            case Key.C when ctrl: ClipboardService.Copy(this, withHeaders: shift); break;
            case Key.X when ctrl: ClipboardService.Cut(this); break;
            case Key.V when ctrl: ClipboardService.Paste(this); break;
            case Key.D when ctrl: FillService.FillDown(this); break;
            case Key.I when ctrl: FillService.IncrementDown(this); break;
            case Key.Add or Key.OemPlus when ctrl: StepZoom(1); break;
            case Key.Subtract or Key.OemMinus when ctrl: StepZoom(-1); break;
            default: return;
        }

        e.Handled = true;
    }

    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        base.OnTextInput(e);
        // Typing on a cell starts editing with the typed text.
        if (e.Handled || IsEditing || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]))
            return;
        if (StartEdit(e.Text))
            e.Handled = true;
    }

    private void Move(int rows, int cols, bool extend)
    {
        if (Model.RowCount == 0 || Model.ColumnCount == 0)
            return;
        // With no current cell, movement starts from the top-left cell.
        var current = Selection.Current.IsValid ? Selection.Current : new CellRef(0, 0);
        // Moving leaves a merge from its far edge.
        var range = GetEffectiveRange(current);
        // Measured from the merge's far edge: Down from a merge over rows 3 to 5 lands on row 6.
        var row = rows > 0 ? range.Bottom + rows : rows < 0 ? range.Top + rows : current.Row;
        var col = cols > 0 ? range.Right + cols : cols < 0 ? range.Left + cols : current.Column;
        MoveTo(row, col, extend);
    }

    private void MoveTo(int row, int col, bool extend)
    {
        if (Model.RowCount == 0 || Model.ColumnCount == 0)
            return;
        // Clamped, so moving past an edge stays on the last row or column.
        var cell = new CellRef(Math.Clamp(row, 0, Model.RowCount - 1), Math.Clamp(col, 0, Model.ColumnCount - 1));
        TextBlock = null;
        if (extend) Selection.ExtendTo(cell); else Selection.SetCurrent(cell);
        EnsureVisible(cell.Row, cell.Column);
    }

    /// <summary>
    /// One row less than fits, at least 1: 600 high at zoom 1 with rows 20 high gives 29.
    /// </summary>
    private int PageRows() => Math.Max(1, (int)(Viewport.ActualHeight / Zoom / Math.Max(1, Palette.DefaultRowHeight)) - 1);

    private void ClearSelectedValues()
    {
        if (Model.Config.IsReadOnly)
            return;
        // Batches the clears so the model handles them as one update; EndUpdate runs even if a
        // write throws.
        Model.BeginUpdate();
        try
        {
            foreach (var range in Selection.Ranges)
            {
                for (var r = range.Top; r <= range.Bottom; r++)
                {
                    var modelRow = Model.ViewToModelRow(r);
                    for (var c = range.Left; c <= range.Right; c++)
                    {
                        if (!Model.IsCellReadOnly(modelRow, c))
                            Model.SetCellValue(modelRow, c, null);
                    }
                }
            }
        }
        finally
        {
            Model.EndUpdate();
        }
    }

    private void OpenLinkIfAsked(int row, int col)
    {
        if (!Model.Config.OpenUrlOnClick)
            return;
        // Only absolute URIs are opened, through the shell.
        if (Model.GetCellValue(Model.ViewToModelRow(row), col) is Uri { IsAbsoluteUri: true } uri)
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
    }

    /// <summary>Logical scroll offset that applies to a column (frozen columns do not scroll).</summary>
    private double ColumnScroll(int col) => col < Model.EffectiveFixedColumns ? 0 : _scrollX;

    /// <summary>
    /// What lies under a viewport point: header bands, the corner, or a body cell (view row and column).
    /// <paramref name="resizeEdge"/> is the column whose right edge is under the point in the header.
    /// </summary>
    private HitArea HitTest(Point devicePoint, out int row, out int col, out int resizeEdge, bool clamp = false)
    {
        // All outputs are -1 unless a hit sets them.
        row = col = resizeEdge = -1;
        var z = Zoom;
        // Logical coordinates relative to the body origin; negative x or y lies in the row or
        // column header band.
        var x = devicePoint.X / z - Engine.RowHeaderTotalWidth;
        var y = devicePoint.Y / z - Engine.HeaderHeight;
        var fixedW = Engine.GetColX(Model.EffectiveFixedColumns);
        var fixedH = Engine.GetRowY(Model.EffectiveFixedRows);
        // The frozen part does not scroll, so no scroll offset is added there.
        var bodyX = x < fixedW ? x : x + _scrollX;
        var bodyY = y < fixedH ? y : y + _scrollY;
        // Drags pass clamp so points outside the viewport still map to a cell.
        if (!clamp && (devicePoint.X < 0 || devicePoint.Y < 0 || devicePoint.X > Viewport.ActualWidth || devicePoint.Y > Viewport.ActualHeight))
            return HitArea.None;
        if (x < 0 && y < 0)
            return HitArea.Corner;
        col = Engine.ColAt(Math.Max(0, bodyX));
        row = Engine.RowAt(Math.Max(0, bodyY));
        if (y < 0)
        {
            // The grip tolerance past the total width lets the last column's right edge be
            // grabbed.
            if (col < 0 || (!clamp && bodyX > Engine.TotalWidth + ResizeGrip))
                return HitArea.None;
            // Near a column's right edge the header resizes that column.
            var right = Engine.GetColX(col + 1);
            var left = Engine.GetColX(col);
            // A column's right edge wins; near its left edge the previous column resizes, and
            // column 0 has no left grip.
            if (Math.Abs(bodyX - right) * z <= ResizeGrip) resizeEdge = col;
            else if (col > 0 && Math.Abs(bodyX - left) * z <= ResizeGrip) resizeEdge = col - 1;
            return HitArea.ColumnHeader;
        }

        if (row < 0 || (!clamp && bodyY > Engine.TotalHeight))
            return HitArea.None;
        if (x < 0)
            return HitArea.RowHeader;
        if (col < 0 || (!clamp && bodyX > Engine.TotalWidth))
            return HitArea.None;
        return HitArea.Body;
    }
}
