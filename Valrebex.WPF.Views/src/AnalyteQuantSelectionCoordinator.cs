using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views;

/// <summary>
/// Shared selection between Repository, Results, and Bracket.
/// <c>SelectedCompoundNames</c> — repository selection: all checked compound
/// (sample, analyte) pairs, used to filter the candidate grid.
/// <c>CurrentAnalyteQuant</c> — full triplet (sample, analyte, qnt-key) used
/// to switch a candidate result and re-apply bracket shading.
/// Subscribe to <see cref="SelectionChanged"/> — it fires once per user
/// action, never mid-update.
/// Singleton: use <see cref="Current"/>; do not instantiate.
/// </summary>
public sealed class AnalyteQuantSelectionCoordinator
{
    /// <summary>Repository selection: all checked compound (sample, analyte) pairs; an empty set means nothing selected.</summary>
    public IReadOnlySet<(string SampleRelativeFilePath, string CompoundName)> SelectedCompoundNames { get; private set; }
        = new HashSet<(string SampleRelativeFilePath, string CompoundName)>();
    /// <summary>Quant groups of the current repository analyte; empty when nothing selected.</summary>
    public IReadOnlyList<string> CurrentAnalyteGroups { get; private set; } = [];

    /// <summary>
    /// Private so the only instance is the static Current; the bracket index reads the current
    /// compound through this delegate.
    /// </summary>
    private AnalyteQuantSelectionCoordinator()
    {
        // The lambda reads CurrentCompoundName at call time, so the bracket index always sees the
        // latest selection, not a copy taken at construction.
        SampleBracketIndex.GetCurrentCompound = () => CurrentCompoundName;
    }

    /// <summary>Sample + analyte of the current selection; null when nothing is selected.</summary>
    public (string SampleRelativeFilePath, string CompoundName)? CurrentCompoundName { get; private set; }
    /// <summary>Full triplet of the current selection; null when nothing is selected.</summary>
    public AnalyteQuantSelection? CurrentAnalyteQuant { get; private set; }

    /// <summary>Raised once per user action that actually changed the selection.</summary>
    public event System.EventHandler? SelectionChanged;

    /// <summary>Raises SelectionChanged once, outside any update batch.</summary>
    public void NotifySelectionChanged(object? sender)
        => SelectionUpdateBatch.Notify(nameof(AnalyteQuantSelectionCoordinator), sender, () =>
               SelectionChanged?.Invoke(sender, System.EventArgs.Empty));

    public static AnalyteQuantSelectionCoordinator Current { get; } = new();

    public readonly record struct AnalyteQuantKey(string SampleRelativeFilePath, string CompoundName);
    public readonly record struct AnalyteQuantSelection(string SampleRelativeFilePath, string CompoundName, string QntKey);

    /// <summary>Sets repository compound selection; <paramref name="currentQuantResult"/> picks the current quant directly.</summary>
    public void SetSelection(object? sender, HashSet<Compound> compounds,
                            Compound? currentCompound = null, Result? currentQuantResult = null)
    {
        // Pairs with a blank sample path or analyte name are dropped, and duplicates collapse, so
        // an empty input or a set of unnamed compounds yields an empty selection.
        var names = compounds
            .Select(c => (SampleRelativeFilePath: c.Sample.RelativeFilePath, CompoundName: c.Analyte?.Name!))
            .Where(n => !string.IsNullOrWhiteSpace(n.SampleRelativeFilePath) && !string.IsNullOrWhiteSpace(n.CompoundName))
            .ToHashSet();

        // The current compound must be part of the selection; fall back to the first one if not.
        var analyteName = currentCompound?.Analyte?.Name;
        // The current pair is kept only if it survived the filter above; otherwise the first pair
        // of the hash set is taken, whose order is not defined.
        var currentPath = currentCompound?.Sample.RelativeFilePath;
        (string SampleRelativeFilePath, string CompoundName)? newCurrent = !string.IsNullOrWhiteSpace(analyteName)
                                   && !string.IsNullOrWhiteSpace(currentPath)
                                   && names.Contains((currentPath, analyteName))
            ? (currentPath, analyteName)
            : names.Count > 0 ? names.First() : null;

        // An explicit result wins over the candidate's selected result; with neither, the QntKey
        // resolves to an empty string.
        var currentQuant = currentQuantResult ?? currentCompound?.SelectedCandidate?.SelectedResult;
        AnalyteQuantSelection? newQuant = newCurrent is { } c
            ? new AnalyteQuantSelection(c.SampleRelativeFilePath, c.CompoundName, ResolveQntKey(currentQuant))
            : null;
        // Change is computed before the properties are overwritten; set comparison ignores order,
        // so re-checking the same compounds in another order raises no event.
        var changed = !SelectedCompoundNames.SetEquals(names)
                   || CurrentCompoundName != newCurrent
                   || CurrentAnalyteQuant != newQuant;

        SelectedCompoundNames = names;
        RememberAndSetCurrent(newCurrent, newQuant, currentCompound?.Analyte);

        // Assignment happens even when unchanged, so the analyte groups are refreshed every call
        // while listeners hear only real changes.
        if (changed)
        {
            NotifySelectionChanged(sender);
        }
    }

    /// <summary>
    /// A null result or quant maps to an empty key, so "no quant" is a comparable value rather than
    /// null.
    /// </summary>
    public static string ResolveQntKey(Result? result) => result?.Quant?.QntKey ?? string.Empty;

    /// <summary>Sets the candidate quant; fires SelectionChanged only when the selection actually changed.</summary>
    public void SetCurrentAnalyteQuant(object? sender, Compound compound, Result quantResult)
    {
        var samplePath = compound.Sample?.RelativeFilePath ?? string.Empty;
        var analyteName = compound.Analyte?.Name ?? string.Empty;
        // Blank sample or analyte leaves the selection untouched and raises nothing.
        if (string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(analyteName))
        {
            return;
        }

        var compoundKey = (SampleRelativeFilePath: samplePath, CompoundName: analyteName);
        var quant = new AnalyteQuantSelection(samplePath, analyteName, ResolveQntKey(quantResult));
        // The repository set SelectedCompoundNames is not touched here; only the current pair and
        // quant move.
        var changed = CurrentCompoundName != compoundKey || CurrentAnalyteQuant != quant;

        RememberAndSetCurrent(compoundKey, quant, compound.Analyte);

        if (changed)
        {
            NotifySelectionChanged(sender);
        }
    }

    /// <summary>
    /// Clears state without raising SelectionChanged.
    /// </summary>
    internal void ResetMemory()
    {
        SelectedCompoundNames = new HashSet<(string SampleRelativeFilePath, string CompoundName)>();
        CurrentCompoundName = null;
        CurrentAnalyteQuant = null;
        CurrentAnalyteGroups = [];
    }

    private void RememberAndSetCurrent((string SampleRelativeFilePath, string CompoundName)? newCurrent, AnalyteQuantSelection? newQuant, Valrebex.Core.Models.Method.Analyte? newAnalyte)
    {
        // Properties are set before the early return, so a null selection also clears the groups.
        var newName = newCurrent?.CompoundName;
        CurrentCompoundName = newCurrent;
        CurrentAnalyteQuant = newQuant;

        if (string.IsNullOrWhiteSpace(newName))
        {
            CurrentAnalyteGroups = [];
            return;
        }

        // Use the model already passed in when it matches; look up by name otherwise (e.g. quant switch).
        if (newAnalyte is not null && string.Equals(newAnalyte.Name, newName, System.StringComparison.OrdinalIgnoreCase))
        {
            // Names compare case-insensitively, matching LookupGroups and MatchesCompound.
            CurrentAnalyteGroups = AnalyteGroupInclude.GroupsOf(newAnalyte);
        }
        else
        {
            CurrentAnalyteGroups = LookupGroups(newName, newCurrent?.SampleRelativeFilePath);
        }
    }

    // First analyte match's groups, preferring the one on this sample (fallback when name-only and the repository hasn't supplied the model).
    private static IReadOnlyList<string> LookupGroups(string analyteName, string? samplePath)
    {
        IReadOnlyList<string>? firstMatch = null;
        // With no batch loaded the loop runs over an empty list and the result is an empty group
        // list.
        foreach (var c in Valrebex.Core.Infrastructure.ApplicationContext.Batch?.Compounds ?? new ItemList<Compound>())
        {
            if (c.IsDeleted || !string.Equals(c.Analyte?.Name, analyteName, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var groups = AnalyteGroupInclude.GroupsOf(c.Analyte!);
            // A compound on the given sample returns at once; otherwise the first non-deleted name
            // match is kept as fallback.
            if (!string.IsNullOrWhiteSpace(samplePath)
                && string.Equals(c.Sample?.RelativeFilePath, samplePath, System.StringComparison.OrdinalIgnoreCase))
            {
                return groups;
            }

            firstMatch ??= groups;
        }

        return firstMatch ?? [];
    }

    /// <summary>Resolves the result with the current QntKey on the compound's current candidate; falls back to the selected result.</summary>
    public Result? TryResolveCurrentQuantResult(Compound compound)
    {
        var candidate = compound.SelectedCandidate;
        if (candidate is null)
        {
            return null;
        }

        // When the stored selection belongs to another compound, its QntKey is ignored and the
        // candidate's own selected result is used.
        if (CurrentAnalyteQuant is not { } selection
            || !MatchesCompound(compound, selection.SampleRelativeFilePath, selection.CompoundName))
        {
            return candidate.SelectedResult;
        }

        // An unmatched or deleted key falls back to the selected result, so a candidate with a
        // selected result never yields null here.
        return FindResultByQntKey(candidate, selection.QntKey) ?? candidate.SelectedResult;
    }

    public static Result? FindResultByQntKey(Candidate candidate, string qntKey)
    {
        // Null key is treated like an empty key, matching ResolveQntKey.
        var normalized = qntKey ?? string.Empty;
        return candidate.ResultList.FirstOrDefault(r =>
            !r.IsDeleted
            && string.Equals(r.Quant?.QntKey ?? string.Empty, normalized, System.StringComparison.OrdinalIgnoreCase));
    }

    private static bool MatchesCompound(Compound compound, string sampleRelativeFilePath, string compoundName)
    {
        return !string.IsNullOrWhiteSpace(compound.Sample?.RelativeFilePath)
            && string.Equals(compound.Sample.RelativeFilePath, sampleRelativeFilePath, System.StringComparison.OrdinalIgnoreCase)
            && string.Equals(compound.Analyte?.Name, compoundName, System.StringComparison.OrdinalIgnoreCase);
    }
}
