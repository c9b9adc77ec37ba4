using System.Windows;
using System.Windows.Media;
using Fast.Model;
using System.Diagnostics;

namespace Fast.Grid.Viewers;

/// <summary>Renders a <see cref="Uri"/> as brush-"LinkColor" text (no procedural colors).</summary>
public sealed class UrlViewer : ICellViewer
{
    public bool CanRender(Type valueType, object? value) => IsUrl(valueType, value);
 
    public static bool IsUrl(Type valueType, object? value)
    {
        if (value is Uri) return true;
        if (valueType == typeof(Uri)) return true;
        return value is string s && LooksLikeHttpUrl(s);
    }

    public static bool TryGetUri(object? value, out Uri? uri)
    {
        uri = null;
        switch (value)
        {
            // The Uri must be absolute before Scheme is read, since Scheme throws on a relative
            // Uri.
            case Uri u when u.IsAbsoluteUri && IsHttpScheme(u.Scheme):
                uri = u;
                return true;
            // A string must have the http(s) prefix and parse as an absolute Uri.
            case string s when TryParseHttpUrl(s, out var parsed):
                uri = parsed;
                return true;
            default:
                return false;
        }
    }

    /// <summary>Opens the URL in the default browser. No-op if the value isn't a valid http(s) URI.</summary>
    public static bool TryOpen(object? value)
    {
        if (!TryGetUri(value, out var uri) || uri is null)
            return false;
        try
        {
            // UseShellExecute lets the shell pass the URL to its registered handler; without it
            // the URL would be started as an executable.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }
        catch
        {
            // Any failure to start the handler is reported as false rather than thrown.
            return false;
        }
    }

    private static bool LooksLikeHttpUrl(string s) =>
        s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
        s.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

    private static bool TryParseHttpUrl(string s, out Uri? uri)
    {
        uri = null;
        if (!LooksLikeHttpUrl(s)) return false;
        return Uri.TryCreate(s, UriKind.Absolute, out uri) && uri is not null;
    }

    private static bool IsHttpScheme(string scheme) =>
        string.Equals(scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        bounds = IdentityColorPaint.ApplySwatch(dc, bounds, ctx);
        // Draws the value's ToString text; a null value draws an empty string.
        string text = ctx.Value?.ToString() ?? string.Empty;
        var brush = ctx.Palette.Brush("LinkColor");
        var spec = ctx.TextSpec(text, true);
        spec = spec with { Brush = brush };
        ctx.TextCache.Draw(dc, bounds, spec);
    }

    public Size MeasureContent(CellRenderContext ctx) =>
        IdentityColorPaint.Measure(ctx.TextCache.Measure(ctx.Value?.ToString() ?? string.Empty, ctx.Typeface, ctx.FontSize), ctx);
}
