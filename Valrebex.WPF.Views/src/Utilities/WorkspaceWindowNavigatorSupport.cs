/*
 * Keeps one dock control per navigator scope, lists that control's visible tools as
 * NavigatorWindowRow items sorted by title, and activates or renames a tool chosen from a row.
 * Change notifications are coalesced: ScheduleRefresh queues at most one background dispatcher
 * callback, which raises WorkspaceWindowsChanged. Editing a row's Title goes through TrySetTitle
 * and TryRenameTool. These update the tool's title and ContentId and, for a BaseView, its view
 * settings, then raise WorkspaceWindowTitleChanged and schedule a refresh.
 */
using System.Windows;
using System.Windows.Threading;
using Fast.Dock;
using Fast.Dock.Layout;
using Valrebex.WPF.Views;
using Valrebex.WPF.Views.Extensions;

namespace Valrebex.WPF.Views.Utilities;

internal static class WorkspaceWindowNavigatorSupport
{
	/// <summary>
	/// Weak references let a closed dock control be collected; registering a scope again replaces
	/// its entry.
	/// </summary>
	private static readonly Dictionary<WorkspaceNavigatorScope, WeakReference<DockControl>> WorkspaceManagers = new();
	private static int _refreshScheduled;

	internal static event EventHandler? WorkspaceWindowsChanged;
	internal static event EventHandler? WorkspaceWindowTitleChanged;

	internal static void RegisterWorkspaceDockControl(DockControl manager, WorkspaceNavigatorScope scope = WorkspaceNavigatorScope.MainWindow)
	{
		WorkspaceManagers[scope] = new WeakReference<DockControl>(manager);
	}

	internal static void ScheduleRefresh()
	{
		var dispatcher = Application.Current?.Dispatcher;
		if (dispatcher == null)
		{
			return;
		}

		// Exchange returns the old flag, so only the first call while a callback is pending queues
		// one. Three calls before the dispatcher runs raise WorkspaceWindowsChanged once.
		if (Interlocked.Exchange(ref _refreshScheduled, 1) == 1)
		{
			return;
		}

		dispatcher.BeginInvoke(() =>
		{
			// Cleared before the event fires, so a handler that calls ScheduleRefresh queues a
			// fresh callback.
			Interlocked.Exchange(ref _refreshScheduled, 0);
			WorkspaceWindowsChanged?.Invoke(null, EventArgs.Empty);
		}, DispatcherPriority.Background);
	}

	internal static IReadOnlyList<NavigatorWindowRow> CollectOpenWindows(WorkspaceNavigatorScope scope = WorkspaceNavigatorScope.MainWindow)
	{
		// A manager that is unregistered, already collected or without a layout yields an empty
		// list.
		if (!TryGetManager(scope, out var manager) || manager?.Layout is not { } layout)
		{
			return Array.Empty<NavigatorWindowRow>();
		}

		var active = layout.ActiveContent;
		return layout.Descendents()
			.OfType<LayoutTool>()
			.Where(t => t.Content != null && t.IsVisible)
			.Select(t =>
			{
				// A tool counts as active if it is the layout's active content or if it hosts the
				// manager's active content.
				var isActive = ReferenceEquals(t, active)
					|| (manager.ActiveContent != null && ReferenceEquals(t.Content, manager.ActiveContent));

				return new NavigatorWindowRow
				{
					ViewType = t.Content?.GetType().Name ?? string.Empty,
					Location = DescribeLocation(t),
					IsActive = isActive,
					Tool = t,
					Manager = manager,
				};
			})
			.OrderBy(r => r.Title, StringComparer.OrdinalIgnoreCase)
			.ToList();
	}

	internal static bool TryActivate(NavigatorWindowRow row)
	{
		if (row.Tool is not { } tool || row.Manager is not { } manager || manager.Layout == null)
		{
			return false;
		}

		if (tool.IsHidden)
		{
			tool.Show();
		}

		tool.IsSelected = true;
		tool.IsActive = true;
		manager.Layout.ActiveContent = tool;

		manager.UpdateLayout();
		manager.InvalidateMeasure();
		manager.InvalidateArrange();

		if (tool.Content is DependencyObject view)
		{
			view.SetGridFocusNow();
		}

		ScheduleRefresh();
		return true;
	}

	internal static bool TrySetTitle(object? record, object? value)
	{
		if (record is not NavigatorWindowRow row || row.Tool is not { } tool)
		{
			return false;
		}

		return TryRenameTool(tool, value?.ToString());
	}

	internal static bool TryRenameTool(LayoutTool tool, string? value)
	{
		var title = value?.Trim() ?? string.Empty;
		// Blank titles and titles with characters from Path.GetInvalidFileNameChars are rejected.
		// An unchanged title returns true with no side effects.
		if (string.IsNullOrWhiteSpace(title)
			|| title.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
		{
			return false;
		}

		var oldTitle = tool.Title ?? string.Empty;
		if (string.Equals(oldTitle, title, StringComparison.Ordinal))
		{
			return true;
		}

		tool.Title = title;
		if (tool.Content != null)
		{
			// ContentId takes the form TypeName|title: a SampleGridView renamed to Samples gets
			// "SampleGridView|Samples".
			tool.ContentId = $"{tool.Content.GetType().Name}|{title}";
		}

		if (tool.Content is BaseView baseView)
		{
			// Uses the title captured before the rename, because tool.Title has already been
			// changed above.
			baseView.RenameViewSettings(oldTitle, title);
		}

		WorkspaceWindowTitleChanged?.Invoke(null, EventArgs.Empty);
		ScheduleRefresh();
		return true;
	}

	private static bool TryGetManager(WorkspaceNavigatorScope scope, out DockControl? manager)
	{
		manager = null;
		if (!WorkspaceManagers.TryGetValue(scope, out var weakManager)
			|| !weakManager.TryGetTarget(out manager))
		{
			return false;
		}

		return manager != null;
	}

	private static string DescribeLocation(LayoutTool tool)
	{
		if (tool.IsHidden)
		{
			return "Hidden";
		}

		if (tool.IsFloating)
		{
			return "Floating";
		}

		if (tool.IsAutoHidden)
		{
			return "Auto hide";
		}

		return "Docked";
	}
}

internal sealed class NavigatorWindowRow
{
	public string Title
	{
		get => Tool?.Title ?? string.Empty;
		// The result of TrySetTitle is dropped. A rejected title leaves the tool unchanged, so the
		// getter keeps returning the old title.
		set => WorkspaceWindowNavigatorSupport.TrySetTitle(this, value);
	}

	public string ViewType { get; init; } = string.Empty;

	public string Location { get; init; } = string.Empty;

	public bool IsActive { get; init; }

	internal LayoutTool? Tool { get; init; }

	internal DockControl? Manager { get; init; }
}
