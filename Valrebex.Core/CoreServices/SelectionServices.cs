using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.Services.Interfaces;

namespace Valrebex.Core.Services;

/// <summary>
/// Selects a compound's candidate: automatically, or pinned by the user. Automatic selection takes,
/// among the live candidates that are not rejected and lie within the analyte's identification
/// window around the expected time, the one whose quant peak responds most.
/// </summary>
public class PeakSelectionService : IPeakSelectionService
{
    private readonly ModelFactory _factory;

    public PeakSelectionService(ModelFactory? factory)
    {
        _factory = factory ?? new ModelFactory();
    }

    public void Pin(Peak peak, Result? contextResult)
    {
        Compound? compound = peak.Signal?.Compound ?? peak.Candidate?.Compound;
        if (compound is null)
            return;
        Candidate candidate = peak.Candidate ?? _factory.CreateCandidate(peak, compound, true, true);
        compound.ManualSelectedCandidate = candidate;
        if (contextResult is { IsManualSelected: true } && ResolveEquivalentResultOnCandidate(candidate, contextResult) is { } equivalent)
            candidate.ManualSelectedResult = equivalent;
        SelectResultAutomatically(candidate);
    }

    public void ClearPin(Compound compound) => compound.ManualSelectedCandidate = null;

    public void Reject(Candidate candidate)
    {
        candidate.IsRejected = true;
        if (candidate.Compound is { } compound)
        {
            if (ReferenceEquals(compound.ManualSelectedCandidate, candidate))
                compound.ManualSelectedCandidate = null;
            SelectAutomatically(compound);
        }
    }

    public void Unreject(Candidate candidate)
    {
        candidate.IsRejected = false;
        if (candidate.Compound is { } compound)
            SelectAutomatically(compound);
    }

    /// <summary>Chooses the compound's automatic candidate and each candidate's automatic result.</summary>
    public static void SelectAutomatically(Compound compound)
    {
        List<Candidate> live = compound.CandidateList.Where(c => !c.IsDeleted).ToList();
        foreach (Candidate candidate in live)
            SelectResultAutomatically(candidate);

        Analyte? analyte = compound.Analyte;
        Quant? quant = SiblingQuantResolver.ResolvePrimaryQuant(analyte);
        double window = analyte?.TimeWindow is { } w && w > 0 ? w : double.PositiveInfinity;
        double threshold = quant?.Channel?.EffectiveAreaThreshold ?? 0;
        compound.AutoSelectedCandidate = live
            .Where(c => !c.IsRejected && c.Time is double t
                        && (!double.IsFinite(compound.Time) || Math.Abs(t - compound.Time) <= window))
            .Select(c => (Candidate: c, Response: c[compound.FindSignal(quant?.Channel)]?.Response ?? double.NaN))
            .Where(p => double.IsFinite(p.Response) && !(p.Response < threshold))
            .OrderByDescending(p => p.Response)
            .Select(p => p.Candidate)
            .FirstOrDefault();
    }

    /// <summary>The candidate's automatic result: the analyte's main quant, else the first result, rejected ones left out.</summary>
    internal static void SelectResultAutomatically(Candidate candidate)
    {
        List<Result> live = candidate.ResultList.Where(r => !r.IsDeleted && !r.IsRejected).ToList();
        Quant? main = SiblingQuantResolver.ResolvePrimaryQuant(candidate.Compound?.Analyte);
        candidate.AutoSelectedResult = live.FirstOrDefault(r => ReferenceEquals(r.Quant, main)) ?? live.FirstOrDefault();
    }

    /// <summary>The live result on the candidate for the same quant (or quant key) as the given result.</summary>
    public static Result? ResolveEquivalentResultOnCandidate(Candidate candidate, Result? result)
    {
        if (result is null)
            return null;
        return candidate.ResultList.FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Quant, result.Quant))
               ?? candidate.ResultList.FirstOrDefault(r => !r.IsDeleted && r.Quant is not null
                   && string.Equals(r.Quant.QntKey, result.Quant?.QntKey, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The candidate's result on the clicked signal, the context result's quant preferred.</summary>
    public static Result? ResolveClickedResult(Candidate candidate, Signal? signal, Result? contextResult)
    {
        List<Result> onSignal = candidate.ResultList.Where(r => !r.IsDeleted && signal is not null && ReferenceEquals(r.Signal, signal)).ToList();
        Result? equivalent = ResolveEquivalentResultOnCandidate(candidate, contextResult);
        return equivalent is not null && onSignal.Contains(equivalent) ? equivalent : onSignal.FirstOrDefault();
    }

    /// <summary>The result a user action on the candidate pins: the clicked one, else the context's equivalent, else the selected one.</summary>
    public static Result? ResolveResultToPinForUserAction(Candidate candidate, Result? contextResult, Result? clickedResult) =>
        clickedResult ?? ResolveEquivalentResultOnCandidate(candidate, contextResult) ?? candidate.SelectedResult;
}

/// <summary>Selects a candidate's result: automatically, or pinned by the user.</summary>
public class ResultSelectionService
{
    public void Pin(Result result)
    {
        if (result.Candidate is { } candidate)
            candidate.ManualSelectedResult = result;
    }

    public void ClearPin(Result result)
    {
        if (result.Candidate is { } candidate && ReferenceEquals(candidate.ManualSelectedResult, result))
            candidate.ManualSelectedResult = null;
    }

    public void Reject(Result result)
    {
        result.IsRejected = true;
        ClearPin(result);
        if (result.Candidate is { } candidate)
            PeakSelectionService.SelectResultAutomatically(candidate);
    }

    public void Unreject(Result result)
    {
        result.IsRejected = false;
        if (result.Candidate is { } candidate)
            PeakSelectionService.SelectResultAutomatically(candidate);
    }
}

public interface ISmpKeySelectionService
{
    void RecomputeAuto(IEnumerable<Sample> samples);
}

/// <summary>
/// Picks, for every sample key and quant, the result reported for the key among the samples that
/// share it (dilutions and reinjections of one sample). A pin wins; otherwise the auto-pick takes
/// the eligible results that pass identity, within the curve before above it, the lowest dilution
/// first and then the latest acquisition. A sample without a key is its own group.
/// </summary>
public class SmpKeySelectionService : ISmpKeySelectionService
{
    public void RecomputeAuto(IEnumerable<Sample> samples)
    {
        IEnumerable<IGrouping<string, Sample>> groups = samples
            .Where(s => !s.IsDeleted)
            .GroupBy(s => string.IsNullOrWhiteSpace(s.EffectiveSmpKey) ? "\u0001" + s.MasterIndex + s.RelativeFilePath : s.EffectiveSmpKey, StringComparer.Ordinal);
        foreach (IGrouping<string, Sample> group in groups)
        {
            List<Result> results = group
                .SelectMany(s => s.CompoundList.Where(c => !c.IsDeleted))
                .SelectMany(c => c.CandidateList.Where(k => !k.IsDeleted))
                .SelectMany(k => k.ResultList.Where(r => !r.IsDeleted))
                .ToList();
            foreach (Result result in results)
                result.AutoSelectedForSmpKey = false;

            foreach (IGrouping<(string, string), Result> byQuant in results
                         .Where(r => r.IsSelected && r.Quant is not null)
                         .GroupBy(r => (r.Compound?.Analyte?.Name?.ToUpperInvariant() ?? string.Empty, r.Quant!.QntKey.ToUpperInvariant())))
            {
                if (byQuant.Any(r => r.IsManualSelectedForSmpKey && !r.IsIneligibleForSmpKeyAuto))
                    continue;
                Result? winner = byQuant
                    .Where(r => !r.IsIneligibleForSmpKeyAuto && r.PassesIdentityCheck && double.IsFinite(r.Concentration))
                    .OrderBy(r => r.ConcentrationFlag == ReviewFlag.Above ? 1 : 0)
                    .ThenBy(r => r.Compound?.Sample?.Dilution ?? 1)
                    .ThenByDescending(r => r.Compound?.Sample?.AcqDateTime ?? DateTime.MinValue)
                    .FirstOrDefault();
                if (winner is not null)
                    winner.AutoSelectedForSmpKey = true;
            }
        }
    }
}
