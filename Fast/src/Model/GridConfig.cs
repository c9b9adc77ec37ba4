using System.Collections.Generic;

namespace Fast.Model;

/// <summary>
/// Grid-wide settings captured at element creation.
/// <see cref="IsReadOnly"/> is the grid's single read-only switch.
/// </summary>
public sealed class GridConfig
{
    /// <summary>
    /// 1.0 is the unscaled size.
    /// </summary>
    public double Zoom { get; set; } = 1.0;
    public RowHeightMode RowHeightMode { get; set; } = RowHeightMode.Identical;
    public string? ThemeName { get; set; }
    public string? LanguageCode { get; set; }

    public int MaxVisibleRows { get; set; } = 20;
    public bool SortIndicatorRight { get; set; } = true;

    /// <summary>
    /// Whether the column header height is fitted to its content initially.
    /// </summary>
    public bool InitialAutoFitColumnHeaderHeight { get; set; } = true;
    public bool ShowRowHeaderNumbers { get; set; } = true;
    public int RowHeaderNumberStart { get; set; } = 1;
    /// <summary>
    /// FixedRows and FixedColumns default to zero.
    /// </summary>
    public int FixedRows { get; set; }
    public int FixedColumns { get; set; }
    public bool ShowSelection { get; set; } = true;
    public bool ShowRowHeaderSelection { get; set; } = true;
    public bool ShowColumnHeaderSelection { get; set; } = true;

    /// <summary>Sets row and column header selection highlight at the same time.</summary>
    public bool ShowHeaderSelection
    {
        // Reads true only when both flags are true. If just one of them was turned off
        // individually, this reports false.
        get => this.ShowRowHeaderSelection && this.ShowColumnHeaderSelection;
        // The chained assignment writes the same value to both flags, so afterwards the getter
        // returns exactly the value that was set.
        set => this.ShowRowHeaderSelection = this.ShowColumnHeaderSelection = value;
    }

    /// <summary>
    /// When <see langword="true"/>, selection colors only show while the grid
    /// has keyboard focus.
    /// </summary>
    public bool HideSelectionWhenInactive { get; set; }

    public bool ShowAlternateRowColors { get; set; } = true;
    public bool ShowCurrentCell { get; set; } = true;
    public bool ShowEditBorder { get; set; } = true;

    /// <summary>Whether the grid is read-only.</summary>
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Allows dragging a fixed row header (by its grip) to reorder the fixed
    /// rows; every other row stays fixed in its place.
    /// </summary>
    public bool AllowRowDragReorder { get; set; }

    /// <summary>
    /// Allows dragging a fixed column header (content or indicator sense) to
    /// reorder the fixed columns; content there only ever sorts on release.
    /// </summary>
    public bool AllowColumnDragReorder { get; set; }

    /// <summary>
    /// Whether the default context menus hold the
    /// row &amp; column manipulation group (insert/delete rows, insert/delete
    /// columns).
    /// </summary>
    public bool ContextMenuRowColumnManipulation { get; set; }

    /// <summary>
    /// Sorting and natural ordering are on by default. OpenUrlOnClick and the drag-reorder flags
    /// stay off unless set.
    /// </summary>
    public bool AllowSort { get; set; } = true;
    public bool NaturalSort { get; set; } = true;
    public bool OpenUrlOnClick { get; set; }

    /// <summary>List-binding grouping of a column set or row set.</summary>
    public ListBindingGroupMode ListBindingGroupMode { get; set; }

    /// <summary>Display layout of a result file, most recently applied.</summary>
    public string? LayoutName { get; set; }
}
