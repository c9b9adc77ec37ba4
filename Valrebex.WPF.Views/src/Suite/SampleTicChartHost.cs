/*
 * Builds TIC charts for the Sample section and fills them from a sample's data. Create and
 * CreateChart make a standalone host or a grid-cell chart, and ConfigureCompact sizes a cell chart
 * before binding it. BindSample clears the chart's series and peaks, then adds title and marker
 * settings, one series per resolved trace, and one overlay series per compound with its selected
 * peak integrations. It then fixes the X range to the full run and restores the remembered
 * viewport. The compound-group, acquisition-key and analyte-selection coordinators are shared
 * static state read during binding. Each overlay peak points at its series by position in
 * chart.Series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Valrebex.Core.Configuration;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Utilities;
using Spreado.Plots;
using SkiaSharp;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Builds and binds the TIC chart (<see cref="SampleChromatogramChart"/>) for the Sample section.
/// </summary>
public static class SampleTicChartHost
{
    public const double EditorCellInset = 2;
    public const double PlotTopInset = 0;
    public const double PlotRightInset = 0;
    /// <summary>
    /// Standalone TIC chart host titled "TIC", legend off.
    /// </summary>
    public static ChartControl Create()
    {
        FastAppServices.Initialize();
        var chart = new SampleChromatogramChart().WithTitle("TIC", true).WithLegend(false);
        return FastAppServices.Attach(chart.CreateHost());
    }

    /// <summary>
    /// Fresh TIC for a grid cell. Compact cells show axes and axis titles and no title.
    /// </summary>
    public static SampleChromatogramChart CreateChart(bool compactCell)
    {
        FastAppServices.Initialize();
        var chart = new SampleChromatogramChart
        {
            ShowLegend = false,
            ShowTitle = !compactCell,
            Title = compactCell ? null : "TIC",
            AllowManualIntegration = false,
            ShowPeakFills = true,
            ShowIntegration = false,
            ShowPeakLabels = true,
            PeakLabelRotation = 270,
            AvoidPeakLabelOverlap = true,
            DrawChartBackground = true,
        };
        if (compactCell)
        {
            // The compact-cell callback turns axes and axis titles back on, so a compact cell
            // keeps its axes and has no title.
            chart.AsCompactCell(c =>
            {
                c.ShowAxes = true;
                c.ShowAxisTitles = true;
            });
        }
        return FastAppServices.WireChart(chart);
    }

    /// <summary>Bind a sample's TIC traces and compound overlays to the chart host.</summary>
    public static void BindSample(ChartControl? host, Sample? sample, FastFieldChartOptions? options = null)
    {
        // Returns without doing anything when the host is null or its chart is not a
        // SampleChromatogramChart.
        if (host?.Chart is not SampleChromatogramChart chart) return;
        BindSample(chart, sample, options);
        // Redraws the host after the chart has been refilled.
        host.InvalidateVisual();
    }

    /// <summary>
    /// Order matters here. The filter coordinators are initialized before overlays and marker RTs
    /// query them. ApplyChrome sets ShowPeakLabels before AddCompoundOverlays reads it. The
    /// viewport is restored last, after series and the X range are in place.
    /// </summary>
    public static void BindSample(SampleChromatogramChart chart, Sample? sample,
        FastFieldChartOptions? options = null)
    {
        // Without options, the field defaults registered for SampleTicCell are used.
        var opts = options ?? FastFieldChartOptions.DefaultsFor(typeof(SampleTicCell));
        chart.Series.Clear();
        chart.Peaks.Clear();

        CompoundGroupFilterCoordinator.EnsureInitialized();
        AcqKeyFilterCoordinator.EnsureInitialized();

        ApplyChrome(chart, opts, sample);

        var traces = SampleTicTraces.Resolve(sample, opts.ShowTicScan, opts.ShowTicSim, opts.ShowTicMsMs);
        bool multi = traces.Count > 1;
        foreach (var trace in traces)
        {
            var (xs, ys) = ToArrays(trace.Points);
            // A trace counts as primary only when there is more than one trace and its mode is
            // neither SIM nor None. For example, with Scan and SIM traces, Scan is primary and
            // amber, while SIM becomes a baseline reference with a null colour and takes the
            // palette at CycleIndex 0. A single trace is always a baseline reference and hidden
            // from the legend.
            bool isTic = multi && trace.Mode is not (ChromatogramAcquisitionMode.SIM or ChromatogramAcquisitionMode.None);
            chart.Series.Add(new ChartSeries
            {
                X = xs, Y = ys,
                Name = trace.Name,
                Role = isTic ? SignalRole.Primary : SignalRole.BaselineReference,
                Color = isTic ? ColorForMode(trace.Mode) : null,   // null → stock CycleIndex palette
                StrokeWidth = 1.2f,
                CycleIndex = CycleForMode(trace.Mode),
                VisibleInLegend = multi,
            });
        }

        if (sample != null)
            AddCompoundOverlays(chart, sample, opts);

        ApplyFullRunXRange(chart, sample);

        FastChartViewportMemory.RestoreTic(chart, FastChartViewportMemory.TicKey(sample));
    }

    /// <summary>
    /// FixedXRange is reset to null first, so a sample with no full-run range does not inherit the
    /// previous sample's range.
    /// </summary>
    private static void ApplyFullRunXRange(SampleChromatogramChart chart, Sample? sample)
    {
        chart.FixedXRange = null;
        if (!SampleTicTraces.TryGetFullRunXRange(sample, out double lo, out double hi))
            return;
        chart.FixedXRange = (lo, hi);
    }
    private static SKColor ColorForMode(ChromatogramAcquisitionMode mode) => mode switch
    {
        ChromatogramAcquisitionMode.SIM => new SKColor(30, 30, 30), // graphite
        ChromatogramAcquisitionMode.MSMS => new SKColor(14, 165, 160), // teal
        ChromatogramAcquisitionMode.Scan => new SKColor(217, 119, 6), // amber
        _ => SKColors.Black
    };

    /// <summary>
    /// Called for every trace; an unlisted mode shares palette index 0 with SIM.
    /// </summary>
    private static int CycleForMode(ChromatogramAcquisitionMode mode) => mode switch
    {
        ChromatogramAcquisitionMode.SIM => 0,   // graphite
        ChromatogramAcquisitionMode.MSMS => 1,  // teal
        ChromatogramAcquisitionMode.Scan => 2,  // amber
        _ => 0
    };

    /// <summary>
    /// Configure a SampleChromatogramChart for a compact grid cell and bind the cell's sample.
    /// </summary>
    public static void ConfigureCompact(SampleChromatogramChart chart, SampleTicCell? cell,
        double cellLogicalHeight, double padX, double padY, double cellLogicalWidth = 0)
    {
        // A global chart-font override takes precedence over the size derived from cell height. It
        // is also passed on to the compact layout.
        float? fontOverride = FastChartFont.ResolveOptional();
        float resolvedFontSize = fontOverride ?? ResolveFontSize(cellLogicalHeight);
        // Options come from the cell's view and are then adjusted for the cell's width, height and
        // font size.
        var opts = FastCompactChartSupport.ResolveOptionsForSize(
            ResolveOptions(cell), cellLogicalWidth, cellLogicalHeight, resolvedFontSize);

        FastCompactChartSupport.ApplyCompactLayout(chart, cellLogicalHeight, padX, padY,
            fontOverride, cellLogicalWidth);
        chart.ShowIndicators = false;
        chart.AllowManualIntegration = false;

        if (chart.Compact is { } compact)
        {
            compact.ShowAxes = opts.ShowAxes;
            compact.ShowAxisTitles = opts.ShowAxisTitles;
            // With axes hidden, no space is reserved for either axis.
            if (!opts.ShowAxes)
            {
                compact.XAxisHeight = 0;
                compact.YAxisWidth = 0;
            }
            else
            {
                // Axis space is measured with the compact font size when it is positive, and
                // otherwise with the resolved size.
                float axisMeasureSize = compact.FontSize is > 0 and var fs ? fs : resolvedFontSize;
                using SKFont axisFont = new(SKTypeface.Default, axisMeasureSize);
                compact.XAxisHeight = compact.MeasureXAxisHeight(axisFont, chart.XAxis);
                compact.YAxisWidth = compact.MeasureYAxisWidth(axisFont, chart.YAxis, 0, 100, chart.Localization);
            }
        }

        // Binding runs after the layout and axis measurements so the chart is sized for the cell
        // before it is filled.
        BindSample(chart, cell?.Sample, opts);
        if (string.IsNullOrWhiteSpace(chart.Title))
            chart.ShowTitle = false;
    }

    /// <summary>
    /// A tenth of the cell height, clamped to 7..8. Heights of 60, 75 and 200 give 7, 7.5 and 8.
    /// </summary>
    public static float ResolveFontSize(double cellLogicalHeight) =>
        (float)Math.Max(7d, Math.Min(8d, cellLogicalHeight * 0.1));

    private static void ApplyChrome(SampleChromatogramChart chart, FastFieldChartOptions opts, Sample? sample)
    {
        string? title = ComposeSampleTitle(opts.TitleSegments, sample);
        chart.ShowTitle = !string.IsNullOrWhiteSpace(title);
        chart.Title = title ?? "";

        chart.ShowPeakFills = opts.ShowPeakFills;
        chart.ShowIntegration = false;

        chart.AllowPeakNavigation = true;
        chart.HighlightPeakOnHover = true;
        chart.ShowPeakLabels = opts.MarkerLabelSegments.Exists(s => s.Enabled);
        chart.LabelSelectedPeakOnly = opts.LabelSelectedPeakOnly;
        // A rotation of 0 is treated as unset and becomes 270, the same value CreateChart uses.
        chart.PeakLabelRotation = opts.PeakLabelRotation == 0 ? 270 : opts.PeakLabelRotation;
        chart.AvoidPeakLabelOverlap = opts.AvoidPeakLabelOverlap;
        chart.ShowExpectedRtLine = false;
        chart.ShowRtRecognitionWindow = false;
        chart.ShowIndicators = false;
        chart.ShowSelectedAnalyteArrow = opts.ShowSelectedAnalyteArrow;
        chart.ShowSelectedAnalyteRtLine = opts.ShowSelectedAnalyteRtLine;
        // Markers are cleared on every bind and refilled only when the arrow or the RT line is
        // enabled.
        chart.SelectedAnalyteMarkerRts.Clear();
        if (opts.ShowSelectedAnalyteArrow || opts.ShowSelectedAnalyteRtLine)
        {
            foreach (double rt in ResolveSelectedAnalyteMarkerRts(sample))
                chart.SelectedAnalyteMarkerRts.Add(rt);
        }

        // Without a global override, the font sizes already on the chart stay as they were.
        if (FastChartFont.ResolveOptional() is { } fontSize)
        {
            chart.FontSize = fontSize;
            chart.TitleFontSize = fontSize;
            chart.Compact.FontSize = fontSize;
        }
    }

    /// <summary>
    /// Marker RTs for this sample's selected compounds: the session selection plus the current compound.
    /// </summary>
    private static IEnumerable<double> ResolveSelectedAnalyteMarkerRts(Sample? sample)
    {
        // Runs lazily, only when the loop in ApplyChrome enumerates it.
        if (sample == null)
            yield break;

        // A sample is identified by its relative file path, or an empty string when that is null,
        // compared case-insensitively.
        string sampleId = sample.RelativeFilePath ?? "";
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var coordinator = AnalyteQuantSelectionCoordinator.Current;
        foreach (var pair in coordinator.SelectedCompoundNames)
        {
            (string sId, string analyteName) = pair;
            if (string.Equals(sId, sampleId, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(analyteName))
                names.Add(analyteName);
        }

        // The current compound is added only when it belongs to this same sample; the name set
        // removes duplicates ignoring case.
        if (coordinator.CurrentCompoundName is var (currentSampleId, currentName) &&
            string.Equals(currentSampleId, sampleId, StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(currentName))
            names.Add(currentName);

        if (names.Count == 0)
            yield break;

        // RTs come out in CompoundList order and pass the same filters as the overlays. A name
        // shared by several compounds yields one RT per compound that resolves.
        foreach (var compound in sample.CompoundList.Where(static c => !c.IsDeleted))
        {
            if (compound.Analyte?.Name is not { } name || !names.Contains(name)) continue;
            if (!CompoundGroupFilterCoordinator.PassesFilter(compound)) continue;
            if (!AcqKeyFilterCoordinator.PassesFilter(compound)) continue;
            if (TryResolveMarkerRt(compound, out double rt))
                yield return rt;
        }
    }

    /// <summary>
    /// Falls back in order: the first selected, non-deleted peak on the chosen signal, then
    /// compound.Time, then the analyte's Time. Each value must be positive and finite. For example,
    /// with a NaN peak time, a compound time of 0 and an analyte time of 5.2, the result is 5.2.
    /// </summary>
    private static bool TryResolveMarkerRt(Compound compound, out double rt)
    {
        var signal = compound.SelectedCandidate?.SelectedResult?.Signal
                     ?? compound.SignalList.FirstOrDefault();
        var peak = signal?.PeakList.FirstOrDefault(static p => !p.IsDeleted && p.IsSelected);
        if (peak != null && double.IsFinite(peak.Time) && peak.Time > 0)
        {
            rt = peak.Time;
            return true;
        }

        if (compound.Time > 0 && double.IsFinite(compound.Time))
        {
            rt = compound.Time;
            return true;
        }

        if (compound.Analyte is { Time: > 0 } a && double.IsFinite(a.Time))
        {
            rt = a.Time;
            return true;
        }

        rt = 0;
        return false;
    }

    private static void AddCompoundOverlays(SampleChromatogramChart chart, Sample sample,
        FastFieldChartOptions opts)
    {
        if (sample.CompoundList.Count == 0) return;
        var labelSegs = opts.MarkerLabelSegments;
        // Reads the label flag ApplyChrome just set, so this must run after ApplyChrome.
        bool labelsOn = chart.ShowPeakLabels;
        // Increments only for compounds that get an overlay, so skipped compounds use no palette
        // slot or fallback number.
        int paletteIndex = 0;

        foreach (var compound in sample.CompoundList)
        {
            if (compound.IsDeleted) continue;
            if (!CompoundGroupFilterCoordinator.PassesFilter(compound)) continue;
            if (!AcqKeyFilterCoordinator.PassesFilter(compound)) continue;

            var signal = compound.SelectedCandidate?.SelectedResult?.Signal
                         ?? compound.SignalList.FirstOrDefault();
            if (signal == null) continue;

            // Overlay the selected peaks' integrations (as peaks, so hover works).
            var integrations = signal.PeakList
                .Where(p => !p.IsDeleted && p.IsSelected && p.CurrentIntegration != null)
                .Select(p => p.CurrentIntegration!)
                .ToList();
            // Compounds with no selected, integrated, non-deleted peak get no series.
            if (integrations.Count == 0) continue;

            var (xs, ys) = ToArrays(signal);
            // ToArrays(Signal) returns empty arrays for fewer than two points, so such signals are
            // skipped too.
            if (xs.Length == 0) continue;

            var (r, g, b) = TicCompoundOverlayColorResolver.ResolveOverlayColor(compound, sample.Method);
            var overlayColor = new SKColor(r, g, b, TicCompoundOverlayColorResolver.OverlayAlpha);

            // One series per compound carrying the overlay color.
            int seriesIndex = chart.Series.Count;
            // seriesIndex, read before this Add, is the new series' position. Every peak below
            // refers to the series through it, so chart.Series must not be reordered.
            chart.Series.Add(new ChartSeries
            {
                X = xs,
                Y = ys,
                Name = compound.Analyte?.Name ?? $"Compound {paletteIndex + 1}",
                Role = SignalRole.Primary,
                Color = overlayColor,
                StrokeWidth = 1.0f,
                CycleIndex = paletteIndex,
                VisibleInLegend = false,
            });

            // One label is built per compound and shared by all of its peaks.
            string? label = labelsOn ? ComposeCompoundLabel(labelSegs, compound) : null;
            foreach (var integration in integrations)
            {
                // The fill uses the overlay RGB at full opacity, while the series line carries
                // OverlayAlpha.
                chart.Peaks.Add(new PeakIntegration
                {
                    BegX = integration.BegX,
                    EndX = integration.EndX,
                    BegBaseline = integration.BegB,
                    EndBaseline = integration.EndB,
                    Kind = integration.IsManualIntegration
                        ? IntegrationKind.Manual
                        : IntegrationKind.Auto,
                    Fill = PeakFillKind.Underline,
                    FillColor = new SKColor(r, g, b),
                    SeriesIndex = seriesIndex,
                    Label = label,
                    Tag = compound,
                });
            }

            paletteIndex++;
        }
    }

    /// <summary>
    /// Joins enabled, non-blank segment values with spaces and starts a new line where a segment
    /// asks for a break. For example, a "Name" header segment followed by a breaking segment
    /// without a header gives "Name: S1\n&lt;value&gt;". A break requested by a skipped segment is
    /// lost.
    /// </summary>
    private static string? ComposeSampleTitle(IReadOnlyList<FastPlotSegment> segments, Sample? sample)
    {
        if (sample == null || segments.Count == 0) return null;
        var lines = new List<string>();
        var current = new List<string>();

        var firstCompound = sample.CompoundList.FirstOrDefault(static c => !c.IsDeleted);
        // Catalog values are looked up on the first non-deleted compound, or on the sample when
        // there is none.
        object catalogRecord = firstCompound ?? (object)sample;
        foreach (var seg in segments.Where(static s => s.Enabled))
        {
            string? value = ResolveSampleTitleValue(seg, sample, catalogRecord);
            if (string.IsNullOrWhiteSpace(value)) continue;
            if (seg.AddLineBreakBefore && current.Count > 0)
            {
                lines.Add(string.Join(" ", current));
                current.Clear();
            }
            string header = seg.Header?.Trim() ?? string.Empty;
            current.Add(string.IsNullOrEmpty(header) ? value : $"{header}: {value}");
        }
        if (current.Count > 0)
            lines.Add(string.Join(" ", current));
        return lines.Count == 0 ? null : string.Join("\n", lines);
    }

    /// <summary>
    /// An empty segment list gives the analyte name, while segments that are all disabled or blank
    /// give null.
    /// </summary>
    private static string? ComposeCompoundLabel(
        IReadOnlyList<FastPlotSegment> segments, Compound compound)
    {
        if (segments.Count == 0)
            return compound.Analyte?.Name;
        var sb = new System.Text.StringBuilder();
        bool first = true;
        foreach (var seg in segments.Where(static s => s.Enabled))
        {
            string? value = ResolveCompoundLabelValue(seg, compound);
            if (string.IsNullOrWhiteSpace(value)) continue;
            // The separator goes before every value except the first, so the first value's break
            // flag is ignored.
            if (!first)
                sb.Append(seg.AddLineBreakBefore ? '\n' : ' ');
            sb.Append(value);
            first = false;
        }
        return sb.Length == 0 ? null : sb.ToString();
    }

    /// <summary>
    /// Tries the catalog value on the record, then on the sample when the record is a compound,
    /// then the sample's own property. Blank catalog values fall through.
    /// </summary>
    private static string? ResolveSampleTitleValue(FastPlotSegment seg, Sample? sample, object? record)
    {
        if (FastPlotSegmentComposer.TryResolveCatalogValue(seg, record, out string? catalog)
            && !string.IsNullOrWhiteSpace(catalog))
            return catalog;
        if (!ReferenceEquals(record, sample)
            && FastPlotSegmentComposer.TryResolveCatalogValue(seg, sample, out catalog)
            && !string.IsNullOrWhiteSpace(catalog))
            return catalog;
        object? raw = ReadSampleRaw(sample, seg.PropertyName);
        return FormatSegmentValue(raw, seg.FormatString);
    }

    /// <summary>
    /// Unlike the sample title, a catalog hit is returned even when blank; the caller then skips
    /// it.
    /// </summary>
    private static string? ResolveCompoundLabelValue(FastPlotSegment seg, Compound compound)
    {
        if (FastPlotSegmentComposer.TryResolveCatalogValue(seg, compound, out string? catalog))
            return catalog;
        object? raw = ReadCompoundRaw(compound, seg.PropertyName);
        return FormatSegmentValue(raw, seg.FormatString);
    }

    /// <summary>
    /// sample is non-null here because ComposeSampleTitle returns before resolving any segment for
    /// a null sample. Each pair of names maps to one property, and unknown names give null, which
    /// drops the segment.
    /// </summary>
    private static object? ReadSampleRaw(Sample? sample, string propertyName) => propertyName switch
    {
        "SampleName" or "Name" => sample.Name,
        "SampleType" or "Type" => sample.SampleType,
        "Dose" or "DoseName" => Dose.GetEffectiveSampleDoseName(sample),
        "Position" or "SamplePosition" => sample.SamplePosition,
        "Time" or "AcqDateTime" => sample.AcqDateTime,
        "Comment" => sample.Comment,
        "AcqKey" => sample.AcqKey,
        "Method" => MassHunterMethodPath.ForDisplay(sample.Method?.PathAndName),
        _ => null,
    };

    /// <summary>
    /// Time is the compound's time when positive, otherwise the analyte's time when positive,
    /// otherwise null.
    /// </summary>
    private static object? ReadCompoundRaw(Compound compound, string propertyName) => propertyName switch
    {
        "Name" => compound.Analyte?.Name,
        "Type" => compound.Analyte?.AnalyteType,
        "Time" => compound.Time > 0 ? compound.Time : compound.Analyte?.Time > 0 ? compound.Analyte.Time : null,
        "AcqKey" => compound.Analyte?.AcqKey,
        _ => null,
    };

    /// <summary>
    /// A non-blank resolved specifier formats any IFormattable in the current culture; if it
    /// resolves to F2, 3.14159 becomes "3.14". A DateTime with no specifier uses the short "g"
    /// pattern.
    /// </summary>
    private static string? FormatSegmentValue(object? value, string? format)
    {
        if (value == null) return null;
        string spec = AppSettings.ResolveFormatSpecifier(format);
        if (value is IFormattable formattable && !string.IsNullOrWhiteSpace(spec))
            return formattable.ToString(spec, CultureInfo.CurrentCulture);
        if (value is DateTime dt && string.IsNullOrWhiteSpace(spec))
            return dt.ToString("g", CultureInfo.CurrentCulture);
        return Convert.ToString(value, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Uses the cell's view names, falling back to the current surface selection. A blank class
    /// name gives the SampleTicCell defaults.
    /// </summary>
    private static FastFieldChartOptions ResolveOptions(SampleTicCell? cell)
    {
        string className = cell?.ViewClassName ?? FastSurfaceSelection.ViewClassName;
        string userName = cell?.ViewUserName ?? FastSurfaceSelection.ViewUserName;
        if (string.IsNullOrWhiteSpace(className))
            return FastFieldChartOptions.DefaultsFor(typeof(SampleTicCell));
        return FastLayoutLive.ResolveChartOptions(
            userName, className, "Sample", "TotalSignal", typeof(SampleTicCell));
    }

    /// <summary>
    /// Copies PointCount values from each sequence into new arrays; trace points reach here without
    /// a minimum-count check.
    /// </summary>
    private static (double[] xs, double[] ys) ToArrays(SignalPoints signal)
    {
        int n = signal.PointCount;
        var xs = new double[n];
        var ys = new double[n];
        for (int i = 0; i < n; i++)
        {
            xs[i] = signal.Xs[i];
            ys[i] = signal.Ys[i];
        }
        return (xs, ys);
    }

    /// <summary>
    /// A null point set or one with fewer than two points yields empty arrays, which
    /// AddCompoundOverlays treats as nothing to draw.
    /// </summary>
    private static (double[] xs, double[] ys) ToArrays(Signal signal)
    {
        SignalPoints points = signal.SignalPoints;
        return points is { PointCount: >= 2 } ? ToArrays(points) : (Array.Empty<double>(), Array.Empty<double>());
    }
}
