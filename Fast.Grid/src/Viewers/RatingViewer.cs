/*
 * Draws a Rating as five star characters, filled ones first, in the palette's "RatingColor" brush.
 * Stars is clamped to 0..5, so 3 gives ★★★☆☆, 7 gives five filled stars and -1 gives five empty
 * ones.
 */
using System.Windows;
using System.Windows.Media;

namespace Fast.Grid.Viewers;

/// <summary>Renders <see cref="Rating"/> as filled/empty stars using the ThemePalette.</summary>
public sealed class RatingViewer : ICellViewer
{
    public bool CanRender(Type valueType, object? value) =>
        value is Rating || TypeUtil.Strip(valueType) == typeof(Rating);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (ctx.Value is not Rating r) return;
        int n = System.Math.Clamp(r.Stars, 0, 5);
        string text = new string('★', n) + new string('☆', 5 - n);
        var brush = ctx.Palette.Brush("RatingColor");
        var spec = ctx.TextSpec(text);
        spec = spec with { Brush = brush };
        ctx.TextCache.Draw(dc, bounds, spec);
    }

    /// <summary>
    /// Always measures five filled stars, so the width does not depend on the value.
    /// </summary>
    public Size MeasureContent(CellRenderContext ctx) =>
        ctx.TextCache.Measure("★★★★★", ctx.Typeface, ctx.FontSize);
}
