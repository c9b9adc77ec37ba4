using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using ReportDesign.Views;

namespace ReportDesign.Dialogs
{
    /// <summary>
    /// Window class which represents "AboutBox" window
    /// </summary>
    internal sealed class AboutBoxWindow : Window
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AboutBoxWindow()
		{
			// Resource names must match the embedded manifest names exactly. A wrong name yields a
			// null stream.
			base.Icon = BitmapDecoder.Create(
							typeof(AboutBoxPanel).Assembly.GetManifestResourceStream("ReportDesign.Resources.OneGrape.ico"),
							BitmapCreateOptions.None,
							BitmapCacheOption.OnDemand).Frames[0];
			base.Background = new ImageBrush(
							 BitmapDecoder.Create(
							 typeof(AboutBoxPanel).Assembly.GetManifestResourceStream("ReportDesign.Resources.bg.png"),
							 BitmapCreateOptions.None,
							 BitmapCacheOption.OnDemand).Frames[0]);
			base.Title = string.Format(ReportDesign.Properties.Resources.About_DialogTitle, ReportDesign.Properties.Resources.About_ProductName);
			base.ResizeMode = ResizeMode.NoResize;
			// The size follows the panel's content, and NoResize keeps the user from changing it.
			base.SizeToContent = SizeToContent.WidthAndHeight;
			base.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			base.SnapsToDevicePixels = true;
			AboutBoxPanel panel;
			base.Content = panel = new AboutBoxPanel();
			// Subscribed before the panel's Loaded event fires, so these values replace the
			// panel's fallbacks. Keep them in step with the text in AboutBox.ShowMessageBox.
			panel.ResolveResources += (key) =>
			{
				switch (key)
				{
					case ("InputAssembly.FileVersion"):
						return "19.1.20264.0";
					case ("InputAssembly.Version"):
						return "19.1.20264.0";
					case ("InputAssembly.CopyrightYear"):
						return "2026";
					default:
						return key;
				}
			};
			panel.InnerOKButtonClick += (_param1, _param2) =>
			{
				Close();
			};
			panel.InnerLinkLabelWebHomeClick += (_param1, _param2) =>
			{
				this.VisitWebURL();
			};

			// Puts initial keyboard focus on OK, so Enter or Space dismisses the dialog right
			// away.
			FocusManager.SetFocusedElement(this, panel._buttonOK);

			// SetModalDialogDevEnv on Loaded is paired with ClearModalDialogDevEnv on Closed.
			// Removing either handler leaves the pair unbalanced.
			this.Loaded += AboutBoxWindow_Loaded;
			this.Closed += AboutBoxWindow_Closed;
		}

		/// <summary>
		/// Handles the Closed event of the AboutBoxWindow control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void AboutBoxWindow_Closed(object sender, EventArgs e)
		{
			DesignerWindowHelper.ClearModalDialogDevEnv(this);
		}

		/// <summary>
		/// Handles the Loaded event of the AboutBoxWindow control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void AboutBoxWindow_Loaded(object sender, RoutedEventArgs e)
		{
			DesignerWindowHelper.SetModalDialogDevEnv(this);
		}

		#region Implementation
		/// <summary>
		/// Visits the web URL.
		/// </summary>
		[System.Security.SecurityCritical]
		[System.Security.SecuritySafeCritical]
		private void VisitWebURL()
		{
			// UseShellExecute must be true on .NET for a URL to open in the default browser. With
			// false, the string is treated as an executable path and the start fails.
			ProcessStartInfo sInfo = new ProcessStartInfo()
			{
				FileName = ReportDesign.Properties.Resources.About_WebURL,
				UseShellExecute = true,
			};
			Process.Start(sInfo);
		}
		#endregion
	}
}
