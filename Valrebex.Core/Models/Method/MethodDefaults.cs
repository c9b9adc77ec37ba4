/*
 * Fills a method's item lists with built-in defaults and provides the lookups that read those
 * settings back. Each EnsureDefaults method writes into the batch data's list when data is given
 * and the method's own list otherwise. It adds only what no live item already covers, so items
 * with IsDeleted set count as absent. Extraction rules and tolerance bands are kept in order or
 * replaced as a whole. The remaining helpers format quant labels, pick tolerance bands and
 * internal standards, and match doses by reference or by name.
 */
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Core.Models.Method;

/// <summary>The built-in sample types every method has.</summary>
public static class MethodSampleTypeDefaults
{
    /// <summary>
    /// Sample types are matched by name, ignoring case, so renaming the live "Sample" type makes
    /// EnsureDefaults create a new fixed "Sample" beside it.
    /// </summary>
    private static readonly (string Name, SampleType Analysis)[] Fixed =
        [("Sample", SampleType.Sample), ("Blank", SampleType.Blank), ("Calibration", SampleType.Calibration), ("QC", SampleType.QualityControl)];

    public static void EnsureDefaults(MethodModel method, BatchData? data)
    {
        ItemList<MethodSampleType> list = data?.GetList<MethodSampleType>() ?? method.SampleTypeList;
        // For each fixed entry, a new item marked IsFixed is constructed on the list with the
        // analysis type's default color, but only when no live type has that name.
        foreach ((string name, SampleType analysis) in Fixed)
            if (!list.Any(t => !t.IsDeleted && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                _ = new MethodSampleType(list) { Name = name, Analysis = analysis, IsFixed = true, Color = SampleTypeColors.DefaultFor(analysis) };
    }
}

/// <summary>The built-in analyte types every method has.</summary>
public static class MethodAnalyteTypeDefaults
{
    /// <summary>
    /// Unlike sample types, these are matched by AnalyteType and not by name, so a renamed fixed
    /// analyte type still counts and is not recreated.
    /// </summary>
    private static readonly (string Name, AnalyteType Type)[] Fixed =
        [("Target", AnalyteType.Target), ("ISTD", AnalyteType.InternalStandard), ("Surrogate", AnalyteType.Surrogate), ("CI", AnalyteType.CI)];

    public static void EnsureDefaults(MethodModel method, BatchData? data)
    {
        ItemList<MethodAnalyteType> list = data?.GetList<MethodAnalyteType>() ?? method.AnalyteTypeList;
        foreach ((string name, AnalyteType type) in Fixed)
            if (!list.Any(t => !t.IsDeleted && t.AnalyteType == type))
                _ = new MethodAnalyteType(list) { Name = name, AnalyteType = type, IsFixed = true, Color = AnalyteTypeColors.DefaultFor(type) };
    }
}

/// <summary>The sample fields that are imported, and the order they are listed in.</summary>
public static class MethodSampleImportDefaults
{
    /// <summary>
    /// This order sets both the order in which missing rows are created and the sort key that
    /// RowSortKey returns.
    /// </summary>
    private static readonly string[] Fields = ["SampleName", "SampleType", "DoseName", "Dilution", "Comment"];

    public static void EnsureDefaults(MethodModel method, BatchData? data)
    {
        ItemList<MethodSampleImport> list = data?.GetList<MethodSampleImport>() ?? method.SampleImportList;
        // Each missing field gets a row whose ImportSource is DataFile; a deleted row with the
        // same field name does not count as present.
        foreach (string field in Fields)
            if (!list.Any(r => !r.IsDeleted && string.Equals(r.Field, field, StringComparison.OrdinalIgnoreCase)))
                _ = new MethodSampleImport(list) { Field = field, ImportSource = SampleImportSource.DataFile };
    }

    public static int RowSortKey(string? field)
    {
        // The match ignores case, so "dilution" returns 3; a null or unknown field gives -1 here.
        int index = Array.FindIndex(Fields, f => string.Equals(f, field, StringComparison.OrdinalIgnoreCase));
        // Unknown fields sort after every known one, because int.MaxValue is larger than any
        // index.
        return index < 0 ? int.MaxValue : index;
    }
}

/// <summary>The sample-extraction rules of a method: the default copy-through rules, and their order.</summary>
public static class MethodSampleExtractionDefaults
{
    /// <summary>
    /// Three rules that copy a sample value unchanged into the matching target: sample type, dose
    /// and AcqKey.
    /// </summary>
    private static readonly (SampleExtractionTarget Target, SampleExtractionSource Source)[] CopyThrough =
        [(SampleExtractionTarget.SampleType, SampleExtractionSource.SampleType), (SampleExtractionTarget.Dose, SampleExtractionSource.DoseName), (SampleExtractionTarget.AcqKey, SampleExtractionSource.AcqKey)];

    /// <summary>A method without rules gets the copy-through rules.</summary>
    public static void EnsureDefaults(MethodModel method, BatchData? data)
    {
        // A list that holds only deleted rules counts as empty and gets the defaults.
        if (!List(method, data).Any(r => !r.IsDeleted))
            AppendDefaults(method, data);
    }

    /// <summary>Turns the existing rules off and appends the copy-through rules after them.</summary>
    public static void AppendDefaults(MethodModel method, BatchData? data)
    {
        ItemList<MethodSampleExtraction> list = List(method, data);
        // Starts from the highest live SortOrder, or from -1 when there are none, so the first new
        // rule gets 0. With live orders 0, 1 and 4, the new rules get 5, 6 and 7.
        int order = list.Where(r => !r.IsDeleted).Select(r => r.SortOrder).DefaultIfEmpty(-1).Max();
        // Existing rules are switched off but kept. This runs before the new rules are added, so
        // the new rules stay on.
        foreach (MethodSampleExtraction rule in list.Where(r => !r.IsDeleted))
            rule.Use = false;
        foreach ((SampleExtractionTarget target, SampleExtractionSource source) in CopyThrough)
            _ = new MethodSampleExtraction(list) { Use = true, Target = target, Source = source, SortOrder = ++order };
    }

    /// <summary>A copy of the rule (a copy-through sample-type rule when none is given) right after it.</summary>
    public static MethodSampleExtraction DuplicateAfter(MethodModel method, BatchData? data, MethodSampleExtraction? current)
    {
        ItemList<MethodSampleExtraction> list = List(method, data);
        // The copy goes right after current. With no current, it goes after the last live rule, or
        // gets order 0 in an empty list.
        int order = current?.SortOrder ?? list.Where(r => !r.IsDeleted).Select(r => r.SortOrder).DefaultIfEmpty(-1).Max();
        // Opens the slot at order + 1. With current at 2, live rules at 3 and 4 move to 4 and 5,
        // and the copy takes 3.
        foreach (MethodSampleExtraction later in list.Where(r => !r.IsDeleted && r.SortOrder > order))
            later.SortOrder++;
        // With no current, the new rule is on, copies SampleType to SampleType, and has an empty
        // RegEx and Value.
        return new MethodSampleExtraction(list)
        {
            Use = current?.Use ?? true,
            Target = current?.Target ?? SampleExtractionTarget.SampleType,
            Source = current?.Source ?? SampleExtractionSource.SampleType,
            RegEx = current?.RegEx ?? string.Empty,
            Value = current?.Value ?? string.Empty,
            SortOrder = order + 1
        };
    }

    /// <summary>
    /// Reads only the method's own list, never batch data. MasterIndex breaks ties between equal
    /// SortOrders, and the result is materialized before it is returned.
    /// </summary>
    public static IEnumerable<MethodSampleExtraction> OrderedRules(MethodModel method) =>
        method.SampleExtractionList.Where(r => !r.IsDeleted).OrderBy(r => r.SortOrder).ThenBy(r => r.MasterIndex).ToList();

    private static ItemList<MethodSampleExtraction> List(MethodModel method, BatchData? data) =>
        data?.GetList<MethodSampleExtraction>() ?? method.SampleExtractionList;
}

/// <summary>A set of qualifier tolerance bands that replaces a method's table.</summary>
public sealed class MethodQualifierTolerancePreset(string name, params (double GreaterThan, double Tolerance)[] bands)
{
    public string Name { get; } = name;

    /// <summary>
    /// Each band pairs an exclusive lower bound on the expected percent with a tolerance. The bands
    /// are stored in the order given.
    /// </summary>
    public IReadOnlyList<(double GreaterThan, double Tolerance)> Bands { get; } = bands;
}

/// <summary>The published ion-ratio tolerance tables.</summary>
public static class MethodQualifierTolerancePresets
{
    /// <summary>
    /// The first preset is the one EnsureDefaults applies; each preset lists its bands with the
    /// highest lower bound first.
    /// </summary>
    public static List<MethodQualifierTolerancePreset> All { get; } =
    [
        new("LC-MS (EU 2002/657)", (50, 20), (20, 25), (10, 30), (0, 50)),
        new("GC-MS EI (EU 2002/657)", (50, 10), (20, 15), (10, 20), (0, 50)),
        new("SANTE", (0, 30))
    ];
}

public static class MethodQualifierToleranceDefaults
{
    /// <summary>A method without tolerance bands gets the first preset.</summary>
    public static void EnsureDefaults(MethodModel method, BatchData? data)
    {
        // A table that holds only deleted bands is treated as empty and gets the first preset.
        if (!(data?.GetList<MethodQualifierTolerance>() ?? method.QualifierToleranceList).Any(t => !t.IsDeleted))
            ApplyPreset(method, data, MethodQualifierTolerancePresets.All[0]);
    }

    /// <summary>Replaces the method's bands with the preset's.</summary>
    public static void ApplyPreset(MethodModel method, BatchData? data, MethodQualifierTolerancePreset preset)
    {
        ItemList<MethodQualifierTolerance> list = data?.GetList<MethodQualifierTolerance>() ?? method.QualifierToleranceList;
        // Delete is called on every live band, so afterwards only the preset's bands are live.
        foreach (MethodQualifierTolerance band in list.Where(t => !t.IsDeleted))
            band.Delete();
        // New bands get Method set explicitly, and keep the preset's order.
        foreach ((double greaterThan, double tolerance) in preset.Bands)
            _ = new MethodQualifierTolerance(list) { Method = method, GreaterThan = greaterThan, Tolerance = tolerance };
    }
}

/// <summary>
/// Bands are checked from the highest lower bound down. Under the LC-MS preset, 30 % expected fails
/// 50 and passes 20, giving tolerance 25. An expected 0 % passes no band, because 0 &gt; 0 is
/// false, so Find returns null and the qualifier uses its own Tolerance.
/// </summary>
public static class MethodQualifierToleranceLookup
{
    /// <summary>The live bands, the narrowest (highest lower bound) first.</summary>
    public static List<MethodQualifierTolerance> EnumerateBySpecificity(MethodModel? method) =>
        method is null ? [] : method.QualifierToleranceList.Where(t => !t.IsDeleted).OrderByDescending(t => t.GreaterThan).ToList();

    /// <summary>The band an expected percent falls in.</summary>
    public static MethodQualifierTolerance? Find(MethodModel? method, double expectedPercent) =>
        EnumerateBySpecificity(method).FirstOrDefault(t => expectedPercent > t.GreaterThan);
}

/// <summary>Keeps a method's general parameters valid.</summary>
public static class MethodParameterValues
{
    public static void Ensure(MethodModel method, BatchData? data)
    {
        // NaN, infinity and negative percents are all reset to 30.
        if (!double.IsFinite(method.AreaThresholdPercent) || method.AreaThresholdPercent < 0)
            method.AreaThresholdPercent = 30;
        // A blank dose name falls back to the lookup's LowestDoseName.
        if (string.IsNullOrWhiteSpace(method.AreaThresholdDoseName))
            method.AreaThresholdDoseName = MethodAreaThresholdLookup.LowestDoseName;
        // Only NaN is reset to 90. The clamp that follows catches the remaining cases, so 150
        // becomes 100 and negative infinity becomes 0.
        if (double.IsNaN(method.QValueConfirmationThreshold))
            method.QValueConfirmationThreshold = 90;
        method.QValueConfirmationThreshold = Math.Clamp(method.QValueConfirmationThreshold, 0, 100);
    }
}

/// <summary>Labels of quants as internal standards are listed and chosen.</summary>
public static class QuantLabels
{
    /// <summary>"Analyte" for the T quant, "Analyte QntKey" for others.</summary>
    public static string FormatQuantLabel(Quant quant)
    {
        // Without an analyte the name is empty, so a Q1 quant is labelled " Q1" with a leading
        // space.
        string name = quant.Analyte?.Name ?? string.Empty;
        // Analyte "A" with key "T" or a blank key gives "A", and with key "Q2" gives "A Q2". The
        // Istd setter matches labels built by this method, ignoring case.
        return string.IsNullOrWhiteSpace(quant.QntKey) || quant.QntKey == "T" ? name : $"{name} {quant.QntKey}";
    }

    /// <summary>The quant with its internal standard: "Analyte (ISTD)".</summary>
    public static string FormatIstdLabel(Quant quant) =>
        quant.IstdQuant is { } istd ? $"{FormatQuantLabel(quant)} ({FormatQuantLabel(istd)})" : FormatQuantLabel(quant);

    /// <summary>The labels of the method's internal-standard quants, the quant itself left out.</summary>
    public static IReadOnlyList<object> ListExistingIstdLabels(MethodModel? method, Quant? quant = null) =>
        method is null
            ? []
            : method.AnalyteList.Where(a => !a.IsDeleted && a.IsInternalStandard)
                .SelectMany(a => a.QuantList.Where(q => !q.IsDeleted && !ReferenceEquals(q, quant)))
                .Select(q => (object)FormatQuantLabel(q)).Distinct().ToList();
}

/// <summary>
/// A quant's own IstdQuant always wins. Only when it has none is the internal standard of the
/// analyte's primary quant, found by SiblingQuantResolver, used.
/// </summary>
public static class IstdQuantResolver
{
    /// <summary>The quant's internal standard, else that of its analyte's main quant.</summary>
    public static Quant? ResolveEffectiveIstdQuant(Quant? quant) =>
        quant?.IstdQuant ?? SiblingQuantResolver.ResolvePrimaryQuant(quant?.Analyte)?.IstdQuant;
}

/// <summary>Which analyte doses a quant is calibrated at.</summary>
public static class QuantDoseAssignment
{
    /// <summary>
    /// Returns the first live dose of the analyte that SameDoseName accepts; a null analyte or dose
    /// name gives null.
    /// </summary>
    public static Dose? FindAnalyteDose(Analyte? analyte, DoseName? doseName) =>
        analyte is null || doseName is null
            ? null
            : analyte.DoseList.FirstOrDefault(d => !d.IsDeleted && SameDoseName(d, doseName));

    /// <summary>
    /// True only when both are non-null and the dose is in the quant's DoseList.
    /// </summary>
    public static bool IsAssigned(Quant? quant, Dose? dose) => quant is not null && dose is not null && quant.DoseList.Contains(dose);

    /// <summary>
    /// Matches by the same DoseName reference, or else by equal names ignoring case, so a dose tied
    /// to another DoseName object with the same name still matches.
    /// </summary>
    public static bool SameDoseName(Dose? dose, DoseName? doseName) =>
        dose is not null && doseName is not null
        && (ReferenceEquals(dose.DoseName, doseName) || string.Equals(dose.Name, doseName.Name, StringComparison.OrdinalIgnoreCase));
}
