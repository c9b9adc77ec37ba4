/*
 * Tests a CurveFit object against hand-worked numbers and against its own rules. Most tests build
 * a fit through the Fitted helper, which creates a fresh instance and calls Fit, then read
 * coefficients, R2, residuals, intervals and status from it. Other tests exercise the static
 * ValidateFit and IsValidFit checks, the forward and inverse fit functions, the blank-offset
 * overload of Fit, and the fit names. One test switches the current culture and restores it in a
 * finally block.
 */
using System.Globalization;
using Valrebex.DataFix3Wrap.Types;

namespace ValrebexDataFix3Wrap.Tests;

public class CurveFitTests
{
    /// <summary>
    /// Five amounts that double from 1 to 16, with responses that rise more slowly than the
    /// amounts. The power, inverse and origin tests share these points.
    /// </summary>
    private static readonly double[] PowerAmounts = [1, 2, 4, 8, 16];
    private static readonly double[] PowerResponses = [3.1, 5.1, 9.2, 15.6, 27.9];

    /// <summary>
    /// The argument order differs from Fit: Fit takes weighting before origin, while this helper
    /// takes origin first and leaves weighting optional, defaulting to Equal.
    /// </summary>
    private static CurveFit Fitted(double[] amounts, double[] responses, CurveFitType type, CurveFitOrigin origin,
        CurveFitWeighting weighting = CurveFitWeighting.Equal)
    {
        var fit = new CurveFit();
        fit.Fit(amounts, responses, type, weighting, origin);
        return fit;
    }

    [Fact]
    public void LinearFit_OnFivePoints_GivesHandComputedCoefficientsR2ResidualsAndInterval()
    {
        // x̄ = 3, Sxx = 10, Sxy = 19.9: A = 1.99, B = 6.02 - 3·1.99 = 0.05.
        // SSres = 0.107, SStot = 39.708; the 95 % half-width of A is t(3)·sqrt(SSres/3)/sqrt(Sxx).
        var fit = Fitted([1, 2, 3, 4, 5], [2.1, 3.9, 6.2, 7.8, 10.1], CurveFitType.Linear, CurveFitOrigin.Ignore);

        Assert.Equal(CurveFitStatus.Success, fit.CurveFitStatus);
        Assert.Equal(1.99, fit.A, 10);
        Assert.Equal(0.05, fit.B, 10);
        // R2 is 1 - SSres/SStot, here 1 - 0.107/39.708 ≈ 0.997305.
        Assert.Equal(1 - 0.107 / 39.708, fit.R2, 10);
        // Residuals are observed minus fitted. At x = 1 the line gives 1.99 + 0.05 = 2.04, so 2.1
        // - 2.04 = 0.06.
        double[] expectedResiduals = [0.06, -0.13, 0.18, -0.21, 0.10];
        Assert.All(fit.GetResiduals().Zip(expectedResiduals), p => Assert.Equal(p.Second, p.First, 10));
        // 3.182446305 is the two-sided 95 % Student t value for 3 degrees of freedom, which is
        // five points less two parameters.
        Assert.Equal(3.182446305 * Math.Sqrt(0.107 / 3) / Math.Sqrt(10), fit.GetConfidenceIntervalA(95.0), 8);
        // Extrapolating past the data to x = 6 gives 11.94 + 0.05 = 11.99.
        Assert.Equal(1.99 * 6 + 0.05, fit.Response(6.0), 10);
    }

    [Fact]
    public void PowerFit_OnFivePoints_GivesTheLeastSquaresCoefficientsAndR2()
    {
        // Least squares of y = a·x^b, worked out apart: for each b the best a is Σy·x^b / Σx^2b, and
        // a golden-section search over b minimises SSres = 0.1280192.
        var fit = Fitted(PowerAmounts, PowerResponses, CurveFitType.Power, CurveFitOrigin.Ignore);

        Assert.Equal(CurveFitStatus.Success, fit.CurveFitStatus);
        Assert.Equal(2.9367031536, fit.A, 6);
        Assert.Equal(0.8108961207, fit.B, 6);
        Assert.Equal(0.9996801663, fit.R2, 8);
        Assert.Equal(2.9367031536 * Math.Pow(5, 0.8108961207), fit.Response(5.0), 5);
        // The standard error divides SSres by n - 2 = 3, giving sqrt(0.0426731) ≈ 0.2066.
        Assert.Equal(Math.Sqrt(0.1280192 / 3), fit.StandardError, 5);
    }

    [Theory]
    [InlineData(CurveFitType.Power, CurveFitStatus.InsufficientData)]     // the solver: one point, two parameters
    [InlineData(CurveFitType.Linear, CurveFitStatus.ArithmeticError)]     // closed form: a zero determinant
    public void FitOnOnePoint_IsNotSolvedAndReportsItsStatus(CurveFitType type, CurveFitStatus expected)
    {
        var fit = Fitted([2.0], [5.0], type, CurveFitOrigin.Ignore);

        Assert.False(fit.IsSolved);
        Assert.Equal(expected, fit.CurveFitStatus);
        // An unsolved fit throws ArgumentException when a coefficient or its residuals are read.
        Assert.Throws<ArgumentException>(() => fit.A);
        Assert.Throws<ArgumentException>(() => fit.GetResiduals());
    }

    [Theory]
    [InlineData(CurveFitType.OrderLog, CurveFitWeighting.Equal, CurveFitOrigin.Force, false, "CantForceOriginWithLogFit")]
    // Later checks win: the log-fit message replaces the log-weight one.
    [InlineData(CurveFitType.OrderLog, CurveFitWeighting.Log, CurveFitOrigin.Include, false, "CantIncludeOriginWithLogFit")]
    [InlineData(CurveFitType.AverageOfResponseFactors, CurveFitWeighting.Equal, CurveFitOrigin.BlankOffset, false, "CantUseBlankOffsetWithAvgRespFactors")]
    [InlineData(CurveFitType.Linear, CurveFitWeighting.OneOverX, CurveFitOrigin.Ignore, true, "CantHaveZeroConcPointWithOneOverXWeighting")]
    [InlineData(CurveFitType.Linear, CurveFitWeighting.Equal, CurveFitOrigin.Ignore, true, null)]
    public void ValidateFit_NamesTheRuleThatACombinationBreaks(CurveFitType type, CurveFitWeighting weighting,
        CurveFitOrigin origin, bool zeroConc, string? expected)
    {
        // ValidateFit returns the key of the broken rule, or null for an allowed combination, and
        // IsValidFit must agree with it. The last data row shows that a zero-concentration point
        // is accepted under equal weighting.
        Assert.Equal(expected, CurveFit.ValidateFit(type, weighting, origin, zeroConc));
        Assert.Equal(expected == null, CurveFit.IsValidFit(type, weighting, origin, zeroConc));
    }

    [Fact]
    public void Fit_RejectsAZeroAmountUnderOneOverXWeighting_AndKeepsThePreviousFit()
    {
        var fit = Fitted([1, 2, 3], [2, 4, 6.5], CurveFitType.Linear, CurveFitOrigin.Ignore);

        // The amount 0 with 1/x weighting is refused by throwing.
        Assert.Throws<ArgumentException>(() =>
            fit.Fit([0, 1, 2], [0, 2, 4], CurveFitType.Linear, CurveFitWeighting.OneOverX, CurveFitOrigin.Ignore));
        Assert.True(fit.IsSolved);
        // 2.25 is the slope of the first fit: x̄ = 2, Sxy = 4.5, Sxx = 2, so the refused call left
        // that solution in place.
        Assert.Equal(2.25, fit.A, 10);
    }

    [Theory]
    [InlineData(CurveFitType.Linear, CurveFitOrigin.Ignore)]
    [InlineData(CurveFitType.Quadratic, CurveFitOrigin.Ignore)]
    [InlineData(CurveFitType.Power, CurveFitOrigin.Ignore)]
    [InlineData(CurveFitType.OrderLog, CurveFitOrigin.Ignore)]
    [InlineData(CurveFitType.SecondOrderLog, CurveFitOrigin.Ignore)]
    [InlineData(CurveFitType.AverageOfResponseFactors, CurveFitOrigin.Ignore)]
    [InlineData(CurveFitType.Power, CurveFitOrigin.BlankOffset)]
    public void InverseFitFunction_GivesBackTheAmountOfAResponse(CurveFitType type, CurveFitOrigin origin)
    {
        var fit = new CurveFit();
        // The blank-offset overload takes the offset value, here 1.0, instead of an origin choice,
        // and takes weighting last.
        if (origin == CurveFitOrigin.BlankOffset)
            fit.Fit(PowerAmounts, PowerResponses, 1.0, type, CurveFitWeighting.Equal);
        else
            fit.Fit(PowerAmounts, PowerResponses, type, CurveFitWeighting.Equal, origin);
        // B and C are read only when the fit type defines them; otherwise 0 is passed, since the
        // static functions always take three coefficients.
        double b = fit.IsDefinedB() ? fit.B : 0, c = fit.IsDefinedC() ? fit.C : 0;

        foreach (double amount in new[] { 1.5, 6.0, 12.0 })
        {
            // Round trip: the static forward function must match the instance's Response, and the
            // inverse must recover the amount to six places.
            double response = CurveFit.EvaluateFitFunction(amount, type, origin, fit.A, b, c);
            Assert.Equal(fit.Response(amount), response, 8);
            Assert.Equal(amount, fit.EvaluateInverseFitFunction(response, type, origin, fit.A, b, c), 6);
        }
    }

    [Fact]
    public void PowerFitWithIncludedOrigin_HasOneResidualAPoint_AndNamesTheCallersWorstPoint()
    {
        // The origin is point 0 of the fit; the worst residual is the caller's point 3 (8 → 15.6).
        var fit = Fitted(PowerAmounts, PowerResponses, CurveFitType.Power, CurveFitOrigin.Include);

        // Including the origin adds it as an extra fit point, so five amounts give six residuals.
        Assert.Equal(PowerAmounts.Length + 1, fit.GetResiduals().Length);
        Assert.Equal(3, fit.OutlierIndex);
        // A equals the plain power fit's A to six places, so the added origin point leaves it
        // unchanged at that precision.
        Assert.Equal(2.9367031536, fit.A, 6);
    }

    [Fact]
    public void PowerFitWithBlankOffset_SolvesUnderACommaDecimalCulture()
    {
        var saved = CultureInfo.CurrentCulture;
        // The Dutch culture writes decimals with a comma, and the blank-offset power fit must
        // still solve under it.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("nl-NL");
        try
        {
            var fit = new CurveFit();
            fit.Fit(PowerAmounts, PowerResponses, 0.5, CurveFitType.Power, CurveFitWeighting.OneOverX);

            Assert.True(fit.IsSolved);
            // The blank offset is kept as C and added to the power term, so Response(4) = A·4^B +
            // 0.5.
            Assert.Equal(0.5, fit.C);
            Assert.Equal(fit.A * Math.Pow(4, fit.B) + 0.5, fit.Response(4.0), 8);
        }
        finally
        {
            // Restoring in finally keeps the culture change from reaching other tests, even when
            // an assertion fails.
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void GetFitName_NamesEveryFitTypeFromTheShippedStrings()
    {
        // One name is built for each member of CurveFitType, each from a fresh instance.
        var names = Enum.GetValues<CurveFitType>().Select(t => new CurveFit().GetFitName(t)).ToList();

        Assert.Equal("Linear", new CurveFit().GetFitName(CurveFitType.Linear));
        Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));
        // A distinct count equal to the total means no two fit types share a name.
        Assert.Equal(names.Count, names.Distinct().Count());
    }
}
