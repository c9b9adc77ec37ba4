namespace Fast;

/// <summary>Supplies named colors from a theme file (Material Default/Dark/Solarized) so the whole
/// app can be re-themed by swapping <see cref="CurrentTheme" />. Implemented by
/// Fast.Model's <c>AppTheme</c> — Fast.Core stays free of XML/color-parsing knowledge.</summary>
public interface IThemeProvider {
/// <summary>Every theme name the provider knows (e.g. "Material Default", "Dark"); enumeration order
/// is unspecified here.</summary>
IReadOnlyList<string> ThemeNames { get; }

/// <summary>The currently active theme name; empty string until the provider parses its data.</summary>
string CurrentTheme { get; }

/// <summary>Switches the active theme; raises <see cref="ThemeChanged" /> so bound UI updates.</summary>
void SetTheme(string name);

/// <summary>Looks up a named color belonging to the <i>current</i> theme; unknown keys return
/// false rather than throwing.</summary>
bool TryGetColor(string key, out FastColor color);

/// <summary>Raised after the theme changes, so the UI repaints with the new palette.</summary>
event System.Action? ThemeChanged;
}
