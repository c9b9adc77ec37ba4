using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Formats and parses Item Settings color editor input (hex or WPF color names such as SteelBlue).
/// </summary>
internal static partial class ValrebexColorFormatter
{
    /// <summary>
    /// Known color name identifiers (WPF <see cref="Colors"/> property names), sorted case-insensitively.
    /// </summary>
    public static IReadOnlyList<string> KnownColorNamesList => _knownColorNames.Value;

    /// <summary>
    /// Tries to parse user input into a color. Accepts known names (e.g. SteelBlue) or explicit hex
    /// (#RGB, #ARGB, #RRGGBB, #AARRGGBB). Returns false for empty input or (default).
    /// </summary>
    public static bool TryParse(string? text, out Color color)
    {
        color = default;
        // "(default)" and blank mean not set, so no color is returned.
        if (string.IsNullOrWhiteSpace(text) || string.Equals(text.Trim(), "(default)", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var trimmed = text.Trim();
        try
        {
            // BrushConverter accepts both Colors names and the # hex forms, so one call covers
            // every input form.
            var brush = new BrushConverter().ConvertFromString(trimmed) as SolidColorBrush;
            if (brush != null)
            {
                color = brush.Color;
                return true;
            }
        }
        catch
        {
            /* falls through to invalid */
        }

        return false;
    }

    public static Color ParseOrDefault(string? text, Color fallback)
        => TryParse(text, out var c) ? c : fallback;

    /// <summary>
    /// Formats for the editor text box: WPF color name when known, otherwise explicit hex.
    /// </summary>
    public static string Format(Color color)
    {
        // Names are offered only for opaque colors. A translucent color is shown as #AARRGGBB, for
        // example A=128 on SteelBlue gives "#804682B4".
        if (color.A == 255
            && _knownArgbToName.Value.TryGetValue(ToArgb(color), out var name))
        {
            return name;
        }

        return color.A == 255
            ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
            : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    public static string? TryGetKnownName(Color color)
    {
        if (color.A != 255)
        {
            return null;
        }

        return _knownArgbToName.Value.TryGetValue(ToArgb(color), out var name) ? name : null;
    }

    public static bool IsValidColorText(string? text)
    {
        // Blank and "(default)" are valid input, even though TryParse returns false for them.
        if (string.IsNullOrWhiteSpace(text) || string.Equals(text.Trim(), "(default)", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var trimmed = text.Trim();
        if (_knownColorNames.Value.Any(x => string.Equals(x, trimmed, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // Only #RGB, #ARGB, #RRGGBB or #AARRGGBB pass. Other forms that the converter might accept
        // are rejected here.
        return HexPattern().IsMatch(trimmed);
    }

    public static string FormatHexRgb(Color color)
        => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    public static string FormatHexArgb(Color color)
        => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// Packs the channels as 0xAARRGGBB. With A=255 the sign bit is set, so the key is negative,
    /// which is still unique.
    /// </summary>
    private static int ToArgb(Color color)
        => (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;

    [GeneratedRegex(
        @"^#([0-9a-fA-F]{3}|[0-9a-fA-F]{4}|[0-9a-fA-F]{6}|[0-9a-fA-F]{8})$",
        RegexOptions.Compiled)]
    private static partial Regex HexPattern();

    private static readonly Lazy<string[]> _knownColorNames = new(BuildKnownColorNames);
    private static readonly Lazy<Dictionary<int, string>> _knownArgbToName = new(BuildKnownArgbToName);

    private static string[] BuildKnownColorNames()
    {
        return typeof(Colors)
            .GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Select(p => p.Name)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static Dictionary<int, string> BuildKnownArgbToName()
    {
        var map = new Dictionary<int, string>();
        foreach (var name in _knownColorNames.Value)
        {
            try
            {
                var brush = new BrushConverter().ConvertFromString(name) as SolidColorBrush;
                if (brush != null)
                {
                    // Names that share an ARGB value overwrite earlier ones. Because the names are
                    // sorted, the name last in case-insensitive order is the one kept.
                    map[ToArgb(brush.Color)] = name;
                }
            }
            catch
            {
                /* skip */
            }
        }

        return map;
    }
}
