using Valrebex.Core.MethodMatching;

namespace Valrebex.Core.Models.Method;

/// <summary>The palette that new method items (keys, groups, doses) take their colours from.</summary>
public static class CatalogColors
{
    public static readonly IReadOnlyList<string> Palette =
    [
        "LightSkyBlue", "LightGreen", "Khaki", "Plum", "LightSalmon", "PaleTurquoise", "Wheat", "Thistle",
        "PaleGreen", "LightCoral", "LightSteelBlue", "NavajoWhite", "MediumAquamarine", "BurlyWood", "LightPink", "Silver"
    ];

    /// <summary>The first palette colour not in use; when all are, the next in turn.</summary>
    public static string PickNext(IEnumerable<string> usedColors)
    {
        List<string> used = usedColors.Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
        return Palette.FirstOrDefault(p => !used.Any(u => ColorText.SameColor(u, p))) ?? Palette[used.Count % Palette.Count];
    }

    /// <summary>A palette colour that always comes out the same for the same name.</summary>
    public static string GetStableColor(string? name)
    {
        int hash = 17;
        foreach (char c in (name ?? string.Empty).ToUpperInvariant())
            hash = unchecked(hash * 31 + c);
        return Palette[(int)((uint)hash % (uint)Palette.Count)];
    }

}
