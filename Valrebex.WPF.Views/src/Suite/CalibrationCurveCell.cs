/*
 * Wraps a Result as a grid cell value and turns it into a calibration curve chart.
 * CalibrationCurveChartHost creates the chart and sizes it through the shared compact support.
 * BindResult then fills points, the current-sample guide, the fit, quality indicators, axis titles
 * and the title from the Result and the resolved field options, ending by restoring any remembered
 * viewport. Options come from the cell's view names or the current surface selection, and from the
 * type's defaults when no class name is known.
 */
using System.Linq;
using SkiaSharp;
using System.Windows;
using System.Windows.Media;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.Core.Calibration;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Spreado.Plots;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Typed grid cell: compound calibration curve for a single result row.</summary>
public sealed class CalibrationCurveCell
{
    /// <summary>
    /// Holds the Result for one row; the optional init values override the surface selection when
    /// options are resolved.
    /// </summary>
    public CalibrationCurveCell(Result result)
    {
        Result = result;
    }

    public Result Result { get; }

    public string? ViewUserName { get; init; }
    public string? ViewClassName { get; init; }
    public string? ShowcaseTitle { get; init; }
}

internal static class CalibrationCurveChartHost
{
    public static CalibrationCurveChart CreateChart()
    {
        FastAppServices.Initialize();
        var chart = new CalibrationCurveChart();
        chart.ShowLegend     = false;
        chart.ShowTitle      = false;
        chart.ShowPoints     = true;
        chart.ShowPointLabels = false;
        chart.DrawChartBackground = true;
        chart.AsCompactCell(c => { c.ShowAxes = true; c.ShowAxisTitles = true; });
        return FastAppServices.WireChart(chart);
    }

    /// <summary>
    /// Font from the user setting or cell height, options reduced for the size when stripTinyChrome
    /// is on, then compact layout and binding; the showcase title follows unless the cell is tiny
    /// and stripping is on.
    /// </summary>
    public static void ConfigureCompact(
        CalibrationCurveChart chart,
        CalibrationCurveCell cell,
        double cellLogicalHeight,
        double padX,
        double padY,
        FastFieldChartOptions? options = null,
        double cellLogicalWidth      = 0,
        bool stripTinyChrome         = true)
    {
        var fontSize = FastChartFont.ResolveOptional() ?? SampleTicChartHost.ResolveFontSize(cellLogicalHeight);
        var opts      = options ?? ResolveOptions(cell);
        var appearance = stripTinyChrome
            ? FastCompactChartSupport.ResolveOptionsForSize(opts, cellLogicalWidth, cellLogicalHeight, fontSize)
            : opts;
        FastCompactChartSupport.ApplyCompactLayout(
            chart, cellLogicalHeight, padX, padY,
            fontSize: FastChartFont.ResolveOptional(), cellLogicalWidth: cellLogicalWidth);
        BindResult(chart, cell, appearance);
        if (!stripTinyChrome || !FastCompactChartSupport.IsTinyCell(cellLogicalWidth, cellLogicalHeight, fontSize))
        {
            FastCompactChartSupport.ApplyShowcaseTitle(chart, cell?.ShowcaseTitle);
        }
    }

    /// <summary>
    /// Fills the chart from scratch; points and the sample guide are cleared first so a chart
    /// reused across rebinds keeps nothing from the previous Result.
    /// </summary>
    public static void BindResult(
        CalibrationCurveChart chart,
        CalibrationCurveCell cell,
        FastFieldChartOptions? options = null)
    {
        chart.Points.Clear();
        chart.SampleGuideResponse = null;
        chart.SampleGuideConcentration = null;
        chart.SampleGuideColor = null;
        var opts      = options ?? ResolveOptions(cell);
        ApplyAppearance(chart, opts);

        var result = cell?.Result;
        var compound = result?.Compound;
        // Without a compound there is nothing to plot: labels go off, axis titles and title are
        // bound with no Result, and zoom is reset.
        if (compound is null)
        {
            chart.ShowPointLabels = false;
            ApplyAxisTitles(chart, null, null, opts);
            ApplyTitle(chart, null, opts);
            chart.ResetZoom();
            return;
        }

        var defaults = FastFieldChartOptions.DefaultsFor(typeof(CalibrationCurveCell));
        // Options with no marker label segments fall back to the type defaults, and labels show
        // only if points or QC points are visible and at least one segment is enabled.
        var labelSegments = opts.MarkerLabelSegments.Count > 0
            ? opts.MarkerLabelSegments
            : defaults.MarkerLabelSegments;
        var anyLabelEnabled = (opts.ShowPoints || opts.ShowQcPoints)
                              && labelSegments.Any(s => s.Enabled);
        chart.ShowPointLabels = anyLabelEnabled;

        var allPoints = ResultCalibrationRows.BuildPlotPoints(result);
        foreach (var p in allPoints)
        {
            // Points are filtered by kind, so QC points drop out when ShowQcPoints is off while
            // standards remain.
            if (!IncludePoint(p.Kind, opts))
                continue;

            var label = string.Empty;
            if (anyLabelEnabled)
            {
                // The composed label falls back to the point's default label, then to an empty
                // string.
                label = FastPlotSegmentComposer.ComposeCalibrationPointLabel(
                            labelSegments, result, in p)
                        ?? p.DefaultLabel ?? string.Empty;
            }

            // A disabled point is added as excluded rather than dropped, and its toggle permission
            // is carried through.
            chart.Points.Add(new CalibrationPoint
            {
                Concentration = p.X,
                Response      = p.Y,
                Excluded      = !p.Enabled,
                Label         = label,
                AllowToggle   = p.AllowToggle,
                Color         = MarkerColor(p.Kind)
            });
        }

        // Sample guide lines are set only when sample points are shown and the Result yields both
        // a response and a concentration.
        if (opts.ShowSamplePoints
            && ResultCalibrationRows.TryGetCurrentSampleGuide(result, out var sampleResponse, out var sampleConcentration))
        {
            chart.SampleGuideResponse = sampleResponse;
            chart.SampleGuideConcentration = sampleConcentration;
            chart.SampleGuideColor = MarkerColor(CalibrationPlotPointKind.CurrentSample);
        }

        // The displayed quant prefers the resolved display quant over the Result's own Quant; it
        // drives the fit type, origin forcing, and the bracket lookup by the sample's file path.
        var displayQuant = ResultGridRecordCompounds.ResolveDisplayQuant(result) ?? result?.Quant;
        var analyte = compound.Analyte;
        var isCompound = analyte is { AnalyteType: AnalyteType.Compound };
        chart.Fit = CalibrationChartFit.MapFit(isCompound, displayQuant?.CurveFit);
        chart.ForceThroughOrigin = CalibrationChartFit.MapForceOrigin(isCompound, displayQuant);

        var bracket = displayQuant?.FindBracket(compound.Sample?.RelativeFilePath);
        var officialFit = OfficialCalibrationCurve.ResolvePlotFit(isCompound, displayQuant?.CurveFit);
        // If the official fit cannot be applied for this bracket, the fit is recomputed from the
        // chart's points.
        if (!CalibrationChartFit.TryApplyOfficial(chart, bracket, officialFit))
        {
            chart.RecomputeFit();
        }

        // Indicators are cleared before binding so they do not pile up across rebinds.
        chart.Indicators.Clear();
        FastChartQualityIndicators.BindCurve(chart, result, opts);
        ApplyAxisTitles(chart, result, displayQuant, opts);
        ApplyTitle(chart, result, opts);
        // The remembered viewport for this compound under the "Curve" slot is restored last, once
        // points and fit are in place.
        FastChartViewportMemory.RestoreChart(
            chart,
            FastChartViewportMemory.CompoundKey(result),
            "Curve");
    }

    public static bool TryApplyOfficialFit(
        CalibrationCurveChart chart,
        Valrebex.Core.DataTypes.CalBracket? bracket,
        Valrebex.Core.Enums.CurveFit curveFit)
        => CalibrationChartFit.TryApplyOfficial(chart, bracket, curveFit);

    /// <summary>
    /// Kinds not listed follow the standard-point setting.
    /// </summary>
    private static bool IncludePoint(CalibrationPlotPointKind kind, FastFieldChartOptions opts)
        => kind switch
        {
            CalibrationPlotPointKind.CalibrationStandard => opts.ShowPoints,
            CalibrationPlotPointKind.QualityControl   => opts.ShowQcPoints,
            CalibrationPlotPointKind.CurrentSample    => opts.ShowSamplePoints,
            _                                         => opts.ShowPoints
        };

    /// <summary>
    /// In a compact cell, hidden axes collapse both axis bands to zero and return early; otherwise
    /// the bands are measured with the compact font size, or 10 when none is set, and the Y band
    /// for a 0 to 100 range. Outside compact mode, axis visibility follows the options and titles
    /// are cleared when off.
    /// </summary>
    private static void ApplyAppearance(CalibrationCurveChart chart, FastFieldChartOptions opts)
    {
        chart.ShowPoints = opts.ShowPoints || opts.ShowQcPoints;
        chart.ShowFitCurve = opts.ShowFitCurve;
        var showTitles = opts.ShowAxisTitles;

        if (chart.Surface == ChartSurfaceMode.CompactCell)
        {
            if (!opts.ShowAxes)
            {
                chart.Compact.ShowAxes = false;
                chart.Compact.ShowAxisTitles = false;
                chart.Compact.XAxisHeight = 0;
                chart.Compact.YAxisWidth = 0;
                return;
            }

            chart.Compact.ShowAxes = true;
            chart.Compact.ShowAxisTitles = showTitles;
            var fontSize = chart.Compact.FontSize is > 0 ? chart.Compact.FontSize.Value : 10f;
            using var font = new SKFont(SKTypeface.Default, fontSize);
            chart.Compact.XAxisHeight = chart.Compact.MeasureXAxisHeight(font, chart.XAxis);
            chart.Compact.YAxisWidth  = chart.Compact.MeasureYAxisWidth(
                font, chart.YAxis, 0, 100, chart.Localization);
        }
        else
        {
            chart.XAxis.Visible = opts.ShowAxes;
            chart.YAxis.Visible = opts.ShowAxes;
            if (!showTitles)
            {
                chart.XAxis.Title = null;
                chart.YAxis.Title = null;
            }
        }
    }

    /// <summary>
    /// Titles are cleared when axis titles are off; otherwise they use ratio wording when ISTD
    /// correction applies, e.g. "Response ratio" instead of "Response". UseIstdRatio ends false on
    /// both paths.
    /// </summary>
    private static void ApplyAxisTitles(
        CalibrationCurveChart chart,
        Result? result,
        Quant? quant,
        FastFieldChartOptions opts)
    {
        if (!opts.ShowAxisTitles)
        {
            chart.XAxis.Title = null;
            chart.YAxis.Title = null;
            chart.UseIstdRatio = false;
            return;
        }

        var ratio = UsesIstdCorrection(result, quant);
        chart.XAxis.Title = ratio ? "Concentration ratio" : "Concentration";
        chart.YAxis.Title = ratio ? "Response ratio"      : "Response";
        chart.UseIstdRatio = false;
    }

    /// <summary>
    /// Correction applies if the quant has an ISTD quant, or else if the Result has an ISTD result
    /// that is not deleted; null inputs give false.
    /// </summary>
    private static bool UsesIstdCorrection(Result? result, Quant? quant)
    {
        if (quant?.IstdQuant is not null)
        {
            return true;
        }

        var istdResult = result?.IstdResult;
        return istdResult is { IsDeleted: false };
    }

    private static void ApplyTitle(CalibrationCurveChart chart, Result? result, FastFieldChartOptions opts)
    {
        // A null or blank composed title hides the title and stores an empty string.
        var title = FastPlotSegmentComposer.ComposeTitle(opts.TitleSegments, result);
        chart.ShowTitle = !string.IsNullOrWhiteSpace(title);
        chart.Title     = title ?? "";

        // A user font overrides the chart, title and compact font sizes together.
        if (FastChartFont.ResolveOptional() is { } userFont)
        {
            chart.FontSize = userFont;
            chart.TitleFontSize = userFont;
            chart.Compact.FontSize = userFont;
        }
    }

    /// <summary>
    /// Same lookup rule as the chromatogram host, but for the Result/Curve field.
    /// </summary>
    private static FastFieldChartOptions ResolveOptions(CalibrationCurveCell cell)
    {
        var className = cell?.ViewClassName ?? FastSurfaceSelection.ViewClassName;
        var userName  = cell?.ViewUserName  ?? FastSurfaceSelection.ViewUserName;
        if (string.IsNullOrWhiteSpace(className))
        {
            return FastFieldChartOptions.DefaultsFor(typeof(CalibrationCurveCell));
        }

        return FastLayoutLive.ResolveChartOptions(
            userName,
            className,
            "Result",
            "Curve",
            typeof(CalibrationCurveCell));
    }

    /// <summary>
    /// QC points are blue, the current sample green, and standards and any other kind red.
    /// </summary>
    private static SKColor MarkerColor(CalibrationPlotPointKind kind) => kind switch
    {
        CalibrationPlotPointKind.QualityControl => new SKColor(55, 145, 240),
        CalibrationPlotPointKind.CurrentSample  => new SKColor(55, 190, 95),
        _                                       => new SKColor(220, 55, 55)
    };
}
