namespace Fast;

/// <summary>Supplies translated display strings for the JSON <c>UI.Text</c> dictionary.
/// Implemented by Fast.Model's <c>UiConfig</c> — Fast.Core stays free of JSON/catalog
/// knowledge itself. Separate from <see cref="IThemeProvider" />'s color lookup (different method
/// shape: TryGetText + Title/ShortTitle/Tooltip fields, not a single string).</summary>
public interface ILanguageProvider {
/// <summary>Every language code found in the loaded catalog (e.g. "en-us", "de-de") — drives the
/// Window menu's language checkable-rack, nothing hardcoded.</summary>
IReadOnlyList<string> LanguageCodes { get; }

/// <summary>The currently active language code; empty string means the catalog's own
/// <c>CurrentLanguage</c> hasn't been set yet.</summary>
string CurrentLanguage { get; }

/// <summary>Switches the active language; raises <see cref="LanguageChanged" /> so bound UI updates.</summary>
void SetLanguage(string code);

/// <summary>A key's translation in the current language; returns <paramref name="key" /> itself,
/// unchanged, when the key isn't in the catalog at all.</summary>
string Translate(string key, LocalizedField field = LocalizedField.Title);

/// <summary>Looks up a key's raw catalog entry; false when the key is absent.</summary>
bool TryGetText(string key, out LocalizedText text);

/// <summary>Raised after the language changes, so the Window menu's rack and anything reading
/// translated strings can refresh.</summary>
event System.Action? LanguageChanged;
}
