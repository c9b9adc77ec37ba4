using Valrebex.WPF.Views.Dialog;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Refreshes the navigation side panels after the history or the bookmarks changed.</summary>
internal static class ResultNavigationUi
{
	public static void RefreshAll()
	{
		foreach (BaseView view in BaseView.AllViews)
		{
			switch (view)
			{
				case ResultHistorySidePanel history:
					history.SyncHistoryPanel();
					break;
				case ResultBookmarksSidePanel bookmarks:
					bookmarks.SyncBookmarksPanel();
					break;
			}
		}
	}
}

/// <summary>Helpers of the history and bookmark panels, which navigate through the Results grid.</summary>
internal static class ResultNavigationPanelHelpers
{
	/// <summary>The open Results grid (a loaded one first); null after telling the user to open one.</summary>
	public static ResultsGridView? TryGetResultsGridOrWarn()
	{
		var grids = BaseView.AllViews.OfType<ResultsGridView>().ToList();
		ResultsGridView? grid = grids.FirstOrDefault(g => g.IsLoaded) ?? grids.FirstOrDefault();
		if (grid is null)
		{
			WpfMessageBox.Show(Application.Current?.MainWindow, "Open the Results grid to navigate to a sample and compound.",
				"Navigation", MessageBoxButton.OK, MessageBoxImage.Information);
		}
		return grid;
	}
}

/// <summary>The window a panel's dialogs belong to.</summary>
internal static class WindowOwnerHelper
{
	/// <summary>The panel's window, else the main window.</summary>
	public static Window? ResolveOwner(DependencyObject element)
		=> Window.GetWindow(element) ?? Application.Current?.MainWindow;
}
