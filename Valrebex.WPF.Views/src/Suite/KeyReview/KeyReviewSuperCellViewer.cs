/*
 * Paints a KeyReviewSuperCell inside a grid cell. It fills the background by state, then lays out
 * the runs from KeyReviewSuperCellLayout left to right, starting a new line where a run asks for a
 * break and stopping when vertical space runs out. Flag runs become vector markers drawn right
 * after the preceding text. MeasureContent counts lines from the same runs, so auto-height rows
 * follow the painted layout.
 */
using System;
using Fast;
using Fast.Grid;
using Valrebex.Core.Extensions;
using System.Windows;
using System.Windows.Media;

namespace Valrebex.WPF.Views.Suite.KeyReview
{
    /// <summary>Custom WPF cell viewer that paints a compiled field-supercell result as multi-line rich text.</summary>
    public sealed class KeyReviewSuperCellViewer : ICellViewer
    {
        public bool CanRender(Type valueType, object value) =>
            value is KeyReviewSuperCell || valueType == typeof(KeyReviewSuperCell);

        public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
        {
            if (ctx.Value is not KeyReviewSuperCell cell) return;

            // Precedence is empty, then chosen, then qualified; anything else gets the fail fill.
            SolidColorBrush fill = cell.IsEmpty ? ctx.Palette.Brush("KeyReview.EmptyFill") :
                    cell.IsChosen ? ctx.Palette.Brush("KeyReview.ChosenFill") :
                    cell.IsQualified ? ctx.Palette.Brush("KeyReview.QualifiedFill") : ctx.Palette.Brush("KeyReview.FailFill");
            dc.DrawRectangle(fill, null, bounds);

            SolidColorBrush mute = ctx.Palette.Brush("KeyReview.Muted");
            SolidColorBrush pass = ctx.Palette.Brush("KeyReview.Pass");
            SolidColorBrush fail = ctx.Palette.Brush("KeyReview.Fail");
            SolidColorBrush concBrush = ctx.Palette.Brush("KeyReview.Concentration");
            if (cell.IsEmpty)
            {
                // An empty cell shows only "no peak", placed 35% down the cell.
                Draw(dc, bounds, ctx, "no peak", mute, false, 0.35);
                return;
            }

            // Left padding + first baseline.
            double pad = Math.Max(2, ctx.PaddingX);
            double x = bounds.X + pad;
            double y = bounds.Y + Math.Max(1, ctx.PaddingY);
            // The line height is 1.25 times the font size with a minimum of 12, so a 12-point font
            // gives 15.
            double lineH = Math.Max(ctx.FontSize * 1.25, 12);
            double maxW = bounds.Width - pad * 2;
            double left = bounds.X + pad;
            bool firstRun = true;

            foreach (KeyReviewSuperCellLayout.Run r in KeyReviewSuperCellLayout.EnumerateRuns(cell))
            {
                // A break requested by the first run on a line is ignored, so the cell never
                // starts with a blank line. Resetting firstRun stops the next run from getting a
                // separator.
                if (r.LineBreakBefore && !firstRun)
                {
                    y += lineH; x = left; firstRun = true;
                    // With top 0, bottom 40, PaddingY 1 and lineH 15, the second line at y=16 fits
                    // (16 ≤ 25), but the third at 31 does not, so drawing stops.
                    if (y > bounds.Bottom - lineH) break; // out of vertical space
                }

                if (r.IsFlags)
                {
                    // Paired after the previous segment on the same line/wrap, so its x continues
                    // from the run just drawn (no preceding space and no line jump).
                    DrawMarkersAfter(dc, x, y, lineH, cell, ctx);
                    firstRun = false;
                }
                else
                {
                    SolidColorBrush b = r.IsConcentration ? concBrush :
                        r.IsPass ? pass :
                        r.IsFail ? fail : mute;
                    // Runs that share a line are separated by two muted spaces.
                    if (!firstRun) x = DrawRun(dc, ctx, x, y, maxW, left, "  ", mute, false);
                    if (!string.IsNullOrWhiteSpace(r.Header))
                        x = DrawRun(dc, ctx, x, y, maxW, left, r.Header + " ", mute, r.IsConcentration);
                    // The value is bold for concentration and for passing deviations.
                    x = DrawRun(dc, ctx, x, y, maxW, left, r.Text, b, r.IsConcentration || r.IsPass);
                    firstRun = false;
                }
            }
        }

        /// <summary>Measured height for auto-height grids: line count × line height.</summary>
        public Size MeasureContent(CellRenderContext ctx)
        {
            // Empty cells and other values get a fixed 120×36.
            if (ctx.Value is not KeyReviewSuperCell cell || cell.IsEmpty) return new Size(120, 36);
            int lines = 1;
            foreach (KeyReviewSuperCellLayout.Run r in KeyReviewSuperCellLayout.EnumerateRuns(cell))
                if (r.LineBreakBefore) lines++;
            double lineH = Math.Max(ctx.FontSize * 1.25, 12);
            // For 3 lines, a 12-point font and PaddingY 1, the height is 2 + 45 = 47; it is never
            // below 36.
            double h = Math.Max(2, ctx.PaddingY) * 2 + lines * lineH;
            return new Size(160, Math.Max(36, h));
        }

        /// <summary>Vector markers drawn AFTER the last text run (same wrap position):
        /// up-triangle for "too high", pass-coloured dot for accepted, fail-coloured dot for rejected.</summary>
        private static void DrawMarkersAfter(DrawingContext dc, double x, double y, double lineH,
            KeyReviewSuperCell cell, CellRenderContext ctx)
        {
            const double size = 9;
            // This vertically centers the 9-unit marker in the line. With lineH 15, the offset is
            // 3 + 1.35 = 4.35 below y.
            double my = y + Math.Max(0, (lineH - size) / 2) + 2.7 - 1.35;
            // There is an 8-unit gap before the first marker and another after the triangle.
            // Accepted takes precedence, so at most one dot is drawn.
            x += 8;
            if (cell.IsAboveHighestLevel)
            {
                DrawUpTriangle(dc, new Rect(x, my, size, size), ctx.Palette.Brush("KeyReview.TooHigh"));
                x += size + 8;
            }
            if (cell.IsManuallyAccepted)
            {
                DrawDot(dc, x, my, size, ctx.Palette.Brush("KeyReview.Pass"));
            }
            else if (cell.IsManuallyRejected)
            {
                DrawDot(dc, x, my, size, ctx.Palette.Brush("KeyReview.Fail"));
            }
        }

        private static void DrawDot(DrawingContext dc, double x, double y, double size, Brush brush) =>
            dc.DrawEllipse(brush, null, new Point(x + size / 2, y + size / 2), size / 2, size / 2);

        private static void DrawUpTriangle(DrawingContext dc, Rect box, Brush brush)
        {
            var geom = new StreamGeometry();
            using (StreamGeometryContext g = geom.Open())
            {
                g.BeginFigure(new Point(box.X + box.Width / 2, box.Y), true, true);
                g.LineTo(new Point(box.Right, box.Bottom), true, true);
                g.LineTo(new Point(box.X, box.Bottom), true, true);
            }
            // Freezing makes the geometry read-only before it is drawn.
            geom.Freeze();
            dc.DrawGeometry(brush, null, geom);
        }

        private static void Draw(DrawingContext dc, Rect bounds, CellRenderContext ctx, string text,
            Brush brush, bool bold, double yFrac)
        {
            Typeface tf = ctx.Palette.GetTypeface(ctx.Typeface.FontFamily.Source, bold, false);
            FormattedText ft = ctx.TextCache.Get(text, tf, ctx.FontSize, brush);
            // The text is positioned by PaddingX and a fraction of the height only, with no width
            // check.
            dc.DrawText(ft, new Point(bounds.X + ctx.PaddingX, bounds.Y + bounds.Height * yFrac));
        }

        /// <summary>Draws one styled run at (x,y), skipping it when it would pass the right bound; returns the new x.</summary>
        private static double DrawRun(DrawingContext dc, CellRenderContext ctx, double x, double y, double maxW, double left,
            string text, Brush brush, bool bold)
        {
            if (string.IsNullOrEmpty(text)) return x;
            var tf = ctx.Palette.GetTypeface(ctx.Typeface.FontFamily.Source, bold, false);
            FormattedText ft = ctx.TextCache.Get(text, tf, ctx.FontSize, brush);
            // A run that would pass maxW is skipped rather than wrapped, unless it starts at the
            // left edge, where it always draws. Returning x unchanged lets later, shorter runs
            // still fit.
            if (x - left + ft.WidthIncludingTrailingWhitespace > maxW && x > left) return x;
            dc.DrawText(ft, new Point(x, y));
            return x + ft.WidthIncludingTrailingWhitespace;
        }
    }
}
