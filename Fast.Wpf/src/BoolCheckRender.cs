using System.Windows;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>Draws the check box (or radio) mark that check controls and grid cells share.</summary>
public static class BoolCheckRender
{
    /// <summary>Side of the box at zoom 1.</summary>
    public const double BoxSize = 13;

    /// <summary>
    /// Where the box sits in <paramref name="bounds"/>: aligned by <paramref name="hAlign"/> with
    /// <paramref name="paddingX"/> from the edge, centred vertically. With <paramref name="fitToBounds"/>
    /// the box shrinks to fit a smaller cell.
    /// </summary>
    public static bool TryGetVisualRect(Rect bounds, HAlign hAlign, double paddingX, double zoom, out Rect rect, bool fitToBounds = false)
    {
        rect = default;
        if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            return false;
        var size = BoxSize * (zoom > 0 ? zoom : 1);
        if (fitToBounds)
            size = Math.Min(size, Math.Min(bounds.Width, bounds.Height));
        var x = hAlign switch
        {
            HAlign.Left => bounds.X + paddingX,
            HAlign.Right => bounds.Right - paddingX - size,
            _ => bounds.X + (bounds.Width - size) / 2
        };
        rect = new Rect(x, bounds.Y + (bounds.Height - size) / 2, size, size);
        return true;
    }

    /// <summary>
    /// Paints the box: optional identity halo, the box (filled with <paramref name="cellBackground"/>
    /// when <paramref name="paintCellBackground"/>), and the check, dot or indeterminate bar.
    /// </summary>
    public static void Render(DrawingContext dc, Rect bounds, bool isChecked, Brush border, Brush foreground,
        HAlign hAlign, double paddingX, double zoom, bool paintCellBackground = false, Brush? cellBackground = null,
        bool showIndeterminate = false, Brush? focusHaloBrush = null, bool circular = false)
    {
        if (!TryGetVisualRect(bounds, hAlign, paddingX, zoom, out var box, fitToBounds: true))
            return;
        var z = zoom > 0 ? zoom : 1;
        var fill = paintCellBackground ? cellBackground : null;
        var pen = new Pen(border, Math.Max(1, z));
        var center = new Point(box.X + box.Width / 2, box.Y + box.Height / 2);
        if (circular)
        {
            if (focusHaloBrush is not null)
                dc.DrawEllipse(focusHaloBrush, null, center, box.Width / 2 + 2 * z, box.Height / 2 + 2 * z);
            dc.DrawEllipse(fill ?? Brushes.Transparent, pen, center, box.Width / 2, box.Height / 2);
            if (isChecked)
                dc.DrawEllipse(foreground, null, center, box.Width * 0.22, box.Height * 0.22);
            return;
        }

        if (focusHaloBrush is not null)
        {
            var halo = box;
            halo.Inflate(2 * z, 2 * z);
            dc.DrawRoundedRectangle(focusHaloBrush, null, halo, 4 * z, 4 * z);
        }

        dc.DrawRoundedRectangle(fill ?? Brushes.Transparent, pen, box, 2 * z, 2 * z);
        if (showIndeterminate && !isChecked)
        {
            var bar = new Rect(box.X + box.Width * 0.25, center.Y - z, box.Width * 0.5, 2 * z);
            dc.DrawRectangle(foreground, null, bar);
            return;
        }

        if (!isChecked)
            return;
        var mark = new StreamGeometry();
        using (var ctx = mark.Open())
        {
            ctx.BeginFigure(new Point(box.X + box.Width * 0.22, box.Y + box.Height * 0.52), false, false);
            ctx.LineTo(new Point(box.X + box.Width * 0.42, box.Y + box.Height * 0.72), true, false);
            ctx.LineTo(new Point(box.X + box.Width * 0.78, box.Y + box.Height * 0.3), true, false);
        }

        mark.Freeze();
        dc.DrawGeometry(null, new Pen(foreground, 1.8 * z) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round }, mark);
    }
}
