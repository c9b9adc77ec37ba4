using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

namespace Valrebex.Core.Models.Method;

/// <summary>Which analyte and result the result views go to when they restore or follow a selection.</summary>
public static class ResultGridNavigationSupport
{
    /// <summary>The analyte name of the sample that matches the name, ignoring case; null when none does.</summary>
    public static string? ResolveAnalyteNameInSample(string? samplePath, string? analyteName)
    {
        if (string.IsNullOrWhiteSpace(analyteName))
            return null;
        return CompoundsOf(samplePath)
            .Select(c => c.Analyte?.Name)
            .FirstOrDefault(n => string.Equals(n, analyteName.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The first analyte name of the sample, in method order.</summary>
    public static string? FirstAnalyteNameInSample(string? samplePath) =>
        CompoundsOf(samplePath).OrderBy(c => c.Analyte?.MasterIndex ?? int.MaxValue)
            .Select(c => c.Analyte?.Name).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));

    /// <summary>The name to restore the selection to; null when there is none.</summary>
    public static string? ResolveAnalyteNameForSelectionRestore(string? analyteName) =>
        string.IsNullOrWhiteSpace(analyteName) ? null : analyteName.Trim();

    /// <summary>The cursor only fell back to the first row: there was no name to restore.</summary>
    public static bool IsAutomaticFirstRowFallback(string? selectedName, int restoredRow) =>
        string.IsNullOrWhiteSpace(selectedName) && restoredRow <= 0;

    /// <summary>The compound's selected result, else its first live result.</summary>
    public static Result? ResolveCoordinatorPreferredResult(Compound? compound) =>
        compound?.SelectedCandidate?.SelectedResult
        ?? compound?.CandidateList.Where(c => !c.IsDeleted).SelectMany(c => c.ResultList).FirstOrDefault(r => !r.IsDeleted);

    private static IEnumerable<Compound> CompoundsOf(string? samplePath) =>
        ApplicationContext.Batch?.Samples
            .FirstOrDefault(s => !s.IsDeleted && string.Equals(s.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
            ?.CompoundList.Where(c => !c.IsDeleted) ?? [];
}

public static class ResultGridQuantSelectionSync
{
    /// <summary>Makes the result's quant the quant its analyte shows.</summary>
    public static void TrySyncSelectedQuant(Result? result, bool moveCursor)
    {
        if (result?.Quant is { IsDeleted: false } quant && result.Compound?.Analyte is { } analyte)
            analyte.MSelectedQuant = quant;
    }
}

/// <summary>The filter that keeps only compounds whose selected result is their sample key's pick.</summary>
public static class SelectedForSmpKeyFilterCoordinator
{
    public static bool Enabled { get; set; }

    public static bool PassesFilter(Compound compound) =>
        !Enabled || compound.SelectedCandidate?.SelectedResult is { IsSelectedForSmpKey: true };
}
