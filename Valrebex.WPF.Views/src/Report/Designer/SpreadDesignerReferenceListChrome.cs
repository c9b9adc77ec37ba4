/*
 * Wires back/forward navigation into a reference list panel: keyboard and mouse side-button input
 * on the grid, plus a pair of glyph buttons in the find row. Both input paths only call the
 * caller's navigateBack and navigateForward delegates. The buttons' enabled state follows the
 * navigation object's NavigationStateChanged event, so the history itself lives in that object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Valrebex.WPF.Views.Report.Designer
{
	internal static class SpreadDesignerReferenceListChrome
	{
		internal static void AttachGridNavigation(
			UIElement grid,
			SpreadDesignerReferenceListNavigation navigation,
			Action navigateBack,
			Action navigateForward)
		{
			// Preview (tunnelling) events reach the grid before its child elements can consume the
			// keys; setting Handled stops further routing.
			grid.PreviewKeyDown += (_, e) =>
			{
				if (TryHandleNavigationKey(e, navigateBack, navigateForward))
				{
					e.Handled = true;
				}
			};

			grid.PreviewMouseDown += (_, e) =>
			{
				// XButton1 and XButton2 are the mouse's side buttons, mapped to back and forward.
				if (e.ChangedButton == MouseButton.XButton1)
				{
					navigateBack();
					e.Handled = true;
					return;
				}

				if (e.ChangedButton == MouseButton.XButton2)
				{
					navigateForward();
					e.Handled = true;
				}
			};
		}

		internal static void AddNavigationButtons(
			DockPanel findRow,
			SpreadDesignerReferenceListNavigation navigation,
			Action navigateBack,
			Action navigateForward)
		{
			Button backButton = CreateNavButton("\uE72B", "Back (Alt+Left, mouse back)");
			Button forwardButton = CreateNavButton("\uE72A", "Forward (Alt+Right, mouse forward)");

			void RefreshButtons()
			{
				backButton.IsEnabled = navigation.CanGoBack;
				forwardButton.IsEnabled = navigation.CanGoForward;
			}

			// The button state is recomputed on every history change, with no polling.
			navigation.NavigationStateChanged += RefreshButtons;
			backButton.Click += (_, _) => navigateBack();
			forwardButton.Click += (_, _) => navigateForward();

			findRow.Children.Add(backButton);
			DockPanel.SetDock(backButton, Dock.Right);
			findRow.Children.Add(forwardButton);
			DockPanel.SetDock(forwardButton, Dock.Right);

			// The event only fires on later changes, so the buttons are synced once here to match
			// the current history.
			RefreshButtons();
		}

		private static bool TryHandleNavigationKey(
			KeyEventArgs e,
			Action navigateBack,
			Action navigateForward)
		{
			// While Alt is held, WPF reports keys as Key.System with the real key in SystemKey, so
			// each key is checked in both forms.
			if (e.Key == Key.BrowserBack || (e.Key == Key.System && e.SystemKey == Key.BrowserBack))
			{
				navigateBack();
				return true;
			}

			if (e.Key == Key.BrowserForward || (e.Key == Key.System && e.SystemKey == Key.BrowserForward))
			{
				navigateForward();
				return true;
			}

			if (e.Key == Key.System && e.SystemKey == Key.Left)
			{
				navigateBack();
				return true;
			}

			if (e.Key == Key.System && e.SystemKey == Key.Right)
			{
				navigateForward();
				return true;
			}

			// This covers Alt+arrow when it arrives as a plain Left or Right key with the Alt
			// modifier down, rather than as a system key.
			if (e.Key == Key.Left && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
			{
				navigateBack();
				return true;
			}

			if (e.Key == Key.Right && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
			{
				navigateForward();
				return true;
			}

			return false;
		}

		private static Button CreateNavButton(string glyph, string tip)
		{
			return new Button
			{
				MinHeight = 22,
				MinWidth = 22,
				Padding = new Thickness(3, 1, 3, 1),
				Background = Brushes.Transparent,
				BorderThickness = new Thickness(0),
				ToolTip = tip,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(4, 0, 0, 0),
				Content = new TextBlock
				{
					Text = glyph,
					FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
					FontSize = 13,
					VerticalAlignment = VerticalAlignment.Center,
				},
			};
		}
	}
}
