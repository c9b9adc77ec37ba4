using Fast.Chart;
using Fast.Chart.Core;
using SkiaSharp;

namespace Spreado.Plots;

/// <summary>
/// Off-screen PNG encoding for plots. Draws via
/// <see cref="IChart.Draw(SKCanvas, SKRect)"/> directly, so it never hijacks
/// the live <see cref="ChartControl"/>.
/// </summary>
internal static class ChartPngExport
{
    internal static byte[]? Encode(IChart? chart, int width, int height, float scale = 1f)
    {
        // Width and height are clamped to at least 1 and scale to at least 0.1, so the surface
        // always gets a non-zero size.
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        scale = Math.Max(0.1f, scale);
        // Pixel size is the logical size times scale, rounded. For example, 400 by 300 at scale
        // 1.5 gives 600 by 450 pixels.
        int pixelWidth = Math.Max(1, (int)Math.Round(width * scale));
        int pixelHeight = Math.Max(1, (int)Math.Round(height * scale));
        var info = new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        var canvas = surface.Canvas;
        // Clearing to white keeps PNG areas the chart leaves undrawn from coming out transparent.
        canvas.Clear(SKColors.White);
        // The canvas is scaled while the chart draws into the unscaled logical rect, so its layout
        // is the same at any resolution.
        canvas.Scale(scale);
        chart.Draw(canvas, new SKRect(0, 0, width, height));
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    internal static byte[]? Encode(ChartControl? host, int width, int height, float scale = 1f)
    {
        // Returns null when there is no host or it holds no chart.
        return host?.Chart is { } chart ? Encode(chart, width, height, scale) : null;
    }

    /// <summary>
    /// Hidden <see cref="ChartControl"/> wrapper for off-screen work.
    /// <see cref="ChartControl.AllowUiZoom"/> and hit testing stay off.
    /// </summary>
    internal static ChartControl Wrap(IChart chart, int width, int height)
    {
        return new ChartControl
        {
            Chart = chart,
            Width = width,
            Height = height,
            AllowUiZoom = false,
            IsHitTestVisible = false
        };
    }
}
