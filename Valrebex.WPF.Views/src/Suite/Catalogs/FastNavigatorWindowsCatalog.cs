using System.Collections.Generic;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for the Fast-backed Navigator: one row per open MDI window, showing its
/// title, view type and location.
/// </summary>
internal static class FastNavigatorWindowsCatalog
{
    /// <summary>
    /// Title is the only editable column and the only essential one; View and Location are
    /// read-only and optional. Rows must be NavigatorWindowRow or the cast throws.
    /// </summary>
    public static List<FastColumnDefinition> Create() =>
    [
        Col("Title", "Title", 160, r => ((NavigatorWindowRow)r).Title, false, true),
        Col("ViewType", "View", 140, r => ((NavigatorWindowRow)r).ViewType, true, false),
        Col("Location", "Location", 72, r => ((NavigatorWindowRow)r).Location, true, false),
    ];

    /// <summary>
    /// Unlike the other catalogs, essential can be switched off here, so individual columns may be
    /// hidden.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width,
        System.Func<object, object?> getter, bool readOnly = true, bool essential = true) =>
        new()
        {
            Key = new FastFieldKey(nameof(NavigatorWindowRow), property),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = essential,
            IsReadOnly = readOnly,
        };
}
