using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;

namespace Fast.Grid;

/// <summary>
/// The grid's text engine: <see cref="FormattedText"/> build + measure cache +
/// DPI-aware DrawText. Re-measuring the same (text, font) on every scroll is
/// pointless; one FormattedText per (text, typeface, size, brush, width) is
/// measured once and drawn many times.
///
/// LOGICAL-PIXEL DISCIPLINE: <see cref="PixelsPerDip"/> is the visual's
/// pixels-per-DIP (<c>1.0</c> at unscaled 96 DPI). FormattedText positions are
/// in DIPs regardless; we pass PPD to its pixelsPerDip ctor param and clip to
/// the DIP cell rect — we never multiply rect edges by PPD.
/// </summary>
public sealed class TextRenderCache
{
    /// <summary>
    /// Measured text keyed by content, font family, rounded size, bold/italic flags, brush colour,
    /// rounded width and wrap.
    /// </summary>
    private readonly Dictionary<(string text, string family, double size, bool bold, bool italic, int brushKey, double maxWidth, bool wrap),
        FormattedText> _cache = new();

    private readonly Dictionary<(string path, double maxWidth),
        string> _ellipsisCache = new();

    public double PixelsPerDip { get; set; } = 1.0;

    public void Clear()
    {
        _cache.Clear();
        _ellipsisCache.Clear();
    }

    public FormattedText Get(string text, Typeface typeface, double fontSize, Brush brush,
        double maxWidth = double.PositiveInfinity, bool wrap = false)
    {
        // Brush identity key packs alpha+RGB.
        int brushKey = brush is SolidColorBrush scb
            ? (scb.Color.A << 24) | (scb.Color.R << 16) | (scb.Color.G << 8) | scb.Color.B
            : brush.GetHashCode();
        // Size rounds to 2 decimals and width to 1, so 12.004 and 12.001 share a slot; an infinite
        // width is stored as -1. SemiBold and Bold share the bold flag.
        var key = (text, typeface.FontFamily.Source, Math.Round(fontSize, 2),
            typeface.Weight == System.Windows.FontWeights.SemiBold ||
            typeface.Weight == System.Windows.FontWeights.Bold,
            typeface.Style == System.Windows.FontStyles.Italic,
            brushKey, double.IsInfinity(maxWidth) ? -1 : Math.Round(maxWidth, 1), wrap);
        if (_cache.TryGetValue(key, out var ft)) return ft;

        // The check runs before insertion, so the count can reach 8001; when it is exceeded every
        // entry is dropped and rebuilt on demand.
        if (_cache.Count > 8000) _cache.Clear(); // coarse bound

        ft = new FormattedText(
            text,
            System.Globalization.CultureInfo.CurrentUICulture,
            System.Windows.FlowDirection.LeftToRight,
            typeface,
            fontSize,
            brush,
            pixelsPerDip: PixelsPerDip);

        // A zero or negative width leaves the text unbounded. Without wrap it is held to one line
        // and trimmed with an ellipsis.
        if (!double.IsInfinity(maxWidth) && maxWidth > 0)
        {
            ft.MaxTextWidth = maxWidth;
            if (!wrap) { ft.MaxLineCount = 1; ft.Trimming = System.Windows.TextTrimming.CharacterEllipsis; }
        }
        _cache[key] = ft;
        return ft;
    }

    /// <summary>Unwrapped (width includes trailing whitespace — leaders).</summary>
    public Size Measure(string text, Typeface typeface, double fontSize,
        bool wrap = false, double wrapWidth = double.PositiveInfinity)
    {
        // Callers test IsEmpty; empty text never reaches the cache.
        if (string.IsNullOrEmpty(text)) return Size.Empty;
        FormattedText ft = Get(text, typeface, fontSize, System.Windows.Media.Brushes.Black,
            wrap ? wrapWidth : double.PositiveInfinity, wrap);
        return new Size(ft.WidthIncludingTrailingWhitespace, ft.Height);
    }

    /// <summary>Bounding box of unwrapped (0,0,w,h) rotated by <paramref name="degrees"/> about its own center.</summary>
    public Size MeasureRotated(string text, Typeface typeface, double fontSize, double degrees,
        bool wrap = false, double wrapWidth = double.PositiveInfinity)
    {
        Size s = Measure(text, typeface, fontSize, wrap, wrapWidth);
        // Without this guard, Size.Empty would go through RotatedBounds and yield a meaningless
        // size.
        if (s.IsEmpty) return Size.Empty;
        return RotatedBounds(s, degrees);
    }

    public static Size RotatedBounds(Size size, double degrees)
    {
        double rad = degrees * Math.PI / 180.0;
        // Example: 100x20 at 90° gives 20x100; at 45° both sides are (100+20)·0.707 ≈ 84.9.
        double c = Math.Abs(Math.Cos(rad)), sn = Math.Abs(Math.Sin(rad));
        return new Size(size.Width * c + size.Height * sn, size.Width * sn + size.Height * c);
    }

    /// <summary>Axis detection: true for any rotation within 45° of vertical.</summary>
    public static bool IsVerticalTextRotation(double degrees)
    {
        // Folds negative angles into 0..360, so -90 becomes 270 and counts as vertical. Exactly 45
        // or 135 is horizontal.
        double m = ((degrees % 360) + 360) % 360;
        return m > 45 && m < 135 || m > 225 && m < 315;
    }

    /// <summary>
    /// Draw <paramref name="spec"/> aligned in <paramref name="cellRect"/>,
    /// clipped to it, honoring padding and rotation. Pure imperative draw.
    /// </summary>
    public void Draw(DrawingContext dc, Rect cellRect, in TextSpec spec)
    {
        // Cells of 1 DIP or less draw nothing.
        if (string.IsNullOrEmpty(spec.Text) || cellRect.Width <= 1 || cellRect.Height <= 1) return;

        var inner = new Rect(cellRect.X + spec.PaddingX, cellRect.Y + spec.PaddingY,
            Math.Max(0, cellRect.Width - 2 * spec.PaddingX),
            Math.Max(0, cellRect.Height - 2 * spec.PaddingY));
        if (inner.Width <= 0 || inner.Height <= 0) return;

        // Angles within 0.01° of zero take the plain, unrotated path.
        bool rotated = Math.Abs(spec.Rotation) > 0.01;
        FormattedText ft = rotated
            ? Get(spec.Text, spec.Typeface, spec.FontSize, spec.Brush,
                spec.Wrap ? Math.Sqrt(inner.Width * inner.Width + inner.Height * inner.Height) : double.PositiveInfinity,
                spec.Wrap)
            : Get(spec.Text, spec.Typeface, spec.FontSize, spec.Brush,
                inner.Width, spec.Wrap);

        ft.SetTextDecorations(spec.Underline ? System.Windows.TextDecorations.Underline : new System.Windows.TextDecorationCollection());

        // Clips to the whole cell, not the padded rect, so text may spill into the padding. The
        // Pop at the end of the method matches this push.
        dc.PushClip(new System.Windows.Media.RectangleGeometry(cellRect));
        if (!rotated)
        {
            // Capping at the inner width keeps overflowing centred or right-aligned text from
            // starting left of the padding.
            double w = Math.Min(ft.Width, inner.Width);
            double h = ft.Height;
            double x = spec.HAlign switch
            {
                HAlign.Center => inner.X + (inner.Width - w) / 2,
                HAlign.Right => inner.X + inner.Width - w,
                _ => inner.X,
            };
            double y = spec.VAlign switch
            {
                VAlign.Center => inner.Y + (inner.Height - h) / 2,
                VAlign.Bottom => inner.Y + inner.Height - h,
                _ => inner.Y,
            };
            dc.DrawText(ft, new Point(x, y));
        }
        else
        {
            // Align the rotated bounding box, then rotate about its center so
            // the text reads the same way whatever H/VAlign is.
            var unrotated = new Size(ft.WidthIncludingTrailingWhitespace, ft.Height);
            Size bbox = RotatedBounds(unrotated, spec.Rotation);
            double bx = spec.HAlign switch
            {
                HAlign.Center => inner.X + (inner.Width - bbox.Width) / 2,
                HAlign.Right => inner.X + inner.Width - bbox.Width,
                _ => inner.X,
            };
            double by = spec.VAlign switch
            {
                VAlign.Center => inner.Y + (inner.Height - bbox.Height) / 2,
                VAlign.Bottom => inner.Y + inner.Height - bbox.Height,
                _ => inner.Y,
            };
            var center = new Point(bx + bbox.Width / 2, by + bbox.Height / 2);
            // WPF turns positive angles clockwise with y pointing down, so negating makes positive
            // Rotation turn counter-clockwise.
            dc.PushTransform(new System.Windows.Media.RotateTransform(-spec.Rotation, center.X, center.Y));
            // The text is centred on the box centre, so after rotation it fills the aligned
            // bounding box.
            dc.DrawText(ft, new Point(center.X - unrotated.Width / 2, center.Y - unrotated.Height / 2));
            dc.Pop();
        }
        dc.Pop();
    }

    /// <summary>
    /// Ellipsis a path so it fits <paramref name="maxWidth"/> ("C:\...\Report.xlsx"
    /// — keep the head and the tail, the identity of a path lives at both ends).
    /// Non-path text uses <see cref="FormattedText.Trimming"/> instead.
    /// </summary>
    public string EllipsisPath(string path, Typeface typeface, double fontSize, double maxWidth)
    {
        // Size is rounded to 1 decimal here and width to a whole DIP.
        var ekey = (path + "|" + typeface.FontFamily.Source + "|" + Math.Round(fontSize, 1), Math.Round(maxWidth, 0));
        if (_ellipsisCache.TryGetValue(ekey, out string? cached)) return cached;

        string result = path;
        // Paths of 8 characters or fewer come back whole even when too wide.
        if (Measure(path, typeface, fontSize).Width > maxWidth && path.Length > 8)
        {
            char sep = path.Contains('\\') ? '\\' : '/';
            string[] parts = path.Split(sep);
            // Needs head, middle and file name: "C:\a\b\r.txt" becomes "C:\...\r.txt".
            if (parts.Length >= 3)
            {
                string head = parts[0] + sep;
                string tail = parts[^1]; // keep just the file name
                result = head + "..." + sep + tail;
                // Drops leading characters of the file name ("C:\...\...ort.xlsx") until it fits,
                // one character is left, or the result is head + 5 characters long.
                while (tail.Length > 1 && result.Length > head.Length + 5 &&
                    Measure(result, typeface, fontSize).Width > maxWidth)
                {
                    tail = tail[1..];
                    result = head + "..." + sep + "..." + tail;
                }
            }
            else
            {
                // Keeps both ends, dropping 2 characters per pass: length 20 gives 9 + "..." + 9.
                // Stops at keep 4, i.e. 2 characters per side.
                int keep = path.Length;
                while (keep > 4 && Measure(result, typeface, fontSize).Width > maxWidth)
                {
                    keep -= 2;
                    int half = keep / 2;
                    result = path[..half] + "..." + path[^half..];
                }
            }
        }
        // Cleared before insertion, the same way as the main cache.
        if (_ellipsisCache.Count > 2000) _ellipsisCache.Clear(); // bounded — path keys never end
        _ellipsisCache[ekey] = result;
        return result;
    }
}
