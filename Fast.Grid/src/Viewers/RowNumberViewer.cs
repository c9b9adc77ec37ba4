/*
 * Shows the row's position in the view (ViewRow) formatted by RowNumber.FormatDisplay, offset by
 * RowNumber.Start. When the value is not a RowNumber the start is 1. Render and MeasureContent
 * share Format, so the measured text is the drawn text.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Model;

namespace Fast.Grid.Viewers;

/// <summary>Renders <see cref="RowNumber"/>.</summary>
public sealed class RowNumberViewer : ICellViewer
{
    public bool CanRender(Type valueType, object? value) =>
        value is RowNumber || TypeUtil.Strip(valueType) == typeof(RowNumber);

    private static string Format(CellRenderContext ctx) =>
        RowNumber.FormatDisplay(ctx.ViewRow, ctx.Value is RowNumber rn ? rn.Start : 1);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx) =>
        ctx.TextCache.Draw(dc, bounds, ctx.TextSpec(Format(ctx)));

    public Size MeasureContent(CellRenderContext ctx) =>
        ctx.TextCache.Measure(Format(ctx), ctx.Typeface, ctx.FontSize);
}
