/*
 * Lists four plot kinds; Sample is zero, so default(PlotKind) is Sample.
 */
namespace Spreado.Functions.Visual;

internal enum PlotKind
{
    Sample,
    Compound,
    Calibration,
    Qualifier,
}
