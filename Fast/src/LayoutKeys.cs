namespace Fast;

/// <summary>Standard layout/metric setting keys consumed by the UI —
/// centralized so the Avalonia glue and grid renderer can't drift from Model's JSON entries by
/// typo. All read as doubles from Fast.Core's <c>ILayoutProvider</c> (<c>FastApp.Layout</c>).</summary>
public static class LayoutKeys {
/// <summary>
/// These strings must match the Style dictionary entries exactly; a mismatch makes GetDouble
/// silently return the caller's fallback.
/// </summary>
public const string DefaultColumnWidth = "DefaultColumnWidth";
public const string DefaultRowHeight = "DefaultRowHeight";
public const string HeaderRowHeight = "HeaderRowHeight";
public const string RowHeaderWidth = "RowHeaderWidth";
public const string CellPaddingX = "CellPaddingX";
public const string CellPaddingY = "CellPaddingY";
public const string FontSize = "FontSize";
public const string HeaderFontSize = "HeaderFontSize";
public const string MinRowHeight = "MinRowHeight";
}
