using Fast.Model;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Wraps comma-separated string column getter/setter in the host catalog so
/// Fast's check-list editor edits a <see cref="CsvText"/> value. The
/// underlying host model and column metadata stay unchanged.
/// </summary>
internal static class FastCsvCheckListColumnWiring
{
    /// <summary>
    /// Idempotent: a column already typed as CsvText is left as is, so wiring twice does not wrap
    /// the getter twice.
    /// </summary>
    public static void Wire(FastColumnDefinition col)
    {
        if (col.ValueType == typeof(Fast.Model.CsvText))
        {
            return;
        }

        var innerGet = col.Getter;
        var innerSet = col.Setter;

        col.ValueType = typeof(Fast.Model.CsvText);
        col.Getter = row => ToCsv(innerGet?.Invoke(row));
        // A read-only column with no setter stays without one.
        col.Setter = innerSet is null
                         ? null
                         : (row, value) => innerSet(row, FromCsv(value));
    }

    private static CsvText ToCsv(object? raw) => raw switch
    {
        CsvText c => c,
        string s => new CsvText(s),
        null => new CsvText(string.Empty),
        _ => new CsvText(raw.ToString() ?? string.Empty)
    };

    private static string FromCsv(object? value) => value switch
    {
        CsvText c => c.Text,
        string s => s,
        null => string.Empty,
        _ => value.ToString() ?? string.Empty
    };
}
