/*
 * Builds a modal window in code: a label, a text box filled with the default value, and an
 * OK/Cancel button bar docked at the bottom. The typed text is returned only when OK sets
 * DialogResult to true. Focus and the optional select-all wait for the Loaded event, once the
 * window is on screen.
 */
using System.Windows.Controls;
using Fast.Wpf;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Dialog;

/// <summary>A small modal dialog asking for one line of text.</summary>
public static class FastInputDialog
{
	/// <summary>The entered text, or null when the dialog was cancelled or closed.</summary>
	public static string? Prompt(Window? owner, string title, string label, string defaultValue, bool selectAll)
	{
		FastAppServices.Initialize();
		// A null default shows as an empty box.
		var text = FastAppServices.Attach(new Fast.Wpf.TextBox { Text = defaultValue ?? string.Empty, MinWidth = 280, Margin = new Thickness(0, 4, 0, 8) });
		var footer = FastAppServices.Attach(new ButtonBar());
		var panel = new DockPanel { Margin = new Thickness(12) };
		DockPanel.SetDock(footer, Dock.Bottom);
		panel.Children.Add(footer);
		var body = new StackPanel();
		body.Children.Add(FastAppServices.Attach(new Fast.Wpf.Label { Text = label }));
		body.Children.Add(text);
		panel.Children.Add(body);

		var window = new Window
		{
			Title = title,
			Content = panel,
			SizeToContent = SizeToContent.WidthAndHeight,
			ResizeMode = ResizeMode.NoResize,
			ShowInTaskbar = false,
			WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
			Owner = owner,
		};
		// Setting DialogResult on a window opened with ShowDialog closes it.
		footer.AddOk(() => window.DialogResult = true, isDefault: true);
		footer.AddCancel(() => window.DialogResult = false);
		DialogKeyboard.EnableDefaultButtonEnter(window, false);
		window.Loaded += (_, _) =>
		{
			text.Focus();
			if (selectAll)
				text.SelectAll();
		};
		DialogChrome.Apply(window);
		// Cancel, or closing the window by any other means, leaves the result not true, so null is
		// returned.
		return window.ShowDialog() == true ? text.Text : null;
	}
}
