/*
 * Defines the six columns of the saved layout grid, all keyed under MethodEditorLayout and marked
 * essential. Every getter casts its row to MethodEditorLayoutRow, so a row of any other type
 * throws when a cell is read.
 */
using System.Collections.Generic;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for the Fast-backed Method Editor's saved layouts: one row per layout.
/// </summary>
internal static class FastMethodEditorLayoutCatalog
{
    public static List<FastColumnDefinition> Create() =>
    [
        Col("IsCurrent", "C", 28, r => ((MethodEditorLayoutRow)r).IsCurrent ? "▶" : "", true),
        Col("Priority", "P", 56, r => ((MethodEditorLayoutRow)r).Priority, false),
        Col("Name", "Name", 110, r => ((MethodEditorLayoutRow)r).Name, true),
        Col("Comment", "Comment", 220, r => ((MethodEditorLayoutRow)r).Comment, true),
        DateCol("SavedUtcText", "Saved", 132, r => ((MethodEditorLayoutRow)r).SavedUtcText),
        DateCol("AutoSavedUtcText", "Auto-saved", 132, r => ((MethodEditorLayoutRow)r).AutoSavedUtcText),
    ];

    /// <summary>
    /// Date columns are always read-only and typed as DateTime with the "DateTime" format string;
    /// this is the same string the method file catalog gets from nameof(FastDateFormat.DateTime).
    /// </summary>
    private static FastColumnDefinition DateCol(string property, string header, double width, System.Func<object, object?> getter) =>
        new()
        {
            Key = new FastFieldKey("MethodEditorLayout", property),
            Header = header,
            Width = width,
            Getter = getter,
            FormatString = "DateTime",
            ValueType = typeof(System.DateTime),
            IsEssential = true,
            IsReadOnly = true,
        };

    /// <summary>
    /// readOnly defaults to true, so a column becomes editable only when a caller passes false.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object?> getter, bool readOnly = true) =>
        new()
        {
            Key = new FastFieldKey("MethodEditorLayout", property),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = readOnly,
        };
}
