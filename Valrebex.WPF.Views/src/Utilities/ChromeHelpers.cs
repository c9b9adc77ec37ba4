using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Fast.Chart.Core;
using Fast.Wpf;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Gives the scroll bars under an element the current theme's colours.</summary>
internal static class ScrollBarChrome
{
	public static void ApplyTo(DependencyObject root)
	{
		if (!FastAppServices.IsInitialized)
			return;
		var palette = new ThemePalette { Theme = FastAppServices.Themes!, Layout = FastAppServices.Layouts! };
		foreach (ScrollBar bar in Descendants<ScrollBar>(root))
		{
			bar.Background = palette.Brush(ThemeKeys.HeaderBackground);
			bar.Foreground = palette.Brush(ThemeKeys.Foreground);
		}
	}

	internal static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
	{
		int count = root is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(root) : 0;
		for (int i = 0; i < count; i++)
		{
			DependencyObject child = VisualTreeHelper.GetChild(root, i);
			if (child is T match)
				yield return match;
			foreach (T nested in Descendants<T>(child))
				yield return nested;
		}
	}
}

/// <summary>Gives a plain WPF context menu the current theme's menu chrome.</summary>
internal static class ContextMenuStrip
{
	public static void Theme(ContextMenu menu)
	{
		if (!FastAppServices.IsInitialized)
			return;
		var palette = new ThemePalette { Theme = FastAppServices.Themes!, Layout = FastAppServices.Layouts! };
		MenuChrome.Apply(menu, palette, FastAppServices.Languages);
	}
}

/// <summary>Lets the rows of a file list grid be dragged out as their files (for example to the desktop).</summary>
internal static class FileListDrag
{
	public static void Attach<TRow>(Fast.Grid.GridControl grid, Func<TRow, string?> filePath) where TRow : class
	{
		Point? start = null;
		grid.PreviewMouseLeftButtonDown += (_, e) => start = e.GetPosition(grid);
		grid.PreviewMouseLeftButtonUp += (_, _) => start = null;
		grid.PreviewMouseMove += (_, e) =>
		{
			if (start is not { } origin || e.LeftButton != MouseButtonState.Pressed || grid.IsEditing)
				return;
			Vector moved = e.GetPosition(grid) - origin;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
				&& Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			start = null;
			string[] paths = FastGridRowMap.EnumerateSelectedModelRows(grid)
				.Select(row => grid.Model.GetRowItem(row) as TRow)
				.Select(row => row is null ? null : filePath(row))
				.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray()!;
			if (paths.Length == 0)
				return;
			grid.SuppressSelectionDrag();
			DragDrop.DoDragDrop(grid, new DataObject(DataFormats.FileDrop, paths), DragDropEffects.Copy);
		};
	}
}

/// <summary>Colour values of the colour editor cells: stored as text, edited as media colours.</summary>
internal static class ColorEditorCatalog
{
	/// <summary>The colour the text names (known name or hex); transparent when it names none.</summary>
	public static Color ParseMediaColor(string text) => ValrebexColorFormatter.ParseOrDefault(text, Colors.Transparent);

	/// <summary>The stored text of a colour: its known name when it has one, else hex.</summary>
	public static string FormatMediaColor(Color color) => ValrebexColorFormatter.Format(color);
}
