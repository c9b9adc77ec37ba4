using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;

namespace Valrebex.Core.DataTypes;

/// <summary>
/// The calibration curve of a quant over one bracket of calibration samples, in normalized units:
/// x = concentration / ISTD concentration, y = response / ISTD response, y = Coeff0 + Coeff1·x + Coeff2·x².
/// </summary>
public sealed class CalBracket
{
    public CalBracket(Quant quant, int index)
    {
        Quant = quant;
        Index = index;
    }

    public Quant Quant { get; }

    /// <summary>0-based bracket number.</summary>
    public int Index { get; }

    public List<BracketPoint> BracketPoints { get; } = [];

    /// <summary>Relative paths of the samples quantitated with this curve.</summary>
    public HashSet<string> SampleRelativePaths { get; } = new(StringComparer.OrdinalIgnoreCase);

    public int SampleCount => SampleRelativePaths.Count;

    /// <summary>The fit the curve was solved with.</summary>
    public CurveFit Fit { get; internal set; }

    public bool ThroughOrigin { get; internal set; }

    public bool IsSolved { get; internal set; }

    public double Coeff0 { get; internal set; } = double.NaN;

    public double Coeff1 { get; internal set; } = double.NaN;

    public double Coeff2 { get; internal set; } = double.NaN;

    public double CurveR { get; internal set; } = double.NaN;

    public double CurveR2 { get; internal set; } = double.NaN;

    /// <summary>The fitted equation, or "Not solved".</summary>
    public string? CurveFormula { get; internal set; }

    /// <summary>Highest normalized response of the points used: above it a result lies above the curve.</summary>
    public double CurveYMaximum { get; internal set; } = double.NaN;

    /// <summary>Largest relative residual of the points used, percent, and the dose it belongs to.</summary>
    public double MaxRelativeResidual { get; internal set; } = double.NaN;

    public string MaxRelativeResidualDose { get; internal set; } = string.Empty;

    /// <summary>The solved fit that concentrations are read from; null when the curve is not solved.</summary>
    internal Calibration.CurveSolution? Solution { get; set; }

    /// <summary>The responses the curve was fitted to.</summary>
    public List<Response> GetEffectiveResponses() =>
        BracketPoints.Where(p => p.Use && p.EffectiveResponse is not null).Select(p => p.EffectiveResponse!).ToList();
}

/// <summary>Cell content with formatted runs, as a report cell holds it.</summary>
public sealed class RichCellContent
{
}
