using System.Windows.Threading;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>One analyte's method retention time and the average measured over the samples.</summary>
internal sealed class MethodRetentionTimePreviewRow
{
	public required Analyte Analyte { get; init; }
	public string Name => Analyte.Name;
	public double CurrentRt { get; init; }
	public double NewRt { get; init; }
	public int SampleCount { get; init; }
	public bool WillUpdate => SampleCount > 0 && double.IsFinite(NewRt)
		&& (!double.IsFinite(CurrentRt) || Math.Abs(NewRt - CurrentRt) > 1e-9);
}

/// <summary>One qualifier's expected percent and the average measured over the samples.</summary>
internal sealed class QualifierPercentPreviewRow
{
	public required Analyte Analyte { get; init; }
	public required Quant Quant { get; init; }
	public required Qualifier Qualifier { get; init; }
	public string Name => Analyte.Name;
	public string QntKey => Quant.QntKey ?? string.Empty;
	public double CurrentPercent { get; init; }
	public double NewPercent { get; init; }
	public int SampleCount { get; init; }
	public bool WillUpdate => SampleCount > 0 && double.IsFinite(NewPercent)
		&& (!double.IsFinite(CurrentPercent) || Math.Abs(NewPercent - CurrentPercent) > 1e-9);
}

/// <summary>What an update of method reference values will change, for the preview and the apply step.</summary>
internal sealed class MethodReferenceUpdatePreviewRequest
{
	public string Title { get; init; } = string.Empty;
	public string Prompt { get; init; } = string.Empty;
	public MethodReferenceUpdatePreviewKind Kind { get; init; }
	public IReadOnlyList<object> Rows { get; init; } = Array.Empty<object>();
	public int UpdatableCount { get; init; }
	public HashSet<Analyte> Analytes { get; init; } = [];
	public HashSet<Sample> Samples { get; init; } = [];
	/// <summary>Quants to update, by key; null updates every quant.</summary>
	public HashSet<string>? QntKeys { get; init; }
}

/// <summary>
/// State of the method reference update dialog: the samples chosen when it opened, the active dock
/// window, and the preview rows over all method analytes.
/// </summary>
internal sealed class MethodReferenceUpdateDialogContext
{
	public MethodReferenceUpdatePreviewKind Kind { get; init; }
	public object? ActiveDockContent { get; init; }
	public HashSet<Sample> Samples { get; init; } = [];
	public string Title { get; init; } = string.Empty;
	public string Prompt { get; init; } = string.Empty;
	public IReadOnlyList<object> PreviewRows { get; private set; } = Array.Empty<object>();
	/// <summary>The analytes the preview lists; null before the first refresh.</summary>
	public HashSet<Analyte>? PreviewAnalytes { get; private set; }
	/// <summary>The quant keys selected in the active window (Key Review); null for all quants.</summary>
	public HashSet<string>? PreviewQntKeys { get; private set; }
	public int AllUpdatableCount { get; private set; }
	/// <summary>Rows that will update among the analytes selected in the active window.</summary>
	public int SelectedUpdatableCount { get; private set; }

	public void RefreshPreviewRows()
	{
		PreviewQntKeys = ActiveDockAnalyteSelection.ResolveQntKeys(ActiveDockContent!);
		HashSet<Analyte> all = ActiveDockAnalyteSelection.GetAllMethodAnalytes();
		HashSet<Analyte> selected = ActiveDockAnalyteSelection.GetSelectedAnalytes(ActiveDockContent!);
		List<(Analyte Analyte, bool WillUpdate, object Row)> rows = Kind == MethodReferenceUpdatePreviewKind.RetentionTime
			? MethodReferenceUpdateService.BuildRetentionTimePreview(all, Samples).Select(r => (r.Analyte, r.WillUpdate, (object)r)).ToList()
			: MethodReferenceUpdateService.BuildQualifierPercentPreview(all, Samples, PreviewQntKeys).Select(r => (r.Analyte, r.WillUpdate, (object)r)).ToList();
		PreviewRows = rows.Select(r => r.Row).ToList();
		PreviewAnalytes = rows.Select(r => r.Analyte).ToHashSet();
		AllUpdatableCount = rows.Count(r => r.WillUpdate);
		SelectedUpdatableCount = rows.Count(r => r.WillUpdate && selected.Contains(r.Analyte));
	}
}

/// <summary>
/// Method retention times and qualifier percents taken from the measured samples: each new value is
/// the average over the samples of the selected peak's time, or of the measured qualifier percent.
/// </summary>
internal static class MethodReferenceUpdateService
{
	public static IReadOnlyList<MethodRetentionTimePreviewRow> BuildRetentionTimePreview(IEnumerable<Analyte> analytes, IEnumerable<Sample> samples)
	{
		List<Sample> sampleList = samples.ToList();
		return analytes.Where(a => !a.IsDeleted).OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).Select(analyte =>
		{
			double[] times = CompoundsOf(analyte, sampleList)
				.Select(c => c.SelectedCandidate?.Time ?? double.NaN)
				.Where(double.IsFinite).ToArray();
			return new MethodRetentionTimePreviewRow
			{
				Analyte = analyte,
				CurrentRt = analyte.Time,
				NewRt = times.Length > 0 ? times.Average() : double.NaN,
				SampleCount = times.Length,
			};
		}).ToList();
	}

	public static IReadOnlyList<QualifierPercentPreviewRow> BuildQualifierPercentPreview(IEnumerable<Analyte> analytes, IEnumerable<Sample> samples, IReadOnlyCollection<string>? qntKeys)
	{
		List<Sample> sampleList = samples.ToList();
		var rows = new List<QualifierPercentPreviewRow>();
		foreach (Analyte analyte in analytes.Where(a => !a.IsDeleted).OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase))
		{
			List<Compound> compounds = CompoundsOf(analyte, sampleList).ToList();
			foreach (Quant quant in analyte.QuantList.Where(q => !q.IsDeleted
				&& (qntKeys is null || qntKeys.Contains(q.QntKey ?? string.Empty, StringComparer.OrdinalIgnoreCase))))
			{
				foreach (Qualifier qualifier in quant.QualifierList.Where(q => !q.IsDeleted))
				{
					double[] percents = compounds
						.Select(c => c.SelectedCandidate?.ResultList.FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Quant, quant)))
						.SelectMany(r => r?.QualifiedList ?? [])
						.Where(q => !q.IsDeleted && ReferenceEquals(q.Qualifier, qualifier))
						.Select(q => q.Percent ?? double.NaN)
						.Where(double.IsFinite).ToArray();
					rows.Add(new QualifierPercentPreviewRow
					{
						Analyte = analyte,
						Quant = quant,
						Qualifier = qualifier,
						CurrentPercent = qualifier.Percent,
						NewPercent = percents.Length > 0 ? percents.Average() : double.NaN,
						SampleCount = percents.Length,
					});
				}
			}
		}
		return rows;
	}

	/// <summary>Writes the new retention times; <paramref name="afterChange"/> gets each changed analyte. Returns the count.</summary>
	public static int UpdateMethodRetentionTimes(Batch batch, IEnumerable<Analyte> analytes, IEnumerable<Sample> samples, Action<Analyte> afterChange)
	{
		int updated = 0;
		foreach (MethodRetentionTimePreviewRow row in BuildRetentionTimePreview(analytes, samples).Where(r => r.WillUpdate))
		{
			row.Analyte.Time = row.NewRt;
			afterChange(row.Analyte);
			updated++;
		}
		return updated;
	}

	/// <summary>Writes the new expected qualifier percents and checks the qualifiers of the batch again. Returns the count.</summary>
	public static int UpdateQualifierPercents(IEnumerable<Analyte> analytes, IEnumerable<Sample> samples, IReadOnlyCollection<string>? qntKeys)
	{
		var changed = new HashSet<Analyte>();
		int updated = 0;
		foreach (QualifierPercentPreviewRow row in BuildQualifierPercentPreview(analytes, samples, qntKeys).Where(r => r.WillUpdate))
		{
			row.Qualifier.Percent = row.NewPercent;
			changed.Add(row.Analyte);
			updated++;
		}

		if (changed.Count > 0 && ServiceProvider.TryCurrent is { } services && ApplicationContext.Batch is { } batch)
		{
			foreach (Compound compound in CompoundsOf(changed, batch.Samples))
			{
				foreach (Candidate candidate in compound.CandidateList.Where(c => !c.IsDeleted))
					services.IntegrateService.UpdateQualifieds(candidate);
				services.CalculationService.CalibrateAndQuantitate(compound, false);
			}
		}
		return updated;
	}

	internal static IEnumerable<Compound> CompoundsOf(Analyte analyte, IEnumerable<Sample> samples)
		=> CompoundsOf([analyte], samples);

	private static IEnumerable<Compound> CompoundsOf(IReadOnlyCollection<Analyte> analytes, IEnumerable<Sample> samples)
		=> samples.Where(s => !s.IsDeleted)
			.SelectMany(s => s.CompoundList)
			.Where(c => !c.IsDeleted && c.Analyte is not null && analytes.Contains(c.Analyte));
}

/// <summary>
/// Collects the analytes whose method retention time changed and, once the current work is done,
/// moves their compounds' expected times, selects their peaks again and recalculates them.
/// </summary>
internal static class MethodRetentionTimeUpdateBatcher
{
	private static readonly HashSet<Analyte> Pending = [];
	private static bool _scheduled;

	public static void QueueAfterMethodRetentionTimeChange(Analyte analyte)
	{
		Pending.Add(analyte);
		if (_scheduled)
			return;
		_scheduled = true;
		if (Application.Current?.Dispatcher is { } dispatcher)
			dispatcher.BeginInvoke(Flush, DispatcherPriority.Background);
		else
			Flush();
	}

	private static void Flush()
	{
		_scheduled = false;
		List<Analyte> analytes = Pending.ToList();
		Pending.Clear();
		if (analytes.Count == 0 || ServiceProvider.TryCurrent is not { } services || ApplicationContext.Batch is not { } batch)
			return;

		foreach (Sample sample in batch.Samples.Where(s => !s.IsDeleted))
		{
			// The sample's shift from its time-reference analytes, as identification applies it.
			double[] shifts = sample.CompoundList
				.Where(c => !c.IsDeleted && c.Analyte is { IsTimeReference: true } && c.SelectedCandidate?.Time is not null)
				.Select(c => c.SelectedCandidate!.Time!.Value - c.Analyte!.Time)
				.Where(double.IsFinite).ToArray();
			double shift = shifts.Length > 0 ? shifts.Average() : 0;
			foreach (Compound compound in sample.CompoundList.Where(c => !c.IsDeleted && c.Analyte is not null && analytes.Contains(c.Analyte)))
			{
				compound.Time = compound.Analyte!.Time + (compound.Analyte.IsTimeReference ? 0 : shift);
				Valrebex.Core.Services.PeakSelectionService.SelectAutomatically(compound);
				services.CalculationService.CalibrateAndQuantitate(compound, false);
			}
		}
		batch.Data.SetDataChanged(typeof(MethodRetentionTimeUpdateBatcher));
	}
}
