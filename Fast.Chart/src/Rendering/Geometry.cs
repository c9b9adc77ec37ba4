/*
 * Small shared drawing helpers: a selection-rectangle drawer, per-thread paints and a path builder
 * that are reconfigured on every request, and binary searches over the first n entries of an
 * ascending double array.
 */
using SkiaSharp;

namespace Fast.Chart.Rendering;

internal static class SelectionRectRenderer
{
    public static void Draw(ChartTheme theme, SKCanvas canvas, SKRect r)
    {
        using var fill = new SKPaint { Style = SKPaintStyle.Fill, Color = theme.SelectionRectFill };
        // The border is drawn after the fill so the stroke lies on top, with antialiasing off for
        // a crisp 1 px edge.
        using var border = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1f, Color = theme.SelectionRectBorder, IsAntialias = false };
        canvas.DrawRect(r, fill);
        canvas.DrawRect(r, border);
    }
}

/// <summary>
/// Reusable SkiaSharp objects that are safe to share between sequential draws on one thread.
/// Paints and path builders used inside <c>async</c> methods that <c>await</c> will resume
/// on a different thread and must NOT use this cache (allocate fresh locals instead).
/// </summary>
internal static class PaintCache
{
    [ThreadStatic] private static SKPaint? _stroke;
    [ThreadStatic] private static SKPaint? _fill;
    [ThreadStatic] private static SKPathBuilder? _path;

    /// <summary>
    /// One dash pattern (5 on, 4 off) is shared by all threads; only the paints and the builder are
    /// per-thread.
    /// </summary>
    private static readonly SKPathEffect Dash = SKPathEffect.CreateDash([5f, 4f], 0f);

    public static SKPathBuilder Path()
    {
        // Each thread lazily creates one builder, and Reset clears the previous caller's geometry,
        // so a caller must finish with it before Path is called again on that thread.
        var b = _path ??= new SKPathBuilder();
        b.Reset();
        return b;
    }

    public static SKPaint Stroke(SKColor color, float width, bool dashed = false)
    {
        var p = _stroke ??= new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeJoin = SKStrokeJoin.Round, StrokeCap = SKStrokeCap.Round };
        p.Color = color;
        p.StrokeWidth = width;
        // PathEffect is cleared for solid strokes because the same paint may still carry the dash
        // from an earlier call.
        p.PathEffect = dashed ? Dash : null;
        return p;
    }

    public static SKPaint Fill(SKColor color)
    {
        var p = _fill ??= new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill };
        p.Color = color;
        return p;
    }
}

public static class SortedSearch
{
    /// <summary>
    /// Returns the first index in [0, n) whose value is not less than v, or n if there is none; a
    /// must be ascending in that range. With a = {1,3,3,5} and v = 3 it returns 1.
    /// </summary>
    public static int LowerBound(double[] a, int n, double v)
    {
        var lo = 0;
        var hi = n;
        while (lo < hi)
        {
            var m = (lo + hi) / 2;
            if (a[m] < v)
            {
                lo = m + 1;
            }
            else
            {
                hi = m;
            }
        }

        return lo;
    }

    /// <summary>
    /// Returns the first index whose value exceeds v; with a = {1,3,3,5} and v = 3 it returns 3, so
    /// UpperBound minus LowerBound counts the entries equal to v.
    /// </summary>
    public static int UpperBound(double[] a, int n, double v)
    {
        var lo = 0;
        var hi = n;
        while (lo < hi)
        {
            var m = (lo + hi) / 2;
            if (a[m] <= v)
            {
                lo = m + 1;
            }
            else
            {
                hi = m;
            }
        }

        return lo;
    }
}
