using System;
using System.Windows;

using Win32 = Microsoft.Win32;

namespace ReportDesign.Dialogs
{
    /// <summary>
    /// Static class which presents "about box"
    /// </summary>
    public static class AboutBox
    {
		/// <summary>
		/// The registration
		/// </summary>
		public static void Register()
		{
		}

		/// <summary>
		/// Shows this instance.
		/// </summary>
        public static void Show()
        {
            // Browser-hosted WPF applications cannot open a separate modal window, so the same
            // details are shown in a message box instead.
            if (System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted == false)
            {
                ShowDialog();
            }
            else
            {
                ShowMessageBox();
            }
        }

		/// <summary>
		/// Shows the message box.
		/// </summary>
		private static void ShowMessageBox()
        {
			MessageBox.Show(
				string.Format("{0}{5}{1}{5}{5}{2}{5}{3}{5}{5}--------------------------------------------------------------{5}{4}",
					ReportDesign.Properties.Resources.About_ProductName,
					ReportDesign.Properties.Resources.About_ProductSeries,
					ReportDesign.Properties.Resources.About_FileVersionPrompt + ":  19.1.20264.0",
					ReportDesign.Properties.Resources.About_AssemblyVersionPrompt + ":  19.1.20264.0",
					ReportDesign.Properties.Resources.About_CopyRight,
					Environment.NewLine),
				string.Format(ReportDesign.Properties.Resources.About_DialogTitle, ReportDesign.Properties.Resources.About_ProductName),
				MessageBoxButton.OK, MessageBoxImage.Information);
        }

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		private static void ShowDialog()
        {
			// create window
			AboutBoxWindow aboutBox = new AboutBoxWindow();

			// show
			aboutBox.ShowDialog();
        }
    }
}
