/*
 * Parses HtmlContent.Html with HtmlLite into plain text plus style runs whose offsets index the
 * whole text. The text is drawn line by line, one segment per run or per gap between runs, with a
 * bold/italic typeface and underline chosen per segment. Drawing is clipped to the cell after the
 * identity swatch. MeasureContent parses again and sizes the cell by its longest line and its line
 * count.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Model;

namespace Fast.Grid.Viewers;

/// <summary>Renders <see cref="HtmlContent"/> as tag-stripped, style-preserving, identity-colored text.</summary>
public sealed class HtmlViewer : ICellViewer
{
    public bool CanRender(Type valueType, object? value) =>
        value is HtmlContent || valueType == typeof(HtmlContent);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (ctx.Value is not HtmlContent hc) return;
        var (text, runs) = HtmlLite.Parse(hc.Html);
        if (text.Length == 0) return;
        bounds = IdentityColorPaint.ApplySwatch(dc, bounds, ctx);
        // The clip keeps long segments inside the cell; the later Pop balances it, and the early
        // returns come before the push.
        dc.PushClip(new RectangleGeometry(bounds));

        double x = bounds.X + ctx.PaddingX;
        double y = bounds.Y + ctx.PaddingY;
        int absStart = 0;
        double lineH = ctx.TextCache.Measure("Ag", ctx.Typeface, ctx.FontSize).Height;

        // Split keeping offsets so run indices stay absolute.
        foreach (var line in text.Split('\n'))
        {
            double cx = x;
            int p = 0;
            while (p < line.Length)
            {
                int abs = absStart + p;
                // When no run covers the position the default run has Length 0 and false flags, so
                // the segment is plain text.
                var run = runs.FirstOrDefault(r => abs >= r.Start && abs < r.Start + r.Length);
                // For the line "abcdef" at absStart 10 with one run at Start 13, Length 2, the
                // segments are "abc" (unstyled, ending where the run starts), then "de" (the run),
                // then "f". A run that continues past the line is capped at line.Length.
                int next = run.Length > 0
                    ? System.Math.Min(line.Length, run.Start + run.Length - absStart)
                    : NextRunBoundary(runs, abs, absStart, line.Length);
                string seg = line.Substring(p, next - p);

                var tf = ctx.Palette.GetTypeface(ctx.Typeface.FontFamily.Source, run.Bold, run.Italic);
                var ft = ctx.TextCache.Get(seg, tf, ctx.FontSize, ctx.Foreground);
                // The empty collection clears any underline when the run has none.
                ft.SetTextDecorations(run.Underline ? System.Windows.TextDecorations.Underline : new System.Windows.TextDecorationCollection());
                dc.DrawText(ft, new Point(cx, y));
                cx += ft.WidthIncludingTrailingWhitespace;
                p = next;
            }
            // The +1 accounts for the '\n' removed by Split, so later lines keep absolute offsets.
            absStart += line.Length + 1;
            y += lineH;
        }
        dc.Pop();
    }

    private static int NextRunBoundary(System.Collections.Generic.List<HtmlLite.Run> runs, int abs, int lineStart, int lineLength)
    {
        int end = lineStart + lineLength;
        foreach (var r in runs)
            if (r.Start > abs && r.Start < end) end = r.Start;
        return end - lineStart;
    }

    public Size MeasureContent(CellRenderContext ctx)
    {
        if (ctx.Value is not HtmlContent hc) return Size.Empty;
        var (text, _) = HtmlLite.Parse(hc.Html);
        // Trailing newlines are trimmed so they don't count as extra lines; height is one measured
        // line times the line count.
        text = text.TrimEnd('\r', '\n');
        if (text.Length == 0) return Size.Empty;
        // The line with the most characters is measured in the bold face of the cell font.
        string widest = text.Split('\n').OrderByDescending(l => l.Length).FirstOrDefault() ?? string.Empty;
        var ft = ctx.TextCache.Measure(widest,
            ctx.Palette.GetTypeface(ctx.Typeface.FontFamily.Source, bold: true, italic: false), ctx.FontSize);
        int lines = text.Count(c => c == '\n') + 1;
        return ft.IsEmpty ? Size.Empty : new Size(ft.Width, ft.Height * lines);
    }
}
