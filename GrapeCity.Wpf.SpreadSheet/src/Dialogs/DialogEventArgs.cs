/*
 * Event data carrying a dialog's result and the solid brush chosen in it.
 */
using System;
using GrapeCity.Spreadsheet;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	class DialogEventArgs: EventArgs
	{
		public DialogResult DialogResult { get; set; }
		public SolidColorBrush SelectedColor { get; set; }
	}
}
