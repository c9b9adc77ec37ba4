namespace Fast.Model;

/// <summary>
/// Writes straight into the given config object; the grid is notified by the caller once the
/// configure action returns.
/// </summary>
public sealed class ConfigBuilder
{
    private readonly GridConfig _cfg;

    public ConfigBuilder(GridConfig config)
    {
        _cfg = config;
    }

    public ConfigBuilder Theme(string name)
    {
        _cfg.ThemeName = name;
        return this;
    }

    public ConfigBuilder Language(string code)
    {
        _cfg.LanguageCode = code;
        return this;
    }

    public ConfigBuilder Layout(string name)
    {
        _cfg.LayoutName = name;
        return this;
    }

    public ConfigBuilder Zoom(double zoom)
    {
        // Zoom is clamped to 0.5–2; for example 3 becomes 2 and 0.2 becomes 0.5.
        _cfg.Zoom = Math.Clamp(zoom, 0.5, 2d);
        return this;
    }

    public ConfigBuilder RowHeightMode(RowHeightMode mode)
    {
        _cfg.RowHeightMode = mode;
        return this;
    }

    public ConfigBuilder MaxVisibleRows(int count)
    {
        // At least one row stays visible; 0 or a negative count becomes 1.
        _cfg.MaxVisibleRows = Math.Max(1, count);
        return this;
    }

    public ConfigBuilder SortIndicatorRight(bool right = true)
    {
        _cfg.SortIndicatorRight = right;
        return this;
    }

    public ConfigBuilder ListBindingGroupMode(ListBindingGroupMode mode)
    {
        _cfg.ListBindingGroupMode = mode;
        return this;
    }

    public ConfigBuilder InitialAutoFitColumnHeaderHeight(bool enabled = true)
    {
        _cfg.InitialAutoFitColumnHeaderHeight = enabled;
        return this;
    }

    public ConfigBuilder OpenUrlOnClick(bool enabled = true)
    {
        _cfg.OpenUrlOnClick = enabled;
        return this;
    }

    /// <summary>
    /// Shows the row index (1, 2, 3…) in the row header when no explicit
    /// header text is set — the rule applies uniformly to every row.
    /// </summary>
    public ConfigBuilder RowHeaderNumbers(bool enabled = true, int start = 1)
    {
        _cfg.ShowRowHeaderNumbers = enabled;
        // The start value is stored even when numbering is disabled, so turning it on later keeps
        // the chosen start.
        _cfg.RowHeaderNumberStart = start;
        return this;
    }

    public ConfigBuilder FixedRows(int rows)
    {
        // Negative counts become zero fixed rows.
        _cfg.FixedRows = Math.Max(0, rows);
        return this;
    }

    public ConfigBuilder FixedColumns(int columns)
    {
        // Negative counts become zero fixed columns.
        _cfg.FixedColumns = Math.Max(0, columns);
        return this;
    }

    /// <summary>
    /// Rows are set before columns, and each is clamped separately at zero.
    /// </summary>
    public ConfigBuilder FreezePanes(int rows, int columns) => FixedRows(rows).FixedColumns(columns);

    public ConfigBuilder ContextMenuRowColumnManipulation(bool enabled = true)
    {
        _cfg.ContextMenuRowColumnManipulation = enabled;
        return this;
    }

    /// <summary>
    /// Shows or hides the selection's visual representation (shade + outline).
    /// Hiding it does not change how range-based operations resolve.
    /// </summary>
    public ConfigBuilder ShowSelection(bool show = true)
    {
        _cfg.ShowSelection = show;
        return this;
    }

    /// <summary>Hides the selection (equivalent to showing nothing).</summary>
    public ConfigBuilder HideSelection() => ShowSelection(false);

    /// <summary>
    /// Shows (<c>true</c>) or hides (<c>false</c>) the highlight of a
    /// selection marked as header-intersecting on its row-header side.
    /// </summary>
    public ConfigBuilder ShowRowHeaderSelection(bool show = true)
    {
        _cfg.ShowRowHeaderSelection = show;
        return this;
    }

    /// <summary>
    /// Shows (<c>true</c>) or hides (<c>false</c>) the highlight of a
    /// selection marked as header-intersecting on its column-header side.
    /// </summary>
    public ConfigBuilder ShowColumnHeaderSelection(bool show = true)
    {
        _cfg.ShowColumnHeaderSelection = show;
        return this;
    }

    /// <summary>
    /// Shows or hides the highlight of any selection marked as intersecting a
    /// header band.
    /// </summary>
    public ConfigBuilder ShowHeaderSelection(bool show = true)
    {
        _cfg.ShowHeaderSelection = show;
        return this;
    }

    /// <summary>Hides every header selection highlight.</summary>
    public ConfigBuilder HideHeaderSelection() => ShowHeaderSelection(false);

    /// <summary>
    /// Shows or hides the alternate row shading that spans the full grid width.
    /// </summary>
    public ConfigBuilder ShowAlternateRowColors(bool show = true)
    {
        _cfg.ShowAlternateRowColors = show;
        return this;
    }

    /// <summary>Hides full-width alternate row colors.</summary>
    public ConfigBuilder HideAlternateRowColors() => ShowAlternateRowColors(false);

    /// <summary>
    /// Shows or hides the keyboard/focus current-cell indicator.
    /// </summary>
    public ConfigBuilder ShowCurrentCell(bool show = true)
    {
        _cfg.ShowCurrentCell = show;
        return this;
    }

    /// <summary>Hides the current-cell indicator.</summary>
    public ConfigBuilder HideCurrentCell() => ShowCurrentCell(false);

    /// <summary>
    /// Shows or hides the accent edit border around the composite edit host.
    /// </summary>
    public ConfigBuilder ShowEditBorder(bool show = true)
    {
        _cfg.ShowEditBorder = show;
        return this;
    }

    /// <summary>Hides the composite edit host border.</summary>
    public ConfigBuilder HideEditBorder() => ShowEditBorder(false);

    /// <summary>
    /// When <paramref name="hide"/> is true and the table is inactive, the selection shading
    /// appears only once the user starts navigating with the keyboard or
    /// mouse.
    /// </summary>
    public ConfigBuilder HideSelectionWhenInactive(bool hide = true)
    {
        _cfg.HideSelectionWhenInactive = hide;
        return this;
    }

    public ConfigBuilder ReadOnly(bool readOnly = true)
    {
        _cfg.IsReadOnly = readOnly;
        return this;
    }

    /// <summary>
    /// Allows dragging a non-fixed row within its scroll region.
    /// </summary>
    public ConfigBuilder AllowRowDragReorder(bool enabled = true)
    {
        _cfg.AllowRowDragReorder = enabled;
        return this;
    }

    /// <summary>
    /// Allows dragging a non-fixed body column.
    /// </summary>
    public ConfigBuilder AllowColumnDragReorder(bool enabled = true)
    {
        _cfg.AllowColumnDragReorder = enabled;
        return this;
    }

    public ConfigBuilder AllowSort(bool enabled = true)
    {
        _cfg.AllowSort = enabled;
        return this;
    }

    public ConfigBuilder NaturalSort(bool enabled = true)
    {
        _cfg.NaturalSort = enabled;
        return this;
    }
}
