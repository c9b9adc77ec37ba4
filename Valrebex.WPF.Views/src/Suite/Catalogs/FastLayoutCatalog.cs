/*
 * Builds the columns for a grid of LayoutPresetRow objects, all keyed under "LayoutPreset" and all
 * read-only. Plain columns are essential unless told otherwise, and only Comment is marked
 * non-essential. The two date columns are always essential and carry a DateTime value type and a
 * format string that the grid uses for display.
 */
using System.Collections.Generic;
using Valrebex.GridViewModels.Metadata;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for the layout-preset grid.</summary>
internal static class FastLayoutCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        return new List<FastColumnDefinition>
        {
            Col(nameof(LayoutPresetRow.IsCurrent), "C", 28, r => ((LayoutPresetRow)r).IsCurrent ? "▶" : "", essential: true),
            Col(nameof(LayoutPresetRow.Priority), "P", 56, r => ((LayoutPresetRow)r).Priority, essential: true),
            Col(nameof(LayoutPresetRow.Name), "Name", 110, r => ((LayoutPresetRow)r).Name, essential: true),
            Col(nameof(LayoutPresetRow.Comment), "Comment", 220, r => ((LayoutPresetRow)r).Comment, essential: false),
            DateCol(nameof(LayoutPresetRow.SavedUtcText), "Saved", 90, r => ((LayoutPresetRow)r).SavedUtcText, "yyyy-MM-dd"),
            DateCol(nameof(LayoutPresetRow.AutoSavedUtcText), "Auto-saved", 90, r => ((LayoutPresetRow)r).AutoSavedUtcText, "ddd HH:mm"),
        };
    }

    /// <summary>
    /// Formatting is left to the grid through FormatString and ValueType; the getter returns the
    /// raw value.
    /// </summary>
    private static FastColumnDefinition DateCol(string property, string header, double width, System.Func<object, object> getter, string format)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey("LayoutPreset", property),
            Header = header,
            Width = width,
            Getter = getter,
            FormatString = format,
            ValueType = typeof(System.DateTime),
            IsEssential = true,
            IsReadOnly = true,
        };
    }

    /// <summary>
    /// The essential argument defaults to true, so a call that omits it gives an essential column.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter, bool essential = true)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey("LayoutPreset", property),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = essential,
            IsReadOnly = true,
        };
    }
}
