/*
 * Creates event handlers that reload a grid view when a coordinator raises an event. Each handler
 * asks a GridNavigationGate predicate whether the sender may be followed, and returns early if not
 * or if the view is not loaded. Otherwise it runs the reload while publishing for the grid is
 * suppressed.
 */
using System;
using System.Windows;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Builds guarded reload handlers for grid coordinator entities.</summary>
internal static class CoordinatorReloadHandlers
{
    public static EventHandler CreateSampleFollowHandler(FrameworkElement view, object grid, Action reload) =>
        CreateFollowHandler(view, grid, reload, GridNavigationGate.CanFollowSample);

    public static EventHandler CreateResultFollowHandler(FrameworkElement view, object grid, Action reload) =>
        CreateFollowHandler(view, grid, reload, GridNavigationGate.CanFollowResult);

    private static EventHandler CreateFollowHandler(
        FrameworkElement view,
        object grid,
        Action reload,
        Func<object, FrameworkElement, object, bool> canFollow) =>
        (sender, _) =>
        {
            if (!canFollow(sender, view, grid) || !view.IsLoaded)
            {
                return;
            }

            // The using scope keeps suppression active for the whole reload and ends it when
            // reload returns or throws.
            using var publishSuppression = GridNavigationGate.SuppressPublish(grid);
            reload();
        };
}
