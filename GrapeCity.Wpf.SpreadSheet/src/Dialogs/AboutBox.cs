/*
 * Shows the product's about information, choosing a plain message box when the application runs
 * hosted in a browser and the modal AboutBoxWindow otherwise. The message box text is built from
 * localized resource strings combined with fixed version and year values.
 */
using System;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	public static class AboutBox
	{
		public static void Register()
		{
		}

		public static void Show()
		{
			if (System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
			{
				ShowMessageBox();
			}
			else
			{
				ShowDialog();
			}
		}

		private static void ShowMessageBox()
		{
			// Slot 5 starts as null and is set to Environment.NewLine below, because the format
			// string uses {5} as its line break.
			object[] formatArgs = new object[6]
			{
				string.Format(UI.ResourceManagers.ResourceStrings.GetString("About_ProductName"), "19.1"),
				UI.ResourceManagers.ResourceStrings.GetString("About_ProductSeries"),
				string.Format("{0}:  {1}", UI.ResourceManagers.ResourceStrings.GetString("About_FileVersionPrompt"), "19.1.20264.0"),
				string.Format("{0}:  {1}", UI.ResourceManagers.ResourceStrings.GetString("About_AssemblyVersionPrompt"), "19.1.20264.0"),
				string.Format(UI.ResourceManagers.ResourceStrings.GetString("About_CopyRight"), "2026"),
				null
			};
			formatArgs[5] = Environment.NewLine;

			System.Windows.MessageBox.Show(
				string.Format(
					"{0}{5}{1}{5}{5}{2}{5}{3}{5}{5}--------------------------------------------------------------{5}{4}",
					formatArgs
				),
				string.Format(
					UI.ResourceManagers.ResourceStrings.GetString("About_DialogTitle"),
					string.Format(UI.ResourceManagers.ResourceStrings.GetString("About_ProductName"), "19.1")
				),
				System.Windows.MessageBoxButton.OK,
				System.Windows.MessageBoxImage.Information
			);
		}

		private static void ShowDialog()
		{
			var aboutDialog = new AboutBoxWindow();
			aboutDialog.ShowDialog();
		}
	}
}
