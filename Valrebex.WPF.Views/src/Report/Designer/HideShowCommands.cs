/*
 * Each command passes one fixed function name to SpreadDesignerHideShowCommands.Apply, and that
 * name is the only difference between the four commands.
 */
namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// These keep the base defaults, so Run batches Apply inside a workbook update and then schedules a
/// layout save.
/// </summary>
internal sealed class HideIfErrorCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerHideShowCommands.Apply(context, "Q.HideIfError");
}

internal sealed class HideIfBlankCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerHideShowCommands.Apply(context, "Q.HideIfBlank");
}

internal sealed class HideIfFalseCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerHideShowCommands.Apply(context, "Q.HideIfFalse");
}

internal sealed class ShowIfTrueCommand : SpreadDesignerCommand
{
	internal override void Execute(SpreadDesignerContext context) =>
		SpreadDesignerHideShowCommands.Apply(context, "Q.ShowIfTrue");
}
