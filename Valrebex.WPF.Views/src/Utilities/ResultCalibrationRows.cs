/*
 * Gathers calibration data for the Results and Curve Fitting grids from a record source, which is
 * a Compound or an object that ResultGridRecordCompounds can resolve to a compound, result and
 * display quant. Most entry points first resolve that quant and the bracket it finds for the
 * compound's sample file. They then normalize each point by dividing concentration and response by
 * ISTD values, with nonpositive ISTD values counted as 1. The outputs are plot points, grid rows,
 * case-insensitive sets of standard file paths, a chosen calibration sample, and a guide position
 * for the current sample. Quality controls come from the batch's samples that share the compound
 * sample's Method object. The class keeps no state of its own; it reads ApplicationContext.Batch
 * and AnalyteQuantSelectionCoordinator.Current on every call.
 */
using System.IO;
using Valrebex.Core.Calibration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Grids;

namespace Valrebex.WPF.Views.Utilities
{
    /// <summary>
    /// Calibration bracket rows and plot points for the Results / Curve Fitting grids
    /// (standards, quality controls and the current sample).
    /// </summary>
    internal static class ResultCalibrationRows
    {
        /// <summary>
        /// The cast to object makes the call bind to the record-source overload below rather than
        /// to this method again; the other Compound overloads here that cast to object rely on the
        /// same binding.
        /// </summary>
        public static bool TryGetCurrentSampleGuide(Compound compound, out double response, out double? concentration) =>
            TryGetCurrentSampleGuide((object)compound, out response, out concentration);

        /// <summary>
        /// Normalized response of the current sample and, when it can be resolved, its normalized concentration.
        /// </summary>
        public static bool TryGetCurrentSampleGuide(object recordSource, out double response, out double? concentration)
        {
            // The outputs are set first so that every false return leaves response at 0 and
            // concentration at null.
            response = 0;
            concentration = null;

            Compound? compound = ResultGridRecordCompounds.TryGetCompound(recordSource);
            Result? result = ResultGridRecordCompounds.TryGetResult(recordSource);
            // The compound and the result must both resolve from the record source; if either is
            // missing, no guide can be drawn.
            if (compound is null || result is null)
                return false;

            string? samplePath = compound.Sample?.RelativeFilePath;
            // The display quant resolved for the record source takes priority, and the result's
            // own Quant is used only when that resolution gives null.
            Quant? quant = ResultGridRecordCompounds.ResolveDisplayQuant(recordSource) ?? result.Quant;

            // The ISTD response value feeds the response fallback in TryGetLiveNormalizedResponse,
            // and the ISTD concentration feeds the concentration fallback further down.
            CalibrationIstdNormalization.Resolve(result, samplePath, out double istdConcentration, out double istdResponseValue);

            // Without a usable response there is no guide, so the method returns false even if a
            // concentration could have been found.
            if (!TryGetLiveNormalizedResponse(result, compound, quant, samplePath, istdResponseValue, out response))
                return false;

            // The preferred concentration comes from solving the bracket's curve at the normalized
            // response, which places the guide on the curve as drawn.
            if (TryQuantitateNormalized(quant, samplePath, response, out double normalizedConcentration))
            {
                concentration = normalizedConcentration;
            }
            else if (double.IsFinite(result.Concentration) && result.Concentration >= 0)
            {
                double istdConc = istdConcentration > 0 ? istdConcentration : 1d;
                double normalized = result.Concentration / istdConc;
                // A nonfinite or negative quotient leaves concentration null, but the method still
                // returns true because the response was found.
                if (double.IsFinite(normalized) && normalized >= 0)
                    concentration = normalized;
            }

            return true;
        }

        /// <summary>
        /// Finds the current sample's normalized response. It first tries the value plotted for the
        /// file, then the peak response, then the result's stored response.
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
            // The plotted value comes first so that the guide lines up with the point already
            // drawn for this file.
            if (TryGetPlottedNormalizedResponse(quant, samplePath, out normalizedResponse))
                return true;

            // The peak for the result's signal is taken from the result's candidate, or from the
            // compound's selected candidate when the result's candidate is null.
            Peak? peak = result.Candidate?[result.Signal] ?? compound.SelectedCandidate?[result.Signal];
            // The peak's response is used only when it is finite and non-negative; otherwise the
            // result's stored Response is used.
            double rawResponse = peak is not null && double.IsFinite(peak.Response) && peak.Response >= 0
                ? peak.Response
                : result.Response;

            if (!double.IsFinite(rawResponse) || rawResponse < 0)
                return false;

            // Example: a raw response of 1200 with an ISTD response of 400 gives 3; with an ISTD
            // response of 0 or less, the divisor is 1 and the result is 1200.
            double istdResp = istdResponseValue > 0 ? istdResponseValue : 1d;
            normalizedResponse = rawResponse / istdResp;
            return double.IsFinite(normalizedResponse) && normalizedResponse >= 0;
        }

        /// <summary>
        /// Looks up the normalized Y that the plot uses for this sample file. It searches the
        /// bracket's points first and then the quant's response for the file.
        /// </summary>
        private static bool TryGetPlottedNormalizedResponse(Quant? quant, string? samplePath, out double normalizedResponse)
        {
            normalizedResponse = 0;
            // Without a quant or a non-blank path nothing can be matched, so the method returns
            // false.
            if (quant is null || string.IsNullOrWhiteSpace(samplePath))
                return false;

            CalBracket? bracket = quant.FindBracket(samplePath);
            if (bracket?.BracketPoints is { Count: > 0 })
            {
                foreach (BracketPoint bracketPoint in bracket.BracketPoints)
                {
                    // Only points whose source response is not deleted and belongs to this file,
                    // compared ignoring case, are considered. The first of them with a
                    // non-negative Y wins.
                    if (bracketPoint.SourceResponse.IsDeleted
                        || !string.Equals(bracketPoint.SourceResponse.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The effective response is preferred over the source response, which is the
                    // same choice BuildPlotPoints makes, so this Y equals the plotted Y.
                    Response? display = bracketPoint.EffectiveResponse ?? bracketPoint.SourceResponse;
                    if (display is not null && TryGetNormalizedCoeff2Oordinates(display, out _, out double plottedY) && plottedY >= 0)
                    {
                        normalizedResponse = plottedY;
                        return true;
                    }
                }
            }

            // This fallback covers files that are not bracket standards. The quant's response for
            // the file must not be deleted and must pass IsValidForCurve.
            Response? sampleResponse = FindResponseForSampleFile(quant, samplePath);
            if (sampleResponse is null || sampleResponse.IsDeleted || !sampleResponse.IsValidForCurve())
                return false;

            if (!TryGetNormalizedCoeff2Oordinates(sampleResponse, out _, out double y) || y < 0)
                return false;

            normalizedResponse = y;
            return true;
        }

        /// <summary>
        /// Inverts the bracket's fitted curve to turn a normalized response into a normalized
        /// concentration.
        /// </summary>
        private static bool TryQuantitateNormalized(Quant? quant, string? samplePath, double normalizedResponse, out double normalizedConcentration)
        {
            normalizedConcentration = 0;
            CalBracket? bracket = quant?.FindBracket(samplePath);
            // A bracket whose CurveFormula is "Not solved" (compared ignoring case), or whose
            // Coeff1 is not finite, has no curve to invert.
            if (bracket is null
                || string.Equals(bracket.CurveFormula, "Not solved", StringComparison.OrdinalIgnoreCase)
                || !double.IsFinite(bracket.Coeff1))
            {
                return false;
            }

            // quant is non-null here because the bracket was found through quant?.FindBracket.
            // Whether the analyte is an internal standard is passed to ResolvePlotFit together
            // with quant.CurveFit to choose the fit used.
            bool isInternalStandard = quant!.Analyte?.AnalyteType == AnalyteType.InternalStandard;
            CurveFit fit = OfficialCalibrationCurve.ResolvePlotFit(isInternalStandard, quant.CurveFit);
            // Nonfinite Coeff0 and Coeff2 are treated as 0, whereas Coeff1 had to be finite for
            // the method to get this far.
            double coeff0 = double.IsFinite(bracket.Coeff0) ? bracket.Coeff0 : 0d;
            double coeff2 = double.IsFinite(bracket.Coeff2) ? bracket.Coeff2 : 0d;
            double amount = CalibrationCurveForward.NormalizedAmount(coeff0, bracket.Coeff1, coeff2, fit, normalizedResponse);

            // Negative or nonfinite amounts are rejected, so TryGetCurrentSampleGuide falls back
            // to the result's stored concentration.
            if (!double.IsFinite(amount) || amount < 0)
                return false;

            normalizedConcentration = amount;
            return true;
        }

        /// <summary>
        /// Relative paths of the calibration standards plotted on the open bracket curves of the given samples.
        /// </summary>
        internal static HashSet<string> GetCurveFittingSampleRelativePaths(IEnumerable<Sample> anchorSamples)
        {
            // A case-insensitive set, so paths that differ only in letter case are counted once.
            HashSet<string> paths = new(StringComparer.OrdinalIgnoreCase);

            foreach (Sample sample in anchorSamples)
            {
                // Without a method the sample has no analyte matching to follow, so it adds
                // nothing.
                if (sample.Method is null)
                    continue;

                // For every analyte matched to the sample, and every quant of that analyte, the
                // bracket found for the sample's file is scanned.
                foreach (Analyte analyte in AnalyteMatching.GetForSample(sample))
                {
                    foreach (Quant quant in analyte.QuantList)
                    {
                        CalBracket? bracket = quant.FindBracket(sample.RelativeFilePath);
                        List<BracketPoint>? bracketPoints = bracket?.BracketPoints;

                        // A null bracket, a null point list and an empty list all skip this quant,
                        // because `is not > 0` also matches a null Count.
                        if (bracketPoints?.Count is not > 0)
                            continue;

                        foreach (BracketPoint bracketPoint in bracket!.BracketPoints)
                        {
                            if (bracketPoint.SourceResponse.IsDeleted)
                                continue;

                            // Only EffectiveResponse is considered here, with no fallback to
                            // SourceResponse as in BuildPlotPoints, so points without an effective
                            // response are left out.
                            Response? display = bracketPoint.EffectiveResponse;
                            if (display is not { IsDeleted: false } || !display.IsValidForCurve())
                                continue;

                            // A point is also left out when it has an ISTD response that fails
                            // IsValidForCurve.
                            if (display.IstdResponse is { } istdResponse && !istdResponse.IsValidForCurve())
                                continue;

                            if (!TryGetNormalizedCoeff2Oordinates(display, out double x, out double y))
                                continue;

                            // x must be strictly positive and y non-negative, both finite. A blank
                            // standard with concentration 0 gives x = 0 and is not listed, even
                            // though BuildPlotPoints still plots it.
                            if (!(x > 0 && y >= 0 && double.IsFinite(x) && double.IsFinite(y)))
                                continue;

                            // The path added is the display response's path, which can differ from
                            // the point's source response path.
                            string? path = display.RelativeFilePath;
                            if (!string.IsNullOrWhiteSpace(path))
                                paths.Add(path);
                        }
                    }
                }
            }

            return paths;
        }

        internal static HashSet<string> GetCurveFittingSampleRelativePaths(Compound compound) =>
            GetCurveFittingSampleRelativePaths((object)compound);

        /// <summary>Relative paths of the standards plotted on the bracket of the given record source.</summary>
        internal static HashSet<string> GetCurveFittingSampleRelativePaths(object recordSource)
        {
            // The set returned is empty, never null, when nothing resolves.
            HashSet<string> paths = new(StringComparer.OrdinalIgnoreCase);
            Compound? compound = ResultGridRecordCompounds.TryGetCompound(recordSource);
            // The bracket is looked up by the compound's sample path; when the compound is null,
            // FindBracket receives null.
            CalBracket? bracket = ResultGridRecordCompounds.ResolveDisplayQuant(recordSource)?.FindBracket(compound?.Sample?.RelativeFilePath);

            if (bracket is null)
                return paths;

            // Applies the same filters as the anchor-sample overload, but iterates
            // bracket.GetEffectiveResponses() instead of bracket points, so no source-response
            // deletion check is made here.
            foreach (Response display in bracket.GetEffectiveResponses())
            {
                if (display is not { IsDeleted: false } || !display.IsValidForCurve())
                    continue;

                if (display.IstdResponse is { } istdResponse && !istdResponse.IsValidForCurve())
                    continue;

                if (!TryGetNormalizedCoeff2Oordinates(display, out double x, out double y))
                    continue;

                if (!(x > 0 && y >= 0 && double.IsFinite(x) && double.IsFinite(y)))
                    continue;

                string? path = display.RelativeFilePath;
                if (!string.IsNullOrWhiteSpace(path))
                    paths.Add(path);
            }

            return paths;
        }

        /// <summary>
        /// Passes the response's own concentration, response value and ISTD response on to the
        /// overload below.
        /// </summary>
        public static bool TryGetNormalizedCoeff2Oordinates(Response display, out double x, out double y)
        {
            return TryGetNormalizedCoeff2Oordinates(
                display.Concentration,
                display.ResponseValue,
                display.IstdResponse,
                out x,
                out y);
        }

        /// <summary>X axis: concentration / ISTD concentration; Y axis: response / ISTD response.</summary>
        public static bool TryGetNormalizedCoeff2Oordinates(
            double concentration,
            double responseValue,
            Response? istdResponse,
            out double x,
            out double y)
        {
            // Gets the ISTD concentration and response value from the ISTD response. Nonpositive
            // results are then mapped to 1 by the overload below.
            CalibrationIstdNormalization.ResolveFromIstdResponse(
                istdResponse,
                out double istdConcentration,
                out double istdResponseValue);

            return TryGetNormalizedCoeff2Oordinates(
                concentration,
                responseValue,
                istdConcentration,
                istdResponseValue,
                out x,
                out y);
        }

        /// <summary>
        /// The core normalization that every plot, path and guide method here relies on.
        /// </summary>
        public static bool TryGetNormalizedCoeff2Oordinates(
            double concentration,
            double responseValue,
            double istdConcentration,
            double istdResponseValue,
            out double x,
            out double y)
        {
            // The outputs are zeroed first so that a false return always leaves (0, 0).
            x = 0;
            y = 0;

            if (!double.IsFinite(concentration) || !double.IsFinite(responseValue))
            {
                return false;
            }

            // Nonpositive or NaN ISTD values fail the > 0 test and become 1, which also avoids
            // dividing by zero. Example: concentration 50, ISTD concentration 10, response 2000
            // and ISTD response 0 give x = 5 and y = 2000.
            double istdConc = istdConcentration > 0 ? istdConcentration : 1d;
            double istdResp = istdResponseValue > 0 ? istdResponseValue : 1d;

            x = concentration / istdConc;
            y = responseValue / istdResp;

            // A very small positive ISTD value can still push a quotient to infinity; that case
            // returns false.
            return double.IsFinite(x) && double.IsFinite(y);
        }

        public static Response? FindResponseForSampleFile(Quant quant, string? relativePath) =>
            CalibrationIstdNormalization.FindResponseForSampleFile(quant, relativePath);

        /// <summary>
        /// Compound matching the navigator's current sample path and analyte name.
        /// </summary>
        internal static Compound? TryGetNavigatorCompound()
        {
            // The positional pattern splits CurrentCompoundName into a sample path and an analyte
            // name; if the value doesn't match the pattern, there is no navigator compound.
            if (AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName is not (var cur, var analyteName))
                return null;

            // Returns the first non-deleted batch compound whose sample path and analyte name both
            // match, ignoring case; any later matches are ignored.
            return ApplicationContext.Batch.Compounds.FirstOrDefault(c =>
                !c.IsDeleted
                && string.Equals(c.Sample.RelativeFilePath, cur, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Record source for the navigator's current compound, or null when no compound is selected.
        /// </summary>
        internal static object? TryGetNavigatorRecordSource()
        {
            Compound? compound = TryGetNavigatorCompound();
            // The compound is wrapped with the same coordinator-aware conversion used by the
            // Compound overload of FindCurveFittingCalibrationSample.
            return compound is not null ? ResultGridRecordCompounds.ToCoordinatorAwareRecordSource(compound) : null;
        }

        /// <summary>
        /// Unlike the other Compound overloads, this one does not cast to object; it wraps the
        /// compound with ToCoordinatorAwareRecordSource before delegating.
        /// </summary>
        internal static Sample? FindCurveFittingCalibrationSample(
            Compound compound,
            IReadOnlyList<Sample> orderedSamples,
            Sample currentSample,
            bool lowest,
            HashSet<string> doseFilter) =>
            FindCurveFittingCalibrationSample(
                ResultGridRecordCompounds.ToCoordinatorAwareRecordSource(compound),
                orderedSamples,
                currentSample,
                lowest,
                doseFilter);

        /// <summary>
        /// Picks the lowest- or highest-dose calibration sample on the open bracket that was acquired
        /// at or before <paramref name="currentSample"/>, falling back to the first sample of that dose.
        /// </summary>
        internal static Sample? FindCurveFittingCalibrationSample(
            object recordSource,
            IReadOnlyList<Sample> orderedSamples,
            Sample currentSample,
            bool lowest,
            HashSet<string> doseFilter)
        {
            Compound? compound = ResultGridRecordCompounds.TryGetCompound(recordSource);
            if (compound is null)
                return null;

            // Both a false return (no quant or no brackets) and an empty path set end here with
            // null.
            if (!TryGetResponsesCalibrationRelativePaths(recordSource, out HashSet<string> paths) || paths.Count is 0)
                return null;

            // Keeps calibration-category samples whose file is among the bracket's source
            // responses. The order of orderedSamples is preserved, and the final pick depends on
            // that order.
            List<Sample> calibrationSamples = orderedSamples
                .Where(s => s.GetSampleAnalysisCategory() is SampleType.Calibration
                    && paths.Contains(s.RelativeFilePath ?? string.Empty))
                .ToList();

            // An empty dose filter means no filtering. Otherwise, each sample's effective dose
            // name must be in the filter.
            if (doseFilter.Count is > 0)
            {
                calibrationSamples = calibrationSamples
                    .Where(s =>
                    {
                        string dose = Dose.GetEffectiveSampleDoseName(s);
                        return doseFilter.Contains(dose);
                    })
                    .ToList();
            }

            if (calibrationSamples.Count is 0)
                return null;

            string? compoundName = compound.Analyte?.Name;
            // Groups samples by DoseName, with null counted as "". Groups are ordered by the
            // smallest Dose.Concentration among their non-deleted compounds for this analyte, or
            // for any analyte when the name is null. A group with no such concentration gets +∞
            // and sorts last. Example: "L1" with a minimum of 0.5, "L5" with 100 and "X" with none
            // give the order L1, L5, X.
            List<IGrouping<string, Sample>> doseGroups = calibrationSamples
                .GroupBy(s => s.DoseName ?? string.Empty)
                .OrderBy(g => g
                    .SelectMany(s => s.CompoundList)
                    .Where(c => !c.IsDeleted &&
                                (compoundName is null ||
                                 string.Equals(c.Analyte?.Name, compoundName,
                                     StringComparison.OrdinalIgnoreCase)))
                    .Select(c => c.Dose)
                    .Where(d => d is not null)
                    .Select(d => d!.Concentration)
                    .DefaultIfEmpty(double.PositiveInfinity)
                    .Min())
                .ToList();

            if (doseGroups.Count is 0)
                return null;

            // lowest takes the group with the smallest dose concentration; otherwise the last
            // group in that order is taken.
            IGrouping<string, Sample> targetGroup = lowest ? doseGroups.First() : doseGroups.Last();
            // GroupBy keeps the source order inside each group, so this picks the latest sample in
            // that order acquired at or before the current one. Example: acquisitions at 08:00,
            // 10:00 and 14:00 with the current sample at 12:00 give 10:00. With the current sample
            // at 07:00, the group's first sample, 08:00, is used.
            return targetGroup.LastOrDefault(s => s.AcqDateTime <= currentSample.AcqDateTime)
                ?? targetGroup.FirstOrDefault();
        }

        internal static bool TryGetResponsesCalibrationRelativePaths(Compound compound, out HashSet<string> paths) =>
            TryGetResponsesCalibrationRelativePaths((object)compound, out paths);

        /// <summary>
        /// Union of <see cref="BracketPoint.SourceResponse"/> relative paths on the open
        /// bracket for this record source. Used for curve membership at click time.
        /// </summary>
        internal static bool TryGetResponsesCalibrationRelativePaths(object recordSource, out HashSet<string> paths)
        {
            // paths is always assigned, so callers get an empty set even when the method returns
            // false.
            paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Compound? compound = ResultGridRecordCompounds.TryGetCompound(recordSource);
            Quant? quant = ResultGridRecordCompounds.ResolveDisplayQuant(recordSource);
            // False is returned only when there is no quant, or when it has neither CalBrackets
            // nor BracketList entries.
            if (quant is null || (quant.CalBrackets.Count == 0 && quant.BracketList.Count == 0))
                return false;

            CalBracket? bracket = quant.FindBracket(compound?.Sample?.RelativeFilePath);
            // Returns true with an empty set when no bracket matches this sample or the bracket
            // has no points; FindCurveFittingCalibrationSample treats that the same as false.
            if (bracket?.BracketPoints is not { Count: > 0 })
                return true;

            foreach (BracketPoint bracketPoint in bracket.BracketPoints)
            {
                if (bracketPoint.SourceResponse.IsDeleted)
                    continue;

                // This uses the source response's path, whereas GetCurveFittingSampleRelativePaths
                // uses the display response's path.
                string? path = bracketPoint.SourceResponse.RelativeFilePath;
                if (!string.IsNullOrWhiteSpace(path))
                    paths.Add(path);
            }

            return true;
        }

        /// <summary>
        /// One point on the calibration plot; <paramref name="enabled"/> mirrors the bracket point's
        /// <c>Use</c> flag and is always true for quality controls.
        /// </summary>
        internal readonly struct PlotPoint(
            double x,
            double y,
            bool enabled,
            bool allowToggle,
            CalibrationPlotPointKind kind,
            string defaultLabel,
            BracketPoint? bracketPoint,
            Response? labelResponse)
        {
            public double X { get; } = x;

            public double Y { get; } = y;

            public bool Enabled { get; } = enabled;

            public bool AllowToggle { get; } = allowToggle;

            public CalibrationPlotPointKind Kind { get; } = kind;

            public string DefaultLabel { get; } = defaultLabel;

            /// <summary>
            /// Null for quality control points, which have no bracket point to toggle.
            /// </summary>
            public BracketPoint? BracketPoint { get; } = bracketPoint;

            /// <summary>
            /// For standards, this is the response whose values gave X and Y; for quality controls
            /// it is null.
            /// </summary>
            public Response? LabelResponse { get; } = labelResponse;
        }

        public static List<PlotPoint> BuildPlotPoints(Compound compound) =>
            BuildPlotPoints((object)compound);

        /// <summary>
        /// Plot points for the open bracket: each non-deleted standard plus each
        /// quality control sample that uses the same method.
        /// </summary>
        public static List<PlotPoint> BuildPlotPoints(object recordSource)
        {
            // The QC coordinates are shared across loop iterations and passed by ref. A point is
            // added only when TryGetLiveNormalizedPoint returns true for that sample.
            double qcX = 0, qcY = 0;
            List<PlotPoint> points = [];
            Compound? compound = ResultGridRecordCompounds.TryGetCompound(recordSource);
            Quant? quant = ResultGridRecordCompounds.ResolveDisplayQuant(recordSource);
            CalBracket? bracket = quant?.FindBracket(compound?.Sample?.RelativeFilePath);

            // When there is no quant, no bracket or no bracket points, the method returns an empty
            // list and quality controls are skipped too.
            if (quant is null || bracket?.BracketPoints is not { Count: > 0 })
            {
                return points;
            }

            // Points are sorted by source path ignoring case, then by acquisition time, so the
            // output order does not depend on the bracket's list order.
            foreach (BracketPoint bracketPoint in bracket.BracketPoints
                .OrderBy(r => r.SourceResponse.RelativeFilePath ?? "", StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.SourceResponse.AcqDateTime))
            {
                if (bracketPoint.SourceResponse.IsDeleted)
                    continue;

                // Unlike the path methods, there is no positivity check here; a standard with
                // concentration 0 is still plotted, as long as its coordinates are finite.
                Response? display = bracketPoint.EffectiveResponse ?? bracketPoint.SourceResponse;
                if (display is null || !TryGetNormalizedCoeff2Oordinates(display, out double cx, out double cy))
                    continue;

                // Standards take their label from the bracket point's dose name and can always be
                // toggled.
                points.Add(new PlotPoint(
                    cx,
                    cy,
                    enabled: bracketPoint.Use,
                    allowToggle: true,
                    kind: CalibrationPlotPointKind.CalibrationStandard,
                    defaultLabel: bracketPoint.DoseName,
                    bracketPoint: bracketPoint,
                    labelResponse: display));
            }

            HashSet<string> qcPaths = new(StringComparer.OrdinalIgnoreCase);
            // Quality controls are matched by reference to the same Method object as the
            // compound's sample, not by method name.
            Method? qcMethod = compound?.Sample.Method;
            if (qcMethod is not null)
            {
                foreach (Sample qc in ApplicationContext.Batch.Samples)
                {
                    if (qc.IsDeleted || qc.GetSampleAnalysisCategory() is not SampleType.QualityControl ||
                        !ReferenceEquals(qc.Method, qcMethod))
                    {
                        continue;
                    }

                    // The dedup key is the file path, then the sample name, then "", so each key
                    // yields at most one QC point.
                    string path = qc.RelativeFilePath ?? qc.Name ?? string.Empty;
                    if (!qcPaths.Add(path))
                    {
                        continue;
                    }

                    // QC coordinates come from CalibrationOverlay for the same quant as the
                    // standards.
                    if (!CalibrationOverlay.TryGetLiveNormalizedPoint(qc, quant, ref qcX, ref qcY))
                    {
                        continue;
                    }

                    points.Add(new PlotPoint(
                        qcX,
                        qcY,
                        enabled: true,
                        allowToggle: false,
                        kind: CalibrationPlotPointKind.QualityControl,
                        defaultLabel: qc.Name ?? Path.GetFileNameWithoutExtension(qc.RelativeFilePath),
                        bracketPoint: null,
                        labelResponse: null));
                }
            }

            return points;
        }

        public static void CollectGridRows(HashSet<ResultBracketGridRow> dedup, Compound compound) =>
            CollectGridRows(dedup, (object)compound);

        /// <summary>
        /// Adds rows for the open bracket's standards, each quality control result of the same method,
        /// and the current sample unless it is already one of the bracket's standards.
        /// </summary>
        public static void CollectGridRows(HashSet<ResultBracketGridRow> dedup, object recordSource)
        {
            // Resolves the compound, quant and bracket the same way BuildPlotPoints does, and adds
            // nothing when there is no quant, bracket or point.
            Compound? compound = ResultGridRecordCompounds.TryGetCompound(recordSource);
            Quant? quant = ResultGridRecordCompounds.ResolveDisplayQuant(recordSource);
            CalBracket? bracket = quant?.FindBracket(compound?.Sample?.RelativeFilePath);

            if (quant is null || bracket?.BracketPoints is not { Count: > 0 })
            {
                return;
            }

            // Adds one Standard row per non-deleted point, in bracket order; sorting is left to
            // CompareGridRows.
            foreach (BracketPoint bracketPoint in bracket.BracketPoints)
            {
                if (bracketPoint.SourceResponse.IsDeleted)
                    continue;

                dedup.Add(new ResultBracketGridRow
                {
                    Kind = ResultResponseGridRowKind.Standard,
                    BracketPoint = bracketPoint,
                    CalBracket = bracket,
                    Quant = quant,
                });
            }

            // This set also includes the paths of deleted points, so a sample that is a deleted
            // standard still gets no Sample row.
            HashSet<string> calibrationPaths = new(StringComparer.OrdinalIgnoreCase);
            foreach (BracketPoint bracketPoint in bracket.BracketPoints)
            {
                string path = bracketPoint.SourceResponse.RelativeFilePath;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    calibrationPaths.Add(path);
                }
            }

            HashSet<string> seenQcPaths = new(StringComparer.OrdinalIgnoreCase);
            Method? qcMethod = compound?.Sample.Method;
            if (qcMethod is not null)
            {
                foreach (Sample qc in ApplicationContext.Batch.Samples)
                {
                    // QC samples are selected as in BuildPlotPoints, but each must also have a
                    // non-deleted overlay result for this quant. Samples without one are skipped
                    // before their path is recorded.
                    if (qc.IsDeleted || qc.GetSampleAnalysisCategory() is not SampleType.QualityControl ||
                        !ReferenceEquals(qc.Method, qcMethod) || CalibrationOverlay.FindOverlayResult(qc, quant) is not { IsDeleted: false } overlay)
                    {
                        continue;
                    }

                    // The key here is the file path alone, with no fallback to the sample name as
                    // in BuildPlotPoints.
                    string path = qc.RelativeFilePath ?? string.Empty;
                    if (!seenQcPaths.Add(path))
                        continue;

                    dedup.Add(new ResultBracketGridRow
                    {
                        Kind = ResultResponseGridRowKind.QualityControl,
                        OverlayResult = overlay,
                        CalBracket = bracket,
                        Quant = quant,
                    });
                }
            }

            string? thisPath = compound?.Sample.RelativeFilePath;
            // The current sample already appears as a standard, so no Sample row is added for it.
            if (!string.IsNullOrWhiteSpace(thisPath) && calibrationPaths.Contains(thisPath!))
                return;

            // The quant's response for this file is preferred when it is not deleted and is valid
            // for the curve. The return that follows keeps an overlay row from also being added.
            Response? sampleResponse = FindResponseForSampleFile(quant, thisPath);
            if (sampleResponse is { IsDeleted: false } sr && sr.IsValidForCurve())
            {
                dedup.Add(new ResultBracketGridRow
                {
                    Kind = ResultResponseGridRowKind.Sample,
                    SampleResponse = sr,
                    CalBracket = bracket,
                    Quant = quant,
                });
                return;
            }

            // Otherwise an overlay result is used, but only for samples that are not in the
            // calibration category.
            if (compound?.Sample is { } thisSample && thisSample.GetSampleAnalysisCategory() is not SampleType.Calibration)
            {
                Result? overlay = CalibrationOverlay.FindOverlayResult(thisSample, quant);
                if (overlay is { IsDeleted: false })
                {
                    dedup.Add(new ResultBracketGridRow
                    {
                        Kind = ResultResponseGridRowKind.Sample,
                        OverlayResult = overlay,
                        CalBracket = bracket,
                        Quant = quant,
                    });
                }
            }
        }

        /// <summary>
        /// Comparison for sorting grid rows: by kind first (Standard, then QualityControl, then
        /// Sample, with any other kind last at 9), then by display path ignoring case, then by
        /// acquisition time.
        /// </summary>
        public static int CompareGridRows(ResultBracketGridRow a, ResultBracketGridRow b)
        {
            static int KindOrder(ResultResponseGridRowKind k) => k switch
            {
                ResultResponseGridRowKind.Standard => 0,
                ResultResponseGridRowKind.QualityControl => 1,
                ResultResponseGridRowKind.Sample => 2,
                _ => 9,
            };

            // Standard rows must carry a BracketPoint, as CollectGridRows always sets it. Other
            // rows use the sample response path, then the overlay compound's sample path, then "".
            static string DisplayPath(ResultBracketGridRow r) => r.Kind switch
            {
                ResultResponseGridRowKind.Standard => (r.BracketPoint!.EffectiveResponse ?? r.BracketPoint.SourceResponse).RelativeFilePath,
                _ => r.SampleResponse?.RelativeFilePath ?? r.OverlayResult?.Compound?.Sample?.RelativeFilePath ?? string.Empty,
            };

            static DateTime DisplayAcq(ResultBracketGridRow r) => r.AcqDateTime;

            int kindCmp = KindOrder(a.Kind).CompareTo(KindOrder(b.Kind));
            if (kindCmp is not 0)
                return kindCmp;

            int pathCmp = string.Compare(DisplayPath(a), DisplayPath(b), StringComparison.OrdinalIgnoreCase);
            if (pathCmp is not 0)
                return pathCmp;

            // Rows with the same kind and path, such as two rows for one file, are ordered by
            // AcqDateTime.
            return DisplayAcq(a).CompareTo(DisplayAcq(b));
        }
    }
}
