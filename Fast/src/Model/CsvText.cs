/*
 * Wraps comma-separated text and splits it into trimmed, non-empty tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fast.Model;

public readonly record struct CsvText(string Text)
{
    public override string ToString() => Text;

    /// <summary>
    /// The text " a, ,b " yields [a, b]; blank text yields an empty list.
    /// </summary>
    public IReadOnlyList<string> Tokens => string.IsNullOrWhiteSpace(Text)
        ? new List<string>()
        : Text.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
}
