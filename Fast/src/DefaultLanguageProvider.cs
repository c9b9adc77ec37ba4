namespace Fast;

/// <summary>
/// English text so tooltips and headers read naturally without the authored languages.
/// </summary>
public sealed class DefaultLanguageProvider : ILanguageProvider
{
    public IReadOnlyList<string> LanguageCodes { get; } = new[] { "en-US" };

    public string CurrentLanguage => "en-US";

    public void SetLanguage(string code) { }

    /// <summary>
    /// The key itself is returned for every field, so keys double as the English text.
    /// </summary>
    public string Translate(string key, LocalizedField field = LocalizedField.Title) => key;

    public bool TryGetText(string key, out LocalizedText text)
    {
        // Always succeeds, with the key in all three fields, so callers never reach their
        // missing-text path.
        text = new LocalizedText(key, key, key);
        return true;
    }

    /// <summary>
    /// Handlers are never stored, so nothing is raised or retained.
    /// </summary>
    public event Action? LanguageChanged { add { } remove { } }
}
