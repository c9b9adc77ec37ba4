using Fast.Chart.Charts;
using Valrebex.Core;
using Valrebex.Core.Calibration;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;

namespace Spreado.Plots;

/// <summary>Maps persisted curve settings onto the prepared calibration plot.</summary>
public static class CalibrationChartFit
{
    public static CalibrationFit MapFit(bool isIstd, CurveFit? quantFit)
    {
        // The persisted fit is resolved first, and any result other than Quadratic is drawn as
        // Linear; a Point fit is the Linear one that MapForceOrigin forces through the origin.
        return OfficialCalibrationCurve.ResolvePlotFit(isIstd, quantFit) == CurveFit.Quadratic
            ? CalibrationFit.Quadratic
            : CalibrationFit.Linear;
    }

    public static bool MapForceOrigin(bool isIstd, Quant? quant)
    {
        // An ISTD curve or a Point fit always passes through the origin, whatever CurveOrigin
        // says. A null quant forces it only when isIstd is true.
        return isIstd || quant is { CurveFit: CurveFit.Point } || quant?.CurveOrigin == CurveOrigin.Zero;
    }

    public static bool TryApplyOfficial(CalibrationCurveChart chart, Valrebex.Core.DataTypes.CalBracket bracket, CurveFit curveFit)
    {
        // When no official curve can be built, the chart is left untouched and the caller gets
        // false.
        if (!OfficialCalibrationCurve.TryCreate(
                bracket,
                curveFit,
                out double[] xValues,
                out Func<double, double> yFunc,
                out bool forceOrigin))
        {
            return false;
        }

        chart.SetOfficialCurve(xValues, yFunc, forceOrigin);
        return true;
    }
}
