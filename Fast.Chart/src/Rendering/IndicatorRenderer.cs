/*
 * Draws small overlays inside a chart's plot rectangle: quality-indicator chips, a cursor readout,
 * a multi-line corner label and tooltips. Each renderer measures text with the given font, builds
 * a box from the plot or the given bounds, and draws with the caller's paint, overwriting its
 * Style and Color as it goes. For indicators, Draw sizes the chips and decides between a column
 * and a row. FindBestOrigin then places the block by obstacle overlap, a fixed preference order
 * and closeness to the edges, and DrawChipsAt and DrawChip paint the chips.
 */
using System.Linq;
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Rendering;

// Quality indicators are chips: a colored dot and a short string on a tinted background. The cluster is
// laid out once, at the position with the least overlap with other overlays, and clamped into the plot.
// When space runs out, trailing chips are dropped.
internal static class IndicatorRenderer
{
    public static void Draw(IChartRenderContext ctx, SKCanvas canvas, SKFont font, SKPaint paint,
        IReadOnlyList<QualityIndicator> indicators, IReadOnlyList<SKRect> obstacles, IndicatorEdge prefer = IndicatorEdge.Right)
    {
        if (indicators.Count is 0)
        {
            return;
        }

        var theme = ctx.Theme;
        var plot = ctx.PlotRect;
        // A chip is one line of text plus 3 px above and below it; chips are separated by a 3 px
        // gap.
        var chipH = font.Spacing + 6f;
        var sizes = new List<(QualityIndicator Ind, float W)>(indicators.Count);
        var maxChipW = 0f;
        var totalRowH = 0f;
        foreach (var ind in indicators)
        {
            var w = font.MeasureText(ind.Text) + 18f;
            sizes.Add((ind, w));
            maxChipW = Math.Max(maxChipW, w);
            totalRowH += chipH + 3f;
        }

        // The loop added a gap after every chip, so removing the last one gives n*chipH + (n-1)*3;
        // three chips 20 px tall give 66.
        totalRowH -= 3f;
        // Chips are stacked in a column when it fits within the plot height less a 4 px margin top
        // and bottom; otherwise they go in a single row.
        var vertical = totalRowH <= plot.Height - 8f;
        // A vertical stack is as wide as the widest chip; a single row sums chips (+ gaps).
        var blockW = vertical ? maxChipW : sizes.Sum(s => s.W) + 3f * (sizes.Count - 1);
        var blockH = vertical ? totalRowH : chipH;
        // The block is clamped to the plot less its margins, but to no less than 20 px wide or one
        // chip tall, so there is still a block to place on very small plots.
        blockW = Math.Min(blockW, Math.Max(20f, plot.Width - 8f));
        blockH = Math.Min(blockH, Math.Max(chipH, plot.Height - 8f));

        var origin = FindBestOrigin(plot, blockW, blockH, pad: 4f, obstacles, prefer);
        DrawChipsAt(canvas, font, paint, theme, sizes, origin, chipH, gap: 3f, vertical, plot);
    }

    /// <summary>
    /// Scores nine candidate origins (corners, edge midpoints, centre) as overlap area plus a
    /// preference value plus 0.15 times edge pressure, and keeps the lowest. If that one still
    /// covers more than 1 square px of obstacles, a 7 by 7 grid is searched for a position with
    /// less overlap.
    /// </summary>
    private static SKPoint FindBestOrigin(SKRect plot, float blockW, float blockH, float pad,
        IReadOnlyList<SKRect> obstacles, IndicatorEdge prefer)
    {
        var minX = plot.Left + pad;
        var maxX = plot.Right - pad - blockW;
        var minY = plot.Top + pad;
        var maxY = plot.Bottom - pad - blockH;
        // When the block is wider or taller than the room left, the range collapses to the padded
        // left or top edge, and the block overflows to the right or bottom.
        if (maxX < minX)
        {
            maxX = minX;
        }

        if (maxY < minY)
        {
            maxY = minY;
        }

        ReadOnlySpan<SKPoint> candidates =
        [
            new(minX, minY), new(maxX, minY), new(minX, maxY), new(maxX, maxY),
            new((minX + maxX) * 0.5f, minY), new((minX + maxX) * 0.5f, maxY),
            new(minX, (minY + maxY) * 0.5f), new(maxX, (minY + maxY) * 0.5f),
            new((minX + maxX) * 0.5f, (minY + maxY) * 0.5f),
        ];

        // Preference values are indexed like the candidates and are added to the overlap area. For
        // TopLeft the order is top-left, top-middle, top-right, then left-middle; otherwise it is
        // top-right, top-middle, top-left, then right-middle. The centre comes last in both.
        ReadOnlySpan<float> preferPriority = prefer is IndicatorEdge.TopLeft
            ? [0, 2, 6, 4, 1, 5, 3, 3.5f, 8]
            : [2, 0, 6, 4, 1, 5, 3.5f, 3, 8];
        // Starts at the preferred corner and is replaced by the lowest-scoring candidate.
        var best = candidates[prefer is IndicatorEdge.TopLeft ? 0 : 1];
        var bestScore = float.MaxValue;
        var bestOverlap = float.MaxValue;
        for (var idx = 0; idx < candidates.Length; idx++)
        {
            var c = candidates[idx];
            var o = new SKPoint(Math.Clamp(c.X, minX, maxX), Math.Clamp(c.Y, minY, maxY));
            var block = new SKRect(o.X, o.Y, o.X + blockW, o.Y + blockH);
            var overlap = OverlapScore(block, obstacles);
            var score = overlap + preferPriority[idx];
            // Weighting edge pressure by 0.15 makes a block 10 px closer to an edge cost 1.5,
            // which is on the scale of the steps between preference values.
            score += EdgePressure(block, plot) * 0.15f;
            if (score < bestScore)
            {
                bestScore = score;
                bestOverlap = overlap;
                best = o;
            }
        }

        if (bestOverlap > 1f)
        {
            const int steps = 6;
            for (var yi = 0; yi <= steps; yi++)
            {
                for (var xi = 0; xi <= steps; xi++)
                {
                    var x = minX + (maxX - minX) * (xi / (float)steps);
                    var y = minY + (maxY - minY) * (yi / (float)steps);
                    var block = new SKRect(x, y, x + blockW, y + blockH);
                    var overlap = OverlapScore(block, obstacles);
                    // A grid point is taken only if it beats the current overlap by more than 1
                    // square px, and preference and edge pressure are ignored here. The search
                    // stops once overlap is effectively zero.
                    if (overlap + 1f < bestOverlap)
                    {
                        bestOverlap = overlap;
                        best = new SKPoint(x, y);
                        if (overlap <= 0.01f)
                        {
                            return best;
                        }
                    }
                }
            }
        }

        return best;
    }

    /// <summary>
    /// Adds up the intersection area of the block with each obstacle, so a region where obstacles
    /// overlap each other is counted once per obstacle.
    /// </summary>
    private static float OverlapScore(SKRect block, IReadOnlyList<SKRect> obstacles)
    {
        var sum = 0f;
        foreach (var ob in obstacles)
        {
            if (!block.IntersectsWith(ob))
            {
                continue;
            }

            var overlap = block;
            overlap.Intersect(ob);
            sum += Math.Max(0f, overlap.Width) * Math.Max(0f, overlap.Height);
        }

        return sum;
    }

    /// <summary>
    /// For each side, adds how far the block lies inside a 10 px band along the plot edge. A block
    /// 4 px from the left edge adds 6, and sides more than 10 px away add nothing.
    /// </summary>
    private static float EdgePressure(SKRect block, SKRect plot)
    {
        var p = 0f;
        if (block.Left - plot.Left < 10f)
        {
            p += 10f - (block.Left - plot.Left);
        }

        if (plot.Right - block.Right < 10f)
        {
            p += 10f - (plot.Right - block.Right);
        }

        if (block.Top - plot.Top < 10f)
        {
            p += 10f - (block.Top - plot.Top);
        }

        if (plot.Bottom - block.Bottom < 10f)
        {
            p += 10f - (plot.Bottom - block.Bottom);
        }

        return p;
    }

    private static void DrawChipsAt(SKCanvas canvas, SKFont font, SKPaint paint, ChartTheme theme,
        List<(QualityIndicator Ind, float W)> sizes, SKPoint origin, float chipH, float gap, bool vertical, SKRect plot)
    {
        var x = origin.X;
        var y = origin.Y;
        foreach (var (ind, rawW) in sizes)
        {
            // Each chip is cut to the room left before the plot's right edge less 2 px. Once that
            // room is under 12 px, this chip and all later ones are dropped.
            var w = Math.Min(rawW, plot.Right - x - 2f);
            if (w < 12f)
            {
                break;
            }

            // Drawing stops at the first chip that would end more than half a pixel below the
            // plot, because later chips sit at the same or a greater y.
            if (y + chipH > plot.Bottom + 0.5f)
            {
                return;
            }

            var box = new SKRect(x, y, x + w, y + chipH);
            DrawChip(canvas, font, paint, theme, ind, box);
            if (vertical)
            {
                y += chipH + gap;
            }
            else
            {
                x += w + gap;
            }
        }
    }

    private static void DrawChip(SKCanvas canvas, SKFont font, SKPaint paint, ChartTheme theme, QualityIndicator ind, SKRect box)
    {
        var toneColor = ColorFor(theme, ind.Tone);
        paint.Style = SKPaintStyle.Fill;
        // The background uses the tone colour at alpha 40 of 255, and the dot uses it fully
        // opaque.
        paint.Color = toneColor.WithAlpha(40);
        canvas.DrawRoundRect(box, 3f, 3f, paint);

        paint.Color = toneColor;
        canvas.DrawCircle(box.Left + 7f, box.MidY, 3.2f, paint);

        paint.Color = theme.Foreground;
        // The baseline sits half the cap height below the box centre, which centres capital
        // letters vertically.
        var by = box.MidY + font.Metrics.CapHeight / 2f;
        canvas.DrawText(ind.Text, box.Left + 13f, by, SKTextAlign.Left, font, paint);
    }

    /// <summary>
    /// Any tone other than the two named ones maps to NegativeIndicator.
    /// </summary>
    private static SKColor ColorFor(ChartTheme theme, IndicatorTone tone)
    {
        return tone switch
        {
            IndicatorTone.WithinLimits => theme.PositiveIndicator,
            IndicatorTone.NegativeError => theme.LowIndicator,
            _ => theme.NegativeIndicator,
        };
    }
}

/// <summary>
/// Draws one line of text in a box 4 px below the top of the plot. Any corner value other than
/// TopLeft puts it at the right.
/// </summary>
internal static class CursorReadoutRenderer
{
    public static void Draw(IChartRenderContext ctx, SKCanvas canvas, SKFont font, SKPaint paint, string text,
        CursorReadoutCorner corner = CursorReadoutCorner.TopLeft)
    {
        var theme = ctx.Theme;
        var plot = ctx.PlotRect;
        const float pad = 6f;
        const float innerPadV = 4f;
        var textW = font.MeasureText(text);
        var boxW = textW + pad * 2f;
        var boxH = font.Spacing + innerPadV * 2f;
        var ox = corner == CursorReadoutCorner.TopLeft
            ? plot.Left + 4f
            : plot.Right - boxW - 4f;
        var oy = plot.Top + 4f;
        var box = new SKRect(ox, oy, ox + boxW, oy + boxH);
        paint.Style = SKPaintStyle.Fill;
        paint.Color = theme.PlotBackground.WithAlpha(210);
        canvas.DrawRoundRect(box, 3f, 3f, paint);
        paint.Color = theme.AxisLine.WithAlpha(160);
        paint.Style = SKPaintStyle.Stroke;
        paint.StrokeWidth = 1f;
        canvas.DrawRoundRect(box, 3f, 3f, paint);
        paint.Style = SKPaintStyle.Fill;
        paint.Color = theme.Foreground;
        // The baseline is one line spacing below the inner padding, raised by the descent so that
        // descenders stay inside the box.
        var by = oy + innerPadV + font.Spacing - font.Metrics.Descent;
        canvas.DrawText(text, ox + pad, by, SKTextAlign.Left, font, paint);
    }
}

// Draws a multi-line label in the top-left corner of the plot, shifted down when it must sit below the
// Y axis's exponent text.
internal static class CornerLabelRenderer
{
    public static void Draw(IChartRenderContext ctx, SKCanvas canvas, SKFont font, SKPaint paint, string label, bool belowYExponent)
    {
        paint.Color = ctx.Theme.MutedForeground;
        var plot = ctx.PlotRect;
        // The first baseline is one line spacing below the plot top, and each later line moves
        // down by the same spacing.
        var y = plot.Top + font.Spacing;
        if (belowYExponent)
        {
            y += font.Spacing * 0.85f;
        }

        foreach (var line in label.Split('\n'))
        {
            canvas.DrawText(line, plot.Left + 6f, y, SKTextAlign.Left, font, paint);
            y += font.Spacing;
        }
    }

    /// <summary>
    /// Returns the area Draw's text roughly covers: from 2 px left of the text to 4 px past its
    /// widest line, and from 2 px below the plot top (plus the same exponent shift) down one
    /// spacing per line plus 4 px. An empty label still counts as one line.
    /// </summary>
    public static SKRect Measure(IChartRenderContext ctx, SKFont font, string label, bool belowYExponent)
    {
        var plot = ctx.PlotRect;
        var y = plot.Top + 2f;
        if (belowYExponent)
        {
            y += font.Spacing * 0.85f;
        }

        var maxW = 0f;
        var lines = 0;
        foreach (var line in label.Split('\n'))
        {
            maxW = Math.Max(maxW, font.MeasureText(line));
            lines++;
        }

        return new SKRect(plot.Left + 4f, y, plot.Left + 10f + maxW, y + lines * font.Spacing + 4f);
    }
}

// A tooltip is its own little panel: a rounded background with padding, kept inside the given bounds and
// anchored near the pointer or centered above the anchor. Newlines are real line breaks.
internal static class TooltipRenderer
{
    public static void Draw(IChartRenderContext ctx, SKCanvas canvas, SKFont font, SKPaint paint, SKRect bounds, SKPoint anchor, string text, TooltipPlacement placement = TooltipPlacement.NearPointer)
    {
        var theme = ctx.Theme;
        var lines = text.Split('\n');
        var maxW = 0f;
        foreach (var line in lines)
        {
            maxW = Math.Max(maxW, font.MeasureText(line));
        }

        // Each line takes one font spacing, plus 4 px padding at the top and bottom; the width is
        // the widest line plus 7 px on each side.
        var h = lines.Length * font.Spacing + 8f;
        var w = maxW + 14f;
        float ox, oy;
        // BottomCenter puts the box's bottom edge on the anchor, centres it horizontally and
        // clamps it left and right. If it would rise above the bounds, it moves to 8 px below the
        // anchor.
        if (placement == TooltipPlacement.BottomCenter)
        {
            ox = anchor.X - w * 0.5f;
            oy = anchor.Y - h;
            if (ox < bounds.Left)
            {
                ox = bounds.Left;
            }

            if (ox + w > bounds.Right)
            {
                ox = bounds.Right - w;
            }

            if (oy < bounds.Top)
            {
                oy = anchor.Y + 8f;
            }
        }
        else
        {
            // Otherwise the box sits 12 px right of and below the pointer, and flips to the other
            // side with an 8 px gap if it would cross the right or bottom bound. It is then
            // clamped to the left and top, so those bounds win when the box is larger than the
            // bounds.
            ox = anchor.X + 12f;
            oy = anchor.Y + 12f;
            if (ox + w > bounds.Right)
            {
                ox = anchor.X - w - 8f;
            }

            if (oy + h > bounds.Bottom)
            {
                oy = anchor.Y - h - 8f;
            }

            if (ox < bounds.Left)
            {
                ox = bounds.Left;
            }

            if (oy < bounds.Top)
            {
                oy = bounds.Top;
            }
        }

        var box = new SKRect(ox, oy, ox + w, oy + h);

        paint.Style = SKPaintStyle.Fill;
        paint.Color = theme.TooltipBackground;
        canvas.DrawRoundRect(box, 4f, 4f, paint);
        paint.Style = SKPaintStyle.Fill;
        paint.Color = theme.TooltipForeground;
        // The first baseline is placed like the cursor readout's: top padding plus one spacing,
        // less the descent.
        var ty = oy + 4f + font.Spacing - font.Metrics.Descent;
        foreach (var line in lines)
        {
            canvas.DrawText(line, ox + 7f, ty, SKTextAlign.Left, font, paint);
            ty += font.Spacing;
        }
    }
}
