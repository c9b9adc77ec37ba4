/*
 * Fits a quant's calibration bracket with the external fitting engine and keeps the solved engine
 * so amounts can be read back from responses. Fit first resets every result field of the bracket,
 * then builds normalized points from the bracket's effective responses. It validates and runs the
 * fit, copies the engine's coefficients into Coeff0 to Coeff2 where the fit type has a polynomial
 * form, and back-calculates each point to find the worst relative residual. The bracket is written
 * in place, so any early return leaves it in the reset "Not solved" state.
 */
using Valrebex.Core.DataTypes;
using Valrebex.Core.Models.Method;
using Valrebex.DataFix3Wrap.Types;
using CurveWeight = Valrebex.Core.Enums.CurveWeight;
using CoreCurveFit = Valrebex.Core.Enums.CurveFit;
using CurveOrigin = Valrebex.Core.Enums.CurveOrigin;
using FitEngine = Valrebex.DataFix3Wrap.Types.CurveFit;

namespace Valrebex.Core.Calibration;

/// <summary>
/// A curve fitted through the curve-fitting library, in normalized units, and read backwards:
/// the amount that gives a response.
/// </summary>
internal sealed class CurveSolution(FitEngine engine, CurveFitType type, CurveFitOrigin origin)
{
    /// <summary>
    /// Inverts the fitted function with the engine's A and whichever of B and C it defines, using 0
    /// for the rest; the engine's MaxValue or MinValue results become NaN, so callers get no amount
    /// instead of an extreme number.
    /// </summary>
    public double AmountOf(double response)
    {
        double b = engine.IsDefinedB() ? engine.B : 0, c = engine.IsDefinedC() ? engine.C : 0;
        double amount = engine.EvaluateInverseFitFunction(response, type, origin, engine.A, b, c);
        return amount is double.MaxValue or double.MinValue ? double.NaN : amount;
    }

    /// <summary>
    /// Fits the bracket's used points: x = concentration / ISTD concentration,
    /// y = response / ISTD response, with the quant's fit, weighting and origin. An internal
    /// standard's curve passes through the origin. A curve that cannot be solved keeps NaN
    /// coefficients and the formula "Not solved".
    /// </summary>
    public static void Fit(CalBracket bracket, bool isInternalStandard)
    {
        Quant quant = bracket.Quant;
        CoreCurveFit fit = quant.CurveFit ?? CoreCurveFit.Linear;
        // Point has no case in the switch below, so it is fitted as Linear, and it is always
        // forced through the origin.
        bool throughOrigin = isInternalStandard || fit == CoreCurveFit.Point || quant.CurveOrigin == CurveOrigin.Zero;
        CurveFitType type = fit switch
        {
            CoreCurveFit.Quadratic => CurveFitType.Quadratic,
            CoreCurveFit.AverageOfResponseFactors => CurveFitType.AverageOfResponseFactors,
            CoreCurveFit.Power => CurveFitType.Power,
            CoreCurveFit.FirstOrderLog => CurveFitType.OrderLog,
            CoreCurveFit.SecondOrderLog => CurveFitType.SecondOrderLog,
            _ => CurveFitType.Linear
        };
        CurveFitOrigin origin = throughOrigin ? CurveFitOrigin.Force
            : quant.CurveOrigin == CurveOrigin.Include ? CurveFitOrigin.Include : CurveFitOrigin.Ignore;
        CurveFitWeighting weighting = (quant.CurveWeight ?? CurveWeight.Equal) switch
        {
            CurveWeight.OneOverX => CurveFitWeighting.OneOverX,
            CurveWeight.OneOverXSquared => CurveFitWeighting.OneOverXSquared,
            CurveWeight.OneOverY => CurveFitWeighting.OneOverY,
            CurveWeight.OneOverYSquared => CurveFitWeighting.OneOverYSquared,
            CurveWeight.Log => CurveFitWeighting.Log,
            CurveWeight.OneOverSDSquared => CurveFitWeighting.OneOverSDSquared,
            _ => CurveFitWeighting.Equal
        };

        // The reset comes before every early return, so a bracket that cannot be solved never
        // keeps the coefficients of an earlier fit.
        bracket.Fit = fit;
        bracket.ThroughOrigin = throughOrigin;
        bracket.IsSolved = false;
        bracket.Solution = null;
        bracket.Coeff0 = bracket.Coeff1 = bracket.Coeff2 = bracket.CurveR = bracket.CurveR2 = double.NaN;
        bracket.CurveYMaximum = bracket.MaxRelativeResidual = double.NaN;
        bracket.MaxRelativeResidualDose = string.Empty;
        bracket.CurveFormula = "Not solved";

        var points = new List<(Response Response, double X, double Y, double IstdConcentration)>();
        foreach (Response response in bracket.GetEffectiveResponses())
        {
            CalibrationIstdNormalization.ResolveFromIstdResponse(response.IstdResponse, out double istdConcentration, out double istdResponse);
            // A response that names an ISTD whose concentration or response is not positive is
            // dropped; a response with no ISTD is used as is, with divisor 1.
            if (response.IstdResponse is not null && !(istdConcentration > 0 && istdResponse > 0))
                continue;
            double x = response.Concentration / (istdConcentration > 0 ? istdConcentration : 1);
            double y = response.ResponseValue / (istdResponse > 0 ? istdResponse : 1);
            // The ISTD concentration (1 without one) is kept so the back-calculation can scale the
            // amount back: concentration 50 with ISTD 10 gives x = 5, and a read-back of 5.2 gives
            // 52.
            if (double.IsFinite(x) && double.IsFinite(y))
                points.Add((response, x, y, istdConcentration > 0 ? istdConcentration : 1));
        }

        if (points.Count == 0)
            return;
        bracket.CurveYMaximum = points.Max(p => p.Y);
        // When ValidateFit returns a reason, the reason goes into the formula text and the bracket
        // stays unsolved.
        bool zeroConcentration = points.Any(p => p.X == 0);
        if (FitEngine.ValidateFit(type, weighting, origin, zeroConcentration) is { } invalid)
        {
            bracket.CurveFormula = $"Not solved ({invalid})";
            return;
        }

        var engine = new FitEngine();
        try
        {
            engine.Fit(points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray(), type, weighting, origin);
        }
        catch (ArgumentException)
        {
            // An ArgumentException from the engine leaves the bracket in its reset, unsolved
            // state.
            return;
        }

        if (!engine.IsSolved)
            return;

        double a = engine.A, b = engine.IsDefinedB() ? engine.B : 0, c = engine.IsDefinedC() ? engine.C : 0;
        // Only these three types fill the coefficients: for Linear, A is the slope and B the
        // intercept; for Quadratic, A is the x² term and C the intercept. Power and the log fits
        // are solved but keep NaN coefficients, so OfficialCalibrationCurve.TryCreate, which needs
        // a finite Coeff1, draws no curve for them.
        switch (type)
        {
            case CurveFitType.Linear:
                (bracket.Coeff0, bracket.Coeff1, bracket.Coeff2) = (origin == CurveFitOrigin.Force ? 0 : b, a, 0);
                break;
            case CurveFitType.Quadratic:
                (bracket.Coeff0, bracket.Coeff1, bracket.Coeff2) = (origin == CurveFitOrigin.Force ? 0 : c, b, a);
                break;
            case CurveFitType.AverageOfResponseFactors:
                (bracket.Coeff0, bracket.Coeff1, bracket.Coeff2) = (0, a, 0);
                break;
        }

        var solution = new CurveSolution(engine, type, origin);
        bracket.Solution = solution;
        bracket.IsSolved = true;
        bracket.CurveR = engine.R;
        bracket.CurveR2 = engine.R2;
        bracket.CurveFormula = engine.Equation;

        foreach ((Response response, double _, double y, double istdConcentration) in points)
        {
            response.BackCalculatedConcentration = solution.AmountOf(y) * istdConcentration;
            response.RelativeResidual = response.Concentration > 0
                ? (response.BackCalculatedConcentration - response.Concentration) / response.Concentration * 100
                : double.NaN;
            // MaxRelativeResidual starts as NaN, and any comparison with NaN is false, so the
            // first finite residual always wins; after that only a larger absolute value replaces
            // it. Residuals -3, 2, 5 give 3, then 3, then 5, with the last point's dose name.
            if (double.IsFinite(response.RelativeResidual)
                && !(Math.Abs(response.RelativeResidual) <= bracket.MaxRelativeResidual))
            {
                bracket.MaxRelativeResidual = Math.Abs(response.RelativeResidual);
                bracket.MaxRelativeResidualDose = response.DisplayDoseName;
            }
        }
    }
}
