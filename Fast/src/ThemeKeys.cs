namespace Fast;

/// <summary>Standard theme color keys consumed by the UI (Material Default/Dark/
/// Solarized theme families) — centralized so Fast.Core/Avalonia/Model share one naming convention
/// and a typo fails at compile time instead of shipping a silently-transparent color. Mirrors the
/// key names the original project's Default/Dark/Solarized theme files use, plus keys
/// a platform-neutral UI needs (grid lines, input backgrounds) that the old WinForms `InputPanel`
/// naming didn't carry.</summary>
public static class ThemeKeys {
/// <summary>
/// Each value is the color name looked up in the current theme. TryGetColor returns false for a
/// missing name instead of throwing, so a key that drifts from the theme files loses its color with
/// no error. Keep these strings identical to the names the theme files use.
/// </summary>
public const string Background = "Background";
public const string Foreground = "Foreground";
public const string BorderColor = "BorderColor";
public const string SelectionColor = "SelectionColor";
public const string HeaderBackground = "HeaderBackground";
public const string HeaderForeground = "HeaderForeground";
public const string CurrentCellColor = "CurrentCellColor";
public const string EditBorderColor = "EditBorderColor";
public const string SortGlyphColor = "SortGlyphColor";
public const string SortNumberColor = "SortNumberColor";
public const string CheckBoxBorderColor = "CheckBoxBorderColor";
public const string GridBackground = "GridBackground";
public const string AlternateRowBackground = "AlternateRowBackground";
public const string InputBackground = "InputBackground";
public const string InputForeground = "InputForeground";
public const string OverlayBackground = "OverlayBackground";
public const string OverlayForeground = "OverlayForeground";
public const string HoverOverlay = "HoverOverlay";
public const string CaptionCloseBackground = "CaptionCloseBackground";
public const string CaptionCloseForeground = "CaptionCloseForeground";
public const string MessageError = "MessageError";
public const string MessageWarning = "MessageWarning";
public const string LinkColor = "LinkColor";
public const string RatingColor = "RatingColor";
}
