/*
 * Returns the loaded results grid, and when none is loaded it tells the user to open the Results
 * view and returns null, so callers can simply stop.
 */
using System.Windows;

using Valrebex.WPF.Views.Dialog;

namespace Valrebex.WPF.Views.Suite.Chromatogram;


internal static class ResultNavigationPanelHelpers
{
    public static ResultsGridView? TryGetResultsGridOrWarn()
    {
        ResultsGridView? grid = ResultsGridView.TryFindLoadedResultsGrid();
        if (grid is null)
        {
            WpfMessageBox.Show(
                "Open the Results view to navigate.",
                "Navigation",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        return grid;
    }
}
