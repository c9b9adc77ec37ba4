using System;
using System.Diagnostics;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Wpf.SpreadSheet.Utilities;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal sealed class AboutBoxWindow : Window
	{
		public AboutBoxWindow()
		{
			BitmapImage icon = SR.GetImage("OneGrape.ico");
			Icon = icon;
			BitmapImage image = SR.GetImage("bg.png");
			Background = new ImageBrush(image);
			Title = string.Format(
				UI.ResourceManagers.ResourceStrings.GetString("About_DialogTitle"),
				string.Format(UI.ResourceManagers.ResourceStrings.GetString("About_ProductName"), "19.1")
			);
			ResizeMode = ResizeMode.NoResize;
			// The window takes its size from the panel, and NoResize keeps it at that size.
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			SnapsToDevicePixels = true;
			AboutBoxPanel innerPanel = new AboutBoxPanel();

			// Attached right after construction, before the panel's Loaded handler calls
			// GetStringFromAssembly, so the panel's built-in fallback values are not used; unknown
			// keys come back unchanged.
			innerPanel.ResolveResources += (key) =>
			{
				switch (key)
				{
					case "InputAssembly.FileVersion":
						return "19.1.20264.0";
					case "InputAssembly.Version":
						return "19.1.20264.0";
					case "InputAssembly.CopyrightYear":
						return "2026";
					default:
						return key;
				}
			};

			Content = innerPanel;

			innerPanel.InnerOKButtonClick += new EventHandler(
				(a, b) => {
					Close();
				}
			);

			innerPanel.InnerLinkLabelWebHomeClick += new EventHandler(
				(a, b) => {
					VisitWebURL();
				}
			);

			// Gives the OK button initial keyboard focus within the window's focus scope.
			FocusManager.SetFocusedElement(this, innerPanel._buttonOK);
		}

		[SecurityCritical, SecuritySafeCritical]
		private void VisitWebURL()
		{
			// UseShellExecute set to true lets the shell open the URL string with its default
			// handler instead of treating it as an executable path.
			var info = new ProcessStartInfo
			{
				FileName = UI.ResourceManagers.ResourceStrings.GetString("About_WebURL"),
				UseShellExecute = true
			};
			Process.Start(info);
		}
	}
}
