/*
 * Renders flow cells backed by showcase dataset items into bitmaps and caches them by item
 * identity, quantized pixel size, UI zoom and the display flags. GetOrScheduleCellBitmap quantizes
 * the size and builds a key, then returns a cached bitmap or renders one inline through Render.
 * Render builds a compact chart, applies options from OverlayFlowOptions and then chrome from
 * ApplyFlowChrome. The editor path uses CreateEditorChart and ConfigureEditor with the same
 * helpers, and CommitEditor drops the item's cached bitmaps. The invalidation methods raise
 * BitmapsUpdated; CancelPendingExcept trims the cache without raising it.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Fast;
using Fast.Chart.Core;
using Fast.Flow;
using Valrebex.WPF.Views.Suite.Showcase;
using Fast.Chart.Charts;
using SkiaSharp;
using System.Windows.Media.Imaging;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Shared flow services: renders compact chart cells to bitmaps kept in a size-quantized cache.</summary>
public sealed class ChromatogramFlowServices : IFlowCellServices
{
    /// <summary>
    /// Shared by every call on this instance; keys compare items by reference, so one item can own
    /// several bitmaps for different sizes, zooms and flag sets.
    /// </summary>
    private readonly ConcurrentDictionary<CacheKey, WriteableBitmap> _cache = new();

    /// <summary>
    /// Both providers forward to the app-wide FastAppServices instances.
    /// </summary>
    public IThemeProvider Themes => FastAppServices.Themes;
    public ILanguageProvider Languages => FastAppServices.Languages;

    /// <summary>Raised after cached bitmaps have been invalidated.</summary>
    public event Action? BitmapsUpdated;

    public void EnsureHooks()
    {

    }

    public void InvalidateCache()
    {
        // Listeners are notified only after the clear, so a re-request triggered by the event
        // renders fresh bitmaps instead of hitting stale entries.
        _cache.Clear();
        BitmapsUpdated?.Invoke();
    }

    public void InvalidateItem(object? item)
    {
        // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside this loop does
        // not disturb the enumeration.
        foreach (var key in _cache.Keys)
        {
            // Both operands are typed object, so this is reference comparison; it drops every size
            // and flag variant of the item, and a null item drops the null-item entries.
            if (key.Item == item)
            {
                _cache.TryRemove(key, out var _);
            }
        }

        // Raised even when no entry matched.
        BitmapsUpdated?.Invoke();
    }

    public void CancelPendingExcept(IEnumerable<object> retain)
    {
        // Reference comparison matches how CacheKey compares items; every entry whose item is not
        // in retain is removed, and no event is raised.
        HashSet<object> set = new(retain, ReferenceEqualityComparer.Instance);
        foreach (var key in _cache.Keys)
        {
            if (!set.Contains(key.Item))
            {
                _cache.TryRemove(key, out var _);
            }
        }
    }

    public WriteableBitmap? GetOrScheduleCellBitmap(
        object? item,
        FlowCellOptions options,
        double width,
        double height,
        double padX,
        double padY,
        double rasterScale)
    {
        // Cells under 4 units on either side get no bitmap and nothing is cached for them.
        if (width < 4 || height < 4)
        {
            return null;
        }

        // Zoom counts only in flow layout with a positive value; otherwise rendering uses 1.0.
        double uiZoom = options.FlowLayout && options.UiZoom > 0 ? options.UiZoom : 1.0;
        // The key uses the quantized size, so small resizes inside one step reuse the earlier
        // bitmap even though Render receives the exact width and height.
        var (pixelW, pixelH) = QuantizeSize(width, height, rasterScale);
        var key = CacheKey.From(item, pixelW, pixelH, uiZoom, options);
        if (_cache.TryGetValue(key, out var existing))
        {
            return existing;
        }

        // Rendering runs on the calling thread; a null result (not a showcase item, an unknown
        // cell type, or a thrown exception) is not cached, so the next call tries again.
        var bitmap = Render(item, options, width, height, padX, padY, rasterScale, uiZoom);
        if (bitmap != null)
        {
            _cache[key] = bitmap;
        }

        return bitmap;
    }

    public IChart? CreateEditorChart(object? item)
    {
        IChart? result;
        // Only calibration-curve cells get the calibration chart; every other item, including
        // null, gets the analyte chromatogram chart.
        if (item is ShowcaseDatasetItem { CellValue: CalibrationCurveCell })
        {
            result = CalibrationCurveChartHost.CreateChart();
        }
        else
        {
            result = AnalyteChromChartHost.CreateChart();
        }

        return result;
    }

    public void ConfigureEditor(
        IChart chart,
        object? item,
        FlowCellOptions options,
        double cellLogicalHeight,
        double padX,
        double padY)
    {
        // A chart for a non-showcase item, or a cell type that does not match the chart type, is
        // returned unconfigured.
        if (item is not ShowcaseDatasetItem showcase)
        {
            return;
        }

        switch (showcase.CellValue)
        {
            case AnalyteChromCell chrom when chart is AnalyteChromatogramChart analyte:
            {
                // The editor passes a cell width of 0, whereas Render passes the logical cell
                // width.
                AnalyteChromChartHost.ConfigureCompact(
                    analyte,
                    chrom,
                    cellLogicalHeight,
                    padX,
                    padY,
                    OverlayFlowOptions(chrom, options),
                    cellLogicalWidth: 0);
                ApplyFlowChrome(analyte, showcase, options);
                break;
            }
            case CalibrationCurveCell curve when chart is CalibrationCurveChart calibration:
                CalibrationCurveChartHost.ConfigureCompact(
                    calibration,
                    curve,
                    cellLogicalHeight,
                    padX,
                    padY,
                    OverlayFlowOptions(curve, options),
                    cellLogicalWidth: 0);
                ApplyFlowChrome(calibration, showcase, options);
                break;
        }
    }

    /// <summary>
    /// Dropping the item's bitmaps and raising BitmapsUpdated makes the cells re-render with the
    /// edits.
    /// </summary>
    public void CommitEditor(IChart chart, object? item) => this.InvalidateItem(item);

    private static WriteableBitmap? Render(
        object? item,
        FlowCellOptions options,
        double width,
        double height,
        double padX,
        double padY,
        double rasterScale,
        double uiZoom)
    {
        if (item is not ShowcaseDatasetItem showcase)
        {
            return null;
        }

        // Converts pixel-space sizes to logical units, for example height 200 at zoom 2 gives 100;
        // the bitmap itself is still rendered at full width and height.
        double cellLogicalHeight = height / uiZoom;
        double oldScaleTileOverlayLogicalWidth = width / uiZoom;

        // Any exception from chart setup or rendering becomes a null result.
        try
        {
            switch (showcase.CellValue)
            {
                case AnalyteChromCell chrom:
                {
                    var chart = AnalyteChromChartHost.CreateChart();
                    AnalyteChromChartHost.ConfigureCompact(
                        chart,
                        chrom,
                        cellLogicalHeight,
                        padX,
                        padY,
                        OverlayFlowOptions(chrom, options),
                        cellLogicalWidth: oldScaleTileOverlayLogicalWidth);
                    ApplyFlowChrome(chart, showcase, options);
                    return FastCompactChartSupport.RenderBitmap(chart, width, height, rasterScale, uiZoom);
                }
                case CalibrationCurveCell curve:
                {
                    var chart = CalibrationCurveChartHost.CreateChart();
                    CalibrationCurveChartHost.ConfigureCompact(
                        chart,
                        curve,
                        cellLogicalHeight,
                        padX,
                        padY,
                        OverlayFlowOptions(curve, options),
                        cellLogicalWidth: oldScaleTileOverlayLogicalWidth);
                    ApplyFlowChrome(chart, showcase, options);
                    return FastCompactChartSupport.RenderBitmap(chart, width, height, rasterScale, uiZoom);
                }
                default:
                    return null;
            }
        }
        catch
        {
            return null;
        }
    }

    private static FastFieldChartOptions OverlayFlowOptions(object cellValue, FlowCellOptions flow)
    {
        // Any value that is not a calibration-curve cell takes the analyte chromatogram defaults.
        Type compactCellType = cellValue is CalibrationCurveCell ? typeof(CalibrationCurveCell) : typeof(AnalyteChromCell);
        // Changes go to a clone, so they stay out of the object DefaultsFor returns.
        FastFieldChartOptions opt = FastFieldChartOptions.DefaultsFor(compactCellType).Clone();
        opt.ShowAxes = flow.ShowAxes;
        opt.ShowAxisTitles = flow.ShowAxisTitles;
        opt.ShowExpectedRt = flow.ShowExpectedRtLine;
        opt.ShowRtWindow = flow.ShowRtRecognitionWindow;
        opt.AvoidPeakLabelOverlap = flow.AvoidPeakLabelOverlap;
        opt.LabelSelectedPeakOnly = false;

        // With labels off, both chart kinds get one disabled segment in place of the list.
        if (!flow.ShowPeakLabels)
        {
            opt.MarkerLabelSegments = [new FastPlotSegment { SourceObjectName = "Response", PropertyName = "DoseName", Header = "", Enabled = false }];
            return opt;
        }

        if (compactCellType == typeof(CalibrationCurveCell))
        {
            // Keeps the calibration segments if any is enabled; otherwise it restores the default
            // calibration segments.
            if (!opt.MarkerLabelSegments.Exists(static s => s.Enabled))
            {
                opt.MarkerLabelSegments = FastFieldChartOptions.DefaultsFor(typeof(CalibrationCurveCell)).MarkerLabelSegments;
            }

            return opt;
        }

        // With labels on, chromatogram markers are labelled with the peak time alone.
        opt.MarkerLabelSegments = [new FastPlotSegment { SourceObjectName = "Peak", PropertyName = "Time", Header = "", Enabled = true }];
        return opt;
    }

    private static void ApplyFlowChrome(Fast.Chart.ChartBase chart, ShowcaseDatasetItem item, FlowCellOptions flow)
    {
        // The compact surface reserves axis space itself, so hiding the axes sets that space to
        // zero, and showing them measures it with the axis font.
        if (chart.Surface == ChartSurfaceMode.CompactCell)
        {
            if (!flow.ShowAxes)
            {
                chart.Compact.ShowAxes = false;
                chart.Compact.ShowAxisTitles = false;
                chart.Compact.XAxisHeight = 0;
                chart.Compact.YAxisWidth = 0;
            }
            else
            {
                chart.Compact.ShowAxes = true;
                chart.Compact.ShowAxisTitles = flow.ShowAxisTitles;
                // Fall back to 10pt when no positive compact font size is set.
                float axisFont = chart.Compact.FontSize is { } fs && fs > 0f ? fs : 10f;
                // The font is disposed once measuring ends.
                using var measureFont = new SKFont(SKTypeface.Default, axisFont);
                chart.Compact.XAxisHeight = chart.Compact.MeasureXAxisHeight(measureFont, chart.XAxis);
                chart.Compact.YAxisWidth = chart.Compact.MeasureYAxisWidth(measureFont, chart.YAxis, 0, 100, chart.Localization);
            }
        }
        else
        {
            // Other surfaces only toggle axis visibility and leave the sizing to the chart.
            chart.XAxis.Visible = flow.ShowAxes;
            chart.YAxis.Visible = flow.ShowAxes;
        }

        // Titles are cleared on either surface, after the surface-specific settings above.
        if (!flow.ShowAxisTitles)
        {
            chart.XAxis.Title = null;
            chart.YAxis.Title = null;
        }

        if (chart is AnalyteChromatogramChart analyte)
        {
            analyte.AvoidPeakLabelOverlap = flow.AvoidPeakLabelOverlap;
        }

        // The showcase title is applied last, after the axis settings.
        FastCompactChartSupport.ApplyShowcaseTitle(chart, item.Title, flow.TitleOnOneLine);
    }

    private static (int Width, int Height) QuantizeSize(double width, double height, double rasterScale)
    {
        double w = width * rasterScale;
        double h = height * rasterScale;
        // One step covers both sides: if either side is under 64 pixels, both use 8.
        int step = w < 64 || h < 64 ? 8 : 4;
        // Example: width 100, height 40 and scale 1.5 give 150 and 60. Since 60 is under 64 the
        // step is 8, so the width becomes round(18.75)=19, times 8 = 152, and the height becomes
        // round(7.5)=8 (round-half-to-even), times 8 = 64. The result never falls below 4.
        int pw = Math.Max(4, (int)Math.Round(w / step) * step);
        int ph = Math.Max(4, (int)Math.Round(h / step) * step);
        return (pw, ph);
    }

    /// <summary>
    /// Equality and hashing are overridden so an item whose type overrides Equals still matches
    /// only itself.
    /// </summary>
    private readonly record struct CacheKey(
        object? Item,
        int PixelWidth,
        int PixelHeight,
        double UiZoom,
        bool Axes,
        bool AxisTitles,
        bool TitleOneLine,
        bool PeakLabels,
        bool AvoidOverlap,
        bool ExpectedRt,
        bool RtWindow)
    {
        /// <summary>
        /// FlowLayout is not stored directly, but it still affects the key through the uiZoom
        /// passed in.
        /// </summary>
        public static CacheKey From(object? item, int pixelWidth, int pixelHeight, double uiZoom, FlowCellOptions o) =>
            new(
                item,
                pixelWidth,
                pixelHeight,
                uiZoom,
                o.ShowAxes,
                o.ShowAxisTitles,
                o.TitleOnOneLine,
                o.ShowPeakLabels,
                o.AvoidPeakLabelOverlap,
                o.ShowExpectedRtLine,
                o.ShowRtRecognitionWindow);

        public bool Equals(CacheKey other) =>
            ReferenceEquals(Item, other.Item)
            && PixelWidth == other.PixelWidth
            && PixelHeight == other.PixelHeight
            && UiZoom.Equals(other.UiZoom)
            && Axes == other.Axes
            && AxisTitles == other.AxisTitles
            && TitleOneLine == other.TitleOneLine
            && PeakLabels == other.PeakLabels
            && AvoidOverlap == other.AvoidOverlap
            && ExpectedRt == other.ExpectedRt
            && RtWindow == other.RtWindow;

        /// <summary>
        /// RuntimeHelpers.GetHashCode gives the identity hash that goes with ReferenceEquals. The
        /// seven flags are folded into a nested Combine because HashCode.Combine accepts at most
        /// eight values.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(
                RuntimeHelpers.GetHashCode(Item),
                PixelWidth,
                PixelHeight,
                UiZoom,
                HashCode.Combine(Axes, AxisTitles, TitleOneLine, PeakLabels, AvoidOverlap, ExpectedRt, RtWindow));
    }
}
