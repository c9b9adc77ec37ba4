using GrapeCity.Spreadsheet;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Adds sized-array automation helpers (Array menu: Select, Fit Data, Fit Selection) for spreadsheet
/// layout and editing.
/// </summary>
internal sealed class SelectArrayCommand : SpreadDesignerCommand
{
	/// <summary>
	/// Selecting only changes the selection, so no wait cursor is shown.
	/// </summary>
	internal SelectArrayCommand() => UseWaitCursor = false;

	/// <summary>
	/// Like every command, this still runs inside a batched workbook update and schedules a layout
	/// save afterwards.
	/// </summary>
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerArrayCommands.SelectArray(context);
}

internal sealed class FitDataCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerArrayCommands.FitData(context);
}

internal sealed class FitSelectionCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerArrayCommands.FitSelection(context);
}
