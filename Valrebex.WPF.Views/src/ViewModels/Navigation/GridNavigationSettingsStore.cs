using System.Runtime.CompilerServices;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Stores per-grid automatic navigation settings so menu toggles update live without
/// relying on the active host window or flow child.
/// </summary>
internal static class GridNavigationSettingsStore
{
    /// <summary>
    /// Keyed weakly on the grid, so settings disappear when the grid is collected.
    /// </summary>
    private static readonly ConditionalWeakTable<object, GridNavigationSettings> ByGrid = new();

    public static GridNavigationSettings Get(object grid)
    {
        // Creates default settings on the first request for a grid.
        return ByGrid.GetOrCreateValue(grid);
    }

    public static void Set(object grid, GridNavigationSettings settings)
    {
        // Stores a clone, so later edits to the caller's instance do not leak in.
        ByGrid.AddOrUpdate(grid, settings.Clone());
    }

    public static void ApplyDefaults(object grid, GridNavigationSettings defaults)
    {
        Set(grid, defaults);
    }
}
