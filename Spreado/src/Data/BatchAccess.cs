/*
 * Builds a read-only index of the batch in ApplicationContext.Batch and caches it, so that lookups
 * of samples, compounds, calibration levels, responses, internal-standard compounds and qualifiers
 * don't rescan the batch. Most public lookups call TryUseSnapshot, which subscribes to the batch's
 * DataChanged event and returns the snapshot, building it under SnapshotLock on first use. Each
 * DataChanged event rebuilds the whole snapshot, and a null batch drops both the subscription and
 * the snapshot. Several per-compound lookups compute the value directly when the compound has no
 * snapshot entry, using the same helpers that Build uses.
 */
using System.Runtime.CompilerServices;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.DataTypes;
using Spreado.Infrastructure;

namespace Spreado.Data;

/// <summary>
/// Read-only access to the batch through a per-batch snapshot. The snapshot
/// is keyed on a <see cref="ReferenceEqualityComparer"/> over the batch and
/// subscribes once to <see cref="Batch.Data.DataChanged"/>; data changes drop
/// and rebuild the snapshot. Between changes every <see cref="FindSample"/>,
/// <see cref="FindCompound"/> and iteration helper is O(1) / O(result).
/// </summary>
internal static class BatchAccess
{
	/// <summary>
	/// Filled once by Build and then only read. String keys compare ordinally and ignore case;
	/// Sample and Compound keys compare by reference, so two equal-looking objects stay separate
	/// entries.
	/// </summary>
	internal sealed class BatchSnapshot
	{
		internal required Batch Batch { get; init; }
		/// <summary>
		/// Holds two keys per sample, its trimmed path and its normalized path. When keys collide,
		/// the first sample in acquisition order keeps the key.
		/// </summary>
		internal required Dictionary<string, Sample> SamplesByPath { get; init; }
		/// <summary>
		/// Keys come from MakeCompoundKey. For each key, the first valid compound in
		/// batch.Compounds order wins.
		/// </summary>
		internal required Dictionary<string, Compound> CompoundsByKey { get; init; }
		/// <summary>
		/// Keyed by normalized analyte name. For each name, the first entry of AllCompounds wins,
		/// which is the compound in the earliest-acquired sample.
		/// </summary>
		internal required Dictionary<string, Compound> CompoundsByAnalyteName { get; init; }
		/// <summary>
		/// One live sample per trimmed path, in ascending AcqDateTime.
		/// </summary>
		internal required Sample[] OrderedSamples { get; init; }
		/// <summary>
		/// Maps each sample in OrderedSamples to its position, for the "PREV" relation.
		/// </summary>
		internal required Dictionary<Sample, int> SampleOrderIndex { get; init; }
		/// <summary>
		/// For each sample, the nearest earlier sample of that category in OrderedSamples, or null.
		/// A sample is never its own previous.
		/// </summary>
		internal required Dictionary<Sample, Sample?> PreviousBlank { get; init; }
		internal required Dictionary<Sample, Sample?> PreviousQc { get; init; }
		internal required Dictionary<Sample, Sample?> PreviousCalibration { get; init; }
		/// <summary>
		/// Keyed by normalized sample path. Each array has no duplicates and is sorted by analyte
		/// name.
		/// </summary>
		internal required Dictionary<string, Compound[]> CompoundsBySamplePath { get; init; }
		/// <summary>
		/// Valid compounds from batch.Compounds, ordered by sample acquisition time and then by
		/// analyte name. Compounds that are reachable only through a sample's CompoundList are not
		/// included, and neither are the per-compound caches below.
		/// </summary>
		internal required Compound[] AllCompounds { get; init; }
		internal required string[] UniqueAnalyteNames { get; init; }
		internal required Dictionary<Compound, Response[]> CalibrationLevelsByCompound { get; init; }
		internal required Dictionary<Compound, CalBracket?> DefaultCalBracketByCompound { get; init; }
		internal required Dictionary<Compound, Dictionary<string, Response>> LevelResponsesByCompound { get; init; }
		internal required Dictionary<Compound, Response?> ResponseForSampleByCompound { get; init; }
		internal required Dictionary<Compound, Compound?> IstdCompoundByCompound { get; init; }
		/// <summary>
		/// One slot per live qualifier of the selected result's quant. A slot is null where the
		/// result has no matching Qualified.
		/// </summary>
		internal required Dictionary<Compound, Qualified?[]> QualifiersByCompound { get; init; }
		internal required AllLevelRow[] AllLevelRows { get; init; }

		/// <summary>
		/// Tries the trimmed text first, then its normalized form. Build stored both forms, so
		/// either spelling of a stored path is found.
		/// </summary>
		internal Sample? TryFindSample(string relativePath)
		{
			string trimmed = relativePath.Trim();
			if (SamplesByPath.TryGetValue(trimmed, out Sample? sample))
				return sample;

			string normalized = PathHelper.NormalizeRelativePath(trimmed);
			if (normalized.Length > 0 && SamplesByPath.TryGetValue(normalized, out sample))
				return sample;

			return null;
		}

		/// <summary>
		/// MakeCompoundKey returns an empty key when the path or the name normalizes to nothing, so
		/// such input finds nothing rather than a partial match.
		/// </summary>
		internal Compound? TryFindCompound(string relativePath, string compoundName)
		{
			string key = MakeCompoundKey(relativePath, compoundName);
			if (key.Length == 0)
				return null;
			return CompoundsByKey.GetValueOrDefault(key);
		}

		internal Compound? TryFindCompoundByAnalyteName(string compoundName)
		{
			string key = AnalyteMatching.NormalizeAnalyteName(compoundName);
			return CompoundsByAnalyteName.GetValueOrDefault(key);
		}

		/// <summary>
		/// Resolves the sample first and then normalizes the sample's own stored path, because that
		/// is the form Build used as the CompoundsBySamplePath key. An unknown path gives an empty
		/// list.
		/// </summary>
		internal IReadOnlyList<Compound> GetCompoundsForSample(string relativePath)
		{
			Sample? sample = TryFindSample(relativePath ?? string.Empty);
			if (sample is null || string.IsNullOrWhiteSpace(sample.RelativeFilePath))
				return Array.Empty<Compound>();

			string normalized = PathHelper.NormalizeRelativePath(sample.RelativeFilePath);
			return CompoundsBySamplePath.GetValueOrDefault(normalized) ?? Array.Empty<Compound>();
		}

		/// <summary>
		/// The relation is matched without regard to case. "PREV" gives null for the first sample
		/// and for samples outside the index, and an unknown relation also gives null. Example: for
		/// the order A(blank), B, C(qc), D, asking for D with "BLANK" gives A, D with "QC" gives C,
		/// and C with "QC" gives null.
		/// </summary>
		internal Sample? GetPreviousSample(Sample sample, string relation)
		{
			return relation.ToUpperInvariant() switch
			{
				"PREV" when SampleOrderIndex.TryGetValue(sample, out int idx) && idx > 0 => OrderedSamples[idx - 1],
				"BLANK" => PreviousBlank.GetValueOrDefault(sample),
				"QC" => PreviousQc.GetValueOrDefault(sample),
				"CALIBRATION" => PreviousCalibration.GetValueOrDefault(sample),
				_ => null,
			};
		}

		internal CalBracket? GetDefaultCalBracket(Compound compound)
		{
			return DefaultCalBracketByCompound.GetValueOrDefault(compound);
		}

		/// <summary>
		/// Compounds missing from the cache, such as those found only through a CompoundList, are
		/// computed on each call.
		/// </summary>
		internal IReadOnlyList<Response> GetCalibrationLevels(Compound compound)
		{
			IReadOnlyList<Response>? cached = CalibrationLevelsByCompound.GetValueOrDefault(compound);
			return cached ?? GetCalibrationLevelsUncached(compound);
		}

		/// <summary>
		/// Returns false when the compound has no index or the trimmed key is absent. The index
		/// ignores case.
		/// </summary>
		internal bool TryFindLevelResponse(Compound compound, string levelKey, out Response? response)
		{
			response = null;
			if (!LevelResponsesByCompound.TryGetValue(compound, out Dictionary<string, Response>? byKey))
				return false;
			return byKey.TryGetValue(levelKey.Trim(), out response);
		}

		/// <summary>
		/// Returns null for an unknown compound, for an index past the end, and for a slot the
		/// result does not fill.
		/// </summary>
		internal Qualified? TryGetQualifier(Compound compound, int qualifierIndex)
		{
			if (!QualifiersByCompound.TryGetValue(compound, out Qualified?[]? qualifiers))
				return null;
			if (qualifierIndex >= qualifiers.Length)
				return null;
			return qualifiers[qualifierIndex];
		}

		/// <summary>
		/// Runs in stages. It removes duplicate samples, indexes paths, groups compounds by sample,
		/// builds the sorted lists and the previous-sample maps, and then fills the per-compound
		/// caches. Later stages read the arrays built by earlier ones.
		/// </summary>
		internal static BatchSnapshot Build(Batch batch)
		{
			// The capacity is doubled because each sample can add both a raw key and a normalized
			// key.
			var samplesByPath = new Dictionary<string, Sample>(batch.Samples.Count * 2, NameComparer);
			var newestByPath = new Dictionary<string, Sample>(batch.Samples.Count, NameComparer);
			foreach (Sample sample in batch.Samples)
			{
				if (sample.IsDeleted || string.IsNullOrWhiteSpace(sample.RelativeFilePath))
					continue;
				string path = sample.RelativeFilePath.Trim();
				// Of several live samples sharing one trimmed path, only the one with the latest
				// AcqDateTime is kept; on equal times the first one in batch order stays, because
				// the comparison is strict.
				if (!newestByPath.TryGetValue(path, out Sample? existing) || sample.AcqDateTime > existing.AcqDateTime)
					newestByPath[path] = sample;
			}

			// The ordering is done after duplicates are removed, so OrderedSamples and every
			// structure derived from it hold one sample per path.
			Sample[] orderedSamples = newestByPath.Values.OrderBy(s => s.AcqDateTime).ToArray();
			foreach (Sample sample in orderedSamples)
			{
				string rawKey = sample.RelativeFilePath.Trim();
				// The raw key goes in before the normalized key. If another sample's raw path
				// equals this normalized form, the sample added earlier keeps it.
				samplesByPath.TryAdd(rawKey, sample);
				string normalized = PathHelper.NormalizeRelativePath(rawKey);
				if (normalized.Length > 0)
					samplesByPath.TryAdd(normalized, sample);
			}

			var compoundsByKey = new Dictionary<string, Compound>(batch.Compounds.Count, NameComparer);
			var bySampleRaw = new Dictionary<string, HashSet<Compound>>(orderedSamples.Length, NameComparer);
			// The first pass groups compounds that batch.Compounds links to a sample. The next
			// loop adds compounds that are found only in a sample's CompoundList.
			foreach (Compound compound in batch.Compounds)
			{
				if (!IsValidCompound(compound))
					continue;

				string rawPath = compound.Sample.RelativeFilePath;
				string key = MakeCompoundKey(rawPath, compound.Analyte.Name);
				if (key.Length > 0)
					compoundsByKey.TryAdd(key, compound);

				string normalizedPath = PathHelper.NormalizeRelativePath(rawPath);
				if (normalizedPath.Length == 0)
					continue;
				if (!bySampleRaw.TryGetValue(normalizedPath, out HashSet<Compound>? set))
				{
					// A reference-based set, so a compound found by both passes is counted once.
					set = new HashSet<Compound>(ReferenceComparer);
					bySampleRaw[normalizedPath] = set;
				}
				set.Add(compound);
			}

			// Some compounds are reachable only through Sample.CompoundList, so
			// the snapshot collects those as well.
			foreach (Sample sample in orderedSamples)
			{
				string rawPath = sample.RelativeFilePath;
				string normalizedPath = PathHelper.NormalizeRelativePath(rawPath);
				if (normalizedPath.Length == 0)
					continue;
				if (!bySampleRaw.TryGetValue(normalizedPath, out HashSet<Compound>? set))
				{
					set = new HashSet<Compound>(ReferenceComparer);
					bySampleRaw[normalizedPath] = set;
				}
				foreach (Compound c in sample.CompoundList)
				{
					// Filters out CompoundList entries that are deleted, have no named live
					// analyte, or point at a different sample.
					if (CompoundBelongsToSample(c, sample, rawPath))
						set.Add(c);
				}
			}

			var compoundsBySamplePath = new Dictionary<string, Compound[]>(bySampleRaw.Count, NameComparer);
			foreach ((string path, HashSet<Compound> compounds) in bySampleRaw)
			{
				// Sort here, alongside the other snapshot work.
				compoundsBySamplePath[path] = compounds.OrderBy(c => c.Analyte.Name, NameComparer).ToArray();
			}

			// Built from batch.Compounds only, so compounds found only through a CompoundList are
			// absent here and from the per-compound caches.
			Compound[] allCompounds = batch.Compounds
				.Where(IsValidCompound)
				.OrderBy(c => c.Sample.AcqDateTime)
				.ThenBy(c => c.Analyte.Name, NameComparer)
				.ToArray();

			var compoundsByAnalyteName = new Dictionary<string, Compound>(allCompounds.Length, NameComparer);
			foreach (Compound compound in allCompounds)
				compoundsByAnalyteName.TryAdd(AnalyteMatching.NormalizeAnalyteName(compound.Analyte.Name), compound);

			// Names are trimmed and then de-duplicated without regard to case. Distinct keeps the
			// first spelling it meets.
			string[] uniqueAnalyteNames = batch.Analytes
				.Where(a => !a.IsDeleted && !string.IsNullOrWhiteSpace(a.Name))
				.Select(a => a.Name.Trim())
				.Distinct(NameComparer)
				.OrderBy(n => n, NameComparer)
				.ToArray();

			var orderIndex = new Dictionary<Sample, int>(orderedSamples.Length, ReferenceComparer);
			for (int i = 0; i < orderedSamples.Length; i++)
				orderIndex[orderedSamples[i]] = i;

			var previousBlank = new Dictionary<Sample, Sample?>(orderedSamples.Length, ReferenceComparer);
			var previousQc = new Dictionary<Sample, Sample?>(orderedSamples.Length, ReferenceComparer);
			var previousCalibration = new Dictionary<Sample, Sample?>(orderedSamples.Length, ReferenceComparer);
			Sample? lastBlank = null;
			Sample? lastQc = null;
			Sample? lastCal = null;
			// Each sample's previous entries are recorded before its own category updates the
			// last-seen values. That is why a sample is never its own previous.
			foreach (Sample sample in orderedSamples)
			{
				previousBlank[sample] = lastBlank;
				previousQc[sample] = lastQc;
				previousCalibration[sample] = lastCal;
				switch (sample.GetSampleAnalysisCategory())
				{
					case SampleType.Blank: lastBlank = sample; break;
					case SampleType.Qc: lastQc = sample; break;
					case SampleType.Calibration: lastCal = sample; break;
				}
			}

			var calibrationLevelsByCompound = new Dictionary<Compound, Response[]>(allCompounds.Length, ReferenceComparer);
			var defaultCalBracketByCompound = new Dictionary<Compound, CalBracket?>(allCompounds.Length, ReferenceComparer);
			var levelResponsesByCompound = new Dictionary<Compound, Dictionary<string, Response>>(allCompounds.Length, ReferenceComparer);
			var responseForSampleByCompound = new Dictionary<Compound, Response?>(allCompounds.Length, ReferenceComparer);
			var istdCompoundByCompound = new Dictionary<Compound, Compound?>(allCompounds.Length, ReferenceComparer);
			var qualifiersByCompound = new Dictionary<Compound, Qualified?[]>(allCompounds.Length, ReferenceComparer);
			// Each cache entry is computed by the same helper that the uncached public path calls,
			// so both paths give the same result for a compound.
			foreach (Compound compound in allCompounds)
			{
				calibrationLevelsByCompound[compound] = BuildCalibrationLevels(compound);
				defaultCalBracketByCompound[compound] = ComputeDefaultCalBracket(compound);
				levelResponsesByCompound[compound] = BuildLevelResponseIndex(compound);
				responseForSampleByCompound[compound] = ComputeResponseForSample(compound);
				istdCompoundByCompound[compound] = ComputeIstdCompound(compound);
				qualifiersByCompound[compound] = ComputeQualifiers(compound);
			}

			// Reuses the calibration levels just computed instead of recomputing them per
			// compound.
			AllLevelRow[] allLevelRows = BuildAllLevelRows(allCompounds, calibrationLevelsByCompound);

			return new BatchSnapshot
			{
				Batch = batch,
				SamplesByPath = samplesByPath,
				CompoundsByKey = compoundsByKey,
				CompoundsByAnalyteName = compoundsByAnalyteName,
				OrderedSamples = orderedSamples,
				SampleOrderIndex = orderIndex,
				PreviousBlank = previousBlank,
				PreviousQc = previousQc,
				PreviousCalibration = previousCalibration,
				CompoundsBySamplePath = compoundsBySamplePath,
				AllCompounds = allCompounds,
				UniqueAnalyteNames = uniqueAnalyteNames,
				CalibrationLevelsByCompound = calibrationLevelsByCompound,
				DefaultCalBracketByCompound = defaultCalBracketByCompound,
				LevelResponsesByCompound = levelResponsesByCompound,
				ResponseForSampleByCompound = responseForSampleByCompound,
				IstdCompoundByCompound = istdCompoundByCompound,
				QualifiersByCompound = qualifiersByCompound,
				AllLevelRows = allLevelRows,
			};
		}

		private static CalBracket? ComputeDefaultCalBracket(Compound compound)
		{
			Quant? quant = GetPrimaryQuant(compound);
			// The bracket is looked up by the compound's own sample path.
			return quant?.FindBracket(compound.Sample.RelativeFilePath);
		}

		private static Response[] BuildCalibrationLevels(Compound compound)
		{
			IReadOnlyList<Response> raw = GetCalibrationLevelsUncached(compound);
			// The uncached helper returns a List or an empty array, and only the List needs
			// copying.
			return raw as Response[] ?? raw.ToArray();
		}

		private static AllLevelRow[] BuildAllLevelRows(
			Compound[] allCompounds,
			Dictionary<Compound, Response[]> calibrationLevelsByCompound)
		{
			// The capacity is a guess of four levels per compound.
			var rows = new List<AllLevelRow>(allCompounds.Length * 4);
			foreach (Compound compound in allCompounds)
			{
				if (!calibrationLevelsByCompound.TryGetValue(compound, out Response[]? levels))
					continue;
				foreach (Response response in levels)
				{
					// The level key is the response's file path, or else its display dose name. A
					// response with neither is left out of the rows.
					string levelKey = string.IsNullOrWhiteSpace(response.RelativeFilePath)
						? response.DisplayDoseName ?? string.Empty
						: response.RelativeFilePath;
					if (string.IsNullOrWhiteSpace(levelKey))
						continue;
					rows.Add(new AllLevelRow { Compound = compound, Response = response, LevelKey = levelKey });
				}
			}

			// Sorts by concentration, then by level key, then by analyte name. Both name
			// comparisons are ordinal and ignore case.
			rows.Sort((left, right) =>
			{
				int result = left.Response.Concentration.CompareTo(right.Response.Concentration);
				if (result != 0)
					return result;

				result = NameComparer.Compare(left.LevelKey, right.LevelKey);
				if (result != 0)
					return result;

				return NameComparer.Compare(left.Compound.Analyte.Name, right.Compound.Analyte.Name);
			});

			return rows.ToArray();
		}
	}

	/// <summary>
	/// Joins the normalized path and the normalized name in MakeCompoundKey.
	/// </summary>
	private const char KeySeparator = '\u001F';
	private static readonly ReferenceEqualityComparer ReferenceComparer = ReferenceEqualityComparer.Instance;
	private static readonly StringComparer NameComparer = StringComparer.OrdinalIgnoreCase;
	/// <summary>
	/// Taken by GetSnapshot when building, by OnBatchDataChanged, and by Invalidate.
	/// </summary>
	private static readonly object SnapshotLock = new();

	/// <summary>
	/// The batch whose DataChanged currently has OnBatchDataChanged attached.
	/// </summary>
	private static Batch? _subscribedBatch;
	/// <summary>
	/// The last built snapshot. It is read without the lock on the fast path.
	/// </summary>
	private static BatchSnapshot? _snapshot;

	/// <summary>
	/// Per-batch index, response and calibration-level cache exposed for callers
	/// that want to avoid the property-accessor + null-check overhead of
	/// tight per-cell loops. Returns null when no batch is loaded or no
	/// snapshot has been built for it yet.
	/// </summary>
	internal static BatchSnapshot? CurrentSnapshot {
		// Never builds a snapshot or subscribes. It returns a snapshot only after some other
		// lookup has built one for the current batch.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get {
			Batch? batch = ApplicationContext.Batch;
			BatchSnapshot? snapshot = _snapshot;
			if (batch is null || snapshot?.Batch != batch)
				return null;
			return snapshot;
		}
	}

	public static Batch? CurrentBatch => ApplicationContext.Batch;

	/// <summary>
	/// Prefers the batch's Method property and calls GetMethod only when that property is null.
	/// </summary>
	public static Method? CurrentMethod => CurrentBatch?.Method ?? CurrentBatch?.GetMethod();

	/// <summary>
	/// Blank input and the absence of a batch both give null.
	/// </summary>
	public static Sample? FindSample(string relativePath)
	{
		if (string.IsNullOrWhiteSpace(relativePath))
			return null;

		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return null;

		return snapshot.TryFindSample(relativePath);
	}

	public static Compound? FindCompound(string relativePath, string compoundName)
	{
		if (string.IsNullOrWhiteSpace(relativePath) || string.IsNullOrWhiteSpace(compoundName))
			return null;

		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return null;

		return snapshot.TryFindCompound(relativePath, compoundName);
	}

	/// <summary>
	/// Scans OrderedSamples and each sample's CompoundList directly instead of using the indexes.
	/// It returns the first match in acquisition order whose selected result is live and has
	/// IsSelectedForSmpKey set; keys and names are compared trimmed and without regard to case.
	/// </summary>
	public static Result? FindChosenResultByKeyAndAnalyte(string sampleKey, string analyteName)
	{
		if (string.IsNullOrWhiteSpace(sampleKey) || string.IsNullOrWhiteSpace(analyteName))
			return null;

		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return null;

		string key = sampleKey.Trim();
		string name = analyteName.Trim();
		foreach (Sample sample in snapshot.OrderedSamples)
		{
			if (sample.IsDeleted)
				continue;
			if (!string.Equals(sample.EffectiveSmpKey?.Trim(), key, StringComparison.OrdinalIgnoreCase))
				continue;
			foreach (Compound compound in sample.CompoundList)
			{
				if (compound.IsDeleted)
					continue;
				if (!string.Equals(compound.Analyte?.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase))
					continue;
				Result? selected = compound.SelectedCandidate?.SelectedResult;
				if (selected is not null && !selected.IsDeleted && selected.IsSelectedForSmpKey)
					return selected;
			}
		}
		return null;
	}

	public static Compound? FindCompoundByAnalyteName(string compoundName)
	{
		if (string.IsNullOrWhiteSpace(compoundName))
			return null;

		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return null;

		return snapshot.TryFindCompoundByAnalyteName(compoundName);
	}

	public static IReadOnlyList<Sample> GetOrderedSamples()
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return Array.Empty<Sample>();

		return snapshot.OrderedSamples;
	}

	public static IReadOnlyList<Compound> GetCompoundsForSample(string relativePath)
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return Array.Empty<Compound>();

		return snapshot.GetCompoundsForSample(relativePath);
	}

	public static IReadOnlyList<Compound> GetAllCompounds()
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return Array.Empty<Compound>();

		return snapshot.AllCompounds;
	}

	public static IReadOnlyList<string> GetUniqueAnalyteNames()
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return Array.Empty<string>();

		return snapshot.UniqueAnalyteNames;
	}

	/// <summary>
	/// Keeps each trimmed key once, ignoring case, in acquisition order, and keeps the first
	/// spelling seen. With no batch the result is empty.
	/// </summary>
	public static IReadOnlyList<string> GetSmpKeys()
	{
		var keys = new List<string>();
		var seen = new HashSet<string>(NameComparer);
		foreach (Sample sample in GetOrderedSamples())
		{
			string? key = sample.EffectiveSmpKey?.Trim();
			if (string.IsNullOrEmpty(key))
				continue;
			if (seen.Add(key))
				keys.Add(key);
		}
		return keys;
	}

	public static Sample? GetPreviousSample(Sample sample, string relation)
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return null;

		return snapshot.GetPreviousSample(sample, relation);
	}

	/// <summary>
	/// A cached null counts as found and is returned as is. Only compounds without a cache entry
	/// are computed.
	/// </summary>
	public static Compound? FindIstdCompound(Compound compound)
	{
		if (TryUseSnapshot(out BatchSnapshot? snapshot) &&
		    snapshot.IstdCompoundByCompound.TryGetValue(compound, out Compound? istd))
		{
			return istd;
		}

		return ComputeIstdCompound(compound);
	}

	public static Qualified? GetQualifier(Compound compound, int qualifierIndex)
	{
		if (!TryGetQualifierSlot(compound, qualifierIndex, out Qualified? qualification))
			return null;

		return qualification;
	}

	/// <summary>
	/// Returns the qualifier slot at <paramref name="qualifierIndex"/>, which can be a real measured
	/// <see cref="Qualified"/> instance or an explicit null placeholder when the result is missing that
	/// qualifier (for example, GC-MS results without qualifier traces). The bool return is <c>true</c> only
	/// when the slot index is in range and the slot is populated.
	/// </summary>
	public static bool TryGetQualifierSlot(Compound compound, int qualifierIndex, out Qualified? qualification)
	{
		// A negative index is rejected before any lookup.
		if (qualifierIndex < 0)
		{
			qualification = null;
			return false;
		}

		Qualified?[] qualifiers;
		// Uses the cached slots when the compound has them and otherwise computes the slots for
		// this call.
		if (TryUseSnapshot(out BatchSnapshot? snapshot) &&
		    snapshot.QualifiersByCompound.TryGetValue(compound, out Qualified?[]? cached))
		{
			qualifiers = cached;
		}
		else
		{
			qualifiers = ComputeQualifiers(compound);
		}

		if (qualifierIndex >= qualifiers.Length)
		{
			qualification = null;
			return false;
		}

		qualification = qualifiers[qualifierIndex];
		// A slot that exists but holds null gives false, the same as an out-of-range index.
		return qualification is not null;
	}

	public static Response? FindLevelResponse(Compound compound, string levelKey)
	{
		if (string.IsNullOrWhiteSpace(levelKey))
			return null;

		// ContainsKey tells a compound that is cached but lacks the key, which gives null, from a
		// compound that is not cached at all.
		if (TryUseSnapshot(out BatchSnapshot? snapshot) && snapshot.LevelResponsesByCompound.ContainsKey(compound))
		{
			// A compound missing from the snapshot, such as one reachable only through its
			// sample's CompoundList, uses the uncached lookup below.
			return snapshot.TryFindLevelResponse(compound, levelKey, out Response? cached)
				? cached
				: null;
		}

		return FindLevelResponseUncached(compound, levelKey);
	}

	public static IReadOnlyList<Response> GetCalibrationLevels(Compound compound)
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return GetCalibrationLevelsUncached(compound);

		return snapshot.GetCalibrationLevels(compound);
	}

	/// <summary>
	/// Uses the selected result's quant when one exists and otherwise falls back to the analyte's
	/// MSelectedQuant.
	/// </summary>
	public static Quant? GetPrimaryQuant(Compound compound)
	{
		return compound.SelectedCandidate?.SelectedResult?.Quant ?? compound.Analyte.MSelectedQuant;
	}

	public static Response? FindResponseForSample(Compound compound)
	{
		if (TryUseSnapshot(out BatchSnapshot? snapshot) &&
		    snapshot.ResponseForSampleByCompound.TryGetValue(compound, out Response? response))
		{
			return response;
		}

		return ComputeResponseForSample(compound);
	}

	/// <summary>
	/// The fallback repeats ComputeDefaultCalBracket for compounds that have no snapshot entry.
	/// </summary>
	public static CalBracket? GetCalBracket(Compound compound)
	{
		if (TryUseSnapshot(out BatchSnapshot? snapshot) &&
		    snapshot.DefaultCalBracketByCompound.TryGetValue(compound, out CalBracket? bracket))
		{
			return bracket;
		}

		Quant? quant = GetPrimaryQuant(compound);
		return quant?.FindBracket(compound.Sample.RelativeFilePath);
	}

	public static IReadOnlyList<AllLevelRow> GetAllLevelRows()
	{
		if (!TryUseSnapshot(out BatchSnapshot? snapshot))
			return Array.Empty<AllLevelRow>();

		return snapshot.AllLevelRows;
	}

	/// <summary>
	/// Fast-path resolver. Returns false when no batch is loaded (snapshot is reset);
	/// otherwise ensures the snapshot subscription is active and returns the snapshot.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static bool TryUseSnapshot(out BatchSnapshot? snapshot)
	{
		// With no batch loaded, the old subscription and snapshot are released so that they don't
		// outlive their batch.
		Batch? batch = ApplicationContext.Batch;
		if (batch is null)
		{
			Invalidate();
			snapshot = null;
			return false;
		}

		// Subscribing comes before building, so a change raised after this point replaces the
		// snapshot built here.
		EnsureSubscribed(batch);
		snapshot = GetSnapshot(batch);
		return true;
	}

	/// <summary>
	/// Checks the field without the lock first, then checks again inside the lock, so concurrent
	/// callers for the same batch build only once.
	/// </summary>
	private static BatchSnapshot GetSnapshot(Batch batch)
	{
		BatchSnapshot? snapshot = _snapshot;
		if (snapshot?.Batch == batch)
			return snapshot;

		lock (SnapshotLock)
		{
			snapshot = _snapshot;
			if (snapshot?.Batch == batch)
				return snapshot;

			snapshot = BatchSnapshot.Build(batch);
			_snapshot = snapshot;
			return snapshot;
		}
	}

	/// <summary>
	/// Moves the handler from the previous batch to the new one, so that only one batch can trigger
	/// rebuilds.
	/// </summary>
	private static void EnsureSubscribed(Batch batch)
	{
		if (ReferenceEquals(_subscribedBatch, batch))
			return;
		if (_subscribedBatch is not null)
			_subscribedBatch.Data.DataChanged -= OnBatchDataChanged;
		batch.Data.DataChanged += OnBatchDataChanged;
		_subscribedBatch = batch;
	}

	/// <summary>
	/// Rebuilds eagerly on the thread that raises the event, rather than marking the snapshot
	/// stale.
	/// </summary>
	private static void OnBatchDataChanged(object sender)
	{
		lock (SnapshotLock)
		{
			if (_subscribedBatch is null)
				return;

			// Every change rebuilds the snapshot; only rebuilds triggered by
			// compound, result or peak changes are timed.
			using Log? log = sender is Compound or Result or Peak
				? Logging.Performance("Report snapshot rebuild")
				: null;
			// The log from the using declaration is disposed after this rebuild, so for the timed
			// sender kinds the measurement covers it.
			_snapshot = BatchSnapshot.Build(_subscribedBatch);
		}
	}

	private static void Invalidate()
	{
		lock (SnapshotLock)
		{
			if (_subscribedBatch is not null)
			{
				_subscribedBatch.Data.DataChanged -= OnBatchDataChanged;
				_subscribedBatch = null;
			}
			_snapshot = null;
		}
	}

	/// <summary>
	/// Finds the first live compound in the same sample whose Analyte is, by reference, the analyte
	/// of the primary quant's IstdQuant. A missing or deleted internal-standard analyte gives null.
	/// </summary>
	private static Compound? ComputeIstdCompound(Compound compound)
	{
		Quant? quant = GetPrimaryQuant(compound);
		Analyte? istdAnalyte = quant?.IstdQuant?.Analyte;
		if (istdAnalyte is null || istdAnalyte.IsDeleted)
			return null;

		foreach (Compound c in compound.Sample.CompoundList)
		{
			if (!c.IsDeleted && ReferenceEquals(c.Analyte, istdAnalyte))
				return c;
		}
		return null;
	}

	/// <summary>
	/// Reads only the selected result's quant, with no analyte fallback, so a compound with no
	/// selected result gets an empty array. Example: quant qualifiers Q1, Q2(deleted), Q3 with the
	/// result carrying only Q3 gives [null, Q3], so index 1 is Q3.
	/// </summary>
	private static Qualified?[] ComputeQualifiers(Compound compound)
	{
		Result? selectedResult = compound.SelectedCandidate?.SelectedResult;
		Quant? quant = selectedResult?.Quant;
		if (quant is null)
			return Array.Empty<Qualified?>();

		var list = new List<Qualified?>();
		foreach (Qualifier qualifier in quant.QualifierList)
		{
			if (qualifier.IsDeleted)
				continue;

			// Preserve a null slot when the result does not carry this qualifier so that
			// the index stays aligned with the method's qualifier slots.
			Qualified? qualified = selectedResult!.QualifiedList.FirstOrDefault(q => !q.IsDeleted && ReferenceEquals(q.Qualifier, qualifier));
			list.Add(qualified);
		}

		return list.ToArray();
	}

	/// <summary>
	/// Builds the full level index on every call, so this costs as much as a snapshot entry for one
	/// compound.
	/// </summary>
	private static Response? FindLevelResponseUncached(Compound compound, string levelKey)
	{
		if (string.IsNullOrWhiteSpace(levelKey))
			return null;

		Dictionary<string, Response> index = BuildLevelResponseIndex(compound);
		return index.GetValueOrDefault(levelKey.Trim());
	}

	/// <summary>
	/// Matches the response path to the sample path exactly apart from case, without trimming. The
	/// first live match in ResponseList wins.
	/// </summary>
	private static Response? ComputeResponseForSample(Compound compound)
	{
		Quant? quant = GetPrimaryQuant(compound);
		string relativePath = compound.Sample.RelativeFilePath;
		if (quant is null || string.IsNullOrWhiteSpace(relativePath))
			return null;

		foreach (Response response in quant.ResponseList)
		{
			if (!response.IsDeleted && string.Equals(response.RelativeFilePath, relativePath, StringComparison.OrdinalIgnoreCase))
				return response;
		}

		return null;
	}

	/// <summary>
	/// Maps the trimmed file path, display dose name and dose name of each live response to that
	/// response, and maps each dose's position in DoseList, as text, to the first live response for
	/// that dose. TryAdd means the first entry wins, so a dose named "1" shadows the position key
	/// "1". Example: DoseList [D0, D1] with response R on D1 maps "1" to R.
	/// </summary>
	private static Dictionary<string, Response> BuildLevelResponseIndex(Compound compound)
	{
		var index = new Dictionary<string, Response>(NameComparer);

		Quant? quant = GetPrimaryQuant(compound);
		if (quant is null)
			return index;

		foreach (Response response in quant.ResponseList)
		{
			if (response.IsDeleted)
				continue;

			if (!string.IsNullOrWhiteSpace(response.RelativeFilePath))
			{
				index.TryAdd(response.RelativeFilePath.Trim(), response);
			}

			if (!string.IsNullOrWhiteSpace(response.DisplayDoseName))
			{
				index.TryAdd(response.DisplayDoseName.Trim(), response);
			}

			if (!string.IsNullOrWhiteSpace(response.Dose?.Name))
			{
				index.TryAdd(response.Dose.Name.Trim(), response);
			}
		}

		for (int i = 0; i < quant.DoseList.Count; i++)
		{
			Dose dose = quant.DoseList[i];
			foreach (Response response in quant.ResponseList)
			{
				if (response.IsDeleted || !ReferenceEquals(response.Dose, dose))
					continue;

				index.TryAdd(i.ToString(), response);
				break;
			}
		}

		return index;
	}

	/// <summary>
	/// Uses the effective responses of the bracket points when a bracket exists for the sample's
	/// path, and otherwise all live responses of the quant. Either way the result is sorted by
	/// concentration and then by display dose name.
	/// </summary>
	private static IReadOnlyList<Response> GetCalibrationLevelsUncached(Compound compound)
	{
		Quant? quant = GetPrimaryQuant(compound);
		if (quant is null)
			return Array.Empty<Response>();

		CalBracket? bracket = quant.FindBracket(compound.Sample.RelativeFilePath);
		if (bracket is not null)
		{
			return bracket.BracketPoints
				.Select(br => br.EffectiveResponse)
				.Where(r => r is not null && !r.IsDeleted)
				.Cast<Response>()
				.OrderBy(r => r.Concentration)
				.ThenBy(r => r.DisplayDoseName, NameComparer)
				.ToList();
		}

		return quant.ResponseList
			.Where(r => !r.IsDeleted)
			.OrderBy(r => r.Concentration)
			.ThenBy(r => r.DisplayDoseName, NameComparer)
			.ToList();
	}

	/// <summary>
	/// Returns an empty string when either part normalizes to nothing, and callers treat that as no
	/// key.
	/// </summary>
	private static string MakeCompoundKey(string relativePath, string compoundName)
	{
		string normalizedPath = PathHelper.NormalizeRelativePath(relativePath);
		string normalizedName = AnalyteMatching.NormalizeAnalyteName(compoundName);
		if (normalizedPath.Length == 0 || normalizedName.Length == 0)
			return string.Empty;

		return normalizedPath + KeySeparator + normalizedName;
	}

	/// <summary>
	/// Sample and Analyte are dereferenced without null checks, so a compound here must have both.
	/// </summary>
	private static bool IsValidCompound(Compound compound)
	{
		return !compound.IsDeleted
		       && !compound.Sample.IsDeleted
		       && !compound.Analyte.IsDeleted
		       && !string.IsNullOrWhiteSpace(compound.Sample.RelativeFilePath)
		       && !string.IsNullOrWhiteSpace(compound.Analyte.Name);
	}

	/// <summary>
	/// True when the live compound, with a live and named analyte, references this
	/// sample directly, by master index or by relative path.
	/// </summary>
	private static bool CompoundBelongsToSample(Compound compound, Sample sample, string samplePath)
	{
		if (compound.IsDeleted)
			return false;
		Analyte? analyte = compound.Analyte;
		if (analyte is null || analyte.IsDeleted || string.IsNullOrWhiteSpace(analyte.Name))
			return false;
		if (ReferenceEquals(compound.Sample, sample))
			return true;
		// A negative SampleIndex never matches, even when MasterIndex has the same value.
		if (compound.SampleIndex >= 0 && compound.SampleIndex == sample.MasterIndex)
			return true;
		// The last resort compares the compound's sample path with the path of the sample being
		// collected.
		return PathHelper.PathsEqual(compound.Sample?.RelativeFilePath, samplePath);
	}

	/// <summary>
	/// One row for each compound and calibration level with a usable level key, as built by
	/// BuildAllLevelRows.
	/// </summary>
	internal sealed class AllLevelRow
	{
		public required Compound Compound { get; init; }
		public required Response Response { get; init; }
		public required string LevelKey { get; init; }
	}
}
