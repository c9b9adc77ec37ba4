/*
 * Defines the grid row wrappers for run data: samples, their compounds, peaks and signals, results
 * with their internal-standard side and qualifier checks, calibration brackets with their
 * responses, and sample-key groups. Each wrapper derives from ItemViewBase, reads the wrapped
 * model through column-tagged properties, and returns null or an empty string while no item is
 * set. Editable columns write straight into the model, and most of them drop a null or, for
 * dilutions, a non-positive value instead of storing it. A few columns are computed here rather
 * than read, such as the dilution exponent, the selection source letters and the ISTD
 * concentration and response. ResponseView also needs the bracket of its response, because a
 * matching bracket point, when present, owns the Use flag.
 */
using System.Drawing;
using Valrebex.Core.Attributes;
using Valrebex.Core.Calibration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Enums;

namespace Valrebex.GridViewModels.Views.Run;

/// <summary>A sample as the sample grids show it; review fields and sample details are editable.</summary>
public sealed class SampleView : ItemViewBase<Sample>
{
    [Column("Sample")] public string SampleName { get => Item?.Name ?? string.Empty; set { if (Item is not null) Item.Name = value; } }
    [Column("Type")] public string Type { get => Item?.SampleType ?? string.Empty; set { if (Item is not null) Item.SampleType = value; } }
    [Column("Mth type")] public string MethodSampleTypeName => Item?.MethodSampleTypeName ?? string.Empty;
    /// <summary>
    /// The column shows EffectiveSmpKey, but an edit is written to ManualSmpKey, so after an edit
    /// the cell shows whatever EffectiveSmpKey then returns.
    /// </summary>
    [Column("SmpKey")] public string SmpKey { get => Item?.EffectiveSmpKey ?? string.Empty; set { if (Item is not null) Item.ManualSmpKey = value; } }
    /// <summary>
    /// A cleared amount is ignored and the model keeps its last value.
    /// </summary>
    [Column("Amount")] public double? SampleAmount { get => Item?.SampleAmount; set { if (Item is not null && value is { } v) Item.SampleAmount = v; } }
    [Column("Groups")] public string Groups { get => Item?.Groups ?? string.Empty; set { if (Item is not null) Item.Groups = value; } }
    [Column("Matrix")] public string Matrix { get => Item?.Matrix ?? string.Empty; set { if (Item is not null) Item.Matrix = value; } }
    [Column("Dose")] public string DoseName { get => Item?.DoseName ?? string.Empty; set { if (Item is not null) Item.DoseName = value; } }
    [Column("Rel Path")] public string RelativePath => Item?.RelativeFilePath ?? string.Empty;
    /// <summary>
    /// Trailing slashes are trimmed first, so a path such as runs/day1/ gives File day1 and Folder
    /// runs instead of an empty file name.
    /// </summary>
    [Column("File")] public string File => Path.GetFileName((Item?.RelativeFilePath ?? string.Empty).TrimEnd('\\', '/'));
    /// <summary>
    /// GetDirectoryName can return null, for example for an empty path, so the column falls back to
    /// an empty string.
    /// </summary>
    [Column("Folder")] public string Folder => Path.GetDirectoryName((Item?.RelativeFilePath ?? string.Empty).TrimEnd('\\', '/')) ?? string.Empty;
    [Column("Comment")] public string Comment { get => Item?.Comment ?? string.Empty; set { if (Item is not null) Item.Comment = value; } }
    [Column("Instrument")] public string Instrument => Item?.InstrumentName ?? string.Empty;
    [Column("Serial")] public string Serial => Item?.InstrumentSerialNumber ?? string.Empty;
    [Column("Serial lic")] public bool? SerialLicensed => Item?.InstrumentSerialNumberLicensed;
    [Column("Acquired")] public DateTime? Acquired => Item?.AcqDateTime;
    /// <summary>
    /// Only a positive dilution is stored; null, zero or negative input leaves the model unchanged.
    /// </summary>
    [Column("Dil")] public double? Dil { get => Item?.Dilution; set { if (Item is not null && value is > 0) Item.Dilution = value.Value; } }
    /// <summary>
    /// Nearest power of ten of the dilution: 100 gives 2, 50 gives round(1.699) = 2, and 0.1 gives
    /// -1; no sample, or a dilution of zero or less, gives null.
    /// </summary>
    [Column("Dil exp")] public int? DilutionExponent => Item is { Dilution: > 0 } s ? (int)Math.Round(Math.Log10(s.Dilution)) : null;
    [Column("Provider")] public string DataProvider => Item?.DataProvider ?? string.Empty;
    [Column("Error")] public string Error => Item?.Error ?? string.Empty;
    [Column("Acq mth")] public string AcqMethod => Item?.AcqMethod ?? string.Empty;
    /// <summary>
    /// The key is read through AnalyteMatching.GetEffectiveAcqKey, but an edit sets the sample's
    /// own AcqKey field.
    /// </summary>
    [Column("AcqKey")] public string AcqKey { get => AnalyteMatching.GetEffectiveAcqKey(Item); set { if (Item is not null) Item.AcqKey = value; } }
    [Column("Position")] public string Position => Item?.SamplePosition ?? string.Empty;
    [Column("Operator")] public string Operator => Item?.OperatorName ?? string.Empty;
    [Column("Info")] public string Info => Item?.Information ?? string.Empty;
    /// <summary>
    /// The rejected, approved and reinject flags ignore a null from the grid, so the flag stays as
    /// it was.
    /// </summary>
    [Column("Rejected")] public bool? SampleRejected { get => Item?.IsRejected; set { if (Item is not null && value is { } v) Item.IsRejected = v; } }
    [Column("Approved")] public bool? SampleApproved { get => Item?.IsApproved; set { if (Item is not null && value is { } v) Item.IsApproved = v; } }
    [Column("Reinject")] public bool? SampleReinject { get => Item?.IsReinject; set { if (Item is not null && value is { } v) Item.IsReinject = v; } }
    [Column("Reject reason")] public string SampleRejectReason { get => Item?.RejectReason ?? string.Empty; set { if (Item is not null) Item.RejectReason = value; } }
    [Column("Reinject reason")] public string SampleReinjectReason { get => Item?.ReinjectReason ?? string.Empty; set { if (Item is not null) Item.ReinjectReason = value; } }
    /// <summary>
    /// Same positive-only rule as Dil.
    /// </summary>
    [Column("Reinject dil")] public double? SampleReinjectDilution { get => Item?.ReinjectDilution; set { if (Item is not null && value is > 0) Item.ReinjectDilution = value.Value; } }
    [Column("Overlay")] public bool? Overlay { get => Item?.Overlay; set { if (Item is not null && value is { } v) Item.Overlay = v; } }

    /// <summary>
    /// Typed overload that hands the sample to the base SetItem.
    /// </summary>
    public void SetItem(Sample sample) => base.SetItem(sample);

    /// <summary>The type and dose columns take their method colours.</summary>
    public override Color GetColor(string propertyName)
    {
        // With no sample there is no method to look colours up in, so every column gets
        // Color.Empty.
        if (Item is null)
            return Color.Empty;
        // The Type column shows SampleType, but its colour comes from the method's sample type
        // named by MethodSampleTypeName, matched ignoring case and skipping deleted entries; that
        // colour and the sample's analysis category both go to SampleTypeColors.Effective.
        // DoseName is matched the same way against the method's dose list, and any other column
        // gets null.
        string? color = propertyName switch
        {
            nameof(Type) => SampleTypeColors.Effective(
                Item.Method?.SampleTypeList.FirstOrDefault(t => !t.IsDeleted && string.Equals(t.Name, Item.MethodSampleTypeName, StringComparison.OrdinalIgnoreCase))?.Color,
                Item.GetSampleAnalysisCategory()),
            nameof(DoseName) => Item.Method?.DoseList.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, Item.DoseName, StringComparison.OrdinalIgnoreCase))?.Color,
            _ => null
        };
        // A null colour string, or one for which ToDrawingColor returns null, ends as Color.Empty.
        return MethodDisplayColor.ToDrawingColor(color) ?? Color.Empty;
    }
}

/// <summary>A compound of a sample.</summary>
public sealed class CompoundView : ItemViewBase<Compound>
{
    /// <summary>
    /// Empty when the compound has no analyte as well as when no compound is set.
    /// </summary>
    [Column("Analyte")] public string Name => Item?.Analyte?.Name ?? string.Empty;
    [Column("Exp RT"), Format("RetentionTime")] public double? CorrectedExpectedRetentionTime => Item is null ? null : Finite(Item.Time);
    [Column("Approved")] public bool? Approved { get => Item?.Approved; set { if (Item is not null && value is { } v) Item.Approved = v; } }
    /// <summary>
    /// An emptied IS concentration is stored as NaN.
    /// </summary>
    [Column("IS conc"), Format("Concentration")] public double? IstdConcentration { get => Item is null ? null : Finite(Item.IstdConcentration); set { if (Item is not null) Item.IstdConcentration = value ?? double.NaN; } }
}

/// <summary>A peak; its values are those of its current integration.</summary>
public sealed class PeakView : ItemViewBase<Peak>
{
    /// <summary>
    /// Every peak column is read-only; this wrapper has no setters.
    /// </summary>
    [Column("Resp"), Format("Response")] public double? Response => Item is null ? null : Finite(Item.Response);
    [Column("Area"), Format("Area")] public double? Area => Item is null ? null : Finite(Item.Area);
    [Column("Height"), Format("Height")] public double? Height => Item is null ? null : Finite(Item.Height);
    [Column("Act RT"), Format("RetentionTime")] public double? ActRt => Item is null ? null : Finite(Item.Time);
    [Column("Max"), Format("Response")] public double? MaxSignal => Item is null ? null : Finite(Item.MaxSignal);
    [Column("FW50"), Format("RetentionTime")] public double? FwAt50 => Item is null ? null : Finite(Item.FwAt50);
    [Column("FW5"), Format("RetentionTime")] public double? FwAt5 => Item is null ? null : Finite(Item.FwAt5);
    [Column("Sym")] public double? Symmetry => Item is null ? null : Finite(Item.Symmetry);
    [Column("BegX"), Format("RetentionTime")] public double? BegX => Item is null ? null : Finite(Item.BegX);
    [Column("EndX"), Format("RetentionTime")] public double? EndX => Item is null ? null : Finite(Item.EndX);
    [Column("BegB"), Format("Response")] public double? BegB => Item is null ? null : Finite(Item.BegB);
    [Column("EndB"), Format("Response")] public double? EndB => Item is null ? null : Finite(Item.EndB);
    [Column("Manual")] public bool? IsManualIntegrated => Item?.IsManualIntegrated;
    [Column("Selected")] public bool? PeakSelected => Item?.IsSelected;
}

/// <summary>A signal of a compound.</summary>
public sealed class SignalView : ItemViewBase<Signal>
{
    [Column("Signal")] public string SigName => Item?.SigName ?? string.Empty;
    [Column("Mass 1"), Format("Mass1")] public double? Mass1 => Item is null ? null : Finite(Item.Mass1);
    [Column("Mass 2"), Format("Mass2")] public double? Mass2 => Item is null ? null : Finite(Item.Mass2);
    /// <summary>
    /// CE and fragmentor are passed through as they are, without the Finite step the masses go
    /// through.
    /// </summary>
    [Column("CE"), Format("CollisionEnergy")] public double? CollisionEnergy => Item?.CollisionEnergy;
    [Column("Frag"), Format("FragmentorVoltage")] public double? FragmentorVoltage => Item?.FragmentorVoltage;
    [Column("Polarity")] public IonPolarity? IonPolarity => Item?.IonPolarity;
    [Column("Points")] public bool? HasDataPoints => Item?.HasDataPoints;
    [Column("Integrator settings")] public string IntegratorSettings => Item?.IntegratorSettings ?? string.Empty;
}

/// <summary>A result: response, concentrations, qualifier counts, flags and the selection state.</summary>
public sealed class ResultView : ItemViewBase<Result>
{
    /// <summary>
    /// Empty when the result has no quant.
    /// </summary>
    [Column("QntKey")] public string QntKey => Item?.Quant?.QntKey ?? string.Empty;
    [Column("Resp"), Format("Response")] public double? Response => Item is null ? null : Finite(Item.Response);
    [Column("Conc"), Format("Concentration")] public double? Concentration => Item is null ? null : Finite(Item.Concentration);
    [Column("Final conc"), Format("FinalConcentration")] public double? FinalConcentration => Item is null ? null : Finite(Item.FinalConcentration);
    [Column("Dose"), Format("Concentration")] public double? Dose => Item is null ? null : Finite(Item.DosedConcentration);
    /// <summary>
    /// Accuracy and RelDev pass the nullable value to Finite directly, while the other columns test
    /// Item first.
    /// </summary>
    [Column("Acc %"), Format("Accuracy")] public double? Accuracy => Finite(Item?.Accuracy);
    [Column("RelDev"), Format("RelativeDeviation")] public double? RelDev => Finite(Item?.RelativeDeviation);
    [Column("ConcPos")] public bool? ConcPos => Item?.ConcentrationPositive;
    [Column("Conc flag")] public ReviewFlag? ConcentrationFlag => Item?.ConcentrationFlag;
    [Column("Q"), Format("QualifierPercent")] public double? QualifierMatch => Item is null ? null : Finite(Item.QualifierMatch);
    [Column("QP")] public int? QP => Item?.PassedQualified;
    [Column("QF")] public int? QF => Item?.FailedQualified;
    /// <summary>
    /// Total qualifier count, for example 3 passed plus 1 failed gives 4.
    /// </summary>
    [Column("QC")] public int? QC => Item is null ? null : Item.PassedQualified + Item.FailedQualified;
    [Column("Identity")] public bool? PassesIdentityCheck => Item?.PassesIdentityCheck;
    [Column("Prev resp"), Format("Response")] public double? PreviousResponse => Item is null ? null : Finite(Item.PreviousResponse);
    [Column("CarryOver")] public ReviewFlag? CarryOverFlag => Item?.CarryOverFlag;
    [Column("Unexp Y"), Format("Response")] public double? UnexpectedQuantY => Item is null ? null : Finite(Item.UnexpectedQuantY);
    [Column("Unexp Y RT"), Format("RetentionTime")] public double? UnexpectedQuantYTime => Item is null ? null : Finite(Item.UnexpectedQuantYTime);
    [Column("Unexp Y flag")] public ReviewFlag? UnexpectedQuantYFlag => Item?.UnexpectedQuantYFlag;
    [Column("Comment")] public string Comment { get => Item?.Comment ?? string.Empty; set { if (Item is not null) Item.Comment = value; } }
    /// <summary>
    /// Rejection is read-only here, while approval and reinject can be edited.
    /// </summary>
    [Column("Rejected")] public bool? ResultRejected => Item?.IsRejected;
    [Column("Approved")] public bool? ResultApproved { get => Item?.IsApproved; set { if (Item is not null && value is { } v) Item.IsApproved = v; } }
    [Column("Reinject")] public bool? ResultReinject { get => Item?.IsReinject; set { if (Item is not null && value is { } v) Item.IsReinject = v; } }
    [Column("Reject reason")] public string ResultRejectReason { get => Item?.RejectReason ?? string.Empty; set { if (Item is not null) Item.RejectReason = value; } }
    [Column("Reinject dil")] public double? ResultReinjectDilution { get => Item?.ReinjectDilution; set { if (Item is not null && value is > 0) Item.ReinjectDilution = value.Value; } }
    [Column("Selected")] public bool? ResultSelected => Item?.IsSelected;
    /// <summary>
    /// A rejected result shows no source; otherwise manual selection takes precedence over
    /// automatic, so a result flagged both ways shows M.
    /// </summary>
    [Column("Source")] public string ResultSource => Item is null || Item.IsRejected ? string.Empty : Item.IsManualSelected ? "M" : Item.IsAutoSelected ? "A" : string.Empty;
    /// <summary>
    /// Sample-key rejection is editable, but a null edit is ignored.
    /// </summary>
    [Column("Key rejected")] public bool? KeyRejected { get => Item?.IsRejectedForSmpKey; set { if (Item is not null && value is { } v) Item.IsRejectedForSmpKey = v; } }
    [Column("Key selected")] public bool? KeySelected => Item?.IsSelectedForSmpKey;
    /// <summary>
    /// Same letters for the sample-key selection, left blank when the result is marked ineligible
    /// for automatic sample-key selection.
    /// </summary>
    [Column("Key source")] public string KeySource => Item is null || Item.IsIneligibleForSmpKeyAuto ? string.Empty : Item.IsManualSelectedForSmpKey ? "M" : Item.AutoSelectedForSmpKey ? "A" : string.Empty;
}

/// <summary>The internal-standard side of a result: the ISTD's spike concentration and response in the sample.</summary>
public sealed class IstdResultView : ItemViewBase<Result>
{
    /// <summary>
    /// Both columns call Resolve separately, so the normalization runs once for each column read.
    /// </summary>
    [Column("IS conc"), Format("Concentration")]
    public double? ISConcentration => Resolve().Concentration;

    [Column("IS resp"), Format("Response")]
    public double? ISResp => Resolve().Response;

    /// <summary>
    /// Without an ISTD quant on the result's quant there is nothing to resolve, and both columns
    /// stay empty.
    /// </summary>
    private (double? Concentration, double? Response) Resolve()
    {
        if (Item?.Quant?.IstdQuant is null)
            return (null, null);
        // The sample's relative file path is passed along and is null when the compound or its
        // sample is missing.
        CalibrationIstdNormalization.Resolve(Item, Item.Compound?.Sample?.RelativeFilePath, out double concentration, out double response);
        // Only positive values are shown; zero or negative results become null, so a response of 0
        // leaves the IS resp cell empty.
        return (concentration > 0 ? concentration : null, response > 0 ? response : null);
    }
}

/// <summary>A qualifier check of a result.</summary>
public sealed class QualifiedView : ItemViewBase<Qualified>
{
    /// <summary>
    /// Mass2 is used when positive, otherwise Mass1; for example Mass2 = 0 with Mass1 = 152.1 shows
    /// 152.1.
    /// </summary>
    [Column("Mass"), Format("Mass2")] public double? Mass => Item?.Signal is { } s ? Finite(s.Mass2 > 0 ? s.Mass2 : s.Mass1) : null;
    /// <summary>
    /// Every qualifier column is read-only.
    /// </summary>
    [Column("Act %"), Format("QualifierPercent")] public double? ActualPercent => Finite(Item?.ActualPercent);
    [Column("Dev %"), Format("QualifierPercent")] public double? PercentDeviation => Finite(Item?.PercentDeviation);
    [Column("Q review")] public ReviewFlag? ReviewPercent => Item?.ReviewPercent;
    [Column("Coe"), Format("QualifierCoelutionScore")] public double? CoelutionScore => Finite(Item?.CoelutionScore);
    [Column("Coe review")] public ReviewFlag? ReviewCoelution => Item?.ReviewCoelution;
}

/// <summary>A calibration curve of a quant.</summary>
public sealed class CalBracketView : ItemViewBase<CalBracket>
{
    [Column("Bracket")] public int? Index => Item?.Index;
    [Column("Samples")] public int? SampleCount => Item?.SampleCount;
    /// <summary>
    /// The formula goes through CurveFormulaFormatting even with no item, with null passed in.
    /// </summary>
    [Column("Formula")] public string Formula => CurveFormulaFormatting.FormatForDisplay(Item?.CurveFormula);
    [Column("R"), Format("CurveR")] public double? R => Item is null ? null : Finite(Item.CurveR);
    [Column("R2"), Format("CurveR2")] public double? R2 => Item is null ? null : Finite(Item.CurveR2);
    [Column("b0"), Format("Coeff0")] public double? Coeff0 => Item is null ? null : Finite(Item.Coeff0);
    [Column("b1"), Format("Coeff1")] public double? Coeff1 => Item is null ? null : Finite(Item.Coeff1);
    [Column("b2"), Format("Coeff2")] public double? Coeff2 => Item is null ? null : Finite(Item.Coeff2);
    [Column("Y max"), Format("CurveYMaximum")] public double? CurveYMaximum => Item is null ? null : Finite(Item.CurveYMaximum);
    [Column("Max res %"), Format("MaxRelativeResidual")] public double? MaxRelResidual => Item is null ? null : Finite(Item.MaxRelativeResidual);
    [Column("Max res dose")] public string MaxRelResidualDose => Item?.MaxRelativeResidualDose ?? string.Empty;
}

/// <summary>A calibration response (a level of a curve); its use and response can be edited.</summary>
public sealed class ResponseView : ItemViewBase<Response>
{
    /// <summary>
    /// Bracket of the response, set only through the two-argument SetItem; Use relies on it to find
    /// the matching bracket point.
    /// </summary>
    private CalBracket? _bracket;

    /// <summary>
    /// Use this overload when the response belongs to a bracket; a null bracket makes Use read and
    /// write the response itself.
    /// </summary>
    public void SetItem(Response response, CalBracket? bracket)
    {
        SetItem(response);
        _bracket = bracket;
    }

    /// <summary>
    /// Matched by reference: the point whose SourceResponse is this exact Response instance. It is
    /// null when there is no bracket or no such point, and it is looked up again on every access.
    /// </summary>
    private BracketPoint? Point => _bracket?.BracketPoints.FirstOrDefault(p => ReferenceEquals(p.SourceResponse, Item));

    [Column("Resp"), Format("Response")] public double? Resp { get => Item is null ? null : Finite(Item.ResponseValue); set { if (Item is not null && value is { } v) Item.ResponseValue = v; } }

    [Column("Use")]
    public bool? Use
    {
        // The bracket point's flag takes precedence over the response's own flag.
        get => Point?.Use ?? Item?.Use;
        set
        {
            // A null edit is ignored.
            if (value is not { } use)
                return;
            // When a point matches, the edit goes to that point and Response.Use is left
            // untouched; the response itself changes only when no point matches.
            if (Point is { } point)
                point.Use = use;
            else if (Item is not null)
                Item.Use = use;
        }
    }

    [Column("File")] public string File => Path.GetFileName((Item?.RelativeFilePath ?? string.Empty).TrimEnd('\\', '/'));
    [Column("Acquired")] public DateTime? Acquired => Item?.AcqDateTime;
    [Column("Cal type")] public CalibrationType? CalType => Item?.CalibrationType;
    [Column("Instrument")] public string Instrument => Item?.InstrumentName ?? string.Empty;
    [Column("Resid %"), Format("MaxRelativeResidual")] public double? ResidualPercent => Item is null ? null : Finite(Item.RelativeResidual);
    /// <summary>
    /// Back-calculated over nominal concentration as a percentage, for example 9.5 / 10 * 100 = 95.
    /// </summary>
    [Column("Acc %"), Format("Accuracy")] public double? AccuracyPercent => Item is null ? null : Finite(Item.BackCalculatedConcentration / Item.Concentration * 100);
    [Column("Act conc"), Format("Concentration")] public double? ActualConcentration => Item is null ? null : Finite(Item.BackCalculatedConcentration);
    /// <summary>
    /// Dilution is shown without the Finite step.
    /// </summary>
    [Column("Dil"), Format("Dilution")] public double? Dilution => Item?.Dilution;
    [Column("Conc"), Format("Concentration")] public double? Concentration => Item is null ? null : Finite(Item.Concentration);
    [Column("Dose")] public string DoseName => Item?.DisplayDoseName ?? string.Empty;
}

/// <summary>A sample key and its samples, as the sample-key grid lists them.</summary>
public sealed class SmpKeyView : ItemViewBase<Sample>
{
    /// <summary>
    /// Leaves SmpKey empty and Samples as an empty list until SetItem or the other constructor
    /// fills them.
    /// </summary>
    public SmpKeyView()
    {
    }

    /// <summary>
    /// Keeps the given list itself, so later changes to that list show in the count and the names.
    /// </summary>
    public SmpKeyView(string smpKey, List<Sample> samples)
    {
        SmpKey = smpKey;
        Samples = samples;
    }

    [Column("SmpKey")] public string SmpKey { get; private set; } = string.Empty;

    public List<Sample> Samples { get; private set; } = [];

    [Column("Samples")] public int SampleCount => Samples.Count;

    /// <summary>
    /// Names are joined with a comma and a space, for example A1, A2.
    /// </summary>
    [Column("Sample names")] public string SampleNames => string.Join(", ", Samples.Select(s => s.Name));

    /// <summary>
    /// Setting a single sample replaces the group with that sample alone under its effective key;
    /// an item that is not a Sample leaves the key and samples as they were.
    /// </summary>
    public override void SetItem(object item)
    {
        base.SetItem(item);
        if (item is Sample sample)
        {
            SmpKey = sample.EffectiveSmpKey;
            Samples = [sample];
        }
    }
}
