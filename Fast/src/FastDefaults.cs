namespace Fast;

/// <summary>
/// The data app's fixed presentation defaults: the Light theme, Compact metrics, and
/// en-US labels. Lets a resource set that doesn't ship these names still provide a visual tree, and lets
/// pickers prefer Compact over the resource set's usual default.
/// </summary>
public static class FastDefaults
{
    public const string Theme = "Light";
    public const string Layout = "Compact";
    public const string Language = "en-US";

    /// <summary>The authored Us-En language: its full code and its two-letter inheritance root.</summary>
    public static readonly string[] LanguageCandidates = { "en-US", "Us-En", "en" };

    /// <summary>
    /// The right starting point: a valid stored value, else a preferred fallback, else whatever the
    /// set ships - so a command line naming an absent theme never silently undoes the default.
    /// </summary>
    public static string Resolve(string? saved, IReadOnlyList<string> available, params string[] preferred)
    {
        // With nothing to choose from, the saved value comes back unchecked, or "" when it is
        // null.
        if (available.Count == 0) return saved ?? "";
        // A blank or whitespace value skips straight to the preferred names.
        if (!string.IsNullOrWhiteSpace(saved))
        {
            // Matching ignores case but returns the list's own spelling. For example, "light"
            // against ["Light", "Dark"] gives "Light".
            var exact = Find(available, saved);
            if (exact is not null) return exact;
        }
        // Preferred names are tried in the given order; the first present wins.
        foreach (var p in preferred)
        {
            var hit = Find(available, p);
            if (hit is not null) return hit;
        }
        // Nothing matched, so the first shipped entry is used.
        return available[0];
    }

    private static string? Find(IReadOnlyList<string> available, string name)
    {
        // When entries differ only in case, the earliest one wins.
        foreach (var n in available)
            if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) return n;
        return null;
    }
}
