/*
 * Stores grid display settings as plain values so they can be read from a GridControl, copied and
 * written back. FromGrid reads the model config, the engine's global row height override, the
 * header row and column counts and the nearest ToolBarStripHost. ApplyTo writes the same settings
 * back and then refreshes the grid. RepeatingColumnGroupMode and MaxRepeatingColumns are neither
 * read from the grid nor written to it, so they live only in this object and its clones.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Fast;
using Fast.Grid;
using Fast.Model;
using Fast.Wpf;

namespace Valrebex.WPF.Views.Suite;

public sealed class FastGridAppearance
{
    public bool ShowSelection { get; set; } = true;
    public bool ShowCurrentCell { get; set; } = true;
    public bool ShowEditBorder { get; set; } = true;
    public bool HideSelectionWhenInactive { get; set; }
    public bool ShowRowHeaderSelection { get; set; } = true;
    public bool ShowColumnHeaderSelection { get; set; } = true;
    public bool ShowAlternateRowColors { get; set; } = true;
    public bool ShowRowHeaders { get; set; } = true;
    public bool ShowColumnHeaders { get; set; } = true;
    public bool ShowRowHeaderNumbers { get; set; } = true;
    public bool ShowToolBar { get; set; } = true;
    /// <summary>
    /// Holds the name of a Fast.RowHeightMode member, parsed in ApplyTo without regard to case.
    /// </summary>
    public string RowHeightMode { get; set; } = "Identical";
    public int MaxVisibleRows { get; set; } = 8;
    /// <summary>
    /// Null means no override is requested; ApplyTo uses the value only when it is greater than
    /// zero.
    /// </summary>
    public double? IdenticalRowHeight { get; set; }
    public int FixedRows { get; set; }
    public int FixedColumns { get; set; }
    public bool AllowRowDragReorder { get; set; }
    public bool AllowColumnDragReorder { get; set; }
    public bool IsReadOnly { get; set; }
    public string RepeatingColumnGroupMode { get; set; } = "BySource";
    public int MaxRepeatingColumns { get; set; } = RepeatingFieldExpansion.DefaultMaxRepeatingColumns;

    /// <summary>
    /// Every property is a value type or a string, so the copy shares no mutable state with the
    /// source.
    /// </summary>
    public FastGridAppearance Clone()
    {
        return new FastGridAppearance
        {
            ShowSelection = ShowSelection,
            ShowCurrentCell = ShowCurrentCell,
            ShowEditBorder = ShowEditBorder,
            HideSelectionWhenInactive = HideSelectionWhenInactive,
            ShowRowHeaderSelection = ShowRowHeaderSelection,
            ShowColumnHeaderSelection = ShowColumnHeaderSelection,
            ShowAlternateRowColors = ShowAlternateRowColors,
            ShowRowHeaders = ShowRowHeaders,
            ShowColumnHeaders = ShowColumnHeaders,
            ShowRowHeaderNumbers = ShowRowHeaderNumbers,
            ShowToolBar = ShowToolBar,
            RowHeightMode = RowHeightMode,
            MaxVisibleRows = MaxVisibleRows,
            IdenticalRowHeight = IdenticalRowHeight,
            FixedRows = FixedRows,
            FixedColumns = FixedColumns,
            AllowRowDragReorder = AllowRowDragReorder,
            AllowColumnDragReorder = AllowColumnDragReorder,
            IsReadOnly = IsReadOnly,
            RepeatingColumnGroupMode = RepeatingColumnGroupMode,
            MaxRepeatingColumns = MaxRepeatingColumns
        };
    }

    public static FastGridAppearance FromGrid(GridControl grid)
    {
        var config = grid.Model.Config;
        var globalHeightOverride = grid.Engine.GlobalRowHeightOverride;

        var appearance = new FastGridAppearance
        {
            ShowSelection = config.ShowSelection,
            ShowCurrentCell = config.ShowCurrentCell,
            ShowEditBorder = config.ShowEditBorder,
            HideSelectionWhenInactive = config.HideSelectionWhenInactive,
            ShowRowHeaderSelection = config.ShowRowHeaderSelection,
            ShowColumnHeaderSelection = config.ShowColumnHeaderSelection,
            ShowAlternateRowColors = config.ShowAlternateRowColors,
            ShowRowHeaders = grid.Model.RowHeaderColumns > 0,
            ShowColumnHeaders = grid.Model.ColumnHeaderRows > 0,
            ShowRowHeaderNumbers = config.ShowRowHeaderNumbers,
            ShowToolBar = TryFindToolBarHost(grid, out var toolHost) ? toolHost.ShowToolBar : true,
            RowHeightMode = config.RowHeightMode.ToString(),
            MaxVisibleRows = Math.Max(1, config.MaxVisibleRows),
            IdenticalRowHeight = globalHeightOverride is > 0 ? globalHeightOverride : null,
            FixedRows = Math.Max(0, config.FixedRows),
            FixedColumns = Math.Max(0, config.FixedColumns),
            AllowRowDragReorder = config.AllowRowDragReorder,
            AllowColumnDragReorder = config.AllowColumnDragReorder,
            IsReadOnly = config.IsReadOnly,
            RepeatingColumnGroupMode = "BySource",
            MaxRepeatingColumns = RepeatingFieldExpansion.DefaultMaxRepeatingColumns
        };

        return appearance;
    }

    /// <summary>Applies all safe grid appearance settings. ToolBar visibility is applied only if a <see cref="ToolBarStripHost"/> exists.</summary>
    public void ApplyTo(GridControl grid)
    {
        var config = grid.Model.Config;
        config.ShowSelection = ShowSelection;
        config.ShowCurrentCell = ShowCurrentCell;
        config.ShowEditBorder = ShowEditBorder;
        config.HideSelectionWhenInactive = HideSelectionWhenInactive;
        config.ShowRowHeaderSelection = ShowRowHeaderSelection;
        config.ShowColumnHeaderSelection = ShowColumnHeaderSelection;
        config.ShowAlternateRowColors = ShowAlternateRowColors;
        config.ShowRowHeaderNumbers = ShowRowHeaderNumbers;
        config.MaxVisibleRows = Math.Max(1, MaxVisibleRows);
        config.FixedRows = Math.Max(0, FixedRows);
        config.FixedColumns = Math.Max(0, FixedColumns);
        config.AllowRowDragReorder = AllowRowDragReorder;
        config.AllowColumnDragReorder = AllowColumnDragReorder;
        config.IsReadOnly = IsReadOnly;

        // Text that matches no member falls back to Identical. The mode is set before the override
        // step below because that step tests the new mode.
        config.RowHeightMode = Enum.TryParse<Fast.RowHeightMode>(RowHeightMode, ignoreCase: true, out var mode)
            ? mode
            : Fast.RowHeightMode.Identical;

        // A positive height always sets the override. Without one, the override is cleared only
        // when the mode is not Identical, so an Identical grid keeps any override it already had.
        if (IdenticalRowHeight is > 0)
        {
            grid.Engine.GlobalRowHeightOverride = IdenticalRowHeight;
        }
        else if (config.RowHeightMode != Fast.RowHeightMode.Identical)
        {
            grid.Engine.GlobalRowHeightOverride = null;
        }

        if (ShowRowHeaders)
        {
            // A missing header column is restored as exactly one column, and an existing count is
            // left as it is.
            if (grid.Model.RowHeaderColumns <= 0)
            {
                grid.HeaderColumns(1);
            }
        }
        else
        {
            grid.HideRowHeaders();
        }

        if (ShowColumnHeaders)
        {
            if (grid.Model.ColumnHeaderRows <= 0)
            {
                grid.HeaderRows(1);
            }
        }
        else
        {
            grid.HideColumnHeaders();
        }

        // If no host is found, the ShowToolBar value is not applied.
        if (TryFindToolBarHost(grid, out var toolHost))
        {
            toolHost.ShowToolBar = ShowToolBar;
            toolHost.UpdateStripVisibility();
        }

        // Runs after all config and header changes, so the grid redraws once with the final
        // settings.
        grid.Refresh();
    }

    public static bool TryFindToolBarHost(DependencyObject from, out ToolBarStripHost host)
    {
        // Starts at the given element itself, then climbs through visual parents and uses the
        // logical parent only when there is no visual parent. It stops at the first
        // ToolBarStripHost found, or when no parent remains.
        for (var current = from; current is not null; current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current))
        {
            if (current is ToolBarStripHost found)
            {
                host = found;
                return true;
            }
        }

        // Returns a null host on failure, so callers must check the returned bool before using the
        // host.
        host = null!;
        return false;
    }
}
