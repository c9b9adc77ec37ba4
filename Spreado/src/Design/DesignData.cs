using System.Globalization;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Spreado.Data;

namespace Spreado.Design;

/// <summary>
/// Batch-driven lookup lists for Spreado editors (analyte picker, batch sample paths, etc.).
/// </summary>
public static class DesignData
{
    /// <summary>
    /// Compound names of all analyte types from the batch's analyte definitions.
    /// </summary>
    public static IReadOnlyList<string> GetCompoundNames() =>
        GetCompoundNames(null);

    /// <summary>
    /// Compound names from the batch's analyte definitions (<c>Batch.Analytes</c>).
    /// <paramref name="compoundType"/> filters by analyte type when set;
    /// when null, all analyte types are included.
    /// </summary>
    public static IReadOnlyList<string> GetCompoundNames(AnalyteType? compoundType)
    {
        // No batch or no analyte list gives an empty list, not null.
        var analytes = ApplicationContext.Batch?.Analytes;
        if (analytes is null)
            return Array.Empty<string>();

        return analytes
            .Where(analyte => !analyte.IsDeleted
                && !string.IsNullOrWhiteSpace(analyte.Name)
                && (compoundType is null || analyte.AnalyteType == compoundType))
            .Select(analyte => analyte.Name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public static IReadOnlyList<string> GetSumGroups()
    {
        var method = ApplicationContext.Batch?.Method;
        if (method is null)
            return Array.Empty<string>();

        // Must run before reading the list so the sum-group masters exist.
        BatchMethod.EnsureAnalyteSumGroupMasters(method);
        return method.AnalyteSumGroupList
            .Where(group => !group.IsDeleted && !string.IsNullOrWhiteSpace(group.Name))
            .Select(group => group.Name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Suggested upper bound for FindFinalConc / concentration limits. For each sample, orders the
    /// non-zero target compound final concentrations from largest down and takes the
    /// <paramref name="targetVisibleRows"/>-th value as that sample's limit (0 when there are fewer).
    /// The workbook limit is the median of those per-sample limits, rounded down to a nice number.
    /// </summary>
    public static double GetSuggestedFinalConcentrationLimit(int targetVisibleRows)
    {
        var limits = new List<double>();

        foreach (var sample in BatchAccess.GetOrderedSamples())
        {
            var descending = sample.CompoundList
                .Where(c => !c.IsDeleted && c.Analyte?.AnalyteType == AnalyteType.Target)
                .Select(c => c.SelectedCandidate?.SelectedResult?.FinalConcentration ?? 0d)
                .Where(v => v > 0d)
                .OrderByDescending(v => v)
                .ToList();
            // Samples with no positive target concentration add no limit, so they do not pull the
            // median toward 0.
            if (descending.Count == 0)
                continue;

            // Example with targetVisibleRows 3 and values 9, 4, 2, 1: the limit is 2. With only
            // two values the limit is 0. A targetVisibleRows of 0 or less would index out of
            // range.
            var limitValue = descending.Count >= targetVisibleRows
                ? descending[targetVisibleRows - 1]
                : 0d;
            limits.Add(limitValue);
        }

        if (limits.Count == 0)
            return 0d;

        limits.Sort();
        // For an even count this takes the upper middle element; for limits 1, 2, 5, 8 it gives 5.
        var median = limits[limits.Count / 2];
        return RoundDownToNiceNumber(median);
    }

    private static double RoundDownToNiceNumber(double value)
    {
        if (value <= 0d || double.IsNaN(value) || double.IsInfinity(value))
            return 0d;

        // Example: 0.037 gives exponent 0.01 and mantissa 3.7, so the result is 2 × 0.01 = 0.02;
        // 730 gives 500.
        var exponent = Math.Pow(10, Math.Floor(Math.Log10(value)));
        var mantissa = value / exponent;
        var multiplier = mantissa >= 5 ? 5 : mantissa >= 2 ? 2 : 1;
        return multiplier * exponent;
    }

    /// <summary>
    /// Sample relative paths in batch order.
    /// </summary>
    public static IReadOnlyList<string> GetBatchSamplePaths() =>
        BatchAccess.GetOrderedSamples()
            .Select(s => s.RelativeFilePath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Cast<string>()
            .ToList();

    /// <summary>
    /// Only the first character of the culture's list separator is used, such as ',' or ';'.
    /// </summary>
    public static char FormulaListSeparator =>
        CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
}
