namespace Fast.Model;

/// <summary>
/// Fluent configuration surface on the headless document.
/// Styling the data grid is done with these fluent APIs: <c>grid.Column(2, c =&gt; c.AlignLeft())</c>,
/// <c>grid.Row(3, r =&gt; r.Style(s =&gt; s.Background("#FFEE00")))</c>,
/// <c>grid.Cell(2, 8, cell =&gt; cell.Value(42).Style(s =&gt; s.Bold()))</c>.
/// </summary>
public static class GridModelFluent
{
    public static T Data<T>(this T grid, IDictionary<string, object?>? data) where T : IFluentGrid<T>
    {
        grid.Model.SetData(data);
        return grid;
    }

    public static T Dimensions<T>(this T grid, int rows, int columns) where T : IFluentGrid<T>
    {
        grid.Model.SetDimensions(rows, columns);
        return grid;
    }

    public static T Column<T>(this T grid, int index, Action<ColumnBuilder> configure) where T : IFluentGrid<T>
    {
        // The change is raised after the configure action finishes, so one notification covers all
        // the builder calls made inside it.
        configure(new ColumnBuilder(grid.Model, index));
        grid.Model.RaiseChanged();
        return grid;
    }

    /// <summary>
    /// Addresses a column by <see cref="ColumnDef.Key"/>, creating it at the end
    /// when absent (the next free index is the column count). The configuration
    /// applies either way.
    /// </summary>
    public static T Column<T>(this T grid, string key, Action<ColumnBuilder> configure) where T : IFluentGrid<T>
    {
        GridModel model = grid.Model;
        int index = model.FindColumnIndex(key);
        if (index < 0)
        {
            // A key that is not found appends a new column at index ColumnCount, after the last
            // existing column.
            index = model.ColumnCount; // columns are dense on the model side
            model.GetOrCreateColumn(index).Key = key;
        }
        configure(new ColumnBuilder(model, index));
        model.RaiseChanged();
        return grid;
    }

    /// <summary>
    /// Assigns schema keys to body columns at indices 0..n-1, so typed object
    /// bindings can address columns by key.
    /// </summary>
    public static T Columns<T>(this T grid, params ReadOnlySpan<string> keys) where T : IFluentGrid<T>
    {
        for (int i = 0; i < keys.Length; i++)
            grid.Model.GetOrCreateColumn(i).Key = keys[i];
        grid.Model.RaiseChanged();
        return grid;
    }

    /// <summary>
    /// Configures the row at <paramref name="index"/>, creating it when absent.
    /// </summary>
    public static T Row<T>(this T grid, int index, Action<RowBuilder> configure) where T : IFluentGrid<T>
    {
        configure(new RowBuilder(grid.Model, index));
        grid.Model.RaiseChanged();
        return grid;
    }

    public static T Cell<T>(this T grid, int row, int col, Action<CellBuilder> configure) where T : IFluentGrid<T>
    {
        configure(new CellBuilder(grid.Model, row, col));
        grid.Model.RaiseChanged();
        return grid;
    }

    public static T Merge<T>(this T grid, int row, int col, int rowSpan, int colSpan) where T : IFluentGrid<T>
    {
        // Unlike the other members, Merge and Sort raise no change notification here.
        grid.Model.AddMerge(row, col, rowSpan, colSpan);
        return grid;
    }

    public static T HeaderRows<T>(this T grid, int count) where T : IFluentGrid<T>
    {
        // Negative counts become zero, which hides the column headers.
        grid.Model.ColumnHeaderRows = Math.Max(0, count);
        grid.Model.RaiseChanged();
        return grid;
    }

    public static T HeaderColumns<T>(this T grid, int count) where T : IFluentGrid<T>
    {
        grid.Model.RowHeaderColumns = Math.Max(0, count);
        grid.Model.RaiseChanged();
        return grid;
    }

    public static T HideRowHeaders<T>(this T grid) where T : IFluentGrid<T> => grid.HeaderColumns(0);

    public static T HideColumnHeaders<T>(this T grid) where T : IFluentGrid<T> => grid.HeaderRows(0);

    public static T Options<T>(this T grid, Action<ConfigBuilder> configure) where T : IFluentGrid<T>
    {
        configure(new ConfigBuilder(grid.Model.Config));
        grid.Model.RaiseChanged();
        return grid;
    }

    public static T HeaderCell<T>(this T grid, int headerRow, int col, Action<HeaderCellBuilder> configure)
        where T : IFluentGrid<T>
    {
        GridModel model = grid.Model;
        var key = (headerRow, col);
        // A header cell definition is created on first use and reused by later calls for the same
        // position.
        if (!model.ColumnHeaderCells.TryGetValue(key, out HeaderCellDef? def))
            model.ColumnHeaderCells[key] = def = new HeaderCellDef();
        configure(new HeaderCellBuilder(def));
        // Make sure the band exists.
        if (headerRow >= model.ColumnHeaderRows)
            model.ColumnHeaderRows = headerRow + 1;
        model.RaiseChanged();
        return grid;
    }

    public static T RowHeaderCell<T>(this T grid, int row, int headerCol, Action<HeaderCellBuilder> configure)
        where T : IFluentGrid<T>
    {
        GridModel model = grid.Model;
        var key = (row, headerCol);
        if (!model.RowHeaderCells.TryGetValue(key, out HeaderCellDef? def))
            model.RowHeaderCells[key] = def = new HeaderCellDef();
        configure(new HeaderCellBuilder(def));
        // A header column beyond the current band enlarges the row-header band to include it.
        if (headerCol >= model.RowHeaderColumns)
            model.RowHeaderColumns = headerCol + 1;
        model.RaiseChanged();
        return grid;
    }

    public static T Sort<T>(this T grid, Action<SortBuilder> configure) where T : IFluentGrid<T>
    {
        var sort = new SortBuilder(grid.Model);
        configure(sort);
        // The descriptors are applied only after configure returns, so only the last By and its
        // ThenBy calls take effect.
        grid.Model.SetSort(sort.Descriptors);
        return grid;
    }

    /// <summary>
    /// Applies several configuration changes as one notification.
    /// </summary>
    public static T Batch<T>(this T grid, Action<T> configure) where T : IFluentGrid<T>
    {
        // EndUpdate runs in finally, so an exception inside configure still closes the update and
        // no update is left open.
        grid.Model.BeginUpdate();
        try
        {
            configure(grid);
        }
        finally
        {
            grid.Model.EndUpdate();
        }
        return grid;
    }
}
