/*
 * Collects ordered sort descriptors for GridModelFluent.Sort, which runs the configure action and
 * then passes Descriptors to SetSort. By restarts the list; ThenBy appends tie-breakers. String
 * overloads first resolve a name to a column index.
 */
namespace Fast.Model;

public sealed class SortBuilder
{
    private readonly GridModel _model;
    private readonly List<SortDescriptor> _descriptors;

    public SortBuilder(GridModel model)
    {
        _model = model;
        _descriptors = new List<SortDescriptor>();
    }

    internal IReadOnlyList<SortDescriptor> Descriptors => _descriptors;

    /// <summary>Sort starts (or replaces) by a body column index.</summary>
    public SortBuilder By(int columnIndex, bool ascending = true)
    {
        // Clearing means By(1).ThenBy(2).By(0) leaves only column 0 ascending.
        _descriptors.Clear();
        _descriptors.Add(new SortDescriptor(columnIndex, ascending));
        return this;
    }

    /// <summary>
    /// Sort by a simple column reference: first try the column's stable key,
    /// then its effective header text on the primary header row.
    /// </summary>
    public SortBuilder By(string columnKey, bool ascending = true) =>
        By(ResolveColumn(columnKey), ascending);

    public SortBuilder ThenBy(int columnIndex, bool ascending = true)
    {
        _descriptors.Add(new SortDescriptor(columnIndex, ascending));
        return this;
    }

    public SortBuilder ThenBy(string columnKey, bool ascending = true) =>
        ThenBy(ResolveColumn(columnKey), ascending);

    private int ResolveColumn(string key)
    {
        // An exact key match through FindColumnIndex wins before the case-insensitive scan.
        int direct = _model.FindColumnIndex(key);
        if (direct >= 0) return direct;

        // Scans columns in index order, comparing key, title, short title, GridHeader and the text
        // on the last header row, ignoring case; the first column matching any of them wins.
        for (int column = 0; column < _model.Columns.Count; column++)
        {
            ColumnDef? def = _model.GetColumn(column);
            if (string.Equals(def?.Key, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(def?.Title, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(def?.ShortTitle, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(def?.GridHeader, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(_model.GetColumnHeaderText(_model.ColumnHeaderRows - 1, column),
                              key, StringComparison.OrdinalIgnoreCase))
            {
                return column;
            }
        }
        // No match throws rather than sorting by a default column.
        throw new ArgumentException($"No column with key or header '{key}' exists.", nameof(key));
    }
}
