/*
 * Keeps at most one grid configuration window open through the static _instance field. A repeat
 * request focuses the loaded window and resyncs it with the selected surface.
 */
using System.Windows;
using System.Windows.Controls;

#pragma warning disable CA1416
namespace Valrebex.WPF.Views.Suite;

public partial class GridConfigurationWindow : Window
{
    private static GridConfigurationWindow? _instance;

    public static void ShowOrFocus(Window? owner)
    {
        // A window that is not loaded yet, or already closed, is replaced by a new one.
        if (_instance is { IsLoaded: true })
        {
            _instance.Activate();
            _instance.SyncFromFocusedSurface();
            return;
        }

        _instance = new GridConfigurationWindow { Owner = owner };
        _instance.Show();
    }

    private void SyncFromFocusedSurface() => OnSelectionChanged();
}
