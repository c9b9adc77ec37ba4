using System;
using System.Collections.Generic;
using System.Linq;
using Fast.Chart;
using Fast.Chart.Charts;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Services;
using Valrebex.Services;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Commits manual-integration actions from the chromatogram chart to the model: integrates,
/// splits, resets or selects peaks and toggles calibration points, then identifies,
/// calibrates, quantitates and marks the data changed through the services.
/// </summary>
internal static class FastChromIntegrationCommit
{
    /// <summary>
    /// Integrates the region over a domain-item peak: reuses an overlapping peak when present,
    /// otherwise creates a new one. The apex-in-region test only breaks ties between overlapping peaks.
    /// </summary>
    public static bool CommitManual(Result result, Signal signal, PeakIntegration region, bool updateNavigator = true)
    {
        var compound = result?.Compound;
        if (compound is null || signal is null)
        {
            return false;
        }

        // The boundaries are normalised so that a right-to-left drag works the same as a
        // left-to-right one.
        var begX = Math.Min(region.BegX, region.EndX);
        var endX = Math.Max(region.BegX, region.EndX);
        // A region narrower than 1e-12 is treated as a click, not an integration, and nothing
        // changes.
        if (endX <= begX + 1e-12)
        {
            return false;
        }

        // Wrap in Preserve so the user's position is restored after the
        // integration/identification/calibration shifts.
        using var perf = Logging.Performance(Describe("set", compound, signal, begX, endX), "CommitManual", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 35);
        using var preserve = ChartEditNavigation.Preserve();

        // Mirror the edited boundary Y-values too.
        var begBaseline = region.BegX <= region.EndX ? region.BegBaseline : region.EndBaseline;
        var endBaseline = region.BegX <= region.EndX ? region.EndBaseline : region.BegBaseline;

        var service = ServiceProvider.Current;

        Peak peak;
        using (var perfPeak = Logging.Performance("Find or create peak", "CommitManual", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 43))
        {
            // Reusing the peak with the largest overlap means that redrawing over an existing peak
            // edits it instead of stacking a duplicate on the same signal.
            peak = FindOverlappingPeak(signal, begX, endX) ?? CreatePeak(compound, signal, result!)!;
        }

        if (peak is null)
        {
            return false;
        }

        using (var perfIntegrate = Logging.Performance("Integrate peak", "CommitManual", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 48))
        {
            // The original integration is stored before the boundaries are overwritten, so a later
            // reset can restore it.
            service.PeakIntegrationService.StoreOriginalIntegration(peak);

            var integration = peak.CurrentIntegration;
            if (integration is null)
            {
                return false;
            }

            integration.BegX = begX;
            integration.EndX = endX;
            integration.BegB = begBaseline;
            integration.EndB = endBaseline;
            service.PeakIntegrationService.Integrate(peak, true);
            PeakIntegrationTracker.RecordManual(peak);

            if (peak.Candidate is null)
            {
                // A reused peak may have no candidate. Without one, FullySelectIntegratedPeak
                // returns early and nothing would be selected.
                service.ModelFactory.CreateCandidate(peak, compound, true, true);
            }
        }

        // Select and (re)identify as well, so the new/edited peak is registered as a real peak
        // rather than left merely integrated.
        FullySelectIntegratedPeak(compound, peak, result!, updateNavigator);
        // Identification can reassign the peak's candidate or result. That is why selection is
        // applied both before and after this call.
        IdentifyCalibrateAndQuantitate(peak);

        // Re-apply after the calibrate/quantitate shifts.
        FullySelectIntegratedPeak(compound, peak, result!, updateNavigator);

        NotifyDataChanged(compound);
        return true;
    }

    /// <summary>
    /// Splits the integrated peak at <paramref name="splitX"/> into two adjacent domain-item peaks.
    /// </summary>
    public static bool CommitSplit(Result result, Signal signal, double splitX, bool updateNavigator = true)
    {
        var compound = result?.Compound;
        if (compound is null || signal is null || double.IsNaN(splitX))
        {
            return false;
        }

        using var perf = Logging.Performance(Describe("split", compound, signal, splitX, splitX), "CommitSplit", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 82);
        using var preserve = ChartEditNavigation.Preserve();

        var service = ServiceProvider.Current;
        var peaks = signal.PeakList.Where(p => !p.IsDeleted).Where(p =>
        {
            var integration = p.CurrentIntegration;
            // The 1e-9 margin excludes peaks whose boundary sits at splitX, so a split never
            // yields a zero-width half.
            return integration is not null && splitX > integration.BegX + 1e-09 && splitX < integration.EndX - 1e-09;
        }).ToList();

        Peak? targetPeak = null;
        var contextCandidate = result.Candidate;
        if (contextCandidate is not null)
        {
            // Peaks of the result's own candidate are preferred, so a split on a shared region
            // acts on the queried analyte before any taller unrelated peak.
            targetPeak = peaks.Where(p => p.Candidate == contextCandidate)
                .OrderByDescending(p => p.Height)
                .ThenByDescending(p => p.Area)
                .FirstOrDefault();
        }

        if (targetPeak is null)
        {
            targetPeak = peaks.OrderByDescending(p => p.Height).ThenByDescending(p => p.Area).FirstOrDefault();
        }

        if (targetPeak is null)
        {
            return false;
        }

        var originalIntegration = targetPeak.CurrentIntegration!;
        var origBegX = originalIntegration.BegX;
        var origEndX = originalIntegration.EndX;
        var origBegB = originalIntegration.BegB;
        var origEndB = originalIntegration.EndB;
        var totalDx = origEndX - origBegX;
        // The 1e-12 floor keeps the division finite when the stored integration has zero width.
        // The candidate filter already requires splitX to lie strictly inside BegX..EndX, so the
        // ratio falls in (0, 1).
        var safeDx = Math.Max(1e-12, totalDx);
        var split = (splitX - origBegX) / safeDx;
        // The split baseline is linear interpolation along the original baseline. For example,
        // BegX 2.0, EndX 4.0, BegB 10 and EndB 30 with splitX 2.5 give a ratio of 0.25 and splitB
        // 15. Both halves share this point, so the joined baseline matches the original one.
        var splitB = origBegB + ((origEndB - origBegB) * split);
        // This is captured before either half is re-integrated, because it decides the tie rule
        // used when picking the peak to display.
        var targetIsSelected = targetPeak.IsSelected;

        Peak secondPeak;
        using (var perfSplit = Logging.Performance("Split peaks", "CommitSplit", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 122))
        {
            service.PeakIntegrationService.StoreOriginalIntegration(targetPeak);

            var firstIntegration = targetPeak.CurrentIntegration!;
            // Only the end is moved. The original peak keeps its begin boundary and becomes the
            // left half.
            firstIntegration.EndX = splitX;
            firstIntegration.EndB = splitB;
            service.PeakIntegrationService.Integrate(targetPeak, false);
            PeakIntegrationTracker.RecordManual(targetPeak);

            // The second half always gets a new peak and candidate. It starts under manual
            // override before its boundaries are set.
            secondPeak = service.ModelFactory.CreatePeak(signal);
            service.ModelFactory.CreateCandidate(secondPeak, compound, true, true);
            PeakIntegrationTracker.BeginManualOverride(secondPeak);

            var secondIntegration = secondPeak.CurrentIntegration!;
            secondIntegration.BegX = splitX;
            secondIntegration.BegB = splitB;
            secondIntegration.EndX = origEndX;
            secondIntegration.EndB = origEndB;
            service.PeakIntegrationService.Integrate(secondPeak, false);
            PeakIntegrationTracker.RecordManual(secondPeak);
        }

        Peak displayPeak = targetPeak;
        if (targetIsSelected)
        {
            // When the original peak was selected, it keeps the selection on an equal height. It
            // gives way only to a strictly taller second half, or to an equal-height one (within
            // 1e-9) with a larger area.
            if (secondPeak.Height > targetPeak.Height || (Math.Abs(secondPeak.Height - targetPeak.Height) <= 1e-09 && secondPeak.Area > targetPeak.Area))
            {
                displayPeak = secondPeak;
            }
        }
        else if (secondPeak.Height >= targetPeak.Height)
        {
            displayPeak = secondPeak;
        }

        if (displayPeak.Candidate is null)
        {
            service.ModelFactory.CreateCandidate(displayPeak, compound, true, true);
        }

        FullySelectIntegratedPeak(compound, displayPeak, result!, updateNavigator);
        IdentifyCalibrateAndQuantitate(displayPeak);

        // Keep the displayed peak the selected peak after identification/calibration side effects.
        FullySelectIntegratedPeak(compound, displayPeak, result!, updateNavigator);

        NotifyDataChanged(compound);
        return true;
    }

    /// <summary>
    /// Reverts the signal's integration (the "Reset" menu action), then recalibrates and
    /// requantitates so the restored integration is reflected in calibration.
    /// </summary>
    public static bool CommitReset(Result result, Signal signal)
    {
        var compound = result?.Compound;
        if (compound is null || signal is null)
        {
            return false;
        }

        using var perf = Logging.Performance(Describe("reset", compound, signal), "CommitReset", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 171);
        using var preserve = ChartEditNavigation.Preserve();

        var service = ServiceProvider.Current;
        using (var perfRevert = Logging.Performance("Revert signal", "CommitReset", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 175))
        {
            // Reset reverts the whole signal, not a single peak, so every manual edit on this
            // channel is discarded.
            service.IntegrateService.RevertSignal(signal, true);
        }

        // There is no identify step here. The reverted peaks keep the identification the revert
        // leaves them with.
        CalibrateQuantitateAndKeySelect(compound);
        NotifyDataChanged(compound);
        return true;
    }

    /// <summary>
    /// Sets whether a calibration point is used (the Calibration Data table check), refreshes
    /// the bracket-point replacements, saves the disabled-point overrides and recalibrates.
    /// Note: this sets the requested state rather than toggling it.
    /// </summary>
    public static bool CommitCalibrationToggle(Result result, double concentration, double response, bool excluded)
    {
        var compound = result?.Compound;
        if (compound is null)
        {
            return false;
        }

        using var perf = Logging.Performance(Describe("calibration toggle", compound), "CommitCalibrationToggle", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 192);
        using var preserve = ChartEditNavigation.Preserve();

        var service = ServiceProvider.Current;

        // Prefer the sample's displayed quant, falling back to the result's own quant.
        var quant = ResultGridRecordCompounds.ResolveDisplayQuant(result) ?? result!.Quant;
        // The bracket is looked up by the sample's relative file path. A sample outside every
        // bracket, or a bracket with no points, changes nothing.
        var bracket = quant?.FindBracket(compound.Sample.RelativeFilePath);
        if (quant is null || bracket?.BracketPoints is not { Count: > 0 } points)
        {
            return false;
        }

        BracketPoint? point = null;
        foreach (var candidatePoint in bracket.BracketPoints)
        {
            // The effective response is used first, so a point already replaced by a bracket
            // replacement is matched on the value shown in the table.
            var candidateResponse = candidatePoint.EffectiveResponse ?? candidatePoint.SourceResponse;
            if (candidateResponse is not null
                && ResultCalibrationRows.TryGetNormalizedCoeff2Oordinates(candidateResponse, out var x, out var y)
                && CalibrationPointCoordinatesMatch(concentration, response, x, y))
            {
                point = candidatePoint;
                break;
            }
        }

        if (point is null)
        {
            return false;
        }

        // Because this sets a state instead of flipping one, a repeated call with the same flag
        // reports success and does no recalibration.
        var newUse = !excluded;
        if (point.Use == newUse)
        {
            // Already in the requested state; nothing to do.
            return true;
        }

        point.Use = newUse;

        using (var perfReplacements = Logging.Performance("Find replacements", "CommitCalibrationToggle", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 221))
        {
            // Replacements depend on which points are in use, so they must be recomputed after Use
            // changes and before the overrides are saved and calibration runs.
            service.BracketPointReplacementService.FindReplacements(quant);
        }
        quant.SaveDisabledOverrides();

        // With recalibrate set, sample keys are recomputed for the whole batch, because the curve
        // affects every sample.
        CalibrateQuantitateAndKeySelect(compound, recalibrate: true);
        NotifyDataChanged(compound);
        return true;
    }

    /// <summary>
    /// Selects the integrated peak at <paramref name="x"/> (the "Select Peak" context-menu action),
    /// without re-integrating it.
    /// </summary>
    public static bool CommitSelectPeak(Result result, Signal signal, double x, bool updateNavigator = true)
    {
        var compound = result?.Compound;
        if (compound is null || signal is null || double.IsNaN(x))
        {
            return false;
        }

        using var perf = Logging.Performance(Describe("select peak", compound, signal, x, x), "CommitSelectPeak", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 239);
        using var preserve = ChartEditNavigation.Preserve();

        var target = signal.PeakList
            .Where(p => !p.IsDeleted && p.CurrentIntegration is not null)
            .Where(p =>
            {
                var integration = p.CurrentIntegration!;
                // Both ends are inclusive here, unlike the split test. A click on a shared
                // boundary picks the taller of the adjacent peaks.
                return x >= integration.BegX && x <= integration.EndX;
            })
            .OrderByDescending(p => p.Height)
            .ThenByDescending(p => p.Area)
            .FirstOrDefault();

        if (target is null)
        {
            return false;
        }

        // Repeated clicks of "Select Peak" on the same already-selected peak change nothing.
        if (target.IsSelected
            && compound.ManualSelectedCandidate == target.Candidate
            && (result.IsManualSelected || compound.ManualSelectedCandidate?.SelectedResult == result))
        {
            return false;
        }

        if (target.Candidate is null)
        {
            ServiceProvider.Current.ModelFactory.CreateCandidate(target, compound, true, true);
        }

        FullySelectIntegratedPeak(compound, target, result!, updateNavigator);
        IdentifyCalibrateAndQuantitate(target);

        // Re-apply after the calibrate/quantitate shifts: see CommitManual.
        FullySelectIntegratedPeak(compound, target, result!, updateNavigator);

        NotifyDataChanged(compound);
        return true;
    }

    /// <summary>
    /// Reserved entry point for chart-driven commits; currently a no-op.
    /// </summary>
    public static void Commit(Result result, Signal signal, AnalyteChromatogramChart chart)
    {
        // Intentionally empty: see the comment above.
    }

    /// <summary>
    /// Brings an integrated peak to the fully selected model state: keeps it the only peak of
    /// its candidate on its signal, pins the peak and the resolved result, and optionally
    /// updates the current analyte/quant selection.
    /// </summary>
    /// <param name="peak">The integrated peak to select.</param>
    /// <param name="updateNavigator">
    /// False for inline (hit-point) handlers: see PeakSelectionService.SelectAndPinPeak.
    /// </param>
    private static void FullySelectIntegratedPeak(Compound compound, Peak peak, Result contextResult, bool updateNavigator = true)
    {
        using var logPerf = Logging.Performance("Select peak", "FullySelectIntegratedPeak", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 286);

        if (peak.Candidate is null)
        {
            return;
        }

        // Only the selected peak resides on the candidate for this signal.
        EnsureSolePeakOnSignalForCandidate(peak);

        var service = ServiceProvider.Current;
        service.PeakSelectionService.Pin(peak, contextResult);

        var result = ResolveResultForManualIntegration(compound, peak, peak.Candidate!, contextResult);

        if (result is not null)
        {
            service.ResultSelectionService.Pin(result);

            if (updateNavigator)
            {
                AnalyteQuantSelectionCoordinator.Current.SetCurrentAnalyteQuant(compound, compound, result);
            }
        }
    }

    /// <summary>
    /// After a manual select/integrate, the candidate's peak list holds at most one peak on the
    /// peak's signal — the peak itself, moved to the front. Other peaks the candidate listed on
    /// the same signal are moved to their own fresh candidate.
    /// </summary>
    internal static void EnsureSolePeakOnSignalForCandidate(Peak peak)
    {
        var candidate = peak.Candidate;
        if (candidate is null)
        {
            return;
        }

        var signal = peak.Signal;
        var displaced = candidate.PeakList
            .Where(p => !p.IsDeleted && !ReferenceEquals(p, peak) && ReferenceEquals(p.Signal, signal))
            .ToList();

        var factory = ServiceProvider.Current;
        foreach (var other in displaced)
        {
            // The displaced peaks are collected into a list first, because the candidate's peak
            // list is modified inside this loop.
            candidate.PeakList.Remove(other);
            other.Candidate = null;
            // A displaced peak gets a new candidate instead of being dropped, so it stays on the
            // signal as its own peak.
            factory.ModelFactory.CreateCandidate(other, candidate.Compound, true, true);
        }

        // The peak is moved to the front only if it was already in the list. It is never added
        // here.
        if (candidate.PeakList.Remove(peak))
        {
            candidate.PeakList.Insert(0, peak);
        }
    }

    private static Result? ResolveResultForManualIntegration(Compound compound, Peak peak, Candidate candidate, Result contextResult)
    {
        // Keep the context result when it belongs to the candidate, so integration stays on
        // the queried analyte/channel instead of widening to a best-result fallback.
        if (contextResult is not null && !contextResult.IsDeleted)
        {
            // The result must belong to the candidate and also still be listed on it and not
            // deleted. A stale reference falls through to the equivalent-result search.
            if (ReferenceEquals(contextResult.Candidate, candidate)
                && candidate.ResultList.Any(r => !r.IsDeleted && ReferenceEquals(r, contextResult)))
            {
                return contextResult;
            }

            if (ReferenceEquals(contextResult.Compound, compound))
            {
                var equivalent = PeakSelectionService.ResolveEquivalentResultOnCandidate(candidate, contextResult);
                if (equivalent is not null)
                {
                    return equivalent;
                }
            }
        }

        var result = PeakSelectionService.ResolveResultToPinForUserAction(candidate, contextResult, PeakSelectionService.ResolveClickedResult(candidate, peak.Signal, contextResult))
            ?? candidate.ResultList.FirstOrDefault(r => !r.IsDeleted);
        return result;
    }

    private static void IdentifyCalibrateAndQuantitate(Peak peak)
    {
        using (var perfIdentify = Logging.Performance("Identify", "IdentifyCalibrateAndQuantitate", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 365))
        {
            ServiceProvider.Current.IntegrateService.Identify(peak, false);
        }
        CalibrateQuantitateAndKeySelect(peak.Signal.Compound);
    }

    private static void CalibrateQuantitateAndKeySelect(Compound compound, bool recalibrate = false)
    {
        var service = ServiceProvider.Current;
        using (var perfCalc = Logging.Performance("Calibrate and quantitate", "CalibrateQuantitateAndKeySelect", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 382))
        {
            service.CalculationService.CalibrateAndQuantitate(compound, recalibrate);
        }

        // Manual edits may select a different product; recompute smpkey
        // assignment for the affected samples.
        using (var perfKey = Logging.Performance("Resolve sample keys", "CalibrateQuantitateAndKeySelect", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 385))
        {
            var samples = ApplicationContext.Batch.Samples;

            // A recalibration or a standard sample resolves the whole batch; otherwise only
            // the sample's own smpkey group.
            if (recalibrate || compound.Sample.GetSampleAnalysisCategory() == Valrebex.Core.Enums.SampleType.Standard)
            {
                service.SmpKeySelectionService.RecomputeAuto(samples);
            }
            else
            {
                var key = compound.Sample.EffectiveSmpKey;
                IEnumerable<Sample> group;
                // A sample without a key is its own group. Grouping by the empty key would
                // otherwise pull in every unkeyed sample.
                if (string.IsNullOrWhiteSpace(key))
                {
                    group = new[] { compound.Sample };
                }
                else
                {
                    group = samples.Where(s => !s.IsDeleted
                        && string.Equals(s.EffectiveSmpKey, key, StringComparison.Ordinal));
                }

                service.SmpKeySelectionService.RecomputeAuto(group);
            }
        }
    }

    private static void NotifyDataChanged(Compound compound)
    {
        using var perf = Logging.Performance("Notify data changed", "NotifyDataChanged", "C:\\Users\\builder\\source\\repos\\fenmezo\\Valrebex\\Source\\Valrebex.WPF.Views\\Suite\\FastChromIntegrationCommit.cs", 408);
        ApplicationContext.Batch.Data.SetDataChanged(compound);
    }

    private static Valrebex.Core.Models.Run.Peak? FindOverlappingPeak(Valrebex.Core.Models.Run.Signal signal, double begX, double endX)
    {
        return signal.PeakList
            .Where(p => !p.IsDeleted && p.CurrentIntegration is not null)
            .Where(p => p.CurrentIntegration!.BegX < endX && p.CurrentIntegration.EndX > begX)
            .OrderByDescending(p => IntegrationOverlapLength(p.CurrentIntegration!, begX, endX))
            .ThenByDescending(p => PeakApexInRegion(p, begX, endX) ? 1 : 0)
            .ThenByDescending(p => p.Height)
            .FirstOrDefault();
    }

    private static double IntegrationOverlapLength(Valrebex.Core.Models.Run.Integration integration, double begX, double endX)
    {
        var begin = Math.Max(integration.BegX, begX);
        var end = Math.Min(integration.EndX, endX);
        // The overlap is clamped at zero. For example, integration 1–3 with region 2–5 gives an
        // overlap of 1.
        return Math.Max(0d, end - begin);
    }

    private static bool PeakApexInRegion(Valrebex.Core.Models.Run.Peak peak, double begX, double endX)
    {
        // Without a peak time, the integration midpoint stands in for the apex.
        var apexX = peak.Time;
        // NaN is the marker for a missing time. If there is also no integration, the apex is taken
        // as outside the region.
        if (double.IsNaN(apexX))
        {
            var integration = peak.CurrentIntegration;
            if (integration is not null)
            {
                apexX = 0.5 * (integration.BegX + integration.EndX);
            }
        }

        return !double.IsNaN(apexX) && apexX >= begX && apexX <= endX;
    }

    private static Valrebex.Core.Models.Run.Peak? CreatePeak(Valrebex.Core.Models.Run.Compound compound, Valrebex.Core.Models.Run.Signal signal, Valrebex.Core.Models.Run.Result result)
    {
        // Peaks are owned by the signal; the candidate links them to the compound.
        try
        {
            var peak = ServiceProvider.Current.ModelFactory.CreatePeak(signal);
            ServiceProvider.Current.ModelFactory.CreateCandidate(peak, compound, true, true);
            return peak;
        }
        catch
        {
            return null;
        }
    }

    private static bool CalibrationPointCoordinatesMatch(double concentration, double responseValue, double x, double y)
    {
        return Close(concentration, x) && Close(responseValue, y);

        static bool Close(double a, double b) =>
            Math.Abs(a - b) <= 1e-9 + 1e-6 * Math.Max(Math.Abs(a), Math.Abs(b));
    }

    private static string Describe(string action, Compound compound, Signal? signal = null, double? begX = null, double? endX = null)
    {
        var sample = compound.Sample.RelativeFilePath ?? compound.Sample.Name ?? "<sample>";
        var analyte = compound.Analyte?.Name ?? "<analyte>";
        var channel = signal?.Channel?.Name ?? "<channel>";
        if (begX is null || endX is null)
            return $"Manual integration {action}: {sample} | {analyte} | {channel}";
        return $"Manual integration {action}: {sample} | {analyte} | {channel} [{begX:F3} - {endX:F3}]";
    }
}
