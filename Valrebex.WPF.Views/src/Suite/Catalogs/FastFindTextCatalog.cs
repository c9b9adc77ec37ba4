/*
 * Builds six read-only columns for the Find/Replace "Match value" results grid from a spec table.
 * Each getter casts the row object directly to FindTextMatchRow, so any other row type throws. Col
 * gives each column a full title, an abbreviated short title and a tooltip taken from the spec.
 */
using Valrebex.GridViewModels.Grids;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// FAST column catalog for the Find/Replace &quot;Match value&quot; mode results grid —
/// 6 static bindings matching <see cref="FindTextMatchRow"/>
/// (Sample, Analyte, A type, S type, Field, Value).
/// </summary>
internal static class FastFindTextCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // Tuple order is property, header, title, width, getter and tooltip; in every spec shown
        // the tooltip repeats the title.
        ReadOnlySpan<(string, string, string, double, Func<object, object?>, string)> specs =
        [
            ("SamplePath", "Sample", "Sample file path", 160, r => ((FindTextMatchRow)r).SamplePath, "Sample file path"),
            ("CompoundName", "Analyte", "Analyte name", 120, r => ((FindTextMatchRow)r).CompoundName, "Analyte name"),
            ("CompoundType", "A type", "Analyte type", 80, r => ((FindTextMatchRow)r).CompoundType, "Analyte type"),
            ("SampleType", "S type", "Sample type", 90, r => ((FindTextMatchRow)r).SampleType, "Sample type"),
            ("FieldName", "Field", "Field name where text was found", 72, r => ((FindTextMatchRow)r).FieldName, "Field name where text was found"),
            ("Value", "Value", "Field value containing the search text", 140, r => ((FindTextMatchRow)r).Value, "Field value containing the search text")
        ];

        var list = new List<FastColumnDefinition>(specs.Length);
        foreach (var (property, header, title, width, getter, tooltip) in specs)
        {
            list.Add(Col(property, header, title, width, getter, tooltip));
        }

        return list;
    }

    private static FastColumnDefinition Col(string property, string header, string title,
                                            double width, Func<object, object?> getter, string tooltip)
    {
        // The short title is derived from the header, not the longer title, through
        // Fast.Caption.Abbreviate with a length of 10.
        var shortTitle = Fast.Caption.Abbreviate(header, 10);
        return new FastColumnDefinition
        {
            Key = new FastFieldKey("FindTextMatchRow", property),
            Title = title,
            Header = header,
            ShortTitle = shortTitle,
            Width = width,
            Getter = getter,
            Tooltip = tooltip,
            IsEssential = true,
            IsReadOnly = true
        };
    }
}
