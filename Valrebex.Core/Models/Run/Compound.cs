using System.Text.Json.Serialization;
using Valrebex.Core.Models.Method;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Core.Models.Run;

/// <summary>
/// An analyte in one sample: its extracted signals, the candidates (peak clusters) found on them
/// and which candidate is selected.
/// </summary>
public sealed class Compound : Item
{
    [JsonConstructor]
    private Compound()
    {
    }

    public Compound(ItemList<Compound> list) : base(list)
    {
    }

    public Sample? Sample { get; set; }

    public Analyte? Analyte { get; set; }

    public int SampleIndex => Sample?.MasterIndex ?? -1;

    /// <summary>Expected retention time, corrected by the sample's time references.</summary>
    public double Time { get; set; } = double.NaN;

    /// <summary>Per-sample internal-standard spike concentration; NaN takes the method dose.</summary>
    public double IstdConcentration { get; set; } = double.NaN;

    public bool Approved { get; set; }

    /// <summary>The analyte's dose at the sample's dose name: the nominal concentration of a calibration or QC sample.</summary>
    public Dose? Dose
    {
        get
        {
            string doseName = Method.Dose.GetEffectiveSampleDoseName(Sample);
            return doseName.Length == 0
                ? null
                : Analyte?.DoseList.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, doseName, StringComparison.OrdinalIgnoreCase));
        }
    }

    [JsonInclude]
    public List<Signal> SignalList { get; private set; } = [];

    [JsonInclude]
    public List<Candidate> CandidateList { get; private set; } = [];

    /// <summary>The candidate that automatic selection chose.</summary>
    public Candidate? AutoSelectedCandidate { get; set; }

    /// <summary>The candidate the user pinned; it wins over the automatic choice.</summary>
    public Candidate? ManualSelectedCandidate { get; set; }

    public Candidate? SelectedCandidate =>
        ManualSelectedCandidate is { IsDeleted: false } manual ? manual : AutoSelectedCandidate is { IsDeleted: false } auto ? auto : null;

    /// <summary>The live signal extracted on the channel (or on an equivalent one).</summary>
    public Signal? FindSignal(Channel? channel)
    {
        if (channel is null)
            return null;
        return SignalList.FirstOrDefault(s => !s.IsDeleted && ReferenceEquals(s.Channel, channel))
               ?? SignalList.FirstOrDefault(s => !s.IsDeleted && s.Channel is not null && SiblingQuantResolver.ChannelsEquivalent(s.Channel, channel));
    }

    public override string ToString() => $"{Sample} | {Analyte}";
}

/// <summary>A chromatogram of a compound, extracted on one channel, with the peaks integrated on it.</summary>
public sealed class Signal : Item
{
    [JsonConstructor]
    private Signal()
    {
    }

    public Signal(ItemList<Signal> list) : base(list)
    {
    }

    public Compound? Compound { get; set; }

    public Channel? Channel { get; set; }

    public double Mass1 { get; set; } = double.NaN;

    public double Mass2 { get; set; } = double.NaN;

    public double? CollisionEnergy { get; set; }

    public double? FragmentorVoltage { get; set; }

    public Shared.Core.Enums.IonPolarity? IonPolarity { get; set; }

    public string IntegratorSettings { get; set; } = string.Empty;

    public SignalPoints? SignalPoints { get; set; }

    public bool HasDataPoints => SignalPoints is { PointCount: > 0 };

    [JsonInclude]
    public List<Peak> PeakList { get; private set; } = [];

    [JsonInclude]
    public List<Integration> IntegrationList { get; private set; } = [];

    public string SigName => Channel?.Name ?? string.Empty;
}

/// <summary>
/// A peak on a signal: its automatic integration, and the manual one that replaces it once the
/// user edits the boundaries. The peak's values are those of the current integration.
/// </summary>
public sealed class Peak : Item
{
    [JsonConstructor]
    private Peak()
    {
    }

    public Peak(ItemList<Peak> list) : base(list)
    {
    }

    public Signal? Signal { get; set; }

    public Candidate? Candidate { get; set; }

    public Integration? AutoIntegration { get; set; }

    public Integration? ManualIntegration { get; set; }

    public Integration? CurrentIntegration =>
        ManualIntegration is { IsDeleted: false } manual ? manual : AutoIntegration is { IsDeleted: false } auto ? auto : null;

    public bool IsManualIntegrated => ManualIntegration is { IsDeleted: false };

    public double Area => CurrentIntegration?.Area ?? double.NaN;

    public double Height => CurrentIntegration?.Height ?? double.NaN;

    /// <summary>Apex retention time; NaN without an integration.</summary>
    public double Time => CurrentIntegration?.Time ?? double.NaN;

    public double MaxSignal => CurrentIntegration?.MaxSignal ?? double.NaN;

    public double BegX => CurrentIntegration?.BegX ?? double.NaN;

    public double EndX => CurrentIntegration?.EndX ?? double.NaN;

    public double BegB => CurrentIntegration?.BegB ?? double.NaN;

    public double EndB => CurrentIntegration?.EndB ?? double.NaN;

    public double FwAt50 => CurrentIntegration?.FwAt50 ?? double.NaN;

    public double FwAt5 => CurrentIntegration?.FwAt5 ?? double.NaN;

    public double Symmetry => CurrentIntegration?.Symmetry ?? double.NaN;

    /// <summary>The response used for quantitation: area, or height when the analyte quantitates by height.</summary>
    public double Response => Signal?.Compound?.Analyte?.QuantitateByHeight == true ? Height : Area;

    /// <summary>The peak belongs to the selected candidate of its compound.</summary>
    public bool IsSelected => Candidate is { IsDeleted: false } candidate && candidate.IsSelected == true;
}

/// <summary>The boundaries of a peak's integration and what was measured between them.</summary>
public sealed class Integration : Item
{
    [JsonConstructor]
    private Integration()
    {
    }

    public Integration(ItemList<Integration> list) : base(list)
    {
    }

    public Signal? Signal { get; set; }

    public double BegX { get; set; } = double.NaN;

    public double BegB { get; set; } = double.NaN;

    public double EndX { get; set; } = double.NaN;

    public double EndB { get; set; } = double.NaN;

    public double Area { get; set; } = double.NaN;

    public double Height { get; set; } = double.NaN;

    /// <summary>Apex retention time.</summary>
    public double Time { get; set; } = double.NaN;

    public double MaxSignal { get; set; } = double.NaN;

    /// <summary>Full width at 50 % of the height.</summary>
    public double FwAt50 { get; set; } = double.NaN;

    /// <summary>Full width at 5 % of the height.</summary>
    public double FwAt5 { get; set; } = double.NaN;

    /// <summary>Tailing factor at 5 % of the height: full width / (2 × front half-width).</summary>
    public double Symmetry { get; set; } = double.NaN;

    public bool IsAutoIntegration { get; set; }

    public bool IsManualIntegration { get; set; }

    public long ModifiedUtcTicks { get; set; }
}

/// <summary>
/// A candidate of a compound: the peaks that elute together on its signals, and the results of
/// the analyte's quants on them.
/// </summary>
public sealed class Candidate : Item
{
    [JsonConstructor]
    private Candidate()
    {
    }

    public Candidate(ItemList<Candidate> list) : base(list)
    {
    }

    public Compound? Compound { get; set; }

    /// <summary>Apex time of the candidate's main peak.</summary>
    public double? Time { get; set; }

    /// <summary>Candidate time minus the compound's expected time.</summary>
    public double? DeltaTime => Time is { } time && Compound is { } compound && double.IsFinite(compound.Time) ? time - compound.Time : null;

    /// <summary>Automatic selection never picks a rejected candidate.</summary>
    public bool IsRejected { get; set; }

    [JsonInclude]
    public List<Peak> PeakList { get; private set; } = [];

    [JsonInclude]
    public List<Result> ResultList { get; private set; } = [];

    public Result? AutoSelectedResult { get; set; }

    public Result? ManualSelectedResult { get; set; }

    public Result? SelectedResult =>
        ManualSelectedResult is { IsDeleted: false } manual ? manual : AutoSelectedResult is { IsDeleted: false } auto ? auto : null;

    public bool IsAutoSelected => Compound is not null && ReferenceEquals(Compound.AutoSelectedCandidate, this);

    public bool IsManualSelected => Compound is not null && ReferenceEquals(Compound.ManualSelectedCandidate, this);

    public bool? IsSelected => Compound is null ? null : ReferenceEquals(Compound.SelectedCandidate, this);

    /// <summary>The candidate's live peak on the signal.</summary>
    public Peak? this[Signal? signal] =>
        signal is null ? null : PeakList.FirstOrDefault(p => !p.IsDeleted && ReferenceEquals(p.Signal, signal));
}
