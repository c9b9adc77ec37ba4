using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.Core.Calibration;

/// <summary>How a calibration curve is drawn: the fit it is drawn with and its points.</summary>
public static class OfficialCalibrationCurve
{
    /// <summary>Number of points a drawn curve is sampled at.</summary>
    public const int CurvePointCount = 101;

    /// <summary>
    /// The fit a curve is drawn with: Point and Quadratic are kept, every other fit is drawn
    /// Linear; an internal standard (or a forced-origin curve) is drawn Linear unless it is a Point fit.
    /// </summary>
    public static CurveFit ResolvePlotFit(bool isIstdOrForceOrigin, CurveFit? fit) => fit switch
    {
        CurveFit.Point => CurveFit.Point,
        CurveFit.Quadratic when !isIstdOrForceOrigin => CurveFit.Quadratic,
        _ => CurveFit.Linear
    };

    /// <summary>
    /// The drawn curve of the bracket: x from 0 to the largest standard, y from the bracket's
    /// coefficients. False when the bracket is not solved.
    /// </summary>
    public static bool TryCreate(CalBracket? bracket, CurveFit fit, out double[] xValues, out Func<double, double> yFunc, out bool throughOrigin)
    {
        xValues = [];
        yFunc = _ => double.NaN;
        throughOrigin = false;
        if (bracket is null || !bracket.IsSolved || !double.IsFinite(bracket.Coeff1))
            return false;

        double b0 = double.IsFinite(bracket.Coeff0) ? bracket.Coeff0 : 0;
        double b1 = bracket.Coeff1;
        double b2 = fit == CurveFit.Quadratic && double.IsFinite(bracket.Coeff2) ? bracket.Coeff2 : 0;
        throughOrigin = bracket.ThroughOrigin || fit == CurveFit.Point;
        if (throughOrigin)
            b0 = 0;
        double xMax = 0;
        foreach (Response response in bracket.GetEffectiveResponses())
        {
            CalibrationIstdNormalization.ResolveFromIstdResponse(response.IstdResponse, out double istdConcentration, out _);
            double x = response.Concentration / (istdConcentration > 0 ? istdConcentration : 1);
            if (double.IsFinite(x))
                xMax = Math.Max(xMax, x);
        }

        if (!(xMax > 0))
            return false;
        xValues = Enumerable.Range(0, CurvePointCount).Select(i => xMax * i / (CurvePointCount - 1)).ToArray();
        yFunc = x => b0 + b1 * x + b2 * x * x;
        return true;
    }
}

/// <summary>Reads a curve y = b0 + b1·x + b2·x² backwards.</summary>
public static class CalibrationCurveForward
{
    /// <summary>
    /// The normalized amount of a normalized response on the drawn curve: a Point curve passes
    /// through the origin; a Quadratic takes the root on the rising branch. NaN when there is none.
    /// </summary>
    public static double NormalizedAmount(double b0, double b1, double b2, CurveFit fit, double normalizedResponse)
    {
        if (fit == CurveFit.Point)
            return b1 != 0 ? normalizedResponse / b1 : double.NaN;
        if (fit != CurveFit.Quadratic || b2 == 0)
            return b1 != 0 ? (normalizedResponse - b0) / b1 : double.NaN;

        double discriminant = b1 * b1 - 4 * b2 * (b0 - normalizedResponse);
        if (discriminant < 0)
            return double.NaN;
        double root = Math.Sqrt(discriminant);
        double first = (-b1 + root) / (2 * b2), second = (-b1 - root) / (2 * b2);
        // The rising branch: where the slope b1 + 2·b2·x is positive.
        return b1 + 2 * b2 * first > 0 ? first : second;
    }
}

/// <summary>The internal-standard values a response or result is normalized by.</summary>
public static class CalibrationIstdNormalization
{
    /// <summary>
    /// The ISTD concentration and response of the result's sample: the spike concentration and the
    /// ISTD's raw response. Both 0 when the quant has no internal standard.
    /// </summary>
    public static void Resolve(Result result, string? samplePath, out double istdConcentration, out double istdResponse)
    {
        istdConcentration = 0;
        istdResponse = 0;
        Quant? istdQuant = result.Quant?.IstdQuant;
        Sample? sample = result.Compound?.Sample;
        if (istdQuant is null)
            return;

        Result? istdResult = result.IstdResult ?? sample?.FindResult(istdQuant);
        double raw = RawResponse(istdResult);
        if (!double.IsFinite(raw))
            raw = FindResponseForSampleFile(istdQuant, samplePath ?? sample?.RelativeFilePath)?.ResponseValue ?? double.NaN;
        istdResponse = double.IsFinite(raw) ? raw : 0;
        double concentration = sample is null || istdQuant.Analyte is null ? double.NaN : IstdLevels.ResolveNominal(sample, istdQuant.Analyte) ?? double.NaN;
        istdConcentration = double.IsFinite(concentration) ? concentration : 0;
    }

    /// <summary>The concentration and response of an ISTD response; both 0 without one.</summary>
    public static void ResolveFromIstdResponse(Response? istdResponse, out double istdConcentration, out double istdResponseValue)
    {
        istdConcentration = istdResponse is { } r && double.IsFinite(r.Concentration) ? r.Concentration : 0;
        istdResponseValue = istdResponse is { } s && double.IsFinite(s.ResponseValue) ? s.ResponseValue : 0;
    }

    /// <summary>The quant's live calibration response of the sample file.</summary>
    public static Response? FindResponseForSampleFile(Quant quant, string? relativePath) =>
        string.IsNullOrWhiteSpace(relativePath)
            ? null
            : quant.ResponseList.FirstOrDefault(r => !r.IsDeleted && string.Equals(r.RelativeFilePath, relativePath, StringComparison.OrdinalIgnoreCase));

    /// <summary>The raw response (area, or height) of the result's peak.</summary>
    internal static double RawResponse(Result? result) => result?.Candidate?[result.Signal]?.Response ?? double.NaN;
}

/// <summary>Samples drawn over a calibration curve: quality controls and the current sample.</summary>
public static class CalibrationOverlay
{
    /// <summary>The sample's selected result of the quant.</summary>
    public static Result? FindOverlayResult(Sample? sample, Quant quant) => sample?.FindResult(quant);

    /// <summary>
    /// The sample's point in the curve's normalized units: its calculated concentration and its
    /// response, each divided by the internal standard's. False when either is not finite.
    /// </summary>
    public static bool TryGetLiveNormalizedPoint(Sample sample, Quant quant, ref double x, ref double y)
    {
        Result? result = FindOverlayResult(sample, quant);
        if (result is null || result.IsDeleted)
            return false;
        CalibrationIstdNormalization.Resolve(result, sample.RelativeFilePath, out double istdConcentration, out double istdResponse);
        double raw = CalibrationIstdNormalization.RawResponse(result);
        double nx = result.Concentration / (istdConcentration > 0 ? istdConcentration : 1);
        double ny = raw / (istdResponse > 0 ? istdResponse : 1);
        if (!double.IsFinite(nx) || !double.IsFinite(ny))
            return false;
        x = nx;
        y = ny;
        return true;
    }

    /// <summary>The nominal concentration of the compound's sample at the quant: the dose its dose name names.</summary>
    public static bool TryGetNominalConcentration(Compound? compound, Quant? quant, out double concentration)
    {
        concentration = double.NaN;
        if (compound?.Sample is not { } sample || quant is null)
            return false;
        concentration = NominalConcentration(sample, quant);
        return double.IsFinite(concentration);
    }

    /// <summary>
    /// The quant's dose at the sample's dose name, else the analyte's; for an internal standard its
    /// spike concentration. NaN when there is none.
    /// </summary>
    internal static double NominalConcentration(Sample sample, Quant quant)
    {
        string doseName = Dose.GetEffectiveSampleDoseName(sample);
        Dose? dose = doseName.Length == 0 ? null
            : quant.DoseList.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, doseName, StringComparison.OrdinalIgnoreCase))
              ?? quant.Analyte?.DoseList.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, doseName, StringComparison.OrdinalIgnoreCase));
        if (dose is not null)
            return dose.Concentration;
        return quant.Analyte is { IsInternalStandard: true } analyte ? IstdLevels.ResolveNominal(sample, analyte) ?? double.NaN : double.NaN;
    }
}
