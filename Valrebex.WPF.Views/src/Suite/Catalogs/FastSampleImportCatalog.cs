/*
 * Builds three read-only columns that show a MethodSampleImport row's Field, ImportSource and
 * ImportRegex. Each getter casts its row to MethodSampleImport, so any other row type throws.
 */
namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Catalog for the sample-import job grid.</summary>
internal static class FastSampleImportCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The capacity matches the three columns.
        List<FastColumnDefinition> cols = new(3)
        {
            Col("Field",        "Field",   110, r => ((Valrebex.Core.Models.Method.MethodSampleImport)r).Field),
            Col("ImportSource", "Source",  110, r => ((Valrebex.Core.Models.Method.MethodSampleImport)r).ImportSource),
            Col("ImportRegex",  "Regex",   120, r => ((Valrebex.Core.Models.Method.MethodSampleImport)r).ImportRegex)
        };
        return cols;
    }

    /// <summary>
    /// Every column is essential and read-only, and takes its title from GridMetadata.TitleFor
    /// applied to its short header.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, Func<object, object?> getter) => new()
    {
        Key         = new FastFieldKey("MethodSampleImport", property),
        Title       = Valrebex.GridViewModels.Metadata.GridMetadata.TitleFor(header),
        Header      = header,
        Width       = width,
        Getter      = getter,
        IsEssential = true,
        IsReadOnly  = true
    };
}
