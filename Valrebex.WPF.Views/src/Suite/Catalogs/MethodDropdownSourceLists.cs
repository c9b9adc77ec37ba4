/*
 * Builds dropdown choice lists for method grid columns from the current batch's method and
 * attaches them to catalog columns by source object and property name. Each names method drops
 * deleted and blank entries, removes duplicates by trimmed name ignoring case (keeping the first),
 * sorts them, and wraps each name in a ColoredSuggestion; sum groups are the exception and stay
 * plain strings. ApplyToCatalog mostly attaches LiveNames wrappers that rerun these methods on
 * every access, so dropdowns follow the method as it changes. The acq-key list is computed once,
 * when the catalog is wired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Dropdown (not autocomplete) source lists for method suite columns, built from the
/// current method (<c>ApplicationContext.Batch</c>).
/// </summary>
internal static class MethodDropdownSourceLists
{
    /// <summary>
    /// Wires static <see cref="FastColumnDefinition.SourceList"/> entries on catalog
    /// columns.
    /// </summary>
    public static void ApplyToCatalog(IEnumerable<FastColumnDefinition> catalog)
    {
        // A null catalog is ignored. Otherwise each column takes the first rule that fits, and
        // continue skips the rest, so rule order decides overlaps.
        if (catalog is null) return;

        // Sample acq-key dropdowns offer the method's acq key names, preferred name first.
        var acqKeyVals = AcqKeyNames();

        foreach (var column in catalog)
        {
            var source = column.Key.SourceObjectName;
            var prop = column.Key.PropertyName;

            // The sample-type rule comes first, so a SampleType property on any source gets sample
            // types; a Type property counts only on Sample or SampleFile.
            if (IsSampleTypeColumn(source, prop))
            {
                column.SourceList = LiveSampleTypeNames;
                continue;
            }

            // Dose columns match by property name alone, on any source object.
            if (string.Equals(prop, "DoseName", StringComparison.Ordinal) ||
                string.Equals(prop, "DefaultDose", StringComparison.Ordinal))
            {
                column.SourceList = LiveDoseNames;
                continue;
            }

            if (string.Equals(prop, "AcqKey", StringComparison.Ordinal)
                && IsSampleSource(source))
            {
                // Unlike the other rules, this is a snapshot taken once per ApplyToCatalog call,
                // and an empty list is stored as null rather than as an empty list.
                column.SourceList = acqKeyVals.Count > 0 ? acqKeyVals : null;
                continue;
            }

            if (string.Equals(prop, "SumGroup", StringComparison.Ordinal)
                && string.Equals(source, "AnalyteName", StringComparison.Ordinal))
            {
                column.SourceList = LiveAnalyteSumGroupNames;
                continue;
            }

            if (string.Equals(prop, "Groups", StringComparison.Ordinal)
                && string.Equals(source, "AnalyteName", StringComparison.Ordinal))
            {
                column.SourceList = LiveAnalyteGroupNames;
                // Groups columns also get the CSV check-list wiring after their source list is
                // set; a Groups column on any source other than AnalyteName, Sample or SampleFile
                // gets neither.
                FastCsvCheckListColumnWiring.Wire(column);
                continue;
            }

            if (string.Equals(prop, "Groups", StringComparison.Ordinal)
                && IsSampleSource(source))
            {
                column.SourceList = LiveSampleGroupNames;
                FastCsvCheckListColumnWiring.Wire(column);
                continue;
            }
        }

    }

    /// <summary>
    /// Example: (Sample, Type) and (AnalyteName, SampleType) match, while (AnalyteName, Type) does
    /// not.
    /// </summary>
    private static bool IsSampleTypeColumn(string source, string propertyName) =>
        (string.Equals(propertyName, "Type", StringComparison.Ordinal)
         && IsSampleSource(source))
        || string.Equals(propertyName, "SampleType", StringComparison.Ordinal);

    /// <summary>
    /// Source names are compared ordinally, so their case must match exactly.
    /// </summary>
    private static bool IsSampleSource(string source) =>
        string.Equals(source, "Sample", StringComparison.Ordinal)
        || string.Equals(source, "SampleFile", StringComparison.Ordinal);

    /// <summary>Sample-type names from the method's master list, falling back to the enum.</summary>
    public static IReadOnlyList<object> SampleTypeNames()
    {
        var method = TryGetMethod();
        if (method is not null)
        {
            // Trimmed names are grouped ignoring case and the first of each group is kept, so
            // "Blank" and " blank" give one entry; sorting then uses the untrimmed name.
            var names = method.SampleTypeList
                .Where(t => !t.IsDeleted && !string.IsNullOrWhiteSpace(t.Name))
                .GroupBy(t => t.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
                .Select(t => new ColoredSuggestion(t.Name!.Trim(), ColoredSuggestion.ForSampleType(t)))
                .Cast<object>()
                .ToList();
            // With no batch, or no usable sample types in the method, the names of the SampleType
            // enum are offered instead.
            if (names.Count > 0)
            {
                return names;
            }
        }

        return Enum.GetNames<SampleType>()
            .Select(n => new ColoredSuggestion(n, ColoredSuggestion.ForSampleTypeName(n)))
            .Cast<object>()
            .ToList();
    }

    /// <summary>Dose names from the method's dose master list.</summary>
    public static IReadOnlyList<object> DoseNames()
    {
        var method = TryGetMethod();
        if (method is null)
        {
            // Without a method this returns an empty array, never null.
            return Array.Empty<object>();
        }

        // Sorting uses DoseNames.NameComparer from MethodMatching on the untrimmed name, not the
        // ignore-case comparer that the other lists use.
        return method.DoseList
            .Where(d => !d.IsDeleted && !string.IsNullOrWhiteSpace(d.Name))
            .GroupBy(d => d.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(d => d.Name, Valrebex.Core.MethodMatching.DoseNames.NameComparer)
            .Select(d => new ColoredSuggestion(d.Name!.Trim(), ColoredSuggestion.ForDose(d)))
            .Cast<object>()
            .ToList();
    }

    /// <summary>
    /// Acq key names from the method, preferred name first.
    /// </summary>
    public static IReadOnlyList<object> AcqKeyNames()
    {
        var method = TryGetMethod();
        if (method is null)
        {
            return Array.Empty<object>();
        }

        var preferred = BatchMethod.GetPreferredSampleAcqKeyName(method);
        var allNames = method.AcqKeyList
            .Where(a => !a.IsDeleted && !string.IsNullOrWhiteSpace(a.Name))
            .GroupBy(a => a.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
        if (allNames.Count == 0)
        {
            return Array.Empty<object>();
        }

        // With a preferred name, entries equal to it (trimmed, ignoring case) come first and the
        // rest follow sorted; for example, names B, a, C with preferred c give C, a, B. Without a
        // preferred name, all entries are simply sorted.
        var ordered = string.IsNullOrWhiteSpace(preferred)
            ? allNames.OrderBy(a => a.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            : allNames.Where(a => string.Equals(a.Name!.Trim(), preferred, StringComparison.OrdinalIgnoreCase))
                .Concat(allNames
                    .Where(a => !string.Equals(a.Name!.Trim(), preferred, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(a => a.Name!.Trim(), StringComparer.OrdinalIgnoreCase));

        return ordered
                .Select(a => new ColoredSuggestion(a.Name!.Trim(), ColoredSuggestion.ForAcqKey(a)))
                .Cast<object>()
                .ToList();
    }

    /// <summary>
    /// Dose sources for the Area threshold column: the "Lowest" option plus the method's
    /// dose names.
    /// </summary>
    public static IReadOnlyList<object> AreaThresholdDoseChoices()
    {
        var doseNames = DoseNames();
        // "Lowest" is a plain string placed before the dose suggestions, so this list mixes
        // strings and ColoredSuggestion items; with no method it holds only "Lowest".
        var list = new List<object> { "Lowest" };
        list.AddRange(doseNames);
        return list;
    }

    /// <summary>Sample group names from the method's sample-group master list.</summary>
    public static IReadOnlyList<object> SampleGroupNames()
    {
        var method = TryGetMethod();
        if (method is null)
        {
            return Array.Empty<object>();
        }

        // The masters are ensured before the list is read, so every access through
        // LiveSampleGroupNames also calls EnsureSampleGroupMasters.
        BatchMethod.EnsureSampleGroupMasters(method);
        return method.SampleGroupList
            .Where(g => !g.IsDeleted && !string.IsNullOrWhiteSpace(g.Name))
            .GroupBy(g => g.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(g => g.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => new ColoredSuggestion(g.Name!.Trim(), ColoredSuggestion.ForSampleGroup(g)))
            .Cast<object>()
            .ToList();
    }

    /// <summary>Analyte sum group names as a plain string list.</summary>
    public static IReadOnlyList<object> AnalyteSumGroupNames()
    {
        var method = TryGetMethod();
        if (method is null)
        {
            return Array.Empty<object>();
        }

        // Distinct on the trimmed names keeps the first spelling seen, and the entries stay plain
        // strings rather than ColoredSuggestion.
        return method.AnalyteSumGroupList
            .Where(g => !g.IsDeleted && !string.IsNullOrWhiteSpace(g.Name))
            .Select(g => g.Name!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .Cast<object>()
            .ToList();
    }

    /// <summary>Analyte group names from the method's analyte-group master list.</summary>
    public static IReadOnlyList<object> AnalyteGroupNames()
    {
        var method = TryGetMethod();
        if (method is null)
        {
            return Array.Empty<object>();
        }

        // As with sample groups, the master list is ensured on every call, including every access
        // through the live wrapper.
        BatchMethod.EnsureAnalyteGroupMasters(method);

        return method.AnalyteGroupList
            .Where(g => !g.IsDeleted && !string.IsNullOrWhiteSpace(g.Name))
            .GroupBy(g => g.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(g => g.Name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => new ColoredSuggestion(g.Name!.Trim(), ColoredSuggestion.ForAnalyteGroup(g)))
            .Cast<object>()
            .ToList();
    }

    /// <summary>Resolves the method from the current batch, computing it on demand when unset.</summary>
    private static Method? TryGetMethod()
    {
        var batch = ApplicationContext.Batch;
        if (batch is null) return null;
        // A method already on the batch is used as is; otherwise BatchMethod.GetMethod(batch)
        // supplies one.
        return batch.Method ?? BatchMethod.GetMethod(batch);
    }

    // Live wrappers: each one recomputes its names on every access.
    private static readonly IReadOnlyList<object> LiveAnalyteGroupNames = new LiveNames(AnalyteGroupNames);
    /// <summary>
    /// These static readonly wrappers are shared by every catalog that calls ApplyToCatalog, and
    /// they hold only the resolver, so building them needs no batch.
    /// </summary>
    private static readonly IReadOnlyList<object> LiveSampleGroupNames = new LiveNames(SampleGroupNames);
    private static readonly IReadOnlyList<object> LiveSampleTypeNames = new LiveNames(SampleTypeNames);
    private static readonly IReadOnlyList<object> LiveDoseNames = new LiveNames(DoseNames);
    private static readonly IReadOnlyList<object> LiveAnalyteSumGroupNames = new LiveNames(AnalyteSumGroupNames);

    /// <summary>Recomputes a names resolver on every access.</summary>
    private sealed class LiveNames : IReadOnlyList<object>
    {
        private readonly Func<IReadOnlyList<object>> load;

        public LiveNames(Func<IReadOnlyList<object>> load) => this.load = load;

        /// <summary>
        /// Now calls the resolver every time, so indexing, Count and enumeration each rebuild the
        /// whole list, and a loop that reads Count and then indexes rebuilds it once per read. A
        /// null from the resolver is treated as an empty list.
        /// </summary>
        private IReadOnlyList<object> Now => load() ?? Array.Empty<object>();

        public object this[int index] => Now[index];
        public int Count => Now.Count;
        public IEnumerator<object> GetEnumerator() => Now.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
