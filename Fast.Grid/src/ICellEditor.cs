using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid;

// Everything a concrete WPF editor element needs to set itself up -- modeled on
// CellRenderContext.
public sealed class CellEditContext
{
    public object? Value { get; init; }
    public Type? TargetType { get; init; }

    /// <summary>Optional snapshot of the column's values; null when none is supplied.</summary>
    public IReadOnlyList<object>? SourceList { get; init; }

    public CellStyle? Style { get; init; }

    public required ThemePalette Palette { get; init; }
    public required Typeface Typeface { get; init; }
    public double FontSize { get; init; }
    public Brush? Background { get; init; }
    public Brush? Foreground { get; init; }

    // For text-like editors: the exact text seeded into the in-cell box at Begin().
    public string? InitialText { get; init; }

    // Pull-based palette enumeration for the color editor, supplied by the caller so the
    // editor itself never hardcodes or stores a color list.
    public Func<IEnumerable<Color>>? ColorPaletteProvider { get; init; }

    // Cell-zoom placement inputs.
    public double Zoom { get; init; } = 1.0;
    public HAlign HAlign { get; init; } = HAlign.Left;
    public double PaddingX { get; init; }
    public double PaddingY { get; init; }
    /// <summary>
    /// These are the cell's placement size, used together with Zoom and the padding to fit the
    /// editor.
    /// </summary>
    public double CellLogicalWidth { get; init; }
    public double CellLogicalHeight { get; init; }
}

// One editor control at a time -- the host places the resolved editor's Element into
// the cell being edited and drives it purely through this surface.
public interface ICellEditor
{
    /// <summary>
    /// The host places this element into the cell being edited; one editor is live at a time.
    /// </summary>
    FrameworkElement Element { get; }
    void Begin(CellEditContext ctx);
    /// <summary>
    /// Callers read the edited value only through this; a false return yields no value.
    /// </summary>
    bool TryGetValue(out object? value);
    bool HandlesKey(Key key);
    void FocusEditor();
    /// <summary>
    /// The default body is a no-op, so editors that don't need the final zoomed size can ignore it.
    /// </summary>
    void ApplyFinalClientSize(double zoom, double logicalWidth, double logicalHeight, double padX, double padY) { }
}
