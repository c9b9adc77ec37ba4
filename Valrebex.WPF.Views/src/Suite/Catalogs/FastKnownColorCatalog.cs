/*
 * Defines three read-only text columns for a grid of KnownColorRow objects and produces those rows
 * from the formatter's known colour names. CreateRows is lazy, so each enumeration parses the
 * names again and builds new row objects. KnownColorRow stores the name twice, as Name and
 * ColorText, along with the hex text and the parsed colour.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Valrebex.GridViewModels.Metadata;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for the known-colors grid; the colour column displays non-editable colour text from KnownColorRow.</summary>
internal static class FastKnownColorCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        return new List<FastColumnDefinition>
        {
            Col(nameof(KnownColorRow.ColorText), " ", 34, r => ((KnownColorRow)r).ColorText),
            Col(nameof(KnownColorRow.Name), "Name", 140, r => ((KnownColorRow)r).Name),
            Col(nameof(KnownColorRow.Hex), "Hex", 90, r => ((KnownColorRow)r).Hex),
        };
    }

    /// <summary>
    /// Names that ValrebexColorFormatter cannot parse are skipped, so the grid can hold fewer rows
    /// than KnownColorNamesList has entries.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<KnownColorRow> CreateRows()
    {
        // Rows follow the order of KnownColorNamesList.
        foreach (var name in ValrebexColorFormatter.KnownColorNamesList)
        {
            if (ValrebexColorFormatter.TryParse(name, out var color))
            {
                yield return new KnownColorRow(name, color);
            }
        }
    }

    /// <summary>
    /// Keys use the KnownColorRow type name. No Title or ValueType is set here.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(KnownColorRow), property),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}

internal sealed class KnownColorRow
{
    public KnownColorRow(string name, System.Windows.Media.Color mediaColor)
    {
        Name = name;
        ColorText = name;
        // Hex is computed once, at construction, from the parsed colour by FormatHexRgb.
        Hex = ValrebexColorFormatter.FormatHexRgb(mediaColor);
        MediaColor = mediaColor;
    }

    public string Name { get; }
    public string ColorText { get; }
    public string Hex { get; }

    /// <summary>
    /// No column getter in this catalog reads MediaColor.
    /// </summary>
    public Color MediaColor { get; }
}
