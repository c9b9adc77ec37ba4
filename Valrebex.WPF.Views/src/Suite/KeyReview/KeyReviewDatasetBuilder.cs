using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.KeyReview;

/// <summary>
/// Builds the Key Review matrix of one sample key: the key's samples grouped into dilution bands,
/// one row per analyte name and acquisition key (grouped by sum group), one leaf column per band
/// and quant key, the result the key reports per row, and the group sums.
/// </summary>
internal static class KeyReviewDatasetBuilder
{
	/// <summary>The kind of a leaf column: one quant key in one band.</summary>
	public enum LeafKind
	{
		Quant,
	}

	/// <summary>Samples of the key that share one dilution factor; the first is the latest injection.</summary>
	public sealed class DilutionBand
	{
		public double Dilution { get; init; } = 1;

		public int DilutionExponent { get; init; }

		public List<int> SampleIndexes { get; init; } = [];

		public int PrimarySampleIndex => SampleIndexes.Count > 0 ? SampleIndexes[0] : -1;

		public bool ContainsSampleIndex(int sampleIndex) => sampleIndex >= 0 && SampleIndexes.Contains(sampleIndex);
	}

	public sealed class KeyReviewLeafColumn
	{
		public LeafKind Kind { get; init; }

		public int BandIndex { get; init; }

		public string QntKey { get; init; } = string.Empty;
	}

	/// <summary>One analyte name under one acquisition key.</summary>
	public sealed class KeyReviewRow
	{
		public string SumGroup { get; init; } = string.Empty;

		public string Compound { get; init; } = string.Empty;

		public string AcqKey { get; init; } = string.Empty;

		public AnalyteName? AnalyteName { get; init; }

		/// <summary>Per band, the result the key reports there, else the band's primary quant result.</summary>
		public Result?[] CellsByBand { get; init; } = [];

		/// <summary>The result the key reports for the row (the first band holding one).</summary>
		public Result? ChosenResult => CellsByBand.FirstOrDefault(IsAccepted);

		public bool IsRejected { get; set; }

		/// <summary>Whether the row's amount counts in its group sum.</summary>
		public bool IsSelectedForGroupSum { get; set; }

		public double? GroupSum { get; set; }
	}

	public sealed class KeyReviewDataset
	{
		public string? SmpKey { get; init; }

		public List<Sample> Samples { get; init; } = [];

		public List<DilutionBand> Bands { get; init; } = [];

		public List<string> QuantKeys { get; init; } = [];

		public List<KeyReviewLeafColumn> Leaves { get; init; } = [];

		public List<KeyReviewRow> Rows { get; init; } = [];

		public List<KeyReviewAmountView> Amounts { get; init; } = [];

		public bool IsEmpty => Samples.Count == 0 || Rows.Count == 0;
	}

	/// <summary>The dataset of the samples whose effective key is <paramref name="smpKey"/>; empty without a key.</summary>
	public static KeyReviewDataset Build(string? smpKey, IEnumerable<Sample> samples)
	{
		if (string.IsNullOrWhiteSpace(smpKey))
			return new KeyReviewDataset { SmpKey = smpKey };

		string key = smpKey.Trim();
		List<Sample> keySamples = samples
			.Where(s => SampleSmpKeyInclude.TryGetKey(s, out string? k) && string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
			.OrderBy(s => s.Dilution)
			.ThenByDescending(s => s.AcqDateTime)
			.ToList();

		var bands = new List<DilutionBand>();
		for (int i = 0; i < keySamples.Count; i++)
		{
			double dilution = keySamples[i].Dilution;
			if (bands.Count == 0 || bands[^1].Dilution != dilution)
				bands.Add(new DilutionBand { Dilution = dilution, DilutionExponent = ExponentOf(dilution) });
			bands[^1].SampleIndexes.Add(i);
		}

		var quantKeys = new List<string>();
		var leaves = new List<KeyReviewLeafColumn>();
		for (int b = 0; b < bands.Count; b++)
		{
			IEnumerable<string> bandKeys = bands[b].SampleIndexes
				.SelectMany(i => LiveCompounds(keySamples[i]))
				.SelectMany(c => c.SelectedCandidate?.ResultList ?? [])
				.Where(r => !r.IsDeleted && r.Quant is not null)
				.Select(r => CanonicalQntKey(r.Quant!.QntKey))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.OrderBy(k => k == "T" ? 0 : 1)
				.ThenBy(k => k, StringComparer.OrdinalIgnoreCase);
			foreach (string qntKey in bandKeys)
			{
				leaves.Add(new KeyReviewLeafColumn { Kind = LeafKind.Quant, BandIndex = b, QntKey = qntKey });
				if (!quantKeys.Contains(qntKey, StringComparer.OrdinalIgnoreCase))
					quantKeys.Add(qntKey);
			}
		}

		BatchData? data = keySamples.FirstOrDefault()?.Data;
		List<KeyReviewRow> rows = keySamples
			.SelectMany(LiveCompounds)
			.Select(c => c.Analyte!)
			.Where(a => !a.IsInternalStandard)
			.GroupBy(a => (Name: a.Name.ToUpperInvariant(), AcqKey: a.AcqKey.Trim().ToUpperInvariant()))
			.Select(g => g.First())
			.Select(a =>
			{
				string sumGroup = string.IsNullOrWhiteSpace(a.SumGroup) ? a.Name : a.SumGroup.Trim();
				return new KeyReviewRow
				{
					SumGroup = sumGroup,
					Compound = a.Name,
					AcqKey = a.AcqKey.Trim(),
					AnalyteName = a.AnalyteName,
					CellsByBand = bands.Select(band => BandCell(keySamples, band, a.Name, a.AcqKey)).ToArray(),
					IsRejected = SmpKeySumGroup.IsRejected(data, key, sumGroup),
				};
			})
			.OrderBy(r => r.SumGroup, StringComparer.OrdinalIgnoreCase)
			.ThenBy(r => r.Compound, StringComparer.OrdinalIgnoreCase)
			.ThenBy(r => r.AcqKey, StringComparer.OrdinalIgnoreCase)
			.ToList();

		ApplyGroupSums(rows, key);
		return new KeyReviewDataset
		{
			SmpKey = key,
			Samples = keySamples,
			Bands = bands,
			QuantKeys = quantKeys,
			Leaves = leaves,
			Rows = rows,
			Amounts = BuildConcentrationRows(rows),
		};
	}

	/// <summary>
	/// Selects, per analyte name, the first row (by acquisition key) whose reported result is
	/// accepted and whose group is not rejected, and sets on every row of a sum group the sum of the
	/// selected rows' final concentrations (null when none counts).
	/// </summary>
	public static void ApplyGroupSums(List<KeyReviewRow> rows, string? smpKey)
	{
		var namesTaken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (KeyReviewRow row in rows)
		{
			row.IsSelectedForGroupSum = !row.IsRejected && Amount(row.ChosenResult) is not null && namesTaken.Add(row.Compound);
		}

		foreach (IGrouping<string, KeyReviewRow> group in rows.GroupBy(r => r.SumGroup, StringComparer.OrdinalIgnoreCase))
		{
			double? sum = null;
			foreach (KeyReviewRow row in group.Where(r => r.IsSelectedForGroupSum))
				sum = (sum ?? 0) + Amount(row.ChosenResult)!.Value;
			foreach (KeyReviewRow row in group)
				row.GroupSum = sum;
		}
	}

	/// <summary>One amount row per sum group, in row order.</summary>
	public static List<KeyReviewAmountView> BuildConcentrationRows(List<KeyReviewRow> rows) =>
		rows.GroupBy(r => r.SumGroup, StringComparer.OrdinalIgnoreCase)
			.Select(g => new KeyReviewAmountView(
				g.First().SumGroup,
				g.First().GroupSum,
				g.Where(r => r.IsSelectedForGroupSum).Select(r => r.Compound).ToList(),
				LargestContributor(g)?.ChosenResult))
			.ToList();

	/// <summary>
	/// Stores, for every sum group of the key's samples, whether it counts in the key's group sum:
	/// it does when it is not rejected and one of its analytes has a reported result.
	/// </summary>
	public static void RefreshNameSelection(string? smpKey, IEnumerable<Sample> samples)
	{
		KeyReviewDataset dataset = Build(smpKey, samples);
		BatchData? data = dataset.Samples.FirstOrDefault()?.Data;
		if (data is null || dataset.SmpKey is not { } key)
			return;

		ItemList<SmpKeySumGroup> list = data.GetList<SmpKeySumGroup>();
		foreach (IGrouping<string, KeyReviewRow> group in dataset.Rows.GroupBy(r => r.SumGroup, StringComparer.OrdinalIgnoreCase))
		{
			bool selected = group.Any(r => r.IsSelectedForGroupSum);
			SmpKeySumGroup? row = list.FirstOrDefault(r => !r.IsDeleted
				&& string.Equals(r.SmpKey, key, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(r.SumGroup, group.Key, StringComparison.OrdinalIgnoreCase));
			if ((row?.Selected ?? true) == selected)
				continue;
			row ??= new SmpKeySumGroup(list) { SmpKey = key, SumGroup = group.Key.Trim() };
			row.Selected = selected;
		}
	}

	/// <summary>The row an amount row navigates to: the group's largest contributor, else its first row.</summary>
	public static int FindAmountNavigationRowIndex(List<KeyReviewRow> rows, string? sumGroup)
	{
		List<KeyReviewRow> group = rows.Where(r => string.Equals(r.SumGroup, sumGroup, StringComparison.OrdinalIgnoreCase)).ToList();
		KeyReviewRow? target = LargestContributor(group) ?? group.FirstOrDefault();
		return target is null ? -1 : rows.IndexOf(target);
	}

	/// <summary>
	/// The result of the analyte for the quant key in the band: the one the key reports when the band
	/// holds it, else the one of the band's latest injection.
	/// </summary>
	public static Result? FindQuantResult(IReadOnlyList<Sample> samples, DilutionBand band, string? compoundName,
		string? acqKey, string? qntKey)
	{
		string canonical = CanonicalQntKey(qntKey);
		Result? first = null;
		foreach (int index in band.SampleIndexes)
		{
			if (index < 0 || index >= samples.Count)
				continue;
			Result? result = FindCompound(samples[index], compoundName, acqKey)?.SelectedCandidate?.ResultList
				.FirstOrDefault(r => !r.IsDeleted && r.Quant is not null
					&& string.Equals(CanonicalQntKey(r.Quant.QntKey), canonical, StringComparison.OrdinalIgnoreCase));
			if (IsAccepted(result))
				return result;
			first ??= result;
		}
		return first;
	}

	/// <summary>Each row's reported result paired with the first quant leaf that shows it.</summary>
	public static HashSet<(KeyReviewRow Row, int LeafIndex)> UniqueChosenSuperCells(KeyReviewDataset dataset)
	{
		var cells = new HashSet<(KeyReviewRow, int)>();
		foreach (KeyReviewRow row in dataset.Rows)
		{
			if (row.ChosenResult is not { } chosen)
				continue;
			for (int i = 0; i < dataset.Leaves.Count; i++)
			{
				KeyReviewLeafColumn leaf = dataset.Leaves[i];
				if (leaf.Kind == LeafKind.Quant
					&& ReferenceEquals(FindQuantResult(dataset.Samples, dataset.Bands[leaf.BandIndex], row.Compound, row.AcqKey, leaf.QntKey), chosen))
				{
					cells.Add((row, i));
					break;
				}
			}
		}
		return cells;
	}

	/// <summary>True for a live result that the sample key reports.</summary>
	public static bool IsAccepted(Result? result) => result is { IsDeleted: false, IsSelectedForSmpKey: true };

	/// <summary>A blank quant key is the target quant "T"; keys compare in upper case.</summary>
	public static string CanonicalQntKey(string? qntKey) =>
		string.IsNullOrWhiteSpace(qntKey) ? "T" : qntKey.Trim().ToUpperInvariant();

	public static string FormatQntKeyHeader(string? qntKey) => CanonicalQntKey(qntKey);

	public static string FormatAcqKeyColumn(string? acqKey) => acqKey?.Trim() ?? string.Empty;

	public static string DilutionExponentHeader(int exponent) =>
		exponent == 0 ? "Undiluted" : "Dilution 10^" + exponent.ToString(CultureInfo.InvariantCulture);

	/// <summary>The exponent of the bands from <paramref name="bandIndex"/> up to <paramref name="nextBandIndex"/> and their factors.</summary>
	public static string DilutionGroupHeader(IReadOnlyList<Sample> samples, IReadOnlyList<DilutionBand> bands, int bandIndex,
		int nextBandIndex, int focusedSampleIndex)
	{
		if (bandIndex < 0 || bandIndex >= bands.Count)
			return string.Empty;
		IEnumerable<string> factors = bands.Skip(bandIndex).Take(Math.Max(1, nextBandIndex - bandIndex))
			.Select(b => "×" + b.Dilution.ToString("G4", CultureInfo.CurrentCulture));
		return $"{DilutionExponentHeader(bands[bandIndex].DilutionExponent)} ({string.Join(", ", factors)})";
	}

	/// <summary>The band's sample: the focused one when the band holds it, else its latest injection, with the count of the others.</summary>
	public static string BandSampleHeader(IReadOnlyList<Sample> samples, DilutionBand band, int focusedSampleIndex)
	{
		int index = band.ContainsSampleIndex(focusedSampleIndex) ? focusedSampleIndex : band.PrimarySampleIndex;
		if (index < 0 || index >= samples.Count)
			return string.Empty;
		string name = samples[index].ToString();
		return band.SampleIndexes.Count > 1 ? $"{name} (+{band.SampleIndexes.Count - 1})" : name;
	}

	/// <summary>The name of the result's internal standard analyte.</summary>
	public static string? FormatIstdAbbrev(Result? result)
	{
		string? name = result?.IstdResult?.Compound?.Analyte?.Name
			?? IstdQuantResolver.ResolveEffectiveIstdQuant(result?.Quant)?.Analyte?.Name;
		return string.IsNullOrWhiteSpace(name) ? null : name;
	}

	private static Result? BandCell(List<Sample> samples, DilutionBand band, string compoundName, string acqKey)
	{
		Result? fallback = null;
		foreach (int index in band.SampleIndexes)
		{
			Candidate? candidate = FindCompound(samples[index], compoundName, acqKey)?.SelectedCandidate;
			if (candidate is null)
				continue;
			if (candidate.ResultList.FirstOrDefault(IsAccepted) is { } accepted)
				return accepted;
			fallback ??= candidate.ResultList.FirstOrDefault(r => !r.IsDeleted
				&& string.Equals(CanonicalQntKey(r.Quant?.QntKey), "T", StringComparison.Ordinal))
				?? candidate.ResultList.FirstOrDefault(r => !r.IsDeleted);
		}
		return fallback;
	}

	private static Compound? FindCompound(Sample sample, string? compoundName, string? acqKey) =>
		LiveCompounds(sample).FirstOrDefault(c =>
			string.Equals(c.Analyte!.Name, compoundName, StringComparison.OrdinalIgnoreCase)
			&& string.Equals(c.Analyte.AcqKey.Trim(), acqKey?.Trim() ?? string.Empty, StringComparison.OrdinalIgnoreCase));

	private static IEnumerable<Compound> LiveCompounds(Sample sample) =>
		sample.CompoundList.Where(c => !c.IsDeleted && c.Analyte is { IsDeleted: false });

	private static KeyReviewRow? LargestContributor(IEnumerable<KeyReviewRow> rows) =>
		rows.Where(r => r.IsSelectedForGroupSum).MaxBy(r => Amount(r.ChosenResult) ?? double.MinValue);

	private static double? Amount(Result? result)
	{
		if (result is null)
			return null;
		double amount = double.IsFinite(result.FinalConcentration) ? result.FinalConcentration : result.Concentration;
		return double.IsFinite(amount) ? amount : null;
	}

	private static int ExponentOf(double dilution) =>
		dilution > 0 && double.IsFinite(dilution) ? (int)Math.Round(Math.Log10(dilution)) : 0;
}
