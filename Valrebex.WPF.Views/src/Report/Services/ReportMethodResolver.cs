/*
 * Finds a quantitation method path for the open batch: the batch's own method first, then the
 * method of the currently selected sample, then the first non-deleted sample in batch order whose
 * method is usable. Each candidate is accepted only when it exists, is not deleted and has a
 * non-blank path, which is returned trimmed; no batch or no candidate gives null.
 */
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Models.Method;

namespace Valrebex.WPF.Views.Report.Services;

/// <summary>
/// Resolves the quantitation method path and method name for a report.
/// </summary>
public static class ReportMethodResolver
{
    /// <summary>
    /// Resolves the quantitation method path for a report.
    /// </summary>
    public static string? TryResolveMethodPathAndName()
    {
        var batch = ApplicationContext.Batch;
        if (batch is null)
            return null;

        var path = GetMethodPath(batch.Method);
        if (path is not null)
            return path;

        var currentSamplePath = SampleSelectionCoordinator.Current.CurrentRelativePath;
        if (!string.IsNullOrWhiteSpace(currentSamplePath))
        {
            // Deleted samples are skipped, and paths match after trimming, slash normalization and
            // ignoring case.
            var sample = batch.Samples.FirstOrDefault(s =>
                !s.IsDeleted && PathsEqual(s.RelativeFilePath, currentSamplePath));
            path = GetMethodPath(sample?.Method);
            if (path is not null)
                return path;
        }

        foreach (var sample in batch.Samples.Where(s => !s.IsDeleted))
        {
            path = GetMethodPath(sample.Method);
            if (path is not null)
                return path;
        }

        return null;
    }

    private static string? GetMethodPath(Method? method)
    {
        if (method is null || method.IsDeleted || string.IsNullOrWhiteSpace(method.PathAndName))
            return null;

        return method.PathAndName.Trim();
    }

    /// <summary>
    /// Blank input never matches; otherwise '/' equals '\' and case is ignored after trimming.
    /// </summary>
    private static bool PathsEqual(string? left, string? right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
            return false;

        return string.Equals(
            left.Trim().Replace('/', '\\'),
            right.Trim().Replace('/', '\\'),
            StringComparison.OrdinalIgnoreCase);
    }
}
