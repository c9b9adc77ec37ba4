/*
 * Dialog body for choosing where a chart goes: a new sheet named in a text box, or an entry picked
 * from a combo box. Typing a name or changing the combo selection checks the matching radio
 * button. Checking a radio button focuses its input and makes only that radio button focusable.
 * Execute and ValidateValue only report success.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;

#region WPF specific
#endregion
using GrapeCity.Windows.SpreadSheet;
using GrapeCity.Spreadsheet.Data;
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal partial class MoveChart : UserControl, IDialogControl
	{
		BelnoRex _spread;

		public MoveChart(BelnoRex spread)
		{
			InitializeComponent();
			_spread = spread;
			txtNewSheet.TextChanged += TxtNewSheet_TextChanged;
			cmbObjectIn.SelectionChanged += CmbObjectIn_SelectionChanged;
		}

		private void CmbObjectIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			rdoObjectIn.IsChecked = true;
		}

		private void TxtNewSheet_TextChanged(object sender, TextChangedEventArgs e)
		{
			rdoNewSheet.IsChecked = true;
		}

		private System.Resources.ResourceManager resourceManager { get => Wpf.SpreadSheet.UI.ResourceManagers.MoveChart; }
		private System.Resources.ResourceManager spreadContextMenuResourceManager { get => null; }

		public ICommand Command { get; set; }

		public object Value { get; set; }

		public bool ValidateValue()
		{
			return true;
		}

		public bool Execute()
		{
			return true;
		}

		public void OnClosing()
		{
		}

		public void OnShown()
		{
			// Setting SelectedIndex fires CmbObjectIn_SelectionChanged, which also checks
			// rdoObjectIn; the explicit check covers index 0 already being selected, when no event
			// fires.
			cmbObjectIn.SelectedIndex = 0;
			rdoObjectIn.IsChecked = true;
		}

		void IDialogControl.AttachToDialogWindow(Dialogs.DesignerDialogBase dialog)
		{
			_designerDialog = (ModelessWindow)dialog;
			dialog.Title = resourceManager.GetString("Title");
			rdoNewSheet.Content = resourceManager.GetString("NewSheet");
			rdoObjectIn.Content = resourceManager.GetString("ObjectIn");
			lblNote.Content = resourceManager.GetString("Note");
		}

		private void rdoNewSheet_Checked(object sender, RoutedEventArgs e)
		{
			txtNewSheet.Focus();
			txtNewSheet.SelectAll();
			rdoNewSheet.Focusable = true;
			rdoObjectIn.Focusable = false;
		}

		private void rdoObjectIn_Checked(object sender, RoutedEventArgs e)
		{
			cmbObjectIn.Focus();
			rdoNewSheet.Focusable = false;
			rdoObjectIn.Focusable = true;
		}

		ModelessWindow _designerDialog = null;
	}
}
