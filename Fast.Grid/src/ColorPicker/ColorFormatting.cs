/*
 * Converts between color text and WPF colors for the picker's editable field, and cycles through a
 * fixed pastel palette. Parsing tries WPF's BrushConverter first, which handles names and hex, and
 * falls back to FastColor's hex reader. Formatting goes the other way: it looks the color up in a
 * reverse map from packed ARGB to a Colors property name, and otherwise writes hex. The name list
 * and the reverse map are built lazily on first use, and building the map reads the name list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
namespace Fast.Grid.ColorPicker;

/// <summary>
/// Parsing and formatting for the editable hex field. Accepts <c>#RGB</c>,
/// <c>#ARGB</c>, <c>#RRGGBB</c>, <c>#AARRGGBB</c>, and named colors.
/// </summary>
public static partial class ColorFormatting
{
    [global::System.Text.RegularExpressions.GeneratedRegex("^#([0-9a-fA-F]{3}|[0-9a-fA-F]{4}|[0-9a-fA-F]{6}|[0-9a-fA-F]{8})$", global::System.Text.RegularExpressions.RegexOptions.Compiled)]
    private static partial global::System.Text.RegularExpressions.Regex HexPattern();

    /// <summary>
    /// Reverse lookup from packed ARGB (see ToArgb) to a color name, used by Format and
    /// TryGetKnownName.
    /// </summary>
    private static readonly Lazy<Dictionary<int, string>> KnownArgbToName = new(BuildKnownArgbToName);
    /// <summary>
    /// Property names of System.Windows.Media.Colors, sorted case-insensitively.
    /// </summary>
    private static readonly Lazy<string[]> KnownColorNames = new(BuildKnownColorNames);

    public static IReadOnlyList<string> KnownColorNamesList => KnownColorNames.Value;

    /// <summary>
    /// Non-linear quick-access colors (pastel distinguishable picks).
    /// </summary>
    public static IReadOnlyList<Color> DistinctKnownColors { get; } =
    [
        Colors.Pink,
        Colors.Khaki,
        Colors.PaleGreen,
        Colors.Plum,
        Colors.LightSalmon,
        Colors.PaleTurquoise,
        Colors.PaleVioletRed,
        Colors.DarkKhaki,
        Colors.MediumAquamarine,
        Colors.Thistle,
        Colors.SandyBrown,
        Colors.LightGreen,
        Colors.Orchid,
        Colors.Wheat,
        Colors.Salmon,
        Colors.DarkSeaGreen,
        Colors.Violet,
        Colors.Tan,
        Colors.LightCoral,
        Colors.Aquamarine,
        Colors.MediumPurple,
        Colors.PeachPuff,
        Colors.MediumOrchid,
        Colors.LightPink,
    ];

    public static bool TryParse(string? text, out Color color)
    {
        // The out parameter needs a value on every path, including the false returns.
        color = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        string trimmed = text.Trim();

        try
        {
            // The converter can throw or return a non-solid brush, and either case moves on to the
            // hex path below.
            var brush = new BrushConverter().ConvertFromString(trimmed) as SolidColorBrush;
            if (brush is not null)
            {
                color = brush.Color;
                return true;
            }
        }
        catch
        {
            // Fall through to hex / manual parsing.
        }

        try
        {
            // Any exception from FastColor.FromHex means the text is unparsable, and the method
            // returns false.
            FastColor parsed = FastColor.FromHex(trimmed);
            color = ToMediaColor(parsed);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static Color ParseOrDefault(string? text, Color fallback)
        => TryParse(text, out Color color) ? color : fallback;

    /// <summary>
    /// Canonical string for the text box: known name when exact, otherwise hex.
    /// </summary>
    public static string Format(Color color)
    {
        // Only opaque colors can map to a name, so a translucent named color is written as
        // #AARRGGBB.
        if (color.A == 255 && KnownArgbToName.Value.TryGetValue(ToArgb(color), out string? name))
        {
            return name;
        }

        return color.A == 255
            ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
            : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    public static string Format(FastColor color) => Format(ToMediaColor(color));

    /// <summary>
    /// Name for an opaque known color, null for custom colors.
    /// </summary>
    public static string? TryGetKnownName(Color color)
        => color.A == 255 && KnownArgbToName.Value.TryGetValue(ToArgb(color), out string? name)
            ? name
            : null;

    /// <summary>
    /// Cycles through <see cref="DistinctKnownColors"/> by <paramref name="offset"/>.
    /// From empty selects the swatch at the normalized offset.
    /// </summary>
    public static Color CycleDistinctKnown(Color current, int offset)
    {
        IReadOnlyList<Color> palette = DistinctKnownColors;
        int count = palette.Count;
        // C# remainder keeps the sign of the dividend, so a negative offset is shifted up. With 24
        // swatches, offset -1 gives -1 and becomes 23.
        int normalized = offset % count;
        if (normalized < 0)
        {
            normalized += count;
        }

        // A fully transparent current color counts as empty and picks a swatch directly. Offset 0
        // gives the first swatch.
        if (current.A == 0)
        {
            return palette[normalized];
        }

        int index = IndexOfDistinct(current);
        if (index < 0)
        {
            // Current color is not in the palette; step relative to the palette start.
            if (offset == 0)
            {
                return current;
            }

            // Offset 1 lands on swatch 0 and offset -1 on swatch count-2, so the first step counts
            // from just before the palette start.
            return palette[(normalized - 1 + count) % count];
        }

        // Wraps past the end, so index 23 with offset 1 gives swatch 0.
        return palette[(index + normalized) % count];
    }

    private static int IndexOfDistinct(Color color)
    {
        for (int i = 0; i < DistinctKnownColors.Count; i++)
        {
            Color candidate = DistinctKnownColors[i];
            // Alpha is ignored, so a translucent palette color still matches its swatch.
            if (candidate.R == color.R && candidate.G == color.G && candidate.B == color.B)
            {
                return i;
            }
        }

        return -1;
    }

    public static string FormatHexRgb(Color color)
        => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    public static string FormatHexArgb(Color color)
        => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

    public static Color ToMediaColor(FastColor gc)
        => Color.FromArgb(gc.A, gc.R, gc.G, gc.B);

    public static FastColor ToGridColor(Color color)
        => FastColor.FromArgb(color.A, color.R, color.G, color.B);

    /// <summary>
    /// Packs the color as 0xAARRGGBB. An alpha of 128 or more sets the sign bit, which is harmless
    /// because the value is only a dictionary key.
    /// </summary>
    private static int ToArgb(Color color)
        => (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;

    private static string[] BuildKnownColorNames()
        => [.. typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Select(p => p.Name)
        .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)];

    private static Dictionary<int, string> BuildKnownArgbToName()
    {
        var map = new Dictionary<int, string>();
        foreach (string name in KnownColorNames.Value)
        {
            try
            {
                // The name is turned back into a color through the converter rather than by
                // reading the property value.
                if (new BrushConverter().ConvertFromString(name) is not SolidColorBrush brush)
                {
                    continue;
                }

                int argb = ToArgb(brush.Color);
                // Colors sharing one ARGB value overwrite each other, so the name that sorts last
                // wins.
                map[argb] = name;
            }
            catch
            {
                // Ignore unparsable names.
            }
        }

        return map;
    }
}
