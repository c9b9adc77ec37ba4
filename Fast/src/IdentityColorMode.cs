namespace Fast;

/// <summary>How a calibrator/standard's identity color is displayed in the app (e.g. the
/// Calibrators grid), chosen in Settings. Per-calibrator only — never applied to the sample
/// grid's cells.</summary>
public enum IdentityColorMode {
/// <summary>The small color swatch shown before the name.</summary>
Swatch,
/// <summary>The name's own background; its foreground uses the chart's luma rule
/// (<c>(Pr*1000 + Pg*587 + Pb*114) / 1000 &lt; 512</c> → white text) rather than the theme's
/// foreground, so it stays legible against an arbitrary color.</summary>
Background,
/// <summary>The name's plain themed foreground, no color indicator at all.</summary>
None,
}
