/*
 * Decides whether a cell value is a file path and draws it with path-style ellipsis, leaving room
 * for the identity swatch and for a right-aligned pin glyph when the value is a pinned FileName. A
 * value counts as a path when it is a FileName instance, when the column type is FileName, or when
 * it is a string that passes LooksLikeFilePath, which first rejects anything UrlViewer.IsUrl
 * accepts. PinLayout is shared by Render, MeasureContent and TryGetPinHitRect, so the drawn pin,
 * the measured width and the hit area agree.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Model;

namespace Fast.Grid.Viewers;

/// <summary>
/// Renders a <see cref="FileName"/> as its path, ellipsis-truncated so the tail
/// (filename) stays visible inside 1-line cells, followed by a pin glyph for pinned files.
/// A bare string bound here is still detected defensively.
/// </summary>
public sealed class FileNameViewer : ICellViewer
{
    public bool CanRender(Type valueType, object? value) => IsFileName(valueType, value);

    /// <summary>
    /// A FileName instance or a FileName-typed column (after TypeUtil.Strip) qualifies whatever the
    /// value; only string values fall back to the path heuristic.
    /// </summary>
    public static bool IsFileName(Type valueType, object? value)
    {
        if (value is global::Fast.Model.FileName) return true;
        var t = TypeUtil.Strip(valueType);
        if (t == typeof(global::Fast.Model.FileName)) return true;
        return value is string s && LooksLikeFilePath(s);
    }

    /// <summary>Path text for display.</summary>
    public static bool TryGetPath(object? value, out string path)
    {
        switch (value)
        {
            case global::Fast.Model.FileName fn:
                // A FileName with a null Path yields empty text, which Render treats as nothing to
                // draw.
                path = fn.Path ?? string.Empty;
                return true;
            // Any string is taken as the path here without running the heuristic.
            case string s:
                path = s;
                return true;
            default:
                path = string.Empty;
                return false;
        }
    }

    /// <summary>
    /// Heuristic for paths and filenames, wherever they are.
    /// </summary>
    public static bool LooksLikeFilePath(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return false;
        if (UrlViewer.IsUrl(typeof(string), s)) return false;

        // A drive letter must be followed by a separator: "C:\x" and "d:/x" pass, "C:x" does not.
        if (s.Length >= 3 && char.IsAsciiLetter(s[0]) && s[1] == ':' && IsSep(s[2]))
            return true;
        if (s.StartsWith(@"\\", System.StringComparison.Ordinal) || s.StartsWith("//", System.StringComparison.Ordinal))
            return true;
        if (s.Contains('\\'))
            return true;
        if (s[0] == '/')
            return true;

        int slashCount = 0;
        for (int i = 0; i < s.Length; i++)
            if (s[i] == '/') slashCount++;
        // Text with no slash, or slash text with no letters or backslashes such as "3/4" or
        // "1/2/3", is not a path.
        if (slashCount == 0 || LooksLikeNumericSlashText(s))
            return false;
        if (slashCount >= 2)
            return true;

        int lastSlash = s.LastIndexOf('/');
        string baseName = lastSlash >= 0 ? s.Substring(lastSlash + 1) : s;
        int dot = baseName.LastIndexOf('.');
        // With exactly one slash the base name needs an extension of 1 to 5 characters:
        // "docs/readme.md" gives base "readme.md", dot 6, length 9, so true; "and/or" has no dot;
        // "x/report.backup" has dot 6 but needs at least 7.
        return dot > 0 && dot < baseName.Length - 1 && dot >= baseName.Length - 6;
    }

    private static bool IsSep(char c) => c == '/' || c == '\\';

    private static bool LooksLikeNumericSlashText(string s)
    {
        // Digits, spaces and punctuation keep the text numeric; the first letter or backslash
        // makes it non-numeric.
        bool anySlash = false;
        foreach (char c in s)
        {
            if (c == '/') anySlash = true;
            else if (c == '\\' || char.IsAsciiLetter(c)) return false;
        }
        return anySlash;
    }

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (!TryGetPath(ctx.Value, out string path) || path.Length == 0) return;
        bounds = IdentityColorPaint.ApplySwatch(dc, bounds, ctx);

        var (pinWidth, pinTypeface, pinSize) = PinLayout(ctx);
        // The pin width is taken off the right of the swatch-adjusted bounds so the path never
        // draws under the pin.
        var textBounds = pinWidth > 0
            ? new Rect(bounds.X, bounds.Y, System.Math.Max(0, bounds.Width - pinWidth), bounds.Height)
            : bounds;

        // Padding is removed from both sides before shortening the path; the clamp keeps a narrow
        // cell at zero width.
        double availW = System.Math.Max(0, textBounds.Width - 2 * ctx.PaddingX);
        string shown = ctx.TextCache.EllipsisPath(path, ctx.Typeface, ctx.FontSize, availW);
        ctx.TextCache.Draw(dc, textBounds, ctx.TextSpec(shown));

        if (pinWidth <= 0) return;
        var pinBounds = new Rect(bounds.Right - pinWidth, bounds.Y, pinWidth, bounds.Height);
        var pinSpec = ctx.TextSpec(PinGlyph);
        pinSpec = pinSpec with { Typeface = pinTypeface };
        pinSpec = pinSpec with { FontSize = pinSize };
        pinSpec = pinSpec with { HAlign = HAlign.Right };
        // Pin padding is half the cell padding but never below 2.
        pinSpec = pinSpec with { PaddingX = System.Math.Max(2, ctx.PaddingX * 0.5) };
        ctx.TextCache.Draw(dc, pinBounds, pinSpec);
    }

    private const string PinGlyph = "\uE718"; // Segoe Fluent Icons / Segoe MDL2 Assets "Pin"
    private const string PinFont = "Segoe Fluent Icons, Segoe MDL2 Assets";

    public static bool TryGetPinHitRect(Rect cellBounds, CellRenderContext ctx, out Rect pinBounds)
    {
        pinBounds = default;
        // ContentBounds yields the same rect that ApplySwatch returns in Render without drawing
        // anything, so the hit area matches the drawn pin.
        var inner = IdentityColorPaint.ContentBounds(cellBounds, ctx);
        var (width, _, _) = PinLayout(ctx);
        if (width <= 0) return false;
        pinBounds = new Rect(inner.Right - width, inner.Y, width, inner.Height);
        return true;
    }

    public Size MeasureContent(CellRenderContext ctx)
    {
        TryGetPath(ctx.Value, out string path);
        // Measures the full path rather than the shortened text, then adds swatch room and the pin
        // width.
        var size = IdentityColorPaint.Measure(ctx.TextCache.Measure(path, ctx.Typeface, ctx.FontSize), ctx);
        var (width, _, _) = PinLayout(ctx);
        return width > 0 ? new Size(size.Width + width, size.Height) : size;
    }

    private static (double width, Typeface typeface, double size) PinLayout(CellRenderContext ctx)
    {
        if (ctx.Value is not global::Fast.Model.FileName fn || !fn.IsPinned)
            return (0, ctx.Typeface, ctx.FontSize);

        var tf = ctx.Palette.GetTypeface(PinFont, false, false);
        // The pin font is one size smaller than the cell's but at least 10: font size 12 gives 11,
        // and 9 gives 10. Six units of margin are added to the glyph width.
        double s = System.Math.Max(10, ctx.FontSize - 1);
        double w = ctx.TextCache.Measure(PinGlyph, tf, s).Width + 6;
        return (w, tf, s);
    }
}
