using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fast.Model;
using Fast.Grid.Viewers;
using Fast.Wpf;

namespace Fast.Grid;

public sealed partial class GridControl
{
    /// <summary>The live in-place editor, or null.</summary>
    public ICellEditor? ActiveEditor { get; private set; }

    /// <summary>The view cell being edited (invalid when not editing).</summary>
    public CellRef EditingCell { get; private set; } = CellRef.Invalid;

    public bool IsEditing => ActiveEditor is not null;

    /// <summary>When true, Tab moves to the next cell and opens its editor at once.</summary>
    public bool AlwaysTabIntoEditor { get; set; }

    /// <summary>Opens the editor of the current cell; false when the cell cannot be edited.</summary>
    public bool StartEdit(string? initialText = null)
    {
        var cell = Selection.Current;
        // Refused when already editing, off the model's bounds or on a read-only grid.
        if (IsEditing || !cell.IsValid || cell.Row >= Model.RowCount || cell.Column >= Model.ColumnCount || Model.Config.IsReadOnly)
            return false;
        var range = GetEffectiveRange(cell);
        // A merged cell is always edited at its top-left cell.
        cell = new CellRef(range.Top, range.Left);
        var modelRow = Model.ViewToModelRow(cell.Row);
        if (modelRow < 0 || Model.IsCellReadOnly(modelRow, cell.Column))
            return false;
        var look = Model.Look(modelRow, cell.Column);
        // Null entries are dropped before the list reaches the registry and the editor.
        var sourceList = look.SourceList?.Where(o => o is not null).Cast<object>().ToList();
        // Falls back to the value's runtime type; with both null the registry gets a null type.
        var editor = Registry.ResolveEditor(look.ValueType ?? look.Value?.GetType(), look.Value, sourceList);
        if (editor is null)
            return false;

        var rc = CreateRenderContext(modelRow, cell.Column, look, cell.Row);
        var rect = Engine.GetRangeRect(range);
        var fill = IdentityColorPaint.FillBrush(look.Style, Palette, look.ValueType, look.Value);
        ActiveEditor = editor;
        EditingCell = cell;
        // Scrolled into view before the editor is added, so PositionEditor uses the final scroll.
        EnsureVisible(cell.Row, cell.Column);
        _editorLayer.Children.Add(editor.Element);
        editor.Begin(new CellEditContext
        {
            Value = look.Value,
            TargetType = look.ValueType,
            SourceList = sourceList,
            Style = look.Style,
            Palette = Palette,
            Typeface = rc.Typeface,
            FontSize = rc.FontSize * Zoom,
            Background = fill ?? Palette.Brush(ThemeKeys.InputBackground),
            Foreground = rc.Foreground,
            InitialText = initialText,
            Zoom = Zoom,
            HAlign = rc.HAlign,
            PaddingX = rc.PaddingX,
            PaddingY = rc.PaddingY,
            CellLogicalWidth = rect.Width,
            CellLogicalHeight = rect.Height
        });
        PositionEditor();
        editor.FocusEditor();
        Viewport.InvalidateVisual();
        return true;
    }

    /// <summary>Writes the editor's value into the model and closes it; false when the value was refused.</summary>
    public bool CommitEdit()
    {
        if (ActiveEditor is not { } editor)
            return false;
        var cell = EditingCell;
        // Read before CloseEditor, which clears ActiveEditor; a refused value still closes the
        // editor.
        var ok = editor.TryGetValue(out var value);
        CloseEditor();
        if (!ok)
            return false;
        var modelRow = Model.ViewToModelRow(cell.Row);
        // A row that no longer maps to the model counts as refused.
        var accepted = modelRow >= 0 && Model.SetCellValue(modelRow, cell.Column, value);
        Refresh();
        return accepted;
    }

    /// <summary>Closes the editor without writing its value.</summary>
    public void CancelEdit()
    {
        if (!IsEditing)
            return;
        CloseEditor();
        Viewport.InvalidateVisual();
    }

    private void CloseEditor()
    {
        if (ActiveEditor is { } editor)
            _editorLayer.Children.Remove(editor.Element);
        ActiveEditor = null;
        EditingCell = CellRef.Invalid;
        // Focus returns to the grid so its key handlers get the next keystroke.
        Focus();
    }

    /// <summary>Places the editor over its cell in device pixels.</summary>
    private void PositionEditor()
    {
        if (ActiveEditor is not { } editor)
            return;
        var z = Zoom;
        var range = GetEffectiveRange(EditingCell);
        var rect = Engine.GetRangeRect(range);
        // At zoom 2 with row headers 40 wide, a cell at x 100 and scroll 30 lands at (40 + 100 -
        // 30) * 2 = 220.
        var x = (Engine.RowHeaderTotalWidth + rect.X - ColumnScroll(range.Left)) * z;
        // Frozen rows ignore ScrollY, matching how they are drawn.
        var y = (Engine.HeaderHeight + rect.Y - (range.Top < Model.EffectiveFixedRows ? 0 : ScrollY)) * z;
        Canvas.SetLeft(editor.Element, x);
        Canvas.SetTop(editor.Element, y);
        editor.Element.Width = Math.Max(0, rect.Width * z);
        editor.Element.Height = Math.Max(0, rect.Height * z);
        editor.ApplyFinalClientSize(z, rect.Width, rect.Height, Palette.CellPaddingX, Palette.CellPaddingY);
    }

    private void HandleEditingKey(KeyEventArgs e)
    {
        // The editor gets the key first; a key it claims is left to it untouched.
        if (ActiveEditor is not { } editor || editor.HandlesKey(e.Key))
            return;
        var shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        switch (e.Key)
        {
            case Key.Escape:
                CancelEdit();
                break;
            case Key.Enter:
                // Moves only when the value was accepted; after a refusal the editor is closed and
                // the cell stays current.
                if (CommitEdit())
                    Move(shift ? -1 : 1, 0, false);
                break;
            case Key.Tab:
                if (CommitEdit())
                {
                    Move(0, shift ? -1 : 1, false);
                    if (AlwaysTabIntoEditor)
                        StartEdit();
                }

                break;
            default:
                // Leaves Handled unset so other keys reach the editor's own control.
                return;
        }

        e.Handled = true;
    }
}
