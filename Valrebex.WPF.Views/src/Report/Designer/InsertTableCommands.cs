/*
 * Each class forwards Execute to the SpreadDesignerInsertTables method of the same name. None
 * overrides UseWaitCursor or MarksDocumentChanged, unlike the workbook commands. So, through Run,
 * every insertion runs under a wait cursor inside one workbook update, schedules a layout save
 * when it succeeds, and shows any exception as an error message box.
 */
namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// None of these commands takes arguments beyond the context, so anything an insert needs must come
/// from SpreadDesignerContext.
/// </summary>
internal sealed class InsertBatchHeaderCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertBatchHeader(context);
}

internal sealed class InsertMatrixTableCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertMatrixTable(context);
}

internal sealed class InsertSampleHeaderCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertSampleHeader(context);
}

internal sealed class InsertSampleReviewReportCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertSampleReviewReport(context);
}

/// <summary>
/// Sample-oriented inserts run through the same base Run path as the batch header above.
/// </summary>
internal sealed class InsertSampleCompoundTableCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertSampleCompoundTable(context);
}

internal sealed class InsertSamplePeakGraphicsCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertSamplePeakGraphics(context);
}

internal sealed class InsertSampleCalibrationGraphicsCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertSampleCalibrationGraphics(context);
}

/// <summary>
/// Compound-oriented inserts follow the same pattern as the sample group.
/// </summary>
internal sealed class InsertCompoundHeaderCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertCompoundHeader(context);
}

internal sealed class InsertCompoundSampleTableCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertCompoundSampleTable(context);
}

internal sealed class InsertCompoundPeakGraphicsCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertCompoundPeakGraphics(context);
}

internal sealed class InsertKeyReviewReportCommand : SpreadDesignerCommand
{
	/// <summary>
	/// A new insert command needs only a SpreadDesignerInsertTables method and a one-line
	/// forwarding class like this one.
	/// </summary>
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerInsertTables.InsertKeyReviewReport(context);
}
