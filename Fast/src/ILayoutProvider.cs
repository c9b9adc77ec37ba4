namespace Fast;

/// <summary>Supplies design-time-layout values (numeric + string settings) from the JSON
/// <c>Style</c> dictionary. Implemented by Fast.Model's <c>UiConfig</c> (reading its
/// <c>Style</c> dictionary).</summary>
public interface ILayoutProvider {
/// <summary>Every layout-brick name found in the loaded catalog, already filtered to
/// <i>self-mapped</i> entries only (<c>name</c> is a prefix of <c>map</c>) — <c>compatible</c>/
/// <c>compact</c>/<c>any</c> are deliberately excluded because they're aliases pointing at <i>other</i>
/// layout names, not selectable layouts themselves. Drives the Window menu's layout checkable-rack, nothing hardcoded.</summary>
IReadOnlyList<string> LayoutNames { get; }

/// <summary>The currently active layout name; empty string means none has been chosen yet
/// (e.g. before <c>App.Create</c>'s first call, or before <see cref="SetLayout" /> is ever invoked).</summary>
string CurrentLayout { get; }

/// <summary>Switches the active layout; raises <see cref="LayoutChanged" /> so bound UI
/// (window sizes/splitters, grid metrics) can refresh.</summary>
void SetLayout(string name);

/// <summary>Numeric lookup; falls back to <paramref name="fallback" /> if absent/unparseable.</summary>
double GetDouble(string key, double fallback);

/// <summary>String lookup (colors, app name, etc.); falls back to null if absent.</summary>
string? GetString(string key);

/// <summary>Raised after the layout changes, so bindings can update.</summary>
event System.Action? LayoutChanged;
}
