/*
 * Builds one image from the selected grid cells and puts it on the clipboard. Chart cells are
 * rebuilt offscreen, and other cells come from bitmaps captured by ClipboardService.
 * TryCopyImageFromGrid collects the cells and gives up unless at least one holds a chart. When a
 * single chart cell is being edited, it copies a snapshot of the live chart instead. With several
 * images, they are arranged by view row and column with 8-pixel gaps on white. Composed images are
 * round-tripped through PNG and frozen before being placed on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fast;
using Fast.Chart;
using Fast.Grid;
using Fast.Model;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Copies Fast Chrom chart cells as PNG on the clipboard (Excel-like Ctrl+C).
/// </summary>
internal static class FastChromChartClipboard
{
    /// <summary>
    /// ViewRow drives the engine cell rect and the layout, while Value was read through the mapped
    /// model row.
    /// </summary>
    private readonly record struct CopyCell(int ViewRow, int Column, object? Value);

    /// <summary>
    /// Returns false when no cells are found, none holds a chart, no image is produced, or the
    /// clipboard does not report an image after the set.
    /// </summary>
    public static bool TryCopyImageFromGrid(GridControl grid)
    {
        var copyCells = EnumerateCellsForImageCopy(grid).ToList();
        if (copyCells.Count == 0)
            return false;

        // Selections made only of plain cells produce nothing here.
        if (!copyCells.Exists(c => IsChartCell(c.Value)))
            return false;

        // Editing a single chart cell: capture the live chart from the editor host.
        if (copyCells.Count == 1 && IsChartCell(copyCells[0].Value) && grid.IsEditing)
        {
            // The 4x4 minimum skips a chart that is collapsed or not yet measured. A null capture
            // falls through to the offscreen render below.
            if (grid.ActiveEditor is IFastChartCellEditor host && host.Element is Fast.Chart.ChartControl liveChart
                && liveChart.ActualWidth >= 4d && liveChart.ActualHeight >= 4d)
            {
                var snapshot = liveChart.CaptureBitmap();
                if (snapshot is not null)
                    return SetClipboardImage(snapshot);
            }
        }

        Dictionary<(int ViewRow, int Column), BitmapSource>? nonChartBitmaps = null;
        var nonChartCells = copyCells.Where(c => !IsChartCell(c.Value)).Select(c => (c.ViewRow, c.Column)).ToList();
        // Chart renders use the same raster scale as the captured cell bitmaps so both have
        // matching pixel density. The value 2 applies only when no plain cells are copied.
        double nonChartBitmapScale = 2d;
        if (nonChartCells.Count > 0)
        {
            nonChartBitmaps = ClipboardService.CaptureCellBitmaps(grid, nonChartCells, out var bitmapScale);
            // A non-positive scale from the capture falls back to 1.
            nonChartBitmapScale = bitmapScale > 0d ? bitmapScale : 1d;
        }

        var pngs = new List<(int ViewRow, int Column, BitmapSource Image)>(copyCells.Count);
        foreach (var copy in copyCells)
        {
            BitmapSource? image = null;
            if (IsChartCell(copy.Value))
            {
                var size = TryGetCellDeviceSize(grid, copy.ViewRow, copy.Column);
                // A null size makes RenderCellImage fall back to 320x180 scaled by zoom.
                image = RenderCellImage(copy.Value, grid.Zoom, size, nonChartBitmapScale);
            }
            else if (nonChartBitmaps is not null &&
                     nonChartBitmaps.TryGetValue((copy.ViewRow, copy.Column), out var cached))
            {
                image = cached;
            }

            // Cells with no cached bitmap, or a chart that cannot be rendered, are dropped without
            // error.
            if (image is not null)
                pngs.Add((copy.ViewRow, copy.Column, image));
        }

        if (pngs.Count == 0)
            return false;

        // A single image is used as is, without re-encoding.
        var combined = pngs.Count == 1
            ? pngs[0].Image
            : ComposeByGrid(pngs);
        return SetClipboardImage(combined);
    }

    /// <summary>
    /// The selection wins when it yields any cell. Otherwise the current cell is used, but only if
    /// it holds a chart cell.
    /// </summary>
    private static IEnumerable<CopyCell> EnumerateCellsForImageCopy(GridControl grid)
    {
        var selected = EnumerateSelectedCells(grid).ToList();
        if (selected.Count > 0)
            return selected;

        var model = grid.Model;
        var current = grid.Selection.Current;
        if (current.Row < 0 || current.Column < 0)
            return Array.Empty<CopyCell>();

        // A negative model row means the view row has no backing row, so nothing is copied.
        var modelRow = model.ViewToModelRow(current.Row);
        if (modelRow < 0 || current.Column >= model.ColumnCount)
            return Array.Empty<CopyCell>();

        var value = model.GetCellValue(modelRow, current.Column);
        return IsChartCell(value)
            ? new[] { new CopyCell(current.Row, current.Column, value) }
            : Array.Empty<CopyCell>();
    }

    private static IEnumerable<CopyCell> EnumerateSelectedCells(GridControl grid)
    {
        var model = grid.Model;
        // Keyed by model row and column so overlapping ranges yield a shared cell once. For
        // example, ranges A1:B2 and B2:C3 both cover B2, but it is emitted a single time.
        var seen = new HashSet<(int ViewRow, int Column)>();

        foreach (var range in grid.Selection.Ranges)
        {
            for (var viewRow = range.Top; viewRow <= range.Bottom; viewRow++)
            {
                for (var col = range.Left; col <= range.Right; col++)
                {
                    var modelRow = model.ViewToModelRow(viewRow);
                    // Rows with no mapping and columns outside the model are skipped rather than
                    // failing the copy.
                    if (modelRow < 0 || col < 0 || col >= model.ColumnCount)
                        continue;
                    if (!seen.Add((modelRow, col)))
                        continue;

                    yield return new CopyCell(viewRow, col, model.GetCellValue(modelRow, col));
                }
            }
        }
    }

    /// <summary>
    /// Only these five cell types count as charts; everything else is captured as an ordinary grid
    /// cell.
    /// </summary>
    private static bool IsChartCell(object? value) =>
        value is AnalyteChromCell or IstdChromCell or QualifierChromCell or SampleTicCell or CalibrationCurveCell;

    /// <summary>
    /// Cell pixel size from the grid engine, scaled by the grid zoom.
    /// </summary>
    private static (double W, double H)? TryGetCellDeviceSize(GridControl grid, int viewRow, int column)
    {
        if (viewRow < 0 || column < 0)
            return null;

        // Engine cell rect is scaled by the grid zoom.
        var rect = grid.Engine.GetCellRect(viewRow, column);
        // A non-positive zoom is treated as 1.
        var zoom = grid.Zoom > 0 ? grid.Zoom : 1d;
        var baseW = rect.Width * zoom;
        var baseH = rect.Height * zoom;
        // Cells under 8 units in either direction return null, so the caller's default size is
        // used. For example, a 50x20 rect at zoom 1.5 gives 75x30.
        if (baseW < 8 || baseH < 8)
            return null;

        return (baseW, baseH);
    }

    private static BitmapSource? RenderCellImage(object cell, double zoom, (double W, double H)? size, double rasterScale)
    {
        var z = zoom > 0 ? zoom : 1d;
        // With no size at zoom 1.25, the render is 400x225. The layout height is then computed
        // from 225 / 1.25 = 180, the unzoomed height.
        var deviceW = size?.W ?? 320d * z;
        var deviceH = size?.H ?? 180d * z;
        // The UI zoom is clamped away from zero before it is passed as the pixel unit.
        var pixelUnit = Math.Max(1e-6, UiZoom.Current.Value);
        var layoutH = FastCompactChartSupport.LayoutHeight(deviceH / z);
        ChartBase? chart = cell switch
        {
            AnalyteChromCell analyte => CreateAnalyte(analyte, layoutH),
            IstdChromCell istd => CreateIstd(istd, layoutH),
            QualifierChromCell qualifier => CreateQualifier(qualifier, layoutH),
            SampleTicCell tic => CreateTic(tic, layoutH),
            CalibrationCurveCell curve => CreateCurve(curve, layoutH),
            _ => null
        };

        return chart is null
            ? null
            : FastCompactChartSupport.RenderBitmap(chart, deviceW, deviceH, rasterScale, pixelUnit);
    }

    private static ChartBase? CreateAnalyte(AnalyteChromCell cell, double layoutH)
    {
        var chart = AnalyteChromChartHost.CreateChart();
        AnalyteChromChartHost.ConfigureCompact(chart, cell, layoutH, 4, 4, null, 0, true);
        return chart;
    }

    private static ChartBase? CreateIstd(IstdChromCell cell, double layoutH)
    {
        var chart = IstdChromChartHost.CreateChart();
        IstdChromChartHost.ConfigureCompact(chart, cell, layoutH, 4, 4);
        return chart;
    }

    private static ChartBase? CreateQualifier(QualifierChromCell cell, double layoutH)
    {
        var chart = QualifierChromChartHost.CreateChart();
        QualifierChromChartHost.ConfigureCompact(chart, cell, layoutH, 4, 4);
        return chart;
    }

    private static ChartBase? CreateTic(SampleTicCell cell, double layoutH)
    {
        var chart = SampleTicChartHost.CreateChart(compactCell: true);
        SampleTicChartHost.ConfigureCompact(chart, cell, layoutH, 4, 4);
        return chart;
    }

    private static ChartBase? CreateCurve(CalibrationCurveCell cell, double layoutH)
    {
        var chart = CalibrationCurveChartHost.CreateChart();
        CalibrationCurveChartHost.ConfigureCompact(chart, cell, layoutH, 4, 4);
        return chart;
    }

    private static BitmapSource ComposeByGrid(IReadOnlyList<(int ViewRow, int Column, BitmapSource Image)> parts)
    {
        // Images are grouped by ascending view row and ordered by column within a row. Column gaps
        // are not kept: cells at (3,1), (3,4) and (5,2) give row 3 as two images side by side and
        // row 5 as one image centered below.
        var rows = parts
            .GroupBy(p => p.ViewRow)
            .OrderBy(g => g.Key)
            .Select(g => g.OrderBy(p => p.Column).Select(p => p.Image).ToList())
            .ToList();

        var rowImages = new List<BitmapSource>(rows.Count);
        foreach (var row in rows)
            rowImages.Add(row.Count == 1 ? row[0] : StackHorizontally(row));

        return rowImages.Count == 1 ? rowImages[0] : StackVertically(rowImages);
    }

    private static BitmapSource StackHorizontally(IReadOnlyList<BitmapSource> parts, int gap = 8)
    {
        // Parts 100 and 150 pixels wide with gap 8 give a width of 258. The height is the tallest
        // part, and shorter parts are centered vertically.
        var width = parts.Sum(p => p.PixelWidth) + gap * (parts.Count - 1);
        var height = parts.Max(p => p.PixelHeight);
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            // The white fill shows through the gaps and behind any transparent pixels.
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            var x = 0d;
            foreach (var part in parts)
            {
                var y = (height - part.PixelHeight) / 2d;
                dc.DrawImage(part, new Rect(x, y, part.PixelWidth, part.PixelHeight));
                x += part.PixelWidth + gap;
            }
        }

        // At 96 DPI one drawing unit equals one pixel, which matches the PixelWidth-based rects
        // drawn above.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        return Materialize(bitmap);
    }

    private static BitmapSource StackVertically(IReadOnlyList<BitmapSource> parts, int gap = 8)
    {
        // The width is the widest row, and narrower rows are centered horizontally.
        var width = parts.Max(p => p.PixelWidth);
        var height = parts.Sum(p => p.PixelHeight) + gap * (parts.Count - 1);
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            var y = 0d;
            foreach (var part in parts)
            {
                var x = (width - part.PixelWidth) / 2d;
                dc.DrawImage(part, new Rect(x, y, part.PixelWidth, part.PixelHeight));
                y += part.PixelHeight + gap;
            }
        }

        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        return Materialize(bitmap);
    }

    /// <summary>
    /// Encodes to PNG and decodes with OnLoad, so the pixels are fully read before the stream is
    /// disposed. Freezing makes the result usable across threads.
    /// </summary>
    internal static BitmapSource Materialize(BitmapSource source)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = new System.IO.MemoryStream();
        encoder.Save(stream);
        // The stream is rewound so the decoder reads from the start.
        stream.Position = 0;

        var frame = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat,
                BitmapCacheOption.OnLoad).Frames[0];
        frame.Freeze();
        return frame;
    }

    internal static bool SetClipboardImage(BitmapSource image)
    {
        try
        {
            ClipboardService.SetClipboardBitmap(image);
            // Success is judged by reading the clipboard back, and any exception yields false.
            return System.Windows.Clipboard.ContainsImage();
        }
        catch
        {
            return false;
        }
    }
}
