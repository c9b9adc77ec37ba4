/*
 * Edits a workbook's export settings in a modal dialog. The settings are the folder and command
 * stored as workbook text under "ExportFolder" and "ExportCommand", plus a grid of per-sheet
 * export flags. The constructor loads the current values and builds one flag row per visible
 * sheet. Show runs the dialog and, only on OK, calls Apply on each row, writes both texts back and
 * marks the document changed. Cancelling leaves the workbook unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GrapeCity.Spreadsheet;
using Microsoft.Win32;
using Spreado.Design;
using Spreado.Reporting.Configuration;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Report.Designer;

internal partial class SpreadDesignerDefineExportDialog : Window
{
	private readonly List<SpreadDesignerSheetFlagRow> _rows;

	private SpreadDesignerDefineExportDialog(IWorkbook workbook)
	{
		InitializeComponent();
		ExportFolderBox.Text = NamedRanges.GetWorkbookText(workbook, "ExportFolder");
		ExportCommandBox.Text = NamedRanges.GetWorkbookText(workbook, "ExportCommand");

		var flags = ReportConfiguration.ExportFlagColumns;
		// Each row receives only the Flag name of every export column, while the grid receives the
		// full column set for display.
		var flagNames = flags.Select(column => column.Flag).ToArray();
		// Hidden sheets get no row, so this dialog neither shows nor applies flags for them.
		_rows = workbook.Worksheets
						.Where(ws => ws.Visible == SheetVisibility.Visible)
						.Select(ws => new SpreadDesignerSheetFlagRow(ws.Name, flagNames, ws))
						.ToList();

		FlagGridView.LoadExportGrid(
			_rows,
			flags,
			"Excel = Excel workbook export · TSV = tab-separated values export");
		DialogKeyboard.EnableDefaultButtonEnter(this, true);
	}

	internal static bool Show(SpreadDesignerContext context)
	{
		var workbook = context.Workbook;
		if (workbook is null)
		{
			return false;
		}

		var dialog = new SpreadDesignerDefineExportDialog(workbook) { Owner = context.OwnerWindow };
		DialogWindowPlacement.Register(dialog, nameof(SpreadDesignerDefineExportDialog));
		// ShowDialog returns a nullable bool, and null is treated as false, so any close other
		// than OK returns before anything is written.
		if (!dialog.ShowDialog().GetValueOrDefault())
		{
			return false;
		}

		foreach (var row in dialog._rows)
		{
			row.Apply();
		}

		NamedRanges.SetWorkbookText(workbook, "ExportFolder", dialog.ExportFolderBox.Text);
		NamedRanges.SetWorkbookText(workbook, "ExportCommand", dialog.ExportCommandBox.Text);
		context.MarkDocumentChanged();
		return true;
	}

	private void BrowseExportFolder_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new OpenFolderDialog
					 {
						 Title = "Export folder",
						 InitialDirectory = string.IsNullOrWhiteSpace(ExportFolderBox.Text)
											? null
											: ExportFolderBox.Text
					 };
		if (dialog.ShowDialog().GetValueOrDefault())
		{
			ExportFolderBox.Text = dialog.FolderName;
		}
	}

	private void OkButton_Click(object sender, RoutedEventArgs e)
	{
		// Setting DialogResult closes the modal window and makes ShowDialog in Show return true.
		DialogResult = true;
	}
}
