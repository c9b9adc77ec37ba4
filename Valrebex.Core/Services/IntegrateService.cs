/*
 * Turns signal points into peaks and peaks into identified compounds. IntegrateSignal replaces a
 * signal's peaks with those of the integrator add-in named by its channel. IdentifySample
 * identifies time references first and shifts every other compound's expected time by their mean
 * offset; IdentifyCompound then rebuilds candidates from the peaks of the primary quant's signal,
 * adds coeluting peaks from the other signals, checks the qualifiers and lets PeakSelectionService
 * choose. Identification works on the peaks, so a signal must be integrated first. Rebuilding
 * deletes earlier candidates and clears any manual selection.
 */
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Services;
using Valrebex.Services.Interfaces;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Services;

/// <summary>
/// Integrates signals through the integrator add-ins and identifies the compounds: the quant
/// signal's peaks become candidates, the other signals' peaks that elute with them join them, the
/// qualifiers are checked and a candidate is selected.
/// </summary>
public sealed class IntegrateService(ServiceProvider services) : IIntegrateService
{
    /// <summary>Integrates the signal again with its channel's integrator; its former peaks are deleted.</summary>
    public void IntegrateSignal(Signal signal)
    {
        // The peaks are copied to a list first, because DeletePeak removes each peak from this
        // PeakList.
        foreach (Peak old in signal.PeakList.ToList())
            DeletePeak(old);
        SignalPoints? points = signal.SignalPoints;
        // With fewer than two points the signal is left without peaks, its old ones already
        // deleted.
        if (points is null || points.PointCount < 2)
            return;

        // A blank channel integrator falls back to the default. The registry matches add-in class
        // names ignoring case.
        string name = string.IsNullOrWhiteSpace(signal.Channel?.Integrator) ? Channel.DefaultIntegrator : signal.Channel!.Integrator;
        IIntegrator? integrator = services.IntegratorRegistry.Get(name);
        // An unknown integrator is logged and leaves the signal without peaks.
        if (integrator is null)
        {
            Logging.Error($"No integrator named '{name}' (signal {signal.SigName} of {signal.Compound})");
            return;
        }

        // Only the first PointCount values are handed to the integrator.
        double[] xs = points.Xs.Take(points.PointCount).ToArray();
        double[] ys = points.Ys.Take(points.PointCount).ToArray();
        foreach (PeakValues values in integrator.Integrate(xs, ys, signal.IntegratorSettings))
        {
            // Each peak the integrator returns becomes a new peak whose automatic integration
            // takes its bounds. The integration's measures are then taken from the signal points.
            Peak peak = services.ModelFactory.CreatePeak(signal);
            Integration integration = peak.AutoIntegration!;
            integration.BegX = values.BegX;
            integration.BegB = values.BegB;
            integration.EndX = values.EndX;
            integration.EndB = values.EndB;
            PeakIntegrationService.Measure(integration, points);
        }
    }

    /// <summary>
    /// Identifies every compound of the sample: time references first, whose shift from their
    /// method times corrects the expected times of the others.
    /// </summary>
    public void IdentifySample(Sample sample)
    {
        List<Compound> compounds = sample.CompoundList.Where(c => !c.IsDeleted && c.Analyte is not null).ToList();
        foreach (Compound compound in compounds.Where(c => c.Analyte!.IsTimeReference))
        {
            // Time references are searched at their method time, uncorrected.
            compound.Time = compound.Analyte!.Time;
            IdentifyCompound(compound);
        }

        // Example: references at 2.00 and 5.00 found at 2.05 and 5.03 give a shift of 0.04, so a
        // compound at 3.00 is expected at 3.04. With no reference found, the shift is 0.
        double[] shifts = compounds.Where(c => c.Analyte!.IsTimeReference && c.SelectedCandidate?.Time is not null)
            .Select(c => c.SelectedCandidate!.Time!.Value - c.Analyte!.Time).Where(double.IsFinite).ToArray();
        double shift = shifts.Length > 0 ? shifts.Average() : 0;
        foreach (Compound compound in compounds.Where(c => !c.Analyte!.IsTimeReference))
        {
            compound.Time = compound.Analyte!.Time + shift;
            IdentifyCompound(compound);
        }
    }

    /// <summary>Builds the compound's candidates from its peaks afresh and selects one.</summary>
    public void IdentifyCompound(Compound compound)
    {
        // A copy is iterated because DeleteCandidate removes each candidate from CandidateList.
        // Both selections are cleared, so a manual choice is lost.
        foreach (Candidate old in compound.CandidateList.ToList())
            DeleteCandidate(old);
        compound.ManualSelectedCandidate = null;
        compound.AutoSelectedCandidate = null;

        // Candidates come only from the primary quant's signal, in time order. Without that signal
        // no candidates are made, but selection still runs.
        Signal? quantSignal = compound.FindSignal(SiblingQuantResolver.ResolvePrimaryQuant(compound.Analyte)?.Channel);
        if (quantSignal is not null)
            foreach (Peak peak in quantSignal.PeakList.Where(p => !p.IsDeleted).OrderBy(p => p.Time))
            {
                Candidate candidate = services.ModelFactory.CreateCandidate(peak, compound, true, true);
                JoinCoelutingPeaks(candidate);
                UpdateQualifieds(candidate);
            }

        PeakSelectionService.SelectAutomatically(compound);
    }

    /// <summary>
    /// Makes a candidate of one peak, reusing the peak's own candidate, and redoes the compound's
    /// checks and selection around it.
    /// </summary>
    public void Identify(Peak peak, bool calculate)
    {
        Compound? compound = peak.Signal?.Compound;
        if (compound is null)
            return;
        Candidate candidate = peak.Candidate ?? services.ModelFactory.CreateCandidate(peak, compound, true, true);
        if (!compound.CandidateList.Contains(candidate))
            compound.CandidateList.Add(candidate);
        // A candidate takes the peak's time when the peak lies on the quant signal, or when it has
        // no time yet.
        if (ReferenceEquals(peak.Signal, compound.FindSignal(SiblingQuantResolver.ResolvePrimaryQuant(compound.Analyte)?.Channel)) || candidate.Time is not double time || double.IsNaN(time))
            candidate.Time = peak.Time;
        // Results and qualifier checks must exist before the qualifiers are evaluated below.
        services.MethodItemAssignmentService.EnsureResultsForDisplay(compound);
        JoinCoelutingPeaks(candidate);
        foreach (Candidate each in compound.CandidateList.Where(c => !c.IsDeleted))
            UpdateQualifieds(each);
        PeakSelectionService.SelectAutomatically(compound);
        // Only this compound's sample is quantitated, unless it is a calibration sample;
        // CalibrateAndQuantitate then recalibrates the batch.
        if (calculate)
            services.CalculationService.CalibrateAndQuantitate(compound, false);
    }

    public void RevertSignal(Signal signal, bool identify)
    {
        // Reintegration deletes the signal's peaks. Identifying rebuilds the compound's candidates
        // on the new peaks.
        IntegrateSignal(signal);
        if (identify && signal.Compound is { } compound)
            IdentifyCompound(compound);
    }

    /// <summary>
    /// On each of the compound's other signals, the free peak whose apex lies nearest the
    /// candidate's time, within the analyte's correlation window, joins the candidate.
    /// </summary>
    private static void JoinCoelutingPeaks(Candidate candidate)
    {
        Compound compound = candidate.Compound!;
        // A candidate without a time joins no peaks.
        if (candidate.Time is not double time)
            return;
        // Without an analyte the window is 0, so only peaks at exactly the candidate's time
        // qualify.
        double window = compound.Analyte?.CorrelationWindow ?? 0;
        foreach (Signal signal in compound.SignalList.Where(s => !s.IsDeleted))
        {
            // A signal that already holds one of the candidate's peaks, such as the quant signal,
            // is skipped.
            if (candidate[signal] is not null)
                continue;
            // Only free peaks qualify. On equal distances the earlier one in PeakList wins,
            // because OrderBy is stable.
            Peak? nearest = signal.PeakList
                .Where(p => !p.IsDeleted && p.Candidate is null && Math.Abs(p.Time - time) <= window)
                .OrderBy(p => Math.Abs(p.Time - time)).FirstOrDefault();
            if (nearest is null)
                continue;
            nearest.Candidate = candidate;
            candidate.PeakList.Add(nearest);
        }
    }

    /// <summary>
    /// Checks each qualifier of the candidate's results: the qualifier peak's response in percent
    /// of the quant peak's against the expected percent and its tolerance, and how closely the two
    /// peaks co-elute. The Q value is 100 less the mean relative deviation of the ratios.
    /// </summary>
    public void UpdateQualifieds(Candidate candidate)
    {
        foreach (Result result in candidate.ResultList.Where(r => !r.IsDeleted && r.Quant is not null))
        {
            // Checks are first added for qualifiers that entered the method after the result was
            // made.
            foreach (Qualifier qualifier in result.Quant!.QualifierList.Where(q => !q.IsDeleted))
                if (!result.QualifiedList.Any(q => !q.IsDeleted && ReferenceEquals(q.Qualifier, qualifier)))
                    services.ModelFactory.CreateQualified(result, qualifier);

            Peak? quantPeak = candidate[result.Signal];
            var deviations = new List<double>();
            foreach (Qualified qualified in result.QualifiedList.Where(q => !q.IsDeleted && q.Qualifier is not null))
            {
                Qualifier qualifier = qualified.Qualifier!;
                qualified.Signal ??= result.Compound?.FindSignal(qualifier.Channel);
                Peak? qualifierPeak = candidate[qualified.Signal];
                double quantResponse = quantPeak?.Response ?? double.NaN;
                // Example: a quant peak of 1000 and a qualifier peak of 450 give 45 percent. A
                // missing qualifier peak gives 0; a missing or zero quant response makes it NaN.
                double percent = qualifierPeak is null ? 0 : qualifierPeak.Response / quantResponse * 100;
                if (!double.IsFinite(percent))
                    percent = double.NaN;
                qualified.Percent = percent;
                qualified.PercentDeviation = percent - qualifier.Percent;
                // The tolerance is relative to the expected percent. Expected 50 with tolerance 20
                // allows ±10, so 45 passes.
                double allowed = qualifier.Percent * qualifier.EffectiveTolerance / 100;
                qualified.IsPassed = double.IsFinite(percent) && Math.Abs(percent - qualifier.Percent) <= allowed;
                qualified.ReviewPercent = !double.IsFinite(percent) ? ReviewFlag.Below
                    : qualified.IsPassed ? ReviewFlag.Ok
                    : percent > qualifier.Percent ? ReviewFlag.Above : ReviewFlag.Below;

                double window = result.Compound?.Analyte?.CorrelationWindow ?? 0;
                // Example: apexes 0.01 apart in a window of 0.05 score 80. A score of 50 or more
                // counts as Ok.
                qualified.CoelutionScore = qualifierPeak is not null && quantPeak is not null && window > 0
                    ? Math.Clamp(100 * (1 - Math.Abs(qualifierPeak.Time - quantPeak.Time) / window), 0, 100)
                    : null;
                qualified.ReviewCoelution = qualified.CoelutionScore is null ? ReviewFlag.None
                    : qualified.CoelutionScore >= 50 ? ReviewFlag.Ok : ReviewFlag.Below;
                // The relative deviation in percent, so 45 against 50 adds 10. A missing percent
                // or a non-positive expected percent adds the full 100.
                deviations.Add(qualifier.Percent > 0 && double.IsFinite(percent) ? Math.Abs(percent - qualifier.Percent) / qualifier.Percent * 100 : 100);
            }

            // One qualifier at deviation 10 gives a match of 90. A result without qualifiers
            // matches 100.
            result.QualifierMatch = deviations.Count == 0 ? 100 : Math.Clamp(100 - deviations.Average(), 0, 100);
        }
    }

    /// <summary>
    /// Detaches the peak from its candidate and signal before deleting it. Integrations already
    /// marked deleted are pruned from the signal's list.
    /// </summary>
    private static void DeletePeak(Peak peak)
    {
        peak.AutoIntegration?.Delete();
        peak.ManualIntegration?.Delete();
        if (peak.Candidate is { } candidate)
            candidate.PeakList.Remove(peak);
        peak.Candidate = null;
        peak.Signal?.PeakList.Remove(peak);
        peak.Signal?.IntegrationList.RemoveAll(i => i.IsDeleted);
        peak.Delete();
    }

    /// <summary>
    /// The peaks are freed rather than deleted, so they can join a new candidate. The results and
    /// their qualifier checks go with the candidate.
    /// </summary>
    private static void DeleteCandidate(Candidate candidate)
    {
        foreach (Peak peak in candidate.PeakList)
            peak.Candidate = null;
        candidate.PeakList.Clear();
        foreach (Result result in candidate.ResultList)
        {
            foreach (Qualified qualified in result.QualifiedList)
                qualified.Delete();
            result.Delete();
        }

        candidate.Compound?.CandidateList.Remove(candidate);
        candidate.Delete();
    }
}
