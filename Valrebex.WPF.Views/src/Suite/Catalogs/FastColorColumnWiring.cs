/*
 * Replaces one catalog column, found by property name, with a copy that presents a hex string as a
 * Color. The copy is editable, has value type Color, and converts through ColorEditorCatalog on
 * both read and write. All other settings are carried over from the original definition.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastColorColumnWiring
{
    /// <summary>Make a string-typed hex color column behave as a real <see cref="Color"/>:
    /// editable, value type <see cref="Color"/>, read/write through one shared hex format.</summary>
    public static void WireStringColorColumn(System.Collections.Generic.IList<FastColumnDefinition> catalog, string propertyName)
    {
        int index = -1;
        FastColumnDefinition? definition = null;
        // Only the first ordinal match on PropertyName is replaced; SourceObjectName is not
        // checked. If no column matches, the catalog is left unchanged.
        for (int i = 0; i < catalog.Count; i++)
        {
            if (System.String.Equals(catalog[i].Key.PropertyName, propertyName, System.StringComparison.Ordinal))
            {
                index = i;
                definition = catalog[i];
                break;
            }
        }
        if (definition == null || index < 0)
        {
            return;
        }
        // The original delegates are captured so that the new getter and setter wrap them. If
        // there was no setter, the new column's setter stays null despite IsReadOnly being false.
        System.Func<object, object?>? innerGet = definition.Getter;
        System.Action<object, object?>? innerSet = definition.Setter;
        // The slot is assigned a new definition, so code still holding the old object sees none of
        // these changes.
        catalog[index] = new FastColumnDefinition
        {
            Key = definition.Key,
            Title = definition.Title,
            Header = definition.Header,
            ShortTitle = definition.ShortTitle,
            CaptionKey = definition.CaptionKey,
            Width = definition.Width,
            FormatString = definition.FormatString,
            Tooltip = definition.Tooltip,
            IsReadOnly = false,
            EditableIndicator = true,
            IsEssential = definition.IsEssential,
            ValueType = typeof(Color),
            ContentAlignment = definition.ContentAlignment,
            SourceList = definition.SourceList,
            ColorGetter = definition.ColorGetter,
            IsReadOnlyForRow = definition.IsReadOnlyForRow,
            HeaderRotation = definition.HeaderRotation,
            Getter = row =>
            {
                object? raw = innerGet?.Invoke(row);
                // A Color passes through unchanged and a string is parsed with ParseMediaColor.
                // Anything else, including null, becomes Transparent.
                return raw is Color c ? c
                    : raw is string hex ? ColorEditorCatalog.ParseMediaColor(hex)
                    : Colors.Transparent;
            },
            Setter = innerSet == null ? null : (row, value) =>
            {
                // A Color is formatted back to hex and a string is written as is.
                string? hex = value is Color c ? ColorEditorCatalog.FormatMediaColor(c)
                    : value as string;
                // Any other value, including null, is dropped without writing.
                if (hex == null)
                {
                    return;
                }
                innerSet(row, hex);
            },
        };
    }
}
