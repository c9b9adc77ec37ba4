/*
 * Builds the seven columns of the Field Registration editor from a spec table. Key, Source and
 * Property are read-only, and the four header, format and description columns are flagged
 * editable. Getters cast the row object directly to FieldRegistrationRow, so other row types
 * throw, and Col assigns no setter to any column.
 */
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// FAST column catalog for the Field Registration editor — 7 static bindings
/// matching <see cref="FieldRegistrationEditor.FieldRegistrationRow"/>
/// (Key, Source, Property, Long, Short, Format, Description).
/// </summary>
internal static class FastFieldRegistrationCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // Tuple order is property, header, width, getter and the read-only flag.
        ReadOnlySpan<(string, string, double, Func<object, object?>, bool)> specs =
        [
            ("Key", "Key", 250, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).Key, true),
            ("Source", "Source", 180, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).Source, true),
            ("Property", "Property", 150, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).Property, true),
            ("LongHeader", "Long hdr", 140, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).LongHeader, false),
            ("ShortHeader", "Short hdr", 120, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).ShortHeader, false),
            ("Format", "Format", 80, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).Format, false),
            ("Description", "Description", 300, r => ((Valrebex.WPF.Views.Utilities.FieldRegistrationEditor.FieldRegistrationRow)r).Description, false)
        ];

        var list = new List<FastColumnDefinition>(specs.Length);
        foreach (var (property, header, width, getter, readOnly) in specs)
        {
            list.Add(Col(property, header, width, getter, readOnly));
        }

        return list;
    }

    private static FastColumnDefinition Col(string property, string header, double width,
                                            Func<object, object?> getter, bool readOnly = false)
    {
        // Title comes from GridMetadata.TitleFor on the header text, while Header keeps the short
        // form such as "Long hdr".
        return new FastColumnDefinition
        {
            Key = new FastFieldKey("FieldRegistrationRow", property),
            Title = Valrebex.GridViewModels.Metadata.GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = readOnly
        };
    }
}
