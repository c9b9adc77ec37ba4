using System.Text.Json.Serialization;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Enums;
using CurveFit = Valrebex.Core.Enums.CurveFit;
using CurveWeight = Valrebex.Core.Enums.CurveWeight;
using CurveOrigin = Valrebex.Core.Enums.CurveOrigin;

namespace Valrebex.Core.Models.Method;

/// <summary>
/// A quantitation of an analyte on one channel (QntKey T, Q1, ...): its qualifiers, the doses it is
/// calibrated with, the calibration responses and the fitted curves.
/// </summary>
public sealed class Quant : Item
{
    [JsonConstructor]
    private Quant()
    {
    }

    public Quant(ItemList<Quant> list) : base(list)
    {
    }

    public Analyte? Analyte { get; set; }

    public string QntKey { get; set; } = string.Empty;

    public Channel? Channel { get; set; }

    public CurveFit? CurveFit { get; set; } = Enums.CurveFit.Linear;

    public CurveWeight? CurveWeight { get; set; } = Enums.CurveWeight.Equal;

    public CurveOrigin CurveOrigin { get; set; } = CurveOrigin.Ignore;

    /// <summary>The internal standard the quant's responses are divided by.</summary>
    public Quant? IstdQuant { get; set; }

    /// <summary>The internal standard as its label (see <c>QuantLabels.FormatIstdLabel</c>); setting it looks the label up.</summary>
    [JsonIgnore]
    public string Istd
    {
        get => IstdQuant is null ? string.Empty : QuantLabels.FormatQuantLabel(IstdQuant);
        set => IstdQuant = string.IsNullOrWhiteSpace(value)
            ? null
            : Analyte?.Method?.AnalyteList.Where(a => !a.IsDeleted).SelectMany(a => a.QuantList)
                .FirstOrDefault(q => !q.IsDeleted && string.Equals(QuantLabels.FormatQuantLabel(q), value.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public double ConcentrationLowerLimit { get; set; } = double.NaN;

    public double ConcentrationLowLimit { get; set; } = double.NaN;

    public double ConcentrationHighLimit { get; set; } = double.NaN;

    /// <summary>Limit of the highest signal outside the accepted peak on the quant signal; NaN is off.</summary>
    public double OutlierUnexpectedQuantY { get; set; } = double.NaN;

    /// <summary>Concentration above which results lie above the curve: the highest calibration concentration.</summary>
    public double ConcentrationAboveCurve => CalBrackets
        .SelectMany(b => b.GetEffectiveResponses())
        .Select(r => r.Concentration).Where(double.IsFinite).DefaultIfEmpty(double.NaN).Max();

    [JsonInclude]
    public List<Qualifier> QualifierList { get; private set; } = [];

    /// <summary>The analyte doses this quant is calibrated at.</summary>
    [JsonInclude]
    public List<Dose> DoseList { get; private set; } = [];

    /// <summary>One response a calibration sample.</summary>
    [JsonInclude]
    public List<Response> ResponseList { get; private set; } = [];

    /// <summary>The kept calibration brackets: which responses each uses.</summary>
    [JsonInclude]
    public List<Bracket> BracketList { get; private set; } = [];

    /// <summary>The fitted curves, one a bracket; rebuilt by calibration.</summary>
    [JsonIgnore]
    public List<CalBracket> CalBrackets { get; } = [];

    /// <summary>The curve that quantitates the sample at that relative path.</summary>
    public CalBracket? FindBracket(string? sampleRelativePath)
    {
        if (CalBrackets.Count == 0)
            return null;
        if (!string.IsNullOrWhiteSpace(sampleRelativePath))
            foreach (CalBracket bracket in CalBrackets)
                if (bracket.SampleRelativePaths.Contains(sampleRelativePath))
                    return bracket;
        return CalBrackets[0];
    }

    public CalBracket? GetPrimaryCalBracket() => CalBrackets.FirstOrDefault();

    /// <summary>Keeps the points switched off on the curves in the brackets, so recalibration leaves them off.</summary>
    public void SaveDisabledOverrides()
    {
        foreach (CalBracket calBracket in CalBrackets)
        {
            Bracket? bracket = BracketList.FirstOrDefault(b => !b.IsDeleted && b.Index == calBracket.Index);
            if (bracket is null)
                continue;
            foreach (BracketPoint point in calBracket.BracketPoints)
            {
                BracketEntry? entry = bracket.BracketEntryList.FirstOrDefault(e => !e.IsDeleted && ReferenceEquals(e.SourceResponse, point.SourceResponse));
                if (entry is not null)
                    entry.Use = point.Use;
            }
        }
    }

    public override string ToString() => $"{Analyte?.Name} {QntKey}".Trim();
}

/// <summary>A qualifier of a quant: a channel whose response, in percent of the quant's, is checked.</summary>
public sealed class Qualifier : Item
{
    [JsonConstructor]
    private Qualifier()
    {
    }

    public Qualifier(ItemList<Qualifier> list) : base(list)
    {
    }

    public Quant? Quant { get; set; }

    public Channel? Channel { get; set; }

    /// <summary>Expected response in percent of the quant response.</summary>
    public double Percent { get; set; } = 100;

    /// <summary>Allowed deviation in relative percent, used when <see cref="UseGeneralTolerance"/> is off.</summary>
    public double Tolerance { get; set; } = 20;

    public bool UseGeneralTolerance { get; set; } = true;

    /// <summary>The tolerance applied: the band of the method's general table, or the qualifier's own.</summary>
    public double EffectiveTolerance => UseGeneralTolerance
        ? MethodQualifierToleranceLookup.Find(Quant?.Analyte?.Method, Percent)?.Tolerance ?? Tolerance
        : Tolerance;
}

/// <summary>A channel of an analyte: the masses and settings a signal is extracted with, and its integrator.</summary>
public sealed class Channel : Item
{
    [JsonConstructor]
    private Channel()
    {
    }

    public Channel(ItemList<Channel> list) : base(list)
    {
    }

    public Analyte? Analyte { get; set; }

    public ChannelDetector Detector { get; set; }

    public double Mass1 { get; set; }

    public double Mass2 { get; set; }

    /// <summary>
    /// Mass window offsets added to the masses, as the analyte's time offsets are to its time: a
    /// begin offset is negative (below the mass), an end offset positive.
    /// </summary>
    public double Mass1BeginOffset { get; set; } = -DefaultMassWindow;

    public double Mass1EndOffset { get; set; } = DefaultMassWindow;

    public double Mass2BeginOffset { get; set; } = -DefaultMassWindow;

    public double Mass2EndOffset { get; set; } = DefaultMassWindow;

    public double? CollisionEnergy { get; set; }

    public double? FragmentorVoltage { get; set; }

    public IonPolarity? IonPolarity { get; set; }

    /// <summary>Name of the integrator add-in; empty takes the default.</summary>
    public string Integrator { get; set; } = DefaultIntegrator;

    public string IntegratorSettings { get; set; } = string.Empty;

    public int? SavitzkyGolaySmoothPolynomialOrder { get; set; }

    public int? SavitzkyGolaySmoothPeakPointCount { get; set; }

    public bool UseGeneralAreaThreshold { get; set; } = true;

    /// <summary>Absolute area (or height) threshold, used when <see cref="UseGeneralAreaThreshold"/> is off.</summary>
    public double AreaThreshold { get; set; }

    /// <summary>The area threshold applied: a percent of the reference calibration response, or the channel's own.</summary>
    public double EffectiveAreaThreshold => UseGeneralAreaThreshold
        ? MethodMatching.MethodAreaThresholdLookup.ResolveGeneralThreshold(this)
        : AreaThreshold;

    public string Name => SigNameLabels.FormatChannelMasses(this, m => m.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));

    public const string DefaultIntegrator = "Valrebex";

    /// <summary>Mass window half-width of a new channel.</summary>
    public const double DefaultMassWindow = 0.3;

    public override string ToString() => Name;
}
