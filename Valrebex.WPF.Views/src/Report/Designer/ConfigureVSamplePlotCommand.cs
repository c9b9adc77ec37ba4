/*
 * Four designer commands, for sample, analyte, calibration and qualifier plots, each route Execute
 * to one shared helper. The helper shows an information box owned by the designer window. The plot
 * kind passed in is the only difference between them, and none of them touches the workbook.
 */
using System.Windows;

namespace Valrebex.WPF.Views.Report.Designer;

internal sealed class ConfigureVSamplePlotCommand : SpreadDesignerCommand
{
    internal ConfigureVSamplePlotCommand()
    {
        // UseWaitCursor is cleared because Execute only opens a modal message box that waits on
        // the user.
        UseWaitCursor = false;
    }

    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerVPlotConfig.Show(context, "Sample plot");
    }
}

internal sealed class ConfigureVCompoundPlotCommand : SpreadDesignerCommand
{
    internal ConfigureVCompoundPlotCommand()
    {
        UseWaitCursor = false;
    }

    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerVPlotConfig.Show(context, "Analyte plot");
    }
}

internal sealed class ConfigureVCalibrationPlotCommand : SpreadDesignerCommand
{
    internal ConfigureVCalibrationPlotCommand()
    {
        UseWaitCursor = false;
    }

    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerVPlotConfig.Show(context, "Calibration plot");
    }
}

internal sealed class ConfigureVQualifierPlotCommand : SpreadDesignerCommand
{
    internal ConfigureVQualifierPlotCommand()
    {
        UseWaitCursor = false;
    }

    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerVPlotConfig.Show(context, "Qualifier plot");
    }
}

internal static class SpreadDesignerVPlotConfig
{
    /// <summary>
    /// kind is placed at the start of the message text. The box has a single OK button, so there is
    /// nothing to hand back to the caller.
    /// </summary>
    internal static void Show(SpreadDesignerContext context, string kind)
    {
        MessageBox.Show(
            context.OwnerWindow,
            $"{kind} settings will use the Fast field editor in a later update.",
            "Report designer",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
}
