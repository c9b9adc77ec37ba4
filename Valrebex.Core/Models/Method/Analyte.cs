using System.Text.Json.Serialization;
using Valrebex.Core.Enums;

namespace Valrebex.Core.Models.Method;

/// <summary>
/// An analyte of the method: where it elutes, how its signals are extracted and identified, and
/// its quants, channels and doses.
/// </summary>
public sealed class Analyte : Item
{
    [JsonConstructor]
    private Analyte()
    {
    }

    public Analyte(ItemList<Analyte> list) : base(list)
    {
    }

    public Method? Method { get; set; }

    /// <summary>The analyte's entry in the analyte-name master; its name is the analyte's name.</summary>
    public AnalyteName? AnalyteName { get; set; }

    public string Name => AnalyteName?.Name ?? string.Empty;

    public AcqKeyName? AcqKeyRef { get; set; }

    /// <summary>Name of the acquisition set the analyte belongs to.</summary>
    public string AcqKey => AcqKeyRef?.Name ?? string.Empty;

    public AnalyteType? AnalyteType { get; set; } = Enums.AnalyteType.Target;

    /// <summary>Method (expected) retention time, minutes.</summary>
    public double Time { get; set; } = double.NaN;

    /// <summary>Start of the extraction window relative to <see cref="Time"/> (usually negative).</summary>
    public double BeginOffset { get; set; } = -0.5;

    /// <summary>End of the extraction window relative to <see cref="Time"/>.</summary>
    public double EndOffset { get; set; } = 0.5;

    /// <summary>Identification window around the expected time; null accepts the whole extraction window.</summary>
    public double? TimeWindow { get; set; }

    /// <summary>Window within which qualifier peaks belong to the quant peak.</summary>
    public double CorrelationWindow { get; set; } = 0.05;

    /// <summary>Quantitate by peak height instead of area.</summary>
    public bool QuantitateByHeight { get; set; }

    public bool IsTimeReference { get; set; }

    /// <summary>Carry-over factor: flag when the previous sample's response exceeds factor × this one; 0 is off.</summary>
    public double CarryOverFactor { get; set; } = 10;

    public bool UseHighestCalUnexpectedQuantY { get; set; }

    public bool UseGeneralQValueThreshold { get; set; } = true;

    public double QValueConfirmationThreshold { get; set; } = 90;

    public string Comment { get; set; } = string.Empty;

    /// <summary>Average retention time over the selected samples; kept while the program runs.</summary>
    [JsonIgnore]
    public double AvgRt { get; internal set; } = double.NaN;

    public string Units { get; set; } = string.Empty;

    [JsonInclude]
    public List<Quant> QuantList { get; private set; } = [];

    [JsonInclude]
    public List<Channel> ChannelList { get; private set; } = [];

    [JsonInclude]
    public List<Dose> DoseList { get; private set; } = [];

    public List<string> GroupNames => AnalyteName?.Groups ?? [];

    public string SumGroup => AnalyteName?.SumGroup ?? string.Empty;

    private Quant? _selectedQuant;

    /// <summary>The quant the views show for the analyte: the one selected, else the primary quant.</summary>
    [JsonIgnore]
    public Quant? MSelectedQuant
    {
        get => _selectedQuant is { IsDeleted: false } selected && QuantList.Contains(selected) ? selected : Run.SiblingQuantResolver.ResolvePrimaryQuant(this);
        set => _selectedQuant = value;
    }

    public bool IsInternalStandard => AnalyteType == Enums.AnalyteType.InternalStandard;

    /// <summary>The Q-value threshold applied: the method's general one or the analyte's own.</summary>
    public double EffectiveQValueConfirmationThreshold =>
        UseGeneralQValueThreshold ? Method?.QValueConfirmationThreshold ?? QValueConfirmationThreshold : QValueConfirmationThreshold;

    public override string ToString() => Name;
}

/// <summary>A nominal concentration of an analyte at a dose (calibration level).</summary>
public sealed class Dose : Item
{
    [JsonConstructor]
    private Dose()
    {
    }

    public Dose(ItemList<Dose> list) : base(list)
    {
    }

    public Analyte? Analyte { get; set; }

    public DoseName? DoseName { get; set; }

    public string Name => DoseName?.Name ?? string.Empty;

    public double Concentration { get; set; }

    /// <summary>
    /// The dose name a sample is calibrated at: its own dose name, else the name of the method
    /// dose that its sample type names.
    /// </summary>
    public static string GetEffectiveSampleDoseName(Run.Sample? sample) => sample?.DoseName?.Trim() ?? string.Empty;
}
