using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Captures the current in-memory dock layout and grid states to disk before saving a layout preset.</summary>
public static class WorkspaceLayoutPresetCapture
{
	public static void SaveAllOpenViewSettings()
	{
		// Iterates a snapshot so a view that opens or closes during a save cannot break the
		// enumeration; one failing view is logged and the rest are still saved.
		foreach (var view in BaseView.AllViews.ToArray())
		{
			try
			{
				view.SaveViewSettings();
			}
			catch (Exception ex)
			{
				ex.Exception("SaveAllOpenViewSettings");
			}
		}
	}
}
