/*
 * Edits a workbook's report settings in a modal dialog. The settings are the folder and command
 * stored as workbook text under "ReportFolder" and "ReportCommand", plus a grid of per-sheet
 * report flags built from ReportConfiguration.ReportFlagColumns. The constructor builds one row
 * per visible sheet. Show applies the rows and writes the texts only after OK, then marks the
 * document changed.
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

internal partial class SpreadDesignerDefineReportDialog : Window
{
	private readonly List<SpreadDesignerSheetFlagRow> _rows;

	private SpreadDesignerDefineReportDialog(IWorkbook workbook)
	{
		InitializeComponent();
		ReportFolderBox.Text = NamedRanges.GetWorkbookText(workbook, "ReportFolder");
		ReportCommandBox.Text = NamedRanges.GetWorkbookText(workbook, "ReportCommand");

		var flags = ReportConfiguration.ReportFlagColumns;
		// Each row receives only the flag names; the full column definitions go to the grid.
		var flagNames = flags.Select(column => column.Flag).ToArray();
		// Hidden sheets are skipped, so their flags are neither shown nor applied here.
		_rows = workbook.Worksheets
						.Where(ws => ws.Visible == SheetVisibility.Visible)
						.Select(ws => new SpreadDesignerSheetFlagRow(ws.Name, flagNames, ws))
						.ToList();

		FlagGridView.LoadReportGrid(_rows, flags, "C = Create · P = Print");
		DialogKeyboard.EnableDefaultButtonEnter(this, true);
	}

	internal static bool Show(SpreadDesignerContext context)
	{
		var workbook = context.Workbook;
		if (workbook is null)
		{
			return false;
		}

		var dialog = new SpreadDesignerDefineReportDialog(workbook) { Owner = context.OwnerWindow };
		DialogWindowPlacement.Register(dialog, nameof(SpreadDesignerDefineReportDialog));
		if (!dialog.ShowDialog().GetValueOrDefault())
		{
			return false;
		}

		// Row edits are applied before the folder and command texts, and every write happens
		// before MarkDocumentChanged.
		foreach (var row in dialog._rows)
		{
			row.Apply();
		}

		NamedRanges.SetWorkbookText(workbook, "ReportFolder", dialog.ReportFolderBox.Text);
		NamedRanges.SetWorkbookText(workbook, "ReportCommand", dialog.ReportCommandBox.Text);
		context.MarkDocumentChanged();
		return true;
	}

	private void BrowseReportFolder_Click(object sender, RoutedEventArgs e)
	{
		// Blank folder text becomes null, so the picker falls back to its default start folder.
		var dialog = new OpenFolderDialog
					 {
						 Title = "Report folder",
						 InitialDirectory = string.IsNullOrWhiteSpace(ReportFolderBox.Text)
											? null
											: ReportFolderBox.Text
					 };
		if (dialog.ShowDialog().GetValueOrDefault())
		{
			ReportFolderBox.Text = dialog.FolderName;
		}
	}

	private void OkButton_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = true;
	}
}
