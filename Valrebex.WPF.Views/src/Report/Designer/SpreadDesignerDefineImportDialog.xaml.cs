/*
 * Lets the user edit the workbook texts stored under "ImportFile" and "ImportCommand" in a modal
 * dialog. The constructor copies the current values into the boxes, and the browse button can
 * replace the file path. Show writes both texts back and marks the document changed only when the
 * dialog closes with OK.
 */
using System.Windows;
using GrapeCity.Spreadsheet;
using Microsoft.Win32;
using Spreado.Design;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Report.Designer;

internal partial class SpreadDesignerDefineImportDialog : Window
{
	private SpreadDesignerDefineImportDialog(IWorkbook workbook)
	{
		InitializeComponent();
		ImportFileBox.Text = NamedRanges.GetWorkbookText(workbook, "ImportFile");
		ImportCommandBox.Text = NamedRanges.GetWorkbookText(workbook, "ImportCommand");
	}

	internal static bool Show(SpreadDesignerContext context)
	{
		var workbook = context.Workbook;
		// With no open workbook there is nothing to read or write, so no dialog is shown and false
		// is returned.
		if (workbook is null)
		{
			return false;
		}

		var dialog = new SpreadDesignerDefineImportDialog(workbook) { Owner = context.OwnerWindow };
		DialogWindowPlacement.Register(dialog, nameof(SpreadDesignerDefineImportDialog));
		// A null or false result, such as from Cancel or closing the window, returns false and
		// writes nothing.
		if (!dialog.ShowDialog().GetValueOrDefault())
		{
			return false;
		}

		NamedRanges.SetWorkbookText(workbook, "ImportFile", dialog.ImportFileBox.Text);
		NamedRanges.SetWorkbookText(workbook, "ImportCommand", dialog.ImportCommandBox.Text);
		context.MarkDocumentChanged();
		return true;
	}

	private void BrowseImportFile_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new OpenFileDialog
					 {
						 Title = "Import Excel file",
						 Filter = "Excel workbooks|*.xlsx;*.xlsm;*.xls|All files|*.*",
						 FileName = ImportFileBox.Text
					 };
		if (dialog.ShowDialog().GetValueOrDefault())
		{
			ImportFileBox.Text = dialog.FileName;
		}
	}

	private void OkButton_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = true;
	}
}
