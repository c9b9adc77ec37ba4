/*
 * Matches cell text against batch paths and names, ignoring case, surrounding whitespace and slash
 * direction. Paths are normalized by trimming and turning forward slashes into backslashes, and a
 * file name is whatever follows the last backslash. Blank input on either side never matches.
 */
namespace Spreado.Infrastructure;

/// <summary>
/// Relative path comparison for workbook and batch data matching.
/// </summary>
internal static class PathHelper
{
    /// <summary>
    /// For example, " run1/s01.d " becomes "run1\s01.d". Null or whitespace-only input becomes an
    /// empty string.
    /// </summary>
    public static string NormalizeRelativePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        return path.Trim().Replace('/', '\\');
    }

    /// <summary>
    /// Returns the file name portion of a relative path (for sample-name-only matching).
    /// </summary>
    public static string GetFileName(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        // For example, "a/b/c.d" yields "c.d". A path with no separator is returned whole, in its
        // trimmed form.
        var normalized = NormalizeRelativePath(path);
        var lastSeparator = normalized.LastIndexOf('\\');
        return lastSeparator >= 0 ? normalized[(lastSeparator + 1)..] : normalized;
    }

    public static bool PathsEqual(string left, string right)
    {
        // Blank input returns false instead of comparing, so two blank paths are never equal.
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        return string.Equals(
            NormalizeRelativePath(left),
            NormalizeRelativePath(right),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Compares only the file name portions of two paths.
    /// </summary>
    public static bool FileNamesEqual(string left, string right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        return string.Equals(GetFileName(left), GetFileName(right), StringComparison.OrdinalIgnoreCase);
    }

    public static bool SampleTextMatches(string cellText, string sampleRelativePath)
    {
        if (string.IsNullOrWhiteSpace(cellText) || string.IsNullOrWhiteSpace(sampleRelativePath))
        {
            return false;
        }

        var trimmed = cellText.Trim();
        // The text matches either the full relative path or just its file name, so "S01.D" matches
        // "run1/s01.d".
        return PathsEqual(trimmed, sampleRelativePath) || FileNamesEqual(trimmed, sampleRelativePath);
    }

    public static bool CompoundTextMatches(string cellText, string compoundName)
    {
        if (string.IsNullOrWhiteSpace(cellText) || string.IsNullOrWhiteSpace(compoundName))
        {
            return false;
        }

        // Names are compared trimmed and ignoring case only; slashes are not normalized as they
        // are for paths.
        return string.Equals(cellText.Trim(), compoundName.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
