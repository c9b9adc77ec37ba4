/*
 * Cell viewers, each pairing a CanRender test with a Render that paints into the given bounds from
 * a resolved CellRenderContext, and a MeasureContent that reports a desired size. Most tests
 * accept either a matching runtime value or a matching declared type, the latter passed through
 * TypeUtil.Strip first. Text-style viewers hand a TextSpec built from the context to the shared
 * TextCache, after IdentityColorPaint.ApplySwatch has handed back the bounds left for the text.
 * Graphic viewers work out their geometry from bounds, padding and Zoom, and paint nothing when
 * the space is too small.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid.Viewers;

// Clickable action label: centered, underlined text in the sort-glyph color.
public sealed class ActionViewer : ICellViewer
{
    public bool CanRender(Type? valueType, object? value)
        => value is ActionCell || valueType == typeof(ActionCell);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        // Falls back to the label "Action" when the match came only from the declared type, for
        // example when Value is null.
        string label = (ctx.Value as ActionCell ?? new ActionCell("Action", (Action<int>?)null)).Label;
        SolidColorBrush brush = ctx.Palette.Brush("SortGlyphColor");
        Typeface typeface = ctx.Palette.GetTypeface("Segoe UI", false, false);
        // Half a point smaller than the cell font but never below 11: a 12 becomes 11.5 and a 10
        // becomes 11.
        double fontSize = Math.Max(11, ctx.FontSize - 0.5);
        // The max-size floors of 4 keep both limits positive even when the padding is wider than
        // the cell.
        var text = new FormattedText(label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, ctx.RasterScale)
        {
            TextAlignment = TextAlignment.Left,
            MaxTextWidth = Math.Max(4, bounds.Width - ctx.PaddingX * 2),
            MaxTextHeight = Math.Max(4, bounds.Height - ctx.PaddingY * 2),
            Trimming = TextTrimming.None,
        };
        // Centered by position whatever ctx.HAlign says: a 100-wide cell with 40-wide text gives x
        // = bounds.X + 30.
        double x = bounds.X + (bounds.Width - text.Width) / 2;
        double y = bounds.Y + (bounds.Height - text.Height) / 2;
        dc.DrawText(text, new Point(x, y));

        // The underline sits one unit below the text baseline and spans exactly the measured text
        // width.
        double underlineY = y + text.Baseline + 1;
        var pen = new Pen(brush, 0.8) { DashStyle = DashStyles.Solid };
        pen.Freeze();
        dc.DrawLine(pen, new Point(x, underlineY), new Point(x + text.Width, underlineY));
    }

    public System.Windows.Size MeasureContent(CellRenderContext ctx)
    {
        ActionCell cell = ctx.Value as ActionCell ?? new ActionCell("Action", (Action<int>?)null);
        Typeface typeface = ctx.Palette.GetTypeface("Segoe UI", false, false);
        var text = new FormattedText(cell.Label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
            Math.Max(11, ctx.FontSize - 0.5), Brushes.Black, ctx.RasterScale);
        // Adds 8 of horizontal room and keeps the height at 16 or more.
        return new System.Windows.Size(text.Width + 8, Math.Max(16, text.Height + 2));
    }
}

public sealed class BoolViewer : ICellViewer
{
    public bool CanRender(Type? valueType, object? value)
        => value is bool || TypeUtil.Strip(valueType) == typeof(bool);

    // Draw the shared native check glyph (Fast.Wpf.BoolCheckRender), then run the shared
    // identity-color checkbox swatch.
    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        // A null or non-bool value paints nothing, not even an empty box.
        if (ctx.Value is not bool b) return;
        BoolCheckRender.Render(dc, bounds, b, ctx.Palette.Brush("CheckBoxBorderColor"), ctx.Foreground,
            ctx.HAlign, ctx.PaddingX, ctx.Zoom, false, null, false,
            IdentityColorPaint.HaloBrush(ctx), false);
        IdentityColorPaint.ApplyCheckboxSwatch(dc, bounds, ctx);
    }

    public System.Windows.Size MeasureContent(CellRenderContext ctx)
        => IdentityColorPaint.Measure(new System.Windows.Size(16, 16), ctx);
}

// In-cell sparkline: bars around a zero baseline, or a polyline.
public sealed class ChartViewer : ICellViewer
{
    public bool CanRender(Type? valueType, object? value)
        => value is ChartData || valueType == typeof(ChartData);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        // Returning on an empty series also protects the Min and Max calls below, which need at
        // least one element.
        if (ctx.Value is not ChartData chart || chart.Values.Count == 0) return;

        var plot = new Rect(bounds.X + ctx.PaddingX, bounds.Y + ctx.PaddingY,
            Math.Max(0, bounds.Width - 2 * ctx.PaddingX), Math.Max(0, bounds.Height - 2 * ctx.PaddingY));
        // A plot area under 4 units in either direction is not worth drawing.
        if (plot.Width < 4 || plot.Height < 4) return;

        // The range always includes zero so bars grow from a baseline: {2, 5} gives 0..5, and {-3,
        // 4} gives -3..4, a range of 7.
        double min = Math.Min(0, chart.Values.Min());
        double max = Math.Max(0, chart.Values.Max());
        // The 1e-9 floor stops a division by zero when every value is zero.
        double range = Math.Max(1e-9, max - min);
        SolidColorBrush brush = ctx.Palette.Brush("CurrentCellColor");

        // Clips to the plot so that the 1-unit minimum bar sizes cannot spill out. The Pop at the
        // end removes this clip.
        dc.PushClip(new RectangleGeometry(plot));
        if (chart.Bars)
        {
            int count = chart.Values.Count;
            // The gap is 20% of each bar's share, capped at 2: a 40-wide plot with 10 values gives
            // a gap of 0.8 and bars (40 - 7.2) / 10 = 3.28 wide.
            double gap = Math.Min(2, plot.Width / count * 0.2);
            double barWidth = (plot.Width - gap * (count - 1)) / count;
            for (int i = 0; i < count; i++)
            {
                double value = chart.Values[i];
                // Baseline y position: with {-3, 4} and a plot 70 high, it sits 3/7 × 70 = 30
                // above the bottom.
                double zeroY = plot.Bottom - (0 - min) / range * plot.Height;
                double valueY = plot.Bottom - (value - min) / range * plot.Height;
                double top = Math.Min(zeroY, valueY);
                // A height of at least 1 keeps zero values visible as a sliver.
                double height = Math.Max(1, Math.Abs(zeroY - valueY));
                dc.DrawRectangle(brush, null, new Rect(plot.X + i * (barWidth + gap), top, Math.Max(1, barWidth), height));
            }
        }
        else
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext g = geometry.Open())
            {
                for (int i = 0; i < chart.Values.Count; i++)
                {
                    // Points span the plot from left edge to right edge. Max(1, count - 1) lets a
                    // single point sit at the left instead of dividing by zero.
                    var point = new Point(
                        plot.X + plot.Width * i / Math.Max(1, chart.Values.Count - 1),
                        plot.Bottom - (chart.Values[i] - min) / range * plot.Height);
                    // The first point opens an unfilled, unclosed figure, and the later points
                    // extend it as stroked lines.
                    if (i == 0) g.BeginFigure(point, false, false);
                    else g.LineTo(point, true, true);
                }
            }
            geometry.Freeze();
            // The line thickness scales with the cell zoom.
            dc.DrawGeometry(null, new Pen(brush, 1.4 * ctx.Zoom), geometry);
        }
        dc.Pop();
    }

    public System.Windows.Size MeasureContent(CellRenderContext ctx) => new(80, 20);
}

// A cell value that paints as a plain rounded color swatch.
public readonly record struct ColorSwatchCell(FastColor Color);

public sealed class ColorSwatchViewer : ICellViewer
{
    public bool CanRender(Type? valueType, object? value)
        => value is ColorSwatchCell || TypeUtil.Strip(valueType) == typeof(ColorSwatchCell);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (ctx.Value is not ColorSwatchCell cell) return;
        Color color = ThemePalette.ToColor(cell.Color);
        // The inset is 4 × zoom but never below 3: a zoom of 2 gives 8.
        double inset = Math.Max(3, 4 * ctx.Zoom);
        // A square sized from the shorter side: a 20-high cell at zoom 1 gives a 12-unit swatch.
        double size = Math.Min(bounds.Width, bounds.Height) - inset * 2;
        if (size < 6) return;
        var rect = new Rect(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        double radius = Math.Max(2, 3 * ctx.Zoom);
        dc.DrawRoundedRectangle(brush, null, rect, radius, radius);
    }

    public System.Windows.Size MeasureContent(CellRenderContext ctx) => new(28, 22);
}

public sealed class ColorViewer : ICellViewer
{
    public bool CanRender(Type? valueType, object? value)
        => value is FastColor || value is Color
            || TypeUtil.Strip(valueType) == typeof(FastColor) || TypeUtil.Strip(valueType) == typeof(Color);

    // Shared #AARRGGBB text form of a color value.
    public static string FormatHex(object? value) => value switch
    {
        FastColor fastColor => fastColor.ToHex(),
        Color c => $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}",
        _ => value?.ToString() ?? string.Empty,
    };

    /// <summary>
    /// Maps both supported color types to a WPF Color. Anything else gives null, and Render then
    /// draws nothing.
    /// </summary>
    private static Color? Resolve(object? value) => value switch
    {
        FastColor fastColor => ThemePalette.ToColor(fastColor),
        Color c => c,
        _ => null,
    };

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (Resolve(ctx.Value) is not { } color) return;
        double inset = Math.Max(3, 4 * ctx.Zoom);
        double size = Math.Min(bounds.Width, bounds.Height) - inset * 2;
        if (size < 4) return;
        var rect = new Rect(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        double radius = Math.Max(2, 3 * ctx.Zoom);
        // Outlined in the cell foreground, with a width that scales with zoom.
        var pen = new Pen(ctx.Foreground, 0.8 * ctx.Zoom);
        pen.Freeze();
        dc.DrawRoundedRectangle(brush, pen, rect, radius, radius);
    }

    public System.Windows.Size MeasureContent(CellRenderContext ctx)
    {
        // Grows with zoom above 1 but never shrinks: zoom 1.5 gives 24, while zoom 0.5 stays at
        // 16.
        double side = 16 * Math.Max(1, ctx.Zoom);
        return new System.Windows.Size(side, side);
    }
}

public sealed class DateTimeViewer : ICellViewer
{
    public bool CanRender(Type? valueType, object? value)
    {
        // The runtime value decides first. The declared type is consulted only when the value is
        // null.
        if (value is DateTime or DateOnly or TimeOnly) return true;
        return value is null && TypeUtil.Strip(valueType) is { } type
            && (type == typeof(DateTime) || type == typeof(DateOnly) || type == typeof(TimeOnly));
    }

    /// <summary>
    /// Style.Format replaces the per-type defaults "g", "d" and "t". These ToString overloads
    /// format with the current culture.
    /// </summary>
    private static string Format(CellRenderContext ctx) => ctx.Value switch
    {
        DateTime dateTime => dateTime.ToString(ctx.Style?.Format ?? "g"),
        DateOnly date => date.ToString(ctx.Style?.Format ?? "d"),
        TimeOnly time => time.ToString(ctx.Style?.Format ?? "t"),
        string text => text,
        _ => string.Empty,
    };

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        // Paints the identity swatch and continues with the bounds it leaves for the text.
        bounds = IdentityColorPaint.ApplySwatch(dc, bounds, ctx);
        TextSpec spec = ctx.TextSpec(Format(ctx));
        ctx.TextCache.Draw(dc, bounds, in spec);
    }

    /// <summary>
    /// Measured on a single unwrapped line at unlimited width, and then adjusted for the swatch.
    /// </summary>
    public System.Windows.Size MeasureContent(CellRenderContext ctx)
        => IdentityColorPaint.Measure(
            ctx.TextCache.Measure(Format(ctx), ctx.Typeface, ctx.FontSize, false, double.PositiveInfinity), ctx);
}

public sealed class EnumViewer : ICellViewer
{
    /// <summary>
    /// Matches either an enum value or a declared enum type.
    /// </summary>
    public bool CanRender(Type? valueType, object? value)
        => value is Enum || (TypeUtil.Strip(valueType)?.IsEnum ?? false);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        bounds = IdentityColorPaint.ApplySwatch(dc, bounds, ctx);
        // Shows the enum's ToString form, and empty text for a null value.
        TextSpec spec = ctx.TextSpec(ctx.Value?.ToString() ?? string.Empty);
        ctx.TextCache.Draw(dc, bounds, in spec);
    }

    public System.Windows.Size MeasureContent(CellRenderContext ctx)
        => IdentityColorPaint.Measure(
            ctx.TextCache.Measure(ctx.Value?.ToString() ?? string.Empty, ctx.Typeface, ctx.FontSize, false, double.PositiveInfinity), ctx);
}
