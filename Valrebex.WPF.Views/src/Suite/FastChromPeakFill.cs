/*
 * Chooses how a chromatogram peak is filled: Alternate when the peak is not on the compound's
 * selected candidate, SelectedRt only when the peak passes three checks in order (active quant
 * context, selected peak for that quant, satisfied SMP key), and Accepted otherwise. Several
 * checks first ask AnalyteQuantSelectionCoordinator for the compound's current quant result and
 * fall back to the candidate's SelectedResult. Channel equivalence from SiblingQuantResolver lets
 * peaks on equivalent channels count as matching. ApplyOptions runs after Resolve and can turn
 * SelectedRt back into Accepted.
 */
using Fast.Chart;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Services;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Peak fill colors for chromatogram plots.</summary>
internal static class FastChromPeakFill
{
	/// <summary>
	/// Each failed check returns Accepted at once. For example, a selected peak with no context
	/// result passes the context check and the peak check through peak.IsSelected, so only the SMP
	/// key check decides between SelectedRt and Accepted.
	/// </summary>
	public static PeakFillKind Resolve(Peak peak, Compound compound, Result? contextResult = null, bool highlightAsSelectedResult = false)
	{
		Candidate? current = compound?.SelectedCandidate;
		// A null compound or no selected candidate gives Alternate, and so does a peak that
		// belongs to some other candidate.
		if (current == null || peak.Candidate != current)
			return PeakFillKind.Alternate;

		if (!IsActiveQuantContext(current, contextResult))
			return PeakFillKind.Accepted;

		// When highlightAsSelectedResult is true the peak check is skipped, so any peak of the
		// selected candidate can reach SelectedRt.
		if (!highlightAsSelectedResult && !IsSelectedPeakForActiveQuant(peak, current, contextResult))
			return PeakFillKind.Accepted;

		if (!IsSmpKeySatisfied(current, contextResult))
			return PeakFillKind.Accepted;

		return PeakFillKind.SelectedRt;
	}

	public static PeakFillKind ApplyOptions(PeakFillKind fill, FastFieldChartOptions? opts)
	{
		// Null options leave the fill unchanged. Only SelectedRt is demoted, and only to Accepted.
		if (opts != null && !opts.UseSelectionPeakFill && fill == PeakFillKind.SelectedRt)
			return PeakFillKind.Accepted;
		return fill;
	}

	/// <summary>True when the sample SMP key allows this quant to supply the reported area.</summary>
	public static bool IsSmpKeySatisfied(Candidate current, Result? contextResult = null)
	{
		Sample? sample = current.Compound?.Sample;
		if (sample == null || string.IsNullOrWhiteSpace(sample.EffectiveSmpKey))
			return true;

		// A live context result decides on its own. A null or deleted one falls through to the
		// resolved quant result, and if that is null the key is unsatisfied.
		if (contextResult is { IsDeleted: false })
			return contextResult.IsSelectedForSmpKey;

		Result? selected = ResolveSelectedQuantResult(current);
		return selected?.IsSelectedForSmpKey == true;
	}

	/// <summary>True when the result represents its sample SMP key (or no SMP key is active).</summary>
	public static bool IsSmpKeySatisfied(Result? result)
	{
		if (result == null)
			return true;

		Sample? sample = result.Compound?.Sample;
		if (sample == null || string.IsNullOrWhiteSpace(sample.EffectiveSmpKey))
			return true;

		return result.IsSelectedForSmpKey;
	}

	private static bool IsActiveQuantContext(Candidate current, Result? contextResult)
	{
		// With no live context result, no quant narrows the view, so the candidate always counts
		// as active.
		if (contextResult == null || contextResult.IsDeleted)
			return true;

		if (contextResult.IsSelectedForSmpKey)
			return true;

		Result? selected = ResolveSelectedQuantResult(current);
		// A manually selected context result also qualifies when it is the candidate's
		// ManualSelectedResult, even if its quant differs from the selected one.
		if (selected is { IsDeleted: false })
			return SameQuant(selected, contextResult) || (contextResult.IsManualSelected && current.ManualSelectedResult == contextResult);

		return current.SelectedResult == contextResult || (contextResult.IsManualSelected && current.ManualSelectedResult == contextResult);
	}

	private static Result? ResolveSelectedQuantResult(Candidate current)
	{
		if (current.Compound is { } compound)
		{
			Result? fromTracker = AnalyteQuantSelectionCoordinator.Current.TryResolveCurrentQuantResult(compound);
			// A deleted tracker result is ignored, so the candidate's own SelectedResult is used
			// instead.
			if (fromTracker != null && !fromTracker.IsDeleted)
				return fromTracker;
		}

		return current.SelectedResult;
	}

	/// <summary>
	/// Two results count as the same quant when they are the same object, share the Quant object,
	/// or have QntKey values equal ignoring case.
	/// </summary>
	private static bool SameQuant(Result? selected, Result? context)
		=> ReferenceEquals(selected, context)
			|| ReferenceEquals(selected?.Quant, context?.Quant)
			|| string.Equals(selected?.Quant?.QntKey ?? "", context?.Quant?.QntKey ?? "", StringComparison.OrdinalIgnoreCase);

	private static bool IsSelectedPeakForActiveQuant(Peak peak, Candidate current, Result? contextResult)
	{
		if (contextResult == null || contextResult.IsDeleted)
			return peak.IsSelected;

		Peak? candidatePeak = ResolveCandidatePeak(current, peak.Signal);
		// The peak must be the exact peak that the candidate resolves for its signal. Any other
		// peak on that signal fails here.
		if (!ReferenceEquals(peak, candidatePeak))
			return false;

		if (SignalsMatch(contextResult.Signal, peak.Signal))
			return true;

		Channel? resultChannel = contextResult.Quant?.Channel;
		if (resultChannel != null && peak.Signal?.Channel is { } peakChannel
			&& SiblingQuantResolver.ChannelsEquivalent(resultChannel, peakChannel))
			return true;

		// This is the last fallback, used after both the direct signal match and the
		// channel-equivalence match have failed.
		return SiblingQuantResolver.SharesQuantifierSignal(current.Compound?.Analyte, contextResult, peak.Signal);
	}

	private static Peak? ResolveCandidatePeak(Candidate current, Signal? signal)
	{
		if (signal == null)
			return null;

		// The indexer lookup by signal comes first. If that peak is missing or deleted, the first
		// live peak in PeakList with an equivalent channel wins.
		Peak? direct = current[signal];
		if (direct != null && !direct.IsDeleted)
			return direct;

		if (signal.Channel == null)
			return null;

		foreach (Peak candidatePeak in current.PeakList)
		{
			if (candidatePeak.IsDeleted)
				continue;
			if (candidatePeak.Signal?.Channel is { } ch && SiblingQuantResolver.ChannelsEquivalent(ch, signal.Channel))
				return candidatePeak;
		}

		return null;
	}

	private static bool SignalsMatch(Signal? left, Signal? right)
	{
		// A null on either side never matches, even when both are null.
		if (left == null || right == null)
			return false;
		if (ReferenceEquals(left, right))
			return true;
		if (left.Channel == null || right.Channel == null)
			return false;
		return SiblingQuantResolver.ChannelsEquivalent(left.Channel, right.Channel);
	}
}
