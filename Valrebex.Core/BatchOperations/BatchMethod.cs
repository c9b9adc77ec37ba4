using System.Globalization;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Core.BatchOperations;

/// <summary>The method of a batch, and the masters that its analytes and samples name.</summary>
public static class BatchMethod
{
    public static MethodModel? GetMethod(IBatch? batch) =>
        batch is null ? null : batch.Method ?? (batch as Batch)?.GetMethod();

    /// <summary>The batch's method, created empty when it has none.</summary>
    public static MethodModel GetOrCreateMethod(Batch batch, ModelFactory factory) =>
        GetMethod(batch) ?? factory.CreateMethod(batch);

    /// <summary>Makes the method the batch's method, and its samples'.</summary>
    public static void SetBatchMethod(Batch batch, MethodModel method)
    {
        batch.Method = method;
        foreach (Models.Run.Sample sample in batch.Samples)
            sample.Method = method;
        batch.BatchInfo.Values.Method = method.PathAndName;
    }

    /// <summary>Applies the method's sample-extraction rules to the samples the batch holds.</summary>
    public static void ApplySampleExtraction(Batch batch, MethodModel method)
    {
        foreach (Models.Run.Sample sample in batch.Samples)
            SampleExtractionMatching.Apply(sample, method);
    }

    /// <summary>The default acquisition key of the method, created (empty name) when there is none.</summary>
    public static AcqKeyName EnsureDefaultAcqKeyName(MethodModel method)
    {
        List<AcqKeyName> live = method.AcqKeyList.Where(a => !a.IsDeleted).ToList();
        AcqKeyName? key = live.FirstOrDefault(a => a.Default) ?? live.FirstOrDefault(a => a.Name.Length == 0);
        if (key is null)
            key = new AcqKeyName(method.AcqKeyList) { Name = string.Empty };
        foreach (AcqKeyName other in live.Where(a => a != key))
            other.Default = false;
        key.Default = true;
        return key;
    }

    /// <summary>A key for every acquisition key the samples name, and one default key.</summary>
    public static void EnsureAcqKeyNameMasters(MethodModel method)
    {
        EnsureDefaultAcqKeyName(method);
        IEnumerable<string> used = (method.Data?.GetList<Models.Run.Sample>() ?? [])
            .Where(s => !s.IsDeleted).Select(s => s.AcqKey?.Trim() ?? string.Empty);
        foreach (string name in used.Where(n => n.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase))
            if (!method.AcqKeyList.Any(a => !a.IsDeleted && string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)))
                _ = new AcqKeyName(method.AcqKeyList) { Name = name };
    }

    /// <summary>Every analyte has an analyte name; analytes of one name share its master entry.</summary>
    public static void EnsureAnalyteNameMasters(MethodModel method)
    {
        foreach (Analyte analyte in method.AnalyteList.Where(a => !a.IsDeleted))
        {
            if (analyte.AnalyteName is { IsDeleted: false })
                continue;
            string name = analyte.AnalyteName?.Name ?? string.Empty;
            analyte.AnalyteName = FindOrCreate(method.AnalyteNameList, name, () => new AnalyteName(method.AnalyteNameList) { Name = name });
        }
    }

    /// <summary>A group for every group name the analyte names carry.</summary>
    public static void EnsureAnalyteGroupMasters(MethodModel method)
    {
        foreach (string name in method.AnalyteNameList.Where(n => !n.IsDeleted).SelectMany(n => n.Groups).Distinct(StringComparer.OrdinalIgnoreCase))
            EnsureNamed(method.AnalyteGroupList, name, () => new AnalyteGroup(method.AnalyteGroupList) { Name = name.Trim() });
    }

    /// <summary>A sum group for every sum group the analyte names carry.</summary>
    public static void EnsureAnalyteSumGroupMasters(MethodModel method)
    {
        foreach (string name in method.AnalyteNameList.Where(n => !n.IsDeleted).Select(n => n.SumGroup).Distinct(StringComparer.OrdinalIgnoreCase))
            EnsureNamed(method.AnalyteSumGroupList, name, () => new AnalyteSumGroup(method.AnalyteSumGroupList) { Name = name.Trim() });
    }

    /// <summary>A dose name for every dose name that the samples carry.</summary>
    public static void EnsureDoseNameMasters(MethodModel method)
    {
        IEnumerable<string> used = (method.Data?.GetList<Models.Run.Sample>() ?? [])
            .Where(s => !s.IsDeleted).Select(s => s.DoseName);
        foreach (string name in used.Distinct(StringComparer.OrdinalIgnoreCase))
            EnsureNamed(method.DoseList, name, () => new DoseName(method.DoseList) { Name = name.Trim() });
    }

    /// <summary>A sample group for every group name that the samples carry.</summary>
    public static void EnsureSampleGroupMasters(MethodModel method)
    {
        IEnumerable<string> used = (method.Data?.GetList<Models.Run.Sample>() ?? [])
            .Where(s => !s.IsDeleted).SelectMany(s => s.Groups.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
        foreach (string name in used.Distinct(StringComparer.OrdinalIgnoreCase))
            EnsureNamed(method.SampleGroupList, name, () => new SampleGroup(method.SampleGroupList) { Name = name });
    }

    public static AnalyteGroup EnsureAnalyteGroup(BatchData data, string name)
    {
        ItemList<AnalyteGroup> list = data.GetList<AnalyteGroup>();
        return FindOrCreate(list, name, () => new AnalyteGroup(list) { Name = name.Trim() });
    }

    public static SampleGroup EnsureSampleGroup(BatchData data, string name)
    {
        ItemList<SampleGroup> list = data.GetList<SampleGroup>();
        return FindOrCreate(list, name, () => new SampleGroup(list) { Name = name.Trim() });
    }

    /// <summary>The next whole-number acquisition key: one above the highest numeric key name.</summary>
    public static string ProposeNextNumericAcqKey(MethodModel method)
    {
        int highest = method.AcqKeyList.Where(a => !a.IsDeleted)
            .Select(a => int.TryParse(a.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0)
            .DefaultIfEmpty(0).Max();
        return (highest + 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The acquisition key new samples get: the default key's name.</summary>
    public static string? GetPreferredSampleAcqKeyName(MethodModel method)
    {
        List<AcqKeyName> live = method.AcqKeyList.Where(a => !a.IsDeleted).ToList();
        return (live.FirstOrDefault(a => a.Default) ?? live.FirstOrDefault())?.Name;
    }

    private static void EnsureNamed<T>(ItemList<T> list, string name, Func<T> create) where T : NamedItem
    {
        if (!string.IsNullOrWhiteSpace(name))
            FindOrCreate(list, name, create);
    }

    private static T FindOrCreate<T>(ItemList<T> list, string name, Func<T> create) where T : NamedItem =>
        list.FirstOrDefault(i => !i.IsDeleted && string.Equals(i.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)) ?? create();
}
