using System.Text.Json.Serialization;
using Valrebex.Core.Configuration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Exceptions;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Core.Models.Run;

/// <summary>Quants and channels that stand for one another.</summary>
public static class SiblingQuantResolver
{
    /// <summary>Two channels measure the same: one channel, or the same detector, masses and collision energy.</summary>
    public static bool ChannelsEquivalent(Channel? a, Channel? b)
    {
        if (a is null || b is null)
            return false;
        if (ReferenceEquals(a, b))
            return true;
        return a.Detector == b.Detector && Math.Abs(a.Mass1 - b.Mass1) < 1e-6 && Math.Abs(a.Mass2 - b.Mass2) < 1e-6
               && Nullable.Equals(a.CollisionEnergy, b.CollisionEnergy);
    }

    /// <summary>The analyte's primary quant: its T quant, else its first live quant.</summary>
    public static Quant? ResolvePrimaryQuant(Analyte? analyte) =>
        analyte?.QuantList.FirstOrDefault(q => !q.IsDeleted && q.QntKey == "T") ?? analyte?.QuantList.FirstOrDefault(q => !q.IsDeleted);

    public static bool SharesPrimaryQuantifierChannel(Analyte? analyte, Quant? quant) =>
        ChannelsEquivalent(ResolvePrimaryQuant(analyte)?.Channel, quant?.Channel);

    /// <summary>The signal is the result's quantifier signal, or one on an equivalent channel of the analyte.</summary>
    public static bool SharesQuantifierSignal(Analyte? analyte, Result? result, Signal? signal)
    {
        if (result is null || signal is null)
            return false;
        if (ReferenceEquals(result.Signal, signal))
            return true;
        return (analyte is null || ReferenceEquals(signal.Compound?.Analyte, analyte))
               && ChannelsEquivalent(result.Quant?.Channel ?? result.Signal?.Channel, signal.Channel);
    }
}

/// <summary>The calibration bracket a sample is quantitated with, for the current analyte.</summary>
public static class SampleBracketIndex
{
    /// <summary>The current sample and analyte of the views; set by their selection coordinator.</summary>
    public static Func<(string SampleRelativeFilePath, string CompoundName)?>? GetCurrentCompound { get; set; }

    /// <summary>The 0-based bracket of the sample for the current analyte's primary quant.</summary>
    public static bool TryGetZeroBasedIndex(Sample? sample, out int? index)
    {
        index = null;
        if (sample is null || GetCurrentCompound?.Invoke() is not { } current
            || !string.Equals(current.SampleRelativeFilePath, sample.RelativeFilePath, StringComparison.OrdinalIgnoreCase))
            return false;
        Compound? compound = sample.CompoundList.FirstOrDefault(c => !c.IsDeleted
            && string.Equals(c.Analyte?.Name, current.CompoundName, StringComparison.OrdinalIgnoreCase));
        CalBracket? bracket = SiblingQuantResolver.ResolvePrimaryQuant(compound?.Analyte)?.FindBracket(sample.RelativeFilePath);
        if (bracket is null)
            return false;
        index = bracket.Index;
        return true;
    }
}

/// <summary>Samples that share a sample key.</summary>
public static class SampleSmpKeyInclude
{
    public static bool TryGetKey(Sample? sample, out string? key)
    {
        key = sample is { IsDeleted: false } && !string.IsNullOrWhiteSpace(sample.EffectiveSmpKey) ? sample.EffectiveSmpKey.Trim() : null;
        return key is not null;
    }

    /// <summary>Adds to the set the samples of the list that share the sample's key, those to leave out excepted.</summary>
    public static void AddSameKeySamples(HashSet<Sample> target, Sample? sample, IEnumerable<Sample> samples, HashSet<Sample>? excluded = null)
    {
        if (!TryGetKey(sample, out string? key))
            return;
        foreach (Sample other in samples)
            if (TryGetKey(other, out string? otherKey) && string.Equals(otherKey, key, StringComparison.Ordinal)
                && excluded?.Contains(other) != true)
                target.Add(other);
    }
}

/// <summary>A total-signal trace of a sample in one acquisition mode.</summary>
public sealed record SampleTicTrace(string Name, ChromatogramAcquisitionMode Mode, SignalPoints Points);

/// <summary>The total-signal traces of samples, read through their data provider and kept while the program runs.</summary>
public static class SampleTicTraces
{
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Sample, Dictionary<ChromatogramAcquisitionMode, SignalPoints>> Cache = new();

    /// <summary>The traces of the modes asked for that hold points.</summary>
    public static List<SampleTicTrace> Resolve(Sample? sample, bool scan, bool sim, bool msms)
    {
        var traces = new List<SampleTicTrace>();
        if (sample is null)
            return traces;
        if (scan && Read(sample, ChromatogramAcquisitionMode.Scan) is { PointCount: > 0 } scanPoints)
            traces.Add(new SampleTicTrace("TIC Scan", ChromatogramAcquisitionMode.Scan, scanPoints));
        if (sim && Read(sample, ChromatogramAcquisitionMode.Sim) is { PointCount: > 0 } simPoints)
            traces.Add(new SampleTicTrace("TIC SIM", ChromatogramAcquisitionMode.Sim, simPoints));
        if (msms && Read(sample, ChromatogramAcquisitionMode.Mrm) is { PointCount: > 0 } mrmPoints)
            traces.Add(new SampleTicTrace("TIC MS/MS", ChromatogramAcquisitionMode.Mrm, mrmPoints));
        if (traces.Count == 0 && Read(sample, ChromatogramAcquisitionMode.Auto) is { PointCount: > 0 } any)
            traces.Add(new SampleTicTrace("TIC", ChromatogramAcquisitionMode.Auto, any));
        return traces;
    }

    /// <summary>The first trace the data file has, whatever its mode.</summary>
    public static SignalPoints? FirstAvailable(Sample? sample) =>
        sample is null ? null : Read(sample, ChromatogramAcquisitionMode.Auto) is { PointCount: > 0 } points ? points : null;

    /// <summary>The time range of the whole run.</summary>
    public static bool TryGetFullRunXRange(Sample? sample, out double lo, out double hi)
    {
        lo = hi = double.NaN;
        if (FirstAvailable(sample) is not { } points)
            return false;
        lo = points.Xs[0];
        hi = points.Xs[points.PointCount - 1];
        return hi > lo;
    }

    private static SignalPoints? Read(Sample sample, ChromatogramAcquisitionMode mode)
    {
        Dictionary<ChromatogramAcquisitionMode, SignalPoints> byMode = Cache.GetOrCreateValue(sample);
        lock (byMode)
        {
            if (byMode.TryGetValue(mode, out SignalPoints? cached))
                return cached;
            if (ServiceProvider.TryCurrent?.DataProviderRegistry.Get(sample.DataProvider) is not ISignalReader reader)
                return null;
            string path = sample.GetFilePath(sample.Data?.Batch?.BatchInfo.DataPath);
            SignalPoints points;
            try
            {
                points = reader.GetTotalSignal(path, mode);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or MissingIndexedDataException)
            {
                Logging.Warning($"Total signal of {sample.RelativeFilePath} could not be read: {ex.Message}");
                return null;
            }

            byMode[mode] = points;
            return points;
        }
    }
}

/// <summary>
/// The Key Review choices per sample key and sum group: whether the group counts in the key's
/// group sum, and whether it is rejected. Groups without a row are selected and not rejected.
/// </summary>
public sealed class SmpKeySumGroup : Item
{
    [JsonConstructor]
    private SmpKeySumGroup()
    {
    }

    public SmpKeySumGroup(ItemList<SmpKeySumGroup> list) : base(list)
    {
    }

    public string SmpKey { get; set; } = string.Empty;

    public string SumGroup { get; set; } = string.Empty;

    public bool Selected { get; set; } = true;

    public bool Reject { get; set; }

    public static bool IsSelected(BatchData? data, string? smpKey, string? sumGroup) => Find(data, smpKey, sumGroup)?.Selected ?? true;

    public static bool IsRejected(BatchData? data, string? smpKey, string? sumGroup) => Find(data, smpKey, sumGroup)?.Reject ?? false;

    /// <summary>Sets the rejection; returns whether it changed.</summary>
    public static bool SetRejected(BatchData? data, string? smpKey, string? sumGroup, bool rejected)
    {
        if (data is null || string.IsNullOrWhiteSpace(smpKey) || string.IsNullOrWhiteSpace(sumGroup))
            return false;
        SmpKeySumGroup? row = Find(data, smpKey, sumGroup);
        if ((row?.Reject ?? false) == rejected)
            return false;
        row ??= new SmpKeySumGroup(data.GetList<SmpKeySumGroup>()) { SmpKey = smpKey.Trim(), SumGroup = sumGroup.Trim() };
        row.Reject = rejected;
        return true;
    }

    private static SmpKeySumGroup? Find(BatchData? data, string? smpKey, string? sumGroup) =>
        data?.GetList<SmpKeySumGroup>().FirstOrDefault(r => !r.IsDeleted
            && string.Equals(r.SmpKey, smpKey?.Trim(), StringComparison.OrdinalIgnoreCase)
            && string.Equals(r.SumGroup, sumGroup?.Trim(), StringComparison.OrdinalIgnoreCase));
}

/// <summary>The analytes' average retention times over the selected samples.</summary>
public static class CompoundAverageRetentionTimeCalculator
{
    /// <summary>The samples the views have selected; set by their selection coordinator. Unset, all samples count.</summary>
    public static Func<IEnumerable<Sample>>? SelectedSamples { get; set; }

    public static void UpdateFromCoordinatorSelection()
    {
        if (ApplicationContext.Batch is not { } batch || batch.GetMethod() is not { } method)
            return;
        List<Sample> samples = (SelectedSamples?.Invoke() ?? batch.Samples).Where(s => !s.IsDeleted).ToList();
        foreach (Analyte analyte in method.AnalyteList.Where(a => !a.IsDeleted))
        {
            double[] times = samples.SelectMany(s => s.CompoundList)
                .Where(c => !c.IsDeleted && ReferenceEquals(c.Analyte, analyte))
                .Select(c => c.SelectedCandidate?.Time ?? double.NaN).Where(double.IsFinite).ToArray();
            analyte.AvgRt = times.Length > 0 ? times.Average() : double.NaN;
        }
    }
}
