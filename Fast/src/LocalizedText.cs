namespace Fast;

/// <summary>
/// The three strings carried per symbol: title, short title and tooltip.
/// </summary>
public readonly record struct LocalizedText(string Title, string ShortTitle, string Tooltip);
