using System.Text.Json.Serialization;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;

namespace Valrebex.Core.Models.Run;

/// <summary>
/// The result of one quant on a candidate: its response, the concentration read from the
/// calibration curve, the qualifier checks, review flags and the selection state.
/// </summary>
public sealed class Result : Item
{
    [JsonConstructor]
    private Result()
    {
    }

    public Result(ItemList<Result> list) : base(list)
    {
    }

    public Compound? Compound { get; set; }

    public Candidate? Candidate { get; set; }

    public Quant? Quant { get; set; }

    /// <summary>The signal of the quant's channel.</summary>
    public Signal? Signal { get; set; }

    /// <summary>The internal standard's result in the same sample.</summary>
    public Result? IstdResult { get; set; }

    /// <summary>Quantitation response: area or height, divided by the internal standard's when the quant has one.</summary>
    public double Response { get; set; } = double.NaN;

    /// <summary>Concentration read from the curve, before dilution.</summary>
    public double Concentration { get; set; } = double.NaN;

    /// <summary>Reported concentration: <see cref="Concentration"/> × sample dilution.</summary>
    public double FinalConcentration { get; set; } = double.NaN;

    /// <summary>Nominal (dosed) concentration of the sample at this quant; NaN for unknowns.</summary>
    public double DosedConcentration { get; set; } = double.NaN;

    /// <summary>Concentration in percent of the dosed concentration; null without a dose.</summary>
    public double? Accuracy { get; set; }

    /// <summary>Relative deviation from the dosed concentration, percent; null without a dose.</summary>
    public double? RelativeDeviation { get; set; }

    public bool ConcentrationPositive => double.IsFinite(Concentration) && Concentration > 0;

    public ReviewFlag ConcentrationFlag { get; set; }

    /// <summary>Q value (0–100) from the qualifier ratios.</summary>
    public double QualifierMatch { get; set; } = double.NaN;

    public int PassedQualified => QualifiedList.Count(q => !q.IsDeleted && q.IsPassed);

    public int FailedQualified => QualifiedList.Count(q => !q.IsDeleted && !q.IsPassed);

    /// <summary>Every qualifier ratio is inside its tolerance.</summary>
    public bool IsQualified => FailedQualified == 0;

    /// <summary>Qualifiers pass, or the Q value reaches the analyte's threshold.</summary>
    public bool PassesIdentityCheck
    {
        get
        {
            if (IsQualified)
                return true;
            double threshold = Compound?.Analyte?.EffectiveQValueConfirmationThreshold ?? double.NaN;
            return threshold > 0 && double.IsFinite(QualifierMatch) && QualifierMatch >= threshold;
        }
    }

    [JsonInclude]
    public List<Qualified> QualifiedList { get; private set; } = [];

    /// <summary>Highest signal on the quant signal outside the accepted peak, and its time.</summary>
    public double UnexpectedQuantY { get; set; } = double.NaN;

    public double UnexpectedQuantYTime { get; set; } = double.NaN;

    public ReviewFlag UnexpectedQuantYFlag { get; set; }

    /// <summary>Response of the same quant in the previous sample by acquisition time.</summary>
    public double PreviousResponse { get; set; } = double.NaN;

    public ReviewFlag CarryOverFlag { get; set; }

    public string Comment { get; set; } = string.Empty;

    /// <summary>Automatic result selection on the candidate never picks a rejected result.</summary>
    public bool IsRejected { get; set; }

    public bool IsApproved { get; set; }

    public bool IsReinject { get; set; }

    public string RejectReason { get; set; } = string.Empty;

    public double ReinjectDilution { get; set; } = 1;

    public bool IsSelected => Candidate is not null && ReferenceEquals(Candidate.SelectedResult, this);

    public bool IsManualSelected => Candidate is not null && ReferenceEquals(Candidate.ManualSelectedResult, this);

    public bool IsAutoSelected => Candidate is not null && ReferenceEquals(Candidate.AutoSelectedResult, this);

    /// <summary>Sample-key auto-pick never chooses this result.</summary>
    public bool IsRejectedForSmpKey { get; set; }

    /// <summary>The user pinned this result as its sample key's winner.</summary>
    public bool IsManualSelectedForSmpKey { get; set; }

    /// <summary>The sample-key auto-pick chose this result.</summary>
    public bool AutoSelectedForSmpKey { get; set; }

    public bool IsIneligibleForSmpKeyAuto => IsRejectedForSmpKey || Compound?.Sample?.IsRejected == true;

    /// <summary>The effective sample-key winner: the pin or the auto-pick, unless rejected.</summary>
    public bool IsSelectedForSmpKey => !IsIneligibleForSmpKeyAuto && (IsManualSelectedForSmpKey || AutoSelectedForSmpKey);
}

/// <summary>The check of one qualifier on a result: the measured ratio against the expected one.</summary>
public sealed class Qualified : Item
{
    [JsonConstructor]
    private Qualified()
    {
    }

    public Qualified(ItemList<Qualified> list) : base(list)
    {
    }

    public Result? Result { get; set; }

    public Qualifier? Qualifier { get; set; }

    public Signal? Signal { get; set; }

    /// <summary>Measured qualifier response in percent of the quant response.</summary>
    public double? Percent { get; set; }

    public double? ActualPercent => Percent;

    /// <summary>Measured minus expected percent.</summary>
    public double? PercentDeviation { get; set; }

    /// <summary>Co-elution of the qualifier peak with the quant peak, 0–100.</summary>
    public double? CoelutionScore { get; set; }

    public ReviewFlag ReviewPercent { get; set; }

    public ReviewFlag ReviewCoelution { get; set; }

    /// <summary>The ratio lies within the qualifier's tolerance.</summary>
    public bool IsPassed { get; set; }
}

/// <summary>A calibration sample a bracket was calibrated with.</summary>
public sealed class CalibrationSample : Item
{
    [JsonConstructor]
    private CalibrationSample()
    {
    }

    public CalibrationSample(ItemList<CalibrationSample> list) : base(list)
    {
    }

    public Sample? Sample { get; set; }

    public string RelativeFilePath { get; set; } = string.Empty;

    public DateTime AcqDateTime { get; set; }

    public string InstrumentName { get; set; } = string.Empty;

    /// <summary>When the sample was used to calibrate the bracket, and by whom.</summary>
    public DateTime CalibrationTime { get; set; }

    public string CalibrationUser { get; set; } = string.Empty;

    public string ValrebexVersion { get; set; } = string.Empty;
}
