/*
 * Turns a compound's signals, peak integrations and calibration data into series, peak shapes and
 * points for a chromatogram chart and a calibration-curve chart. On the chromatogram path,
 * FindResultChromatogramSignal and FindQualifierSignal pick signals. BuildPeaks and
 * BuildAllQualifierPeaks turn them into PeakIntegration items, and ConfigureChromatogram clears
 * the chart and loads them. On the calibration path, ConfigureCalibration clears the chart and
 * adds the points from BuildCalibrationPoints. It then overlays the current-sample guide from
 * TryGetCurrentSampleGuide and applies the official curve or a recomputed fit. Concentrations and
 * responses are normalized by dividing by internal-standard values, with 1 used when a standard
 * value is not positive. BuildCalibrationPoints also reads the shared ApplicationContext.Batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fast.Chart;
using Fast.Chart.Charts;
using Valrebex.Core.Calibration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;
using Spreado.Data;
using SkiaSharp;

namespace Spreado.Plots;

internal static class PlotData
{
    /// <summary>
    /// Picks the quant from the selected candidate's selected result, then the analyte's
    /// MSelectedQuant, then the analyte's first quant. It returns that quant's result signal, else
    /// the signal on the quant's channel, else the compound's first signal. The compound is assumed
    /// to have a sample.
    /// </summary>
    internal static Signal FindResultChromatogramSignal(Compound compound)
    {
        Sample sample = compound.Sample;
        Quant quant = compound.SelectedCandidate?.SelectedResult?.Quant
                      ?? compound.Analyte?.MSelectedQuant
                      ?? compound.Analyte?.QuantList?.FirstOrDefault();
        return sample!.FindResult(quant)?.Signal
               ?? compound.FindSignal(quant?.Channel)
               ?? compound.SignalList.FirstOrDefault();
    }

    /// <summary>
    /// The index counts only non-deleted qualifiers, so for [A, B (deleted), C] index 1 gives C. It
    /// returns null for a negative or out-of-range index, a missing quant, or a channel with no
    /// signal.
    /// </summary>
    internal static Signal? FindQualifierSignal(Compound compound, int qualifierIndex0Based)
    {
        if (qualifierIndex0Based < 0)
            return null;

        Quant? quant = BatchAccess.GetPrimaryQuant(compound);
        Qualifier? q = quant?.QualifierList?.Where(q => !q.IsDeleted)
            .ElementAtOrDefault(qualifierIndex0Based);
        return q != null ? compound.FindSignal(q.Channel) : null;
    }

    internal static (double[] X, double[] Y) SignalToArrays(Signal? signal)
    {
        SignalPoints? signalPoints = signal?.SignalPoints;
        return SignalPointsToArrays(signalPoints);
    }

    /// <summary>
    /// Copies the first PointCount entries of Xs and Ys into new arrays of that length. A null or
    /// non-positive count gives two empty arrays, which ConfigureChromatogram treats as "No
    /// signal".
    /// </summary>
    internal static (double[] X, double[] Y) SignalPointsToArrays(SignalPoints? signalPoints)
    {
        if (signalPoints is null || signalPoints.PointCount <= 0)
            return (Array.Empty<double>(), Array.Empty<double>());

        double[] xs = new double[signalPoints.PointCount];
        double[] ys = new double[signalPoints.PointCount];
        for (int i = 0; i < signalPoints.PointCount; i++)
        {
            xs[i] = signalPoints.Xs[i];
            ys[i] = signalPoints.Ys[i];
        }

        return (xs, ys);
    }

    /// <summary>
    /// The window is the analyte's expected time plus its offsets. For example, Time 5.0,
    /// BeginOffset -0.5 and EndOffset 0.8 give 4.5 to 5.8. Early failures leave both outputs at 0.
    /// A reversed or empty window still returns false after the outputs have been set.
    /// </summary>
    internal static bool TryGetMethodRtViewport(Compound compound, out double xMin, out double xMax)
    {
        xMin = 0;
        xMax = 0;
        Analyte? analyte = compound.Analyte;
        if (analyte is null)
            return false;

        double rt = analyte.Time;
        if (!double.IsFinite(rt))
            return false;

        double beginOffset = analyte.BeginOffset;
        double endOffset = analyte.EndOffset;
        if (!double.IsFinite(beginOffset) || !double.IsFinite(endOffset))
            return false;

        xMin = rt + beginOffset;
        xMax = rt + endOffset;
        return xMax > xMin && double.IsFinite(xMin) && double.IsFinite(xMax);
    }

    /// <summary>
    /// Builds one PeakIntegration per non-deleted peak that has a usable integration. When a
    /// different quant signal is given for correlation, the overlapping peak on this signal closest
    /// to the quant's highlighted peaks is also styled as selected.
    /// </summary>
    internal static IReadOnlyList<PeakIntegration> BuildPeaks(
        Signal? signal,
        bool useOriginalIntegration = false,
        int seriesIndex = 0,
        bool highlightSelected = true,
        Signal? correlatePrimaryOverlayWithQuantSignal = null)
    {
        if (signal?.PeakList is not { Count: > 0 })
            return Array.Empty<PeakIntegration>();

        Peak? corresponding = null;
        if (correlatePrimaryOverlayWithQuantSignal != null &&
            !ReferenceEquals(signal, correlatePrimaryOverlayWithQuantSignal))
        {
            // The recursive call passes a null correlation signal, so it recurses only one level.
            // Only quant peaks drawn as SelectedRt or Accepted serve as the reference.
            List<PeakIntegration> refQuantPeaks = BuildPeaks(
                    correlatePrimaryOverlayWithQuantSignal,
                    useOriginalIntegration,
                    seriesIndex: 0,
                    highlightSelected: true,
                    correlatePrimaryOverlayWithQuantSignal: null)
                .Where(p => p.Fill is PeakFillKind.SelectedRt or PeakFillKind.Accepted)
                .ToList();

            if (refQuantPeaks.Count > 0)
            {
                // Averages the midpoints of the reference peaks. It is used only to break ties
                // when several candidates overlap.
                double refMid = refQuantPeaks.Average(p => 0.5 * (p.BegX + p.EndX));
                List<Peak> overlapping = new List<Peak>();
                foreach (Peak candidate in signal.PeakList.Where(p => !p.IsDeleted))
                {
                    if (!TryGetPeakIntegrationXExtents(candidate, out double px0, out double px1))
                        continue;
                    // Uses strict inequalities, so a candidate that only touches a reference peak
                    // at an edge does not count as overlapping.
                    if (refQuantPeaks.Any(q => px0 < q.EndX && px1 > q.BegX))
                        overlapping.Add(candidate);
                }

                // With a reference midpoint of 2.5 and overlapping candidates centred at 2.3 and
                // 2.9, the one at 2.3 is chosen. Candidates here already passed the extents check,
                // so their midpoints are finite.
                corresponding = overlapping.Count switch
                {
                    0 => null,
                    1 => overlapping[0],
                    _ => overlapping.OrderBy(p => Math.Abs(PeakIntegrationMidX(p) - refMid)).First(),
                };
            }
        }

        SignalPoints? points = signal.SignalPoints;
        var list = new List<PeakIntegration>();
        foreach (Peak peak in signal.PeakList.Where(p => !p.IsDeleted))
        {
            // Uses the current integration, or the auto integration when asked for the original.
            // Peaks with neither are skipped.
            Integration? integration = ResolveIntegration(peak, useOriginalIntegration);
            if (integration is null)
                continue;

            double begX = integration.BegX;
            double endX = integration.EndX;
            // Skips NaN bounds and widths of 1e-12 or less, the same rule
            // TryGetPeakIntegrationXExtents applies.
            if (double.IsNaN(begX) || double.IsNaN(endX) || endX <= begX + 1e-12)
                continue;

            double begB = integration.BegB;
            double endB = integration.EndB;
            // A missing baseline end falls back to the signal height interpolated at that x, or 0
            // when the signal has no points.
            if (double.IsNaN(begB))
                begB = points?.InterpolateY(begX) ?? 0;
            if (double.IsNaN(endB))
                endB = points?.InterpolateY(endX) ?? 0;

            // A peak is styled as selected if it is flagged selected itself or is the correlated
            // peak, and only while highlighting is on.
            bool showSelectedStyling = highlightSelected &&
                (peak.IsSelected || (corresponding != null && ReferenceEquals(peak, corresponding)));

            list.Add(new PeakIntegration
            {
                BegX = begX,
                EndX = endX,
                BegBaseline = begB,
                EndBaseline = endB,
                Kind = integration.IsManualIntegration ? IntegrationKind.Manual : IntegrationKind.Auto,
                Fill = ResolvePeakFill(peak, showSelectedStyling),
                SeriesIndex = seriesIndex,
            });
        }

        return list;
    }

    /// <summary>
    /// Returns Alternate when the peak's candidate is not the compound's selected candidate.
    /// Otherwise it returns Accepted when the peak is neither highlighted nor selected. It also
    /// returns Accepted when the sample has a non-blank EffectiveSmpKey and the selected result is
    /// missing or not selected for that key. Every remaining case gives SelectedRt.
    /// </summary>
    private static PeakFillKind ResolvePeakFill(Peak peak, bool highlightAsSelectedResult)
    {
        Compound? compound = peak.Candidate?.Compound;
        Candidate? selected = compound?.SelectedCandidate;

        if (selected is null || !ReferenceEquals(peak.Candidate, selected))
            return PeakFillKind.Alternate;

        if (!highlightAsSelectedResult && !peak.IsSelected)
            return PeakFillKind.Accepted;

        Sample? sample = compound!.Sample;
        if (sample is not null && !string.IsNullOrWhiteSpace(sample.EffectiveSmpKey))
        {
            Result? result = selected.SelectedResult;
            if (result is null || !result.IsSelectedForSmpKey)
                return PeakFillKind.Accepted;
        }

        return PeakFillKind.SelectedRt;
    }

    /// <summary>
    /// Walks the primary quant's qualifiers and builds peaks for each one that has a signal,
    /// correlating each against the quantifier signal. Only peaks that come out as SelectedRt are
    /// kept.
    /// </summary>
    internal static IReadOnlyList<PeakIntegration> BuildAllQualifierPeaks(Compound compound)
    {
        Quant? quant = BatchAccess.GetPrimaryQuant(compound);
        if (quant?.QualifierList is not { Count: > 0 })
            return Array.Empty<PeakIntegration>();

        var list = new List<PeakIntegration>();
        Signal? quantifierSignal = FindResultChromatogramSignal(compound);
        int activeIndex = 0;
        for (int i = 0; i < quant.QualifierList!.Count; i++)
        {
            if (quant.QualifierList[i].IsDeleted)
                continue;

            // activeIndex counts only non-deleted qualifiers, matching FindQualifierSignal's
            // numbering. It advances even when no signal is found, so later qualifiers keep their
            // positions.
            Signal? qSignal = FindQualifierSignal(compound, activeIndex++);
            if (qSignal != null)
            {
                list.AddRange(BuildPeaks(
                    qSignal,
                    useOriginalIntegration: false,
                    seriesIndex: 0,
                    highlightSelected: true,
                    correlatePrimaryOverlayWithQuantSignal: quantifierSignal)
                    .Where(p => p.Fill == PeakFillKind.SelectedRt));
            }
        }

        return list;
    }

    internal static void ConfigureChromatogram(
        AnalyteChromatogramChart chart,
        Signal? signal,
        IReadOnlyList<PeakIntegration> peaks,
        VCompoundPlotOptions options,
        Compound? viewportCompound)
    {
        // Every chart property set here is reset on each call, so settings from a previously shown
        // compound do not carry over.
        chart.Series.Clear();
        chart.Peaks.Clear();
        chart.AllowManualIntegration = false;
        chart.ShowLegend = false;
        chart.ShowIntegration = options.Layout.ChromatogramShowPeaks;
        // Peak fills are turned on only when peaks are shown and at least one peak exists.
        chart.ShowPeakFills = options.Layout.ChromatogramShowPeaks && peaks.Count > 0;
        chart.ShowPeakLabels = options.ShowPeakLabels && options.Layout.ShowCalibrationPointLabels;
        chart.ShowExpectedRtLine = options.ChromatogramShowExpectedRtLine;
        chart.ShowRtRecognitionWindow = options.ChromatogramShowRtLimitLines;
        chart.CorrectedExpectedRt = null;
        chart.RtRecognitionWindow = null;
        // A deleted compound gets neither the expected-RT line nor the recognition window.
        // Non-positive or non-finite values leave them null.
        if (viewportCompound != null && !viewportCompound.IsDeleted)
        {
            double expectedRt = viewportCompound.Time;
            if (expectedRt > 0 && double.IsFinite(expectedRt))
                chart.CorrectedExpectedRt = expectedRt;

            double? timeWindow = viewportCompound.Analyte?.TimeWindow;
            if (timeWindow is > 0 && double.IsFinite(timeWindow.Value))
                chart.RtRecognitionWindow = timeWindow.Value;
        }

        // Layout runs before the empty-signal check, so the "No signal" title set below forces
        // ShowTitle on regardless of the layout.
        ApplyPlotLayout(chart, options.Layout, options.HideAxis, "Time", "Intensity");

        (double[] x, double[] y) = SignalToArrays(signal);
        if (x.Length == 0)
        {
            chart.Title = "No signal";
            chart.ShowTitle = true;
            return;
        }

        chart.Series.Add(new ChartSeries
        {
            X = x,
            Y = y,
            Name = signal?.Channel?.ToString() ?? "Quant",
            Role = SignalRole.Quant,
            StrokeWidth = 1.4f,
        });

        foreach (PeakIntegration peak in peaks)
            chart.Peaks.Add(peak);

        // The x range is fixed to the method RT window only when that window is valid. ResetZoom
        // then applies it.
        if (viewportCompound != null && TryGetMethodRtViewport(viewportCompound, out double vpMin, out double vpMax))
            chart.FixedXRange = (vpMin, vpMax);
        chart.ResetZoom();
    }

    internal static void ConfigureCalibration(CalibrationCurveChart chart, Compound compound, VCalibrationPlotOptions options)
    {
        chart.Points.Clear();
        chart.SampleGuideResponse = null;
        chart.SampleGuideConcentration = null;
        chart.SampleGuideColor = null;
        chart.ShowLegend = false;
        chart.ShowPoints = true;
        chart.ShowPointLabels = options.Layout.ShowCalibrationPointLabels;
        ApplyPlotLayout(chart, options.Layout, options.HideAxis, "Concentration", "Response");

        // Points are added before the fit is chosen, because RecomputeFit below works from the
        // chart's points.
        foreach (CalibrationPoint point in BuildCalibrationPoints(compound))
            chart.Points.Add(point);

        // The guide uses a fixed green. The concentration can stay null when only the response
        // could be found.
        if (TryGetCurrentSampleGuide(compound, out double guideResponse, out double? guideConcentration))
        {
            chart.SampleGuideResponse = guideResponse;
            chart.SampleGuideConcentration = guideConcentration;
            chart.SampleGuideColor = new SKColor(55, 190, 95);
        }

        Quant? quant = BatchAccess.GetPrimaryQuant(compound);
        bool available = compound.Analyte?.AnalyteType == AnalyteType.Available;
        chart.Fit = CalibrationChartFit.MapFit(available, quant?.CurveFit);
        chart.ForceThroughOrigin = CalibrationChartFit.MapForceOrigin(available, quant);
        // When regression is shown, the official bracket curve for this sample's file is tried
        // first, and a fit from the plotted points is computed only if that fails. Otherwise the
        // official curve is cleared.
        if (options.CalibrationShowRegression)
        {
            CalBracket? official = quant?.FindBracket(compound.Sample?.RelativeFilePath);
            CurveFit plotFit = OfficialCalibrationCurve.ResolvePlotFit(available, quant?.CurveFit);

            if (!CalibrationChartFit.TryApplyOfficial(chart, official, plotFit))
                chart.RecomputeFit();
        }
        else
        {
            chart.SetOfficialCurve(null, null, false);
        }

        chart.ResetZoom();
    }

    /// <summary>
    /// Gathers points from two sources. The first is the bracket for this sample's file, in
    /// file-path then acquisition-time order. The second is live calibration samples in the current
    /// batch that use the same Method object. An empty list comes back when there is no quant or
    /// the bracket has no points, and the sample is assumed present.
    /// </summary>
    internal static List<CalibrationPoint> BuildCalibrationPoints(Compound compound)
    {
        double x = 0;
        double y = 0;
        List<CalibrationPoint> points = new List<CalibrationPoint>();
        Quant? quant = BatchAccess.GetPrimaryQuant(compound);
        CalBracket? bracket = quant?.FindBracket(compound.Sample!.RelativeFilePath);
        if (quant is null || bracket?.BracketPoints is not { Count: > 0 })
            return points;

        foreach (BracketPoint row in bracket.BracketPoints
                     .OrderBy(r => r.SourceResponse.RelativeFilePath ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(r => r.SourceResponse.AcqDateTime))
        {
            if (row.SourceResponse.IsDeleted)
                continue;

            // The effective response overrides the source response. Rows whose values do not
            // normalize to finite numbers are dropped.
            Response? display = row.EffectiveResponse ?? row.SourceResponse;
            if (display is not null && TryGetNormalizedCoordinates(display, out double conc, out double resp))
            {
                points.Add(new CalibrationPoint
                {
                    Concentration = conc,
                    Response = resp,
                    Excluded = !row.Use,
                    Label = row.DoseName ?? string.Empty,
                });
            }
        }

        // Live samples are deduplicated case-insensitively by file path, else name, else the empty
        // string. As a result, all samples with neither share one slot.
        var calibrationStdPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Method? method = compound.Sample!.Method;
        if (method != null)
        {
            Batch? batch = ApplicationContext.Batch;
            if (batch != null)
            {
                foreach (Sample sample in batch.Samples)
                {
                    if (sample.IsDeleted ||
                        sample.GetSampleAnalysisCategory() != SampleType.Calibration ||
                        !ReferenceEquals(sample.Method, method))
                        continue;

                    string calPath = sample.RelativeFilePath ?? sample.Name ?? string.Empty;
                    if (!calibrationStdPaths.Add(calPath))
                        continue;

                    // x and y are passed by reference and reused across iterations. They are read
                    // only when the call succeeds.
                    if (!CalibrationOverlay.TryGetLiveNormalizedPoint(
                            sample,
                            quant,
                            ref x,
                            ref y))
                        continue;

                    points.Add(new CalibrationPoint
                    {
                        Concentration = x,
                        Response = y,
                        Excluded = false,
                        Label = sample.Name ?? Path.GetFileNameWithoutExtension(sample.RelativeFilePath ?? string.Empty),
                    });
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Places the selected result on the calibration plot. The response must be found for true to
    /// be returned. The concentration comes from inverting the bracket curve, else from the
    /// result's concentration divided by the internal-standard concentration. For example, a
    /// concentration of 20 with an internal-standard concentration of 4 gives 5.
    /// </summary>
    internal static bool TryGetCurrentSampleGuide(
    Compound compound,
    out double response,
    out double? concentration)
    {
        response = 0;
        concentration = null;

        Candidate? candidate = compound.SelectedCandidate;
        Result? result = candidate?.SelectedResult;
        if (result is null)
            return false;

        string? samplePath = compound.Sample?.RelativeFilePath;
        Quant? quant = result.Quant ?? BatchAccess.GetPrimaryQuant(compound);
        // Resolves both internal-standard values at once. The concentration is used only in the
        // fallback below, and the response is the divisor in TryGetLiveNormalizedResponse.
        CalibrationIstdNormalization.Resolve(result, samplePath, out double istdConc, out double istdResponse);

        if (!TryGetLiveNormalizedResponse(result, compound, quant, samplePath, istdResponse, out response))
            return false;

        if (TryQuantitateNormalized(quant, samplePath, response, out double normalizedConcentration))
            concentration = normalizedConcentration;
        else if (double.IsFinite(result.Concentration) && result.Concentration >= 0)
        {
            double istdDenom = istdConc > 0d ? istdConc : 1d;
            double guessed = result.Concentration / istdDenom;
            if (double.IsFinite(guessed) && guessed >= 0)
                concentration = guessed;
        }

        return true;
    }

    /// <summary>
    /// Prefers the value already plotted for this sample, so the guide lines up with its own point.
    /// Otherwise it uses the candidate's peak response on the result's signal, else the result's
    /// response, divided by the internal-standard response. For example, 1200 over 400 gives 3.
    /// </summary>
    private static bool TryGetLiveNormalizedResponse(
        Result result,
        Compound compound,
        Quant? quant,
        string? samplePath,
        double istdResponseValue,
        out double normalizedResponse)
    {
        normalizedResponse = 0;

        if (TryGetPlottedNormalizedResponse(quant, samplePath, out normalizedResponse))
            return true;

        Peak? peak = result.Candidate?[result.Signal] ?? compound.SelectedCandidate?[result.Signal];
        double rawResponse = peak is not null && double.IsFinite(peak.Response) && peak.Response >= 0
            ? peak.Response
            : result.Response;

        if (!double.IsFinite(rawResponse) || rawResponse < 0)
            return false;

        double istdDenom = istdResponseValue > 0d ? istdResponseValue : 1d;
        normalizedResponse = rawResponse / istdDenom;
        return double.IsFinite(normalizedResponse) && normalizedResponse >= 0;
    }

    /// <summary>
    /// First looks for a non-deleted bracket point whose source file matches the sample path
    /// case-insensitively. It then falls back to the quant's response for that file, which must be
    /// non-deleted and valid for the curve. A null quant or blank path fails at once.
    /// </summary>
    private static bool TryGetPlottedNormalizedResponse(
        Quant? quant,
        string? samplePath,
        out double normalizedResponse)
    {
        normalizedResponse = 0;

        if (quant is null || string.IsNullOrWhiteSpace(samplePath))
            return false;

        CalBracket? bracket = quant.FindBracket(samplePath);
        if (bracket?.BracketPoints is { Count: > 0 })
        {
            foreach (BracketPoint point in bracket.BracketPoints)
            {
                if (point.SourceResponse.IsDeleted)
                    continue;
                if (!string.Equals(point.SourceResponse.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                    continue;

                Response? source = point.EffectiveResponse ?? point.SourceResponse;
                if (source is not null && TryGetNormalizedCoordinates(source, out _, out double plottedResponse) && plottedResponse >= 0)
                {
                    normalizedResponse = plottedResponse;
                    return true;
                }
            }
        }

        Response? display = CalibrationIstdNormalization.FindResponseForSampleFile(quant, samplePath);
        if (display is null || display.IsDeleted || !display.IsValidForCurve())
            return false;

        if (!TryGetNormalizedCoordinates(display, out _, out double liveResponse) || liveResponse < 0)
            return false;

        normalizedResponse = liveResponse;
        return true;
    }

    /// <summary>
    /// Inverts the bracket's curve to turn a normalized response into a normalized amount. It gives
    /// up on a missing bracket, a "Not solved" formula, a non-finite Coeff1, or a non-finite or
    /// negative result. Non-finite Coeff0 and Coeff2 are treated as 0.
    /// </summary>
    private static bool TryQuantitateNormalized(
        Quant? quant,
        string? samplePath,
        double normalizedResponse,
        out double normalizedConcentration)
    {
        normalizedConcentration = 0;
        CalBracket? bracket = quant?.FindBracket(samplePath);
        if (bracket is null ||
            string.Equals(bracket.CurveFormula, "Not solved", StringComparison.OrdinalIgnoreCase) ||
            !double.IsFinite(bracket.Coeff1))
        {
            return false;
        }

        CurveFit fit = OfficialCalibrationCurve.ResolvePlotFit(
            quant!.Analyte?.AnalyteType == AnalyteType.Available,
            quant.CurveFit);
        double b0 = double.IsFinite(bracket.Coeff0) ? bracket.Coeff0 : 0;
        double b2 = double.IsFinite(bracket.Coeff2) ? bracket.Coeff2 : 0;
        double x = CalibrationCurveForward.NormalizedAmount(b0, bracket.Coeff1, b2, fit, normalizedResponse);
        if (!double.IsFinite(x) || x < 0)
            return false;

        normalizedConcentration = x;
        return true;
    }

    /// <summary>
    /// Hiding all axes, either by request or because neither axis is enabled, also clears both axis
    /// titles. Blank layout titles fall back to the given defaults.
    /// </summary>
    internal static void ApplyPlotLayout(
        ChartBase chart,
        VSamplePlotLayout layout,
        bool hideAxis,
        string defaultXTitle,
        string defaultYTitle)
    {
        bool hideAllAxis = hideAxis || (!layout.ShowXAxis && !layout.ShowYAxis);
        chart.XAxis.Visible = !hideAllAxis && layout.ShowXAxis;
        chart.YAxis.Visible = !hideAllAxis && layout.ShowYAxis;
        chart.XAxis.Title = hideAllAxis || !layout.ShowXAxisTitle
            ? null
            : (string.IsNullOrWhiteSpace(layout.XAxisTitle) ? defaultXTitle : layout.XAxisTitle);
        chart.YAxis.Title = hideAllAxis || !layout.ShowYAxisTitle
            ? null
            : (string.IsNullOrWhiteSpace(layout.YAxisTitle) ? defaultYTitle : layout.YAxisTitle);
        // Depends on chart.Title at the time of the call, so callers that set a title afterwards
        // must set ShowTitle themselves.
        chart.ShowTitle = layout.ShowTitle && !string.IsNullOrWhiteSpace(chart.Title);

        // Non-positive sizes leave the chart's current font unchanged. Others are clamped, so 4
        // becomes 8 and 200 becomes 96.
        if (layout.AxisFontSize > 0)
            chart.FontSize = (float)Math.Clamp(layout.AxisFontSize, 8, 96);
        if (layout.TitleFontSize > 0)
            chart.TitleFontSize = (float)Math.Clamp(layout.TitleFontSize, 8, 120);

        double peakFont = VSamplePlotLayout.ResolvePeakLabelFontSize(
            layout.PeakLabelFontSize,
            layout.AxisFontSize);
        chart.PeakLabelFontSize = (float)peakFont;

        // A blank label leaves any existing corner label in place.
        if (!string.IsNullOrWhiteSpace(layout.Label))
            chart.CornerLabel = layout.Label;
    }

    /// <summary>
    /// Asking for the original integration gives the auto integration when one exists, else the
    /// current one.
    /// </summary>
    private static Integration? ResolveIntegration(Peak peak, bool useOriginalIntegration)
    {
        if (!useOriginalIntegration)
            return peak.CurrentIntegration;

        return peak.AutoIntegration ?? peak.CurrentIntegration;
    }

    private static bool TryGetNormalizedCoordinates(Response display, out double x, out double y)
    {
        CalibrationIstdNormalization.ResolveFromIstdResponse(display.IstdResponse, out double istdConc, out double istdResponse);
        return TryGetNormalizedCoordinates(display.Concentration, display.ResponseValue, istdConc, istdResponse, out x, out y);
    }

    /// <summary>
    /// Divides concentration and response by their internal-standard values, using 1 for any
    /// non-positive divisor. For example, concentration 10 over 2 and response 500 over 250 give
    /// (5, 2).
    /// </summary>
    private static bool TryGetNormalizedCoordinates(
        double concentration,
        double responseValue,
        double istdConcentration,
        double istdResponseValue,
        out double x,
        out double y)
    {
        x = 0;
        y = 0;
        if (!double.IsFinite(concentration) || !double.IsFinite(responseValue))
            return false;

        double istdConc = istdConcentration > 0 ? istdConcentration : 1;
        double istdResponse = istdResponseValue > 0 ? istdResponseValue : 1;
        x = concentration / istdConc;
        y = responseValue / istdResponse;
        return double.IsFinite(x) && double.IsFinite(y);
    }

    /// <summary>
    /// Returns NaN when the peak has no usable current integration.
    /// </summary>
    private static double PeakIntegrationMidX(Peak peak)
    {
        if (!TryGetPeakIntegrationXExtents(peak, out double xMin, out double xMax))
            return double.NaN;
        return 0.5 * (xMin + xMax);
    }

    /// <summary>
    /// Always reads the current integration, even when BuildPeaks was asked for the original one. A
    /// NaN bound or a width of 1e-12 or less fails and gives NaN extents.
    /// </summary>
    private static bool TryGetPeakIntegrationXExtents(Peak peak, out double xMin, out double xMax)
    {
        Integration? integration = peak.CurrentIntegration;
        if (integration is null)
        {
            xMin = double.NaN;
            xMax = double.NaN;
            return false;
        }

        double begX = integration.BegX;
        double endX = integration.EndX;
        if (double.IsNaN(begX) || double.IsNaN(endX) || endX <= begX + 1e-12)
        {
            xMin = double.NaN;
            xMax = double.NaN;
            return false;
        }

        xMin = Math.Min(begX, endX);
        xMax = Math.Max(begX, endX);
        return true;
    }
}
