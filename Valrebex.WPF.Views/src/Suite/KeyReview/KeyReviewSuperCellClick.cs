using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Services;

namespace Valrebex.WPF.Views.Suite.KeyReview;

/// <summary>
/// What a double-click or the context menu on a Key Review cell does to the result the sample key
/// reports: accept it (pin), accept it alone (pin it and unpin the other dilutions), reject it, or
/// reset it to the automatic choice. The choice is then recomputed for the key.
/// </summary>
internal static class KeyReviewSuperCellClick
{
	public enum Kind
	{
		None,
		Accept,
		ExclusiveAccept,
		Reject,
		Reset,
	}

	/// <summary>
	/// A double-click accepts the result alone, or resets it when it is pinned already; with Ctrl it
	/// rejects it, or resets it when it is rejected already. A deleted result gives None.
	/// </summary>
	public static Kind Resolve(Result? result, bool ctrl)
	{
		if (result is not { IsDeleted: false })
			return Kind.None;
		if (ctrl)
			return result.IsRejectedForSmpKey ? Kind.Reset : Kind.Reject;
		return result.IsManualSelectedForSmpKey ? Kind.Reset : Kind.ExclusiveAccept;
	}

	public static void Apply(Kind kind, Result result, IEnumerable<Sample> samples, ISmpKeySelectionService selectionService) =>
		ApplyToSelected(kind, [result], samples, selectionService);

	public static void ApplyToSelected(Kind kind, IReadOnlyList<Result> results, IEnumerable<Sample> samples,
		ISmpKeySelectionService selectionService)
	{
		if (kind == Kind.None || results.Count == 0)
			return;
		List<Sample> all = samples.ToList();
		foreach (Result result in results.Where(r => !r.IsDeleted))
		{
			switch (kind)
			{
				case Kind.Accept:
					result.IsManualSelectedForSmpKey = true;
					result.IsRejectedForSmpKey = false;
					break;
				case Kind.ExclusiveAccept:
					foreach (Result other in SameKeyAndQuant(result, all))
						other.IsManualSelectedForSmpKey = false;
					result.IsManualSelectedForSmpKey = true;
					result.IsRejectedForSmpKey = false;
					break;
				case Kind.Reject:
					result.IsRejectedForSmpKey = true;
					result.IsManualSelectedForSmpKey = false;
					break;
				case Kind.Reset:
					result.IsRejectedForSmpKey = false;
					result.IsManualSelectedForSmpKey = false;
					break;
			}
		}
		selectionService.RecomputeAuto(all);
	}

	/// <summary>The results under the selected cells' quant leaves (logical column 6 + leaf index), each once.</summary>
	public static IReadOnlyList<Result> CollectResults(KeyReviewDatasetBuilder.KeyReviewDataset dataset,
		IEnumerable<(int ModelRow, int LogicalColumn)> cells)
	{
		var results = new List<Result>();
		foreach ((int modelRow, int logicalColumn) in cells)
		{
			int leafIndex = logicalColumn - 6;
			if (modelRow < 0 || modelRow >= dataset.Rows.Count || leafIndex < 0 || leafIndex >= dataset.Leaves.Count)
				continue;
			KeyReviewDatasetBuilder.KeyReviewRow row = dataset.Rows[modelRow];
			KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = dataset.Leaves[leafIndex];
			Result? result = KeyReviewDatasetBuilder.FindQuantResult(dataset.Samples, dataset.Bands[leaf.BandIndex],
				row.Compound, row.AcqKey, leaf.QntKey);
			if (result is not null && !results.Contains(result))
				results.Add(result);
		}
		return results;
	}

	/// <summary>The other results of the analyte and quant key in the samples that share the result's sample key.</summary>
	private static IEnumerable<Result> SameKeyAndQuant(Result result, List<Sample> samples)
	{
		var keySamples = new HashSet<Sample>();
		SampleSmpKeyInclude.AddSameKeySamples(keySamples, result.Compound?.Sample, samples);
		string name = result.Compound?.Analyte?.Name ?? string.Empty;
		string qntKey = KeyReviewDatasetBuilder.CanonicalQntKey(result.Quant?.QntKey);
		return keySamples
			.SelectMany(s => s.CompoundList.Where(c => !c.IsDeleted
				&& string.Equals(c.Analyte?.Name, name, StringComparison.OrdinalIgnoreCase)))
			.SelectMany(c => c.CandidateList.Where(k => !k.IsDeleted))
			.SelectMany(k => k.ResultList)
			.Where(r => !ReferenceEquals(r, result) && !r.IsDeleted
				&& string.Equals(KeyReviewDatasetBuilder.CanonicalQntKey(r.Quant?.QntKey), qntKey, StringComparison.Ordinal));
	}
}

/// <summary>What a method update takes from the Key Review matrix selection.</summary>
internal static class KeyReviewMethodUpdateSelection
{
	/// <summary>
	/// The analytes of the selected rows (matched by name and acquisition key among the method's
	/// analytes), and, from the selected cells that hold a result, its sample and quant key.
	/// </summary>
	public static KeyReviewUpdateSelection Resolve(KeyReviewDatasetBuilder.KeyReviewDataset dataset,
		IEnumerable<(int ModelRow, int LogicalColumn)> cells, HashSet<Analyte> methodAnalytes)
	{
		var analytes = new HashSet<Analyte>();
		var samples = new HashSet<Sample>();
		var qntKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach ((int modelRow, int logicalColumn) in cells.ToList())
		{
			if (modelRow < 0 || modelRow >= dataset.Rows.Count)
				continue;
			KeyReviewDatasetBuilder.KeyReviewRow row = dataset.Rows[modelRow];
			Analyte? analyte = methodAnalytes.FirstOrDefault(a =>
				string.Equals(a.Name, row.Compound, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(a.AcqKey.Trim(), row.AcqKey, StringComparison.OrdinalIgnoreCase));
			if (analyte is not null)
				analytes.Add(analyte);

			Result? result = KeyReviewSuperCellClick.CollectResults(dataset, [(modelRow, logicalColumn)]).FirstOrDefault();
			if (result?.Compound?.Sample is not { } sample)
				continue;
			samples.Add(sample);
			qntKeys.Add(KeyReviewDatasetBuilder.CanonicalQntKey(result.Quant?.QntKey));
		}
		return new KeyReviewUpdateSelection(analytes, samples, qntKeys);
	}
}
