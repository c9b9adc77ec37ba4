using Valrebex.Core.Enums;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Core.Infrastructure;

/// <summary>Sample types: what a sample-type text names, and its colour in a method.</summary>
public static class SampleTypeMatching
{
    /// <summary>The colour of the method's first sample type analysed as that type.</summary>
    public static string? ResolveDisplayColor(MethodModel? method, BatchData? data, SampleType type) =>
        (data?.GetList<Models.Method.MethodSampleType>() ?? method?.SampleTypeList)?
        .FirstOrDefault(t => !t.IsDeleted && t.Analysis == type && !string.IsNullOrWhiteSpace(t.Color))?.Color;

    /// <summary>
    /// What a sample-type text stands for: calibration (Cal, Calibration, Std, Standard, and the
    /// data providers' StandardUnknown), QC (QC, Quality ..., and the data providers'
    /// StandardKnown), blank; anything else is a sample.
    /// </summary>
    public static SampleType Parse(string? text)
    {
        string t = text?.Trim() ?? string.Empty;
        if (t.Length == 0)
            return SampleType.Sample;
        if (Enum.TryParse(t, ignoreCase: true, out SampleType parsed) && !int.TryParse(t, out _))
            return parsed;
        if (string.Equals(t, nameof(Shared.Core.Enums.SampleType.StandardKnown), StringComparison.OrdinalIgnoreCase))
            return SampleType.QualityControl;
        if (t.StartsWith("Cal", StringComparison.OrdinalIgnoreCase) || t.StartsWith("Std", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("Standard", StringComparison.OrdinalIgnoreCase))
            return SampleType.Calibration;
        if (t.StartsWith("QC", StringComparison.OrdinalIgnoreCase) || t.StartsWith("Qual", StringComparison.OrdinalIgnoreCase))
            return SampleType.QualityControl;
        if (t.StartsWith("Blank", StringComparison.OrdinalIgnoreCase))
            return SampleType.Blank;
        return SampleType.Sample;
    }
}

public static class AnalyteTypeMatching
{
    /// <summary>The colour of the method's analyte type of that kind.</summary>
    public static string? ResolveDisplayColor(MethodModel? method, BatchData? data, AnalyteType type) =>
        (data?.GetList<Models.Method.MethodAnalyteType>() ?? method?.AnalyteTypeList)?
        .FirstOrDefault(t => !t.IsDeleted && t.AnalyteType == type && !string.IsNullOrWhiteSpace(t.Color))?.Color;
}

public static class ResultNavigationResolve
{
    /// <summary>The open batch's compound of the analyte in the sample at that path.</summary>
    public static Compound? TryResolveCompound(string? sampleRelativeFilePath, string? analyteName) =>
        ApplicationContext.Batch?.Samples
            .FirstOrDefault(s => !s.IsDeleted && string.Equals(s.RelativeFilePath, sampleRelativeFilePath, StringComparison.OrdinalIgnoreCase))
            ?.CompoundList.FirstOrDefault(c => !c.IsDeleted && string.Equals(c.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase));
}

/// <summary>An entry of a navigator filter list: a group name, or a type category (an analyte or sample type).</summary>
public sealed class GroupFilterListItem(string name, bool isChecked, bool isTypeCategory = false)
{
    public string Name { get; } = name;

    public bool IsChecked { get; set; } = isChecked;

    public bool IsTypeCategory { get; } = isTypeCategory;
}
