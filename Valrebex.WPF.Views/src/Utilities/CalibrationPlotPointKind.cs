/*
 * Roles a point can have on a calibration plot: standard, QC or current sample.
 */
namespace Valrebex.WPF.Views.Utilities
{
    public enum CalibrationPlotPointKind
    {
        CalibrationStandard,
        QualityControl,
        CurrentSample
    }
}
