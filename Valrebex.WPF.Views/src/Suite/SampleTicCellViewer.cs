/*
 * Wraps a sample, plus optional view names, as a grid cell value, and draws it as a static TIC
 * preview. The viewer insets the cell by the editor's border width and snaps the image to device
 * pixels. It then renders a freshly configured compact chart through SkiaSharp into a frozen WPF
 * bitmap. If rendering fails or the area is too small, nothing is drawn.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

using Fast;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>Grid cell TIC preview.</summary>
    public sealed class SampleTicCell
    {
        public SampleTicCell(Sample sample)
        {
            Sample = sample;
        }

        public Sample Sample { get; }

        public string ViewUserName { get; init; }

        public string ViewClassName { get; init; }
    }

    public sealed class SampleTicCellViewer : ICellViewer
    {
        public bool CanRender(Type valueType, object value)
        {
            return value is SampleTicCell || valueType == typeof(SampleTicCell);
        }

        public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
        {
            if (!(ctx.Value is SampleTicCell cell)) return;
            if (bounds.Width < 1 || bounds.Height < 1) return;

            double deviceScale = ctx.TextCache?.PixelsPerDip ?? 1.0;
            double devScale = ctx.RasterScale > 0 ? ctx.RasterScale : 1.0;
            // For example, a raster scale of 1.5 over 1.0 pixels per dip gives a ratio of 1.5.
            double pixelsPerDip = devScale / deviceScale;

            double bwDip = SampleTicChartHost.EditorCellInset;
            // Offsetting by the 2-dip border then rounding keeps the image edge on a device pixel
            // boundary; e.g. left 10.3 at ratio 1.5 gives round(17.45) = 17, so left is about 11.33.
            double leftDevSnap = Math.Round(bounds.Left * pixelsPerDip + bwDip);
            double topDevSnap = Math.Round(bounds.Top * pixelsPerDip + bwDip);
            double left = leftDevSnap / pixelsPerDip;
            double top = topDevSnap / pixelsPerDip;
            // The border is converted back to dips, and the inner size loses one border on each
            // side. Cells whose inner area falls below 1 are skipped.
            double bw = bwDip / pixelsPerDip;
            double innerW = Math.Max(0, bounds.Width - 2.0 * bw);
            double innerH = Math.Max(0, bounds.Height - 2.0 * bw);
            if (innerW < 1 || innerH < 1) return;

            var imgRect = new Rect(left, top, innerW, innerH);

            // Padding shrinks by the border width and never goes negative.
            double padX = Math.Max(0, ctx.PaddingX - bw);
            double padY = Math.Max(0, ctx.PaddingY - bw);
            double rasterScale = ctx.RasterScale > 0 ? ctx.RasterScale : 1.0;
            double uiZoom = Math.Max(1e-6, UiZoom.Current.Value);

            var bmp = RenderBitmap(cell, innerW, innerH, padX, padY, rasterScale, uiZoom);
            if (bmp != null)
                dc.DrawImage(bmp, imgRect);
        }

        /// <summary>
        /// Returns a fixed preferred size, whatever the content.
        /// </summary>
        public Size MeasureContent(CellRenderContext ctx) => new Size(200, 120);

        internal static WriteableBitmap RenderBitmap(
            SampleTicCell cell,
            double width,
            double height,
            double padX,
            double padY,
            double rasterScale,
            double uiZoom)
        {
            // The pixel size is rounded up, so a width of 100.2 at scale 1.5 becomes ceil(150.3) =
            // 151. Anything under 4 pixels on either axis returns null.
            int pixelWidth = Math.Max(1, (int)Math.Ceiling(width * rasterScale));
            int pixelHeight = Math.Max(1, (int)Math.Ceiling(height * rasterScale));
            if (pixelWidth < 4 || pixelHeight < 4) return null;

            // The chart is laid out in units divided by UI zoom. Scaling the canvas by raster
            // scale times UI zoom then maps it back exactly, since width / uiZoom * rasterScale *
            // uiZoom = width * rasterScale, which fills the pixel size.
            double layoutWidth = width / uiZoom;
            double layoutHeight = height / uiZoom;

            try
            {
                var chart = SampleTicChartHost.CreateChart(compactCell: true);
                SampleTicChartHost.ConfigureCompact(chart, cell, layoutHeight, padX, padY, layoutWidth);

                // Skia's premultiplied BGRA layout matches WPF's Pbgra32, so the bytes are copied
                // across without conversion.
                var info = new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var bitmap = new SKBitmap(info))
                using (var surface = SKSurface.Create(info, bitmap.GetPixels(), bitmap.RowBytes))
                {
                    if (surface == null) return null;
                    var canvas = surface.Canvas;
                    canvas.Clear(SKColors.Transparent);
                    canvas.Scale((float)(rasterScale * uiZoom));
                    chart.Draw(canvas, new SKRect(0, 0, (float)layoutWidth, (float)layoutHeight));
                    canvas.Flush();

                    int stride = bitmap.RowBytes;
                    var pixels = new byte[stride * pixelHeight];
                    Marshal.Copy(bitmap.GetPixels(), pixels, 0, pixels.Length);

                    var wb = new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
                    wb.Lock();
                    try
                    {
                        Marshal.Copy(pixels, 0, wb.BackBuffer, pixels.Length);
                        wb.AddDirtyRect(new Int32Rect(0, 0, pixelWidth, pixelHeight));
                    }
                    finally
                    {
                        wb.Unlock();
                    }

                    // Freezing makes the bitmap read-only and usable from any thread.
                    wb.Freeze();
                    return wb;
                }
            }
            catch
            {
                // Any failure during chart setup or drawing leaves the cell blank instead of
                // propagating.
                return null;
            }
        }
    }
}
