/*
 * Deletes the top-level files in the active grid root, except navigator grid settings files, then
 * clears the stored report view states.
 */
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Report.View;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Clears grid/dock settings from the active workspace (navigator grids are preserved).</summary>
public static class WorkspaceLayoutReset
{
	public static void ClearActiveGridLayouts()
	{
		ClearFilesInDirectoryExcludingNavigatorGrids(WorkspaceLayoutPaths.ActiveGridRoot);
		ReportViewStateStore.ClearAll();
	}

	private static void ClearFilesInDirectoryExcludingNavigatorGrids(string root)
	{
		// A missing root is not an error, since there is nothing to delete.
		if (!Directory.Exists(root))
		{
			return;
		}

		try
		{
			foreach (var file in Directory.EnumerateFiles(root))
			{
				if (WorkspaceLayoutArchiveService.IsNavigatorGridSettingsFile(Path.GetFileName(file)))
				{
					continue;
				}
				// Each file is deleted on its own, so one file that fails is logged and the loop
				// goes on to the rest.
				TryDelete(file);
			}
		}
		catch (Exception ex)
		{
			ex.Exception("ClearFilesInDirectoryExcludingNavigatorGrids");
		}
	}

	private static void TryDelete(string path)
	{
		try
		{
			File.Delete(path);
		}
		catch (Exception ex)
		{
			ex.Exception("TryDelete");
		}
	}
}
