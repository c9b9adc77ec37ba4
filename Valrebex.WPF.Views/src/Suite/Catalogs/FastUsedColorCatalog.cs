/*
 * Supplies a two-column, read-only grid of the colors in use. CreateRows wraps each entry from
 * ValrebexUsedColorCollector.Collect in a UsedColorRow, and Create defines columns whose getters
 * read that row's display text and source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Holds the entry's values as read at construction; MediaColor is kept on the row but has no
/// column in Create.
/// </summary>
internal sealed class UsedColorRow
{
    public UsedColorRow(ValrebexUsedColorEntry entry)
    {
        DisplayText = entry.DisplayText;
        Source = entry.Source;
        MediaColor = entry.Color;
    }

    public string DisplayText { get; }

    public string Source { get; }

    public Color MediaColor { get; }
}

internal static class FastUsedColorCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        const int count = 2;
        var list = new List<FastColumnDefinition>(count);
        System.Runtime.InteropServices.CollectionsMarshal.SetCount(list, count);
        var span = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(list);

        span[0] = Col("DisplayText", "Color", 100, r => ((UsedColorRow)r).DisplayText);
        span[1] = Col("Source", "Source", 260, r => ((UsedColorRow)r).Source);
        return list;
    }

    /// <summary>
    /// Rows are created lazily, as the sequence is enumerated, not when CreateRows returns.
    /// </summary>
    public static IEnumerable<UsedColorRow> CreateRows() =>
        ValrebexUsedColorCollector.Collect().Select(static e => new UsedColorRow(e));

    /// <summary>
    /// Unlike the signal-choice catalog, no Title or FormatString is set here.
    /// </summary>
    private static FastColumnDefinition Col(
        string property,
        string header,
        double width,
        System.Func<object, object?> getter) =>
        new()
        {
            Key = new FastFieldKey("UsedColorRow", property),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true
        };
}
