namespace Fast;

/// <summary>The three JSON-delivered UI fields <c>UiConfig</c> exposes to the rest of the app:
/// <c>Title</c>/<c>ShortTitle</c> may be empty and fall back the next up the cycle; <c>Tooltip</c> never
/// falls back — empty stays empty.</summary>
public enum LocalizedField {
/// <summary>
/// Title is the zero value and the default field for Translate.
/// </summary>
Title,
ShortTitle,
Tooltip,
}
