
using Microsoft.Win32;

using Valrebex.Data;
using Valrebex.Shared.Core;
using Fast.Flow;
using Fast.Grid;
using Fast.Tree;

using System;
using System.Collections.Generic;
using System.Windows;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Tracks which Fast surface is currently active so shared chrome/ribbon
/// buttons can delegate without being wired into every window.
/// </summary>
public static class FastSurfaceSelection {
	public static Window? ActiveWindow { get; private set; }
	public static FrameworkElement? ActiveSurface { get; private set; }
	public static FastSurfaceKind Kind { get; private set; }
	public static string ViewClassName { get; private set; } = "";
	public static string ViewUserName { get; private set; } = "";
	/// <summary>
	/// Never null. It is empty for tree and flow surfaces.
	/// </summary>
	public static IReadOnlyList<FastColumnDefinition> Catalog { get; private set; } = Array.Empty<FastColumnDefinition>();
	public static FastFieldKey? ActiveField { get; private set; }
	public static event Action? OverlaySettingsChanged;
	public static event Action<string, string>? LayoutReloadRequested;
	public static event Action? Changed;
	public static void NotifyOverlaySettingsChanged() => OverlaySettingsChanged?.Invoke();
	public static void NotifyLayoutReload(string viewUserName, string viewClassName) {
		// Subscribers run before grid hosts are reloaded directly.
		LayoutReloadRequested?.Invoke(viewUserName, viewClassName);
		// Also reload FastGridHost instances directly.
		FastGridHost.BroadcastLayoutReload(viewUserName, viewClassName);
	}
	/// <summary>
	/// Publishes a grid as the active surface. When <paramref name="activate"/> is false (mouse-hover
	/// publish), the event is suppressed if a different surface is already active — this lets clicks
	/// win while letting hover follow focus in nested-popup scenarios where focus may be elsewhere.
	/// </summary>
	public static void PublishGrid(Window window, GridControl grid, string viewClassName, string viewUserName, IReadOnlyList<FastColumnDefinition> catalog, FastFieldKey? field = null, bool activate = true) {
		// Hover-only publish must not override an existing active surface (nested popups can steal focus).
		if (!activate && ActiveSurface is not null && ActiveSurface != grid) return;
		// Computed before the assignments below because it compares against the previous state.
		// After them it would always be true. Catalog matches by reference only, so an equal but
		// new list still raises Changed. The user name ignores case but the class name does not.
		bool onlyField = ActiveSurface == grid && Kind == FastSurfaceKind.Grid && ViewClassName == viewClassName && string.Equals(ViewUserName, viewUserName, StringComparison.OrdinalIgnoreCase) && Equals(ActiveField, field) && ReferenceEquals(Catalog, catalog);
		// State is written even when the event is suppressed, so a change of window alone updates
		// ActiveWindow without notifying.
		ActiveWindow = window;
		ActiveSurface = grid;
		Kind = FastSurfaceKind.Grid;
		ViewClassName = viewClassName;
		ViewUserName = viewUserName;
		Catalog = catalog;
		ActiveField = field;
		// Suppress the event when surface, view, field and catalog all match.
		if (onlyField) return;
		Changed?.Invoke();
	}
	public static void PublishTree(Window window, TreeControl tree, string viewClassName, string viewUserName) {
		ActiveWindow = window;
		ActiveSurface = tree;
		Kind = FastSurfaceKind.Tree;
		ViewClassName = viewClassName;
		ViewUserName = viewUserName;
		// Reset so a catalog and field left by a grid are not read as the tree's. Changed fires on
		// every call, even when the same tree is published again.
		Catalog = Array.Empty<FastColumnDefinition>();
		ActiveField = null;
		Changed?.Invoke();
	}
	public static void PublishFlow(Window window, FlowControl flow, string viewClassName, string viewUserName) {
		ActiveWindow = window;
		ActiveSurface = flow;
		Kind = FastSurfaceKind.Flow;
		ViewClassName = viewClassName;
		ViewUserName = viewUserName;
		Catalog = Array.Empty<FastColumnDefinition>();
		ActiveField = null;
		Changed?.Invoke();
	}
}
