/*
 * Draws series into the plot using the context's data-to-pixel mapping, either as a polyline or as
 * circle markers. DrawLine binary-searches s.X, so it relies on X being sorted ascending. It keeps
 * one point beyond each view edge. When there are more than twice as many visible points as plot
 * pixels and the line is solid, it reduces the points to one vertical run per pixel column through
 * AppendColumn. Otherwise every point becomes a vertex. DrawMarkers instead scans every point.
 */
using SkiaSharp;
using Fast.Chart.Core;

namespace Fast.Chart.Rendering;

/// <summary>
/// Draws <see cref="ChartSeries"/> inside the plot rect using the context's pixel mapping
/// (<see cref="IChartRenderContext.XToPx"/> / <see cref="IChartRenderContext.YToPx"/>).
/// </summary>
internal static class SeriesRenderer
{
    // ------------------------------------------------------------------ line

    public static void DrawLine(IChartRenderContext ctx, SKCanvas canvas,
        ChartSeries s, SKColor color, float strokeWidth, bool dashed)
    {
        int count = s.Count;
        if (count < 2) return;

        // One extra index on each side keeps the segments that cross the left and right plot
        // edges.
        int i0 = SortedSearch.LowerBound(s.X, count, ctx.ViewXMin) - 1;
        int i1 = SortedSearch.UpperBound(s.X, count, ctx.ViewXMax) + 1;
        i0 = Math.Max(0, i0);
        i1 = Math.Min(count - 1, i1);
        // Fewer than two points in range leaves nothing to connect, so nothing is drawn.
        if (i1 - i0 < 1) return;

        var path = PaintCache.Path();
        int visible = i1 - i0 + 1;
        float plotWidth = ctx.PlotRect.Width;

        // For example, 5000 visible points on a 500 px plot exceed 1000 and are reduced; dashed
        // lines always use the full-vertex path.
        if (visible > plotWidth * 2f && !dashed)
        {
            // One (minimum, maximum) run per pixel-column to keep geometry ~1 per px.
            int curCol = -1;
            float minY = 0f, maxY = 0f, firstY = 0f, lastY = 0f;
            bool started = false;

            for (int i = i0; i <= i1; i++)
            {
                float px = ctx.XToPx(s.X[i]);
                float py = ctx.YToPx(s.Y[i]);
                // Truncating px picks the column. Consecutive points in the same column merge;
                // reaching a different column flushes the previous run.
                int col = (int)px;
                if (col != curCol)
                {
                    if (curCol >= 0)
                    {
                        AppendColumn(path, curCol, minY, maxY, firstY, lastY, ref started);
                    }
                    curCol = col;
                    // A new column starts with its first point as its minimum, maximum and entry
                    // value.
                    minY = maxY = firstY = py;
                }
                else
                {
                    if (py < minY)
                    {
                        minY = py;
                    }
                    if (py > maxY)
                    {
                        maxY = py;
                    }
                }
                lastY = py;
            }
            if (curCol >= 0)
            {
                // The final column is still open after the loop and must be flushed.
                AppendColumn(path, curCol, minY, maxY, firstY, lastY, ref started);
            }
        }
        else
        {
            path.MoveTo(ctx.XToPx(s.X[i0]), ctx.YToPx(s.Y[i0]));
            for (int i = i0 + 1; i <= i1; i++)
            {
                path.LineTo(ctx.XToPx(s.X[i]), ctx.YToPx(s.Y[i]));
            }
        }

        using var built = path.Detach();
        canvas.DrawPath(built, PaintCache.Stroke(color, strokeWidth, dashed));
    }

    internal static void AppendColumn(SKPathBuilder path, int col,
        float minY, float maxY, float firstY, float lastY, ref bool started)
    {
        // Vertices sit at the column centre.
        float x = col + 0.5f;
        if (!started)
        {
            // Only the first column moves the pen; later columns draw a line from the previous
            // column's exit point.
            path.MoveTo(x, firstY);
            started = true;
        }
        else
        {
            path.LineTo(x, firstY);
        }
        // For example, a column entered at 10 that spans 4..20 and exits at 12 draws 10→4→20→12. A
        // spread of 0.5 px or less skips the extremes.
        if (maxY - minY > 0.5f)
        {
            // Bracket the column's full range so extremes survive decimation.
            path.LineTo(x, minY);
            path.LineTo(x, maxY);
        }
        path.LineTo(x, lastY);
    }

    // ------------------------------------------------------------------ markers

    public static void DrawMarkers(IChartRenderContext ctx, SKCanvas canvas,
        ChartSeries s, SKColor color, float radius = 3.5f)
    {
        SKPaint fill = PaintCache.Fill(color);
        // The ring is stroked in the background colour at the same radius, so overlapping markers
        // stay distinguishable.
        SKPaint ring = PaintCache.Stroke(ctx.Theme.Background, 1.2f);

        int count = s.Count;
        for (int i = 0; i < count; i++)
        {
            // Only x is checked against the view; y is not filtered here.
            if (s.X[i] < ctx.ViewXMin || s.X[i] > ctx.ViewXMax) continue;
            float px = ctx.XToPx(s.X[i]), py = ctx.YToPx(s.Y[i]);
            canvas.DrawCircle(px, py, radius, fill);
            canvas.DrawCircle(px, py, radius, ring);
        }
    }
}
