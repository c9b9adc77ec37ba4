using System.Windows;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Saves the embedded spreadsheet report as a new workbook file.
/// </summary>
/// <seealso cref="ReportSpreadView.TrySaveWorkbookAs"/>
/// <seealso cref="SpreadDesignerSaveAsDialog"/>
internal sealed class SaveWorkbookAsCommand : SpreadDesignerCommand
{
	internal SaveWorkbookAsCommand()
	{
		// Saving to a new file does not edit the layout, so no layout save is scheduled.
		MarksDocumentChanged = false;
		// A modal dialog is shown, so the wait cursor is not forced over it.
		UseWaitCursor = false;
	}

	internal override void Execute(SpreadDesignerContext context)
	{
		// A cancelled dialog or a blank path ends the command without saving.
		if (!SpreadDesignerSaveAsDialog.TryPrompt(context, out var targetPath) || string.IsNullOrWhiteSpace(targetPath))
		{
			return;
		}

		context.OwnerView.TrySaveWorkbookAs(targetPath);
	}
}

/// <summary>
/// Shows the dialog for managing saved report workbooks.
/// </summary>
/// <seealso cref="SpreadDesignerWorkbookManagerDialog"/>
internal sealed class ManageWorkbooksCommand : SpreadDesignerCommand
{
	internal ManageWorkbooksCommand()
	{
		// The manager dialog is modal and edits no sheet content, so neither a layout save nor a
		// wait cursor applies.
		MarksDocumentChanged = false;
		UseWaitCursor = false;
	}

	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerWorkbookManagerDialog.Show(context);
}
