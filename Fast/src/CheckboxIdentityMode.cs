namespace Fast;

/// <summary>Render style for a calibrator-identity checkbox (the chart's Expected-RT toggle and
/// the Calibrators grid's Visible column), chosen in Settings. Independent of
/// <see cref="IdentityColorMode"/>, which governs cell <i>text</i>.</summary>
public enum CheckboxIdentityMode {
/// <summary>Ring-shaped swatch (transparent center + colored ring) — the original look.</summary>
Halo,
/// <summary>Solid square swatch in the identity color, regardless of check state.</summary>
Swatch,
/// <summary>The grid's visible considered/excluded encoding: excluded rows keep their own
/// background (read from the model) with full-intensity foreground; considered rows get a solid
/// identity-colored background with contrast-picked foreground. Colors are read from the
/// <i>row's</i> fill, so per-row shading (key review) renders like any other cell state.</summary>
Background,
/// <summary>No mark at all — only the plain checkbox glyph.</summary>
None,
}
