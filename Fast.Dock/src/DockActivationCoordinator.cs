/*
 * When a dock control's content becomes active, clears the active content of every other dock in
 * the same window, then refreshes the captions of floating dock windows across the application. A
 * static depth counter keeps this non-reentrant: any call that arrives while a clearing pass is
 * running returns at once.
 */
using System.Windows;
using Fast.Dock.Controls;

namespace Fast.Dock;

internal static class DockActivationCoordinator
{
    private static int _depth;

    public static void OnContentActivated(DockControl source)
    {
        if (source == null)
        {
            return;
        }

        // Nested call from inside the clearing loop below; skip it so the other docks are not
        // reprocessed.
        if (_depth > 0)
        {
            return;
        }

        if (source.SuspendFocusManagement || source.SuspendActiveContentSynchronization)
        {
            return;
        }

        if (!source.IsLoaded)
        {
            return;
        }

        var window = Window.GetWindow(source);
        if (window == null)
        {
            return;
        }

        // The finally block restores the counter even if a setter throws, so later activations are
        // not blocked forever.
        _depth++;
        try
        {
            foreach (var dock in window.FindVisualChildren<DockControl>())
            {
                if (dock == source)
                {
                    continue;
                }
                if (dock.SuspendFocusManagement || dock.SuspendActiveContentSynchronization)
                {
                    continue;
                }
                if (dock.Layout?.ActiveContent == null)
                {
                    continue;
                }
                dock.Layout.ActiveContent = null;
            }

            RefreshFloatingCaptions();
        }
        finally
        {
            _depth--;
        }
    }

    public static void RefreshFloatingCaptions()
    {
        var app = Application.Current;
        if (app == null)
        {
            return;
        }

        foreach (Window w in app.Windows)
        {
            // Only floating dock windows have captions to refresh; other application windows are
            // skipped.
            if (w is LayoutFloatingWindowControl fw)
            {
                fw.RefreshActiveCaption();
            }
        }
    }
}
