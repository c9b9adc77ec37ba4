using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Resolves the SMP key for a sample row, or null when the current sample has no concentration level key.
/// </summary>
internal static class SmpKeySampleFollow
{
    /// <summary>
    /// Returns the current sample's SMP key, but only when that key is also in the available set.
    /// Otherwise it returns null.
    /// </summary>
    public static string? ResolveKey(
        IEnumerable<Sample> samples,
        string? currentRelativePath,
        IReadOnlySet<string> available)
    {
        if (string.IsNullOrWhiteSpace(currentRelativePath))
        {
            return null;
        }

        // Deleted samples are ignored, and the path match is case-insensitive.
        Sample? currentSample = samples.FirstOrDefault(value =>
            !value.IsDeleted &&
            string.Equals(value.RelativeFilePath, currentRelativePath, StringComparison.OrdinalIgnoreCase));

        // When no sample matches, a null sample is passed here, and the out-parameter result
        // decides what happens next.
        if (!SampleSmpKeyInclude.TryGetKey(currentSample, out string? key))
        {
            return null;
        }

        return available.Contains(key!) ? key : null;
    }
}
