/*
 * Grid row views over method entities: master lists, settings, analytes, channels, qualifiers,
 * method files and calibration samples. Each view wraps one item given through SetItem and shows
 * it through properties tagged with Column and Format attributes. Edits go to the item only after
 * the view's own checks: trimming, blank-to-default fallbacks, sign or range patterns and
 * clamping. NamedMasterView adds a case-insensitive uniqueness check on rename. MethodFileView
 * reads package details from a method archive when its item is set. CalibrationSampleView gets its
 * counts by searching the sample's method for quants that hold responses from the same file.
 */
using Valrebex.Core.Attributes;
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Data.PersistentServices.Services;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using Valrebex.Services;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.GridViewModels.Views.Method;

/// <summary>Date formats of grid columns, by name.</summary>
public enum FastDateFormat
{
    DateTime
}

/// <summary>A named master entry; renaming it to a name that another live entry bears is refused.</summary>
public abstract class NamedMasterView<T> : ItemViewBase<T> where T : NamedItem
{
    [Column("Name")]
    public string Name
    {
        get => Item?.Name ?? string.Empty;
        // Trims the value and treats null as empty. It throws when another live entry of the same
        // master list already bears that name, ignoring case; the exception comes before the
        // assignment, so the stored name stays. Example: with a live entry "Lead", setting " lead
        // " on a different entry throws, while setting it on "Lead" itself succeeds. With no item,
        // nothing happens.
        set
        {
            if (Item is null)
                return;
            string name = value?.Trim() ?? string.Empty;
            // No check is made when MasterList is not a sequence of T. Deleted entries never block
            // a name.
            if (Item.MasterList is IEnumerable<T> list
                && list.Any(other => !other.IsDeleted && !ReferenceEquals(other, Item) && string.Equals(other.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"The name '{name}' is in use already.");
            Item.Name = name;
        }
    }
}

public sealed class MethodAcqKeyView : NamedMasterView<AcqKeyName>
{
    [Column("Method file")] public string MethodName => Item?.MethodName ?? string.Empty;
    [Column("Color")] public string Color { get => Item?.Color ?? string.Empty; set { if (Item is not null) Item.Color = value; } }
    /// <summary>
    /// Null when the view has no item, so the cell shows empty rather than unchecked.
    /// </summary>
    [Column("Default")] public bool? Default => Item?.Default;
}

public sealed class MethodAnalyteNameView : NamedMasterView<AnalyteName>
{
    /// <summary>
    /// The sum group is stored trimmed, and null becomes empty.
    /// </summary>
    [Column("Sum group")] public string SumGroup { get => Item?.SumGroup ?? string.Empty; set { if (Item is not null) Item.SumGroup = value?.Trim() ?? string.Empty; } }
    [Column("Groups")] public string Groups
    {
        get => string.Join(", ", Item?.Groups ?? []);
        // Splits on commas, trims each part and drops empty parts: "PAH, , EPA " becomes [PAH,
        // EPA], which the getter shows as "PAH, EPA".
        set { if (Item is not null) Item.Groups = (value ?? string.Empty).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList(); }
    }
    [Column("Code")] public string Code { get => Item?.Code ?? string.Empty; set { if (Item is not null) Item.Code = value; } }
    [Column("Alternative names")] public string AlternativeNames { get => Item?.AlternativeNames ?? string.Empty; set { if (Item is not null) Item.AlternativeNames = value; } }
}

public sealed class MethodAnalyteGroupView : NamedMasterView<AnalyteGroup>
{
    [Column("Color")] public string Color { get => Item?.Color ?? string.Empty; set { if (Item is not null) Item.Color = value; } }
}

public sealed class MethodSampleGroupView : NamedMasterView<SampleGroup>
{
    [Column("Color")] public string Color { get => Item?.Color ?? string.Empty; set { if (Item is not null) Item.Color = value; } }
}

public sealed class MethodDoseView : NamedMasterView<DoseName>
{
    [Column("Color")] public string Color { get => Item?.Color ?? string.Empty; set { if (Item is not null) Item.Color = value; } }
}

public sealed class MethodSampleTypeView : NamedMasterView<MethodSampleType>
{
    /// <summary>
    /// Ignored for a fixed sample type and for a cleared cell, so the analysis of a fixed type
    /// stays as it is.
    /// </summary>
    [Column("Analysis")] public Core.Enums.SampleType? Analysis { get => Item?.Analysis; set { if (Item is { IsFixed: false } && value is { } v) Item.Analysis = v; } }
    /// <summary>
    /// The getter passes the stored colour and the analysis through SampleTypeColors.Effective,
    /// while the setter stores the typed text unchanged.
    /// </summary>
    [Column("Color")] public string Color { get => Item is null ? string.Empty : SampleTypeColors.Effective(Item.Color, Item.Analysis); set { if (Item is not null) Item.Color = value; } }
    [Column("Fixed")] public bool? IsFixed => Item?.IsFixed;
}

public sealed class MethodQualifierToleranceView : ItemViewBase<MethodQualifierTolerance>
{
    [Column("Range")] public string Range => Item?.Range ?? string.Empty;
    /// <summary>
    /// A cleared cell keeps the stored value. Any number, including a negative one, is stored.
    /// </summary>
    [Column("Greater than %"), Format("QualifierPercent")] public double? GreaterThan { get => Item?.GreaterThan; set { if (Item is not null && value is { } v) Item.GreaterThan = v; } }
    [Column("Tolerance %"), Format("QualifierPercent")] public double? Tolerance { get => Item?.Tolerance; set { if (Item is not null && value is { } v) Item.Tolerance = v; } }
}

/// <summary>The general area-threshold settings of a method.</summary>
public sealed class MethodAreaThresholdView : ItemViewBase<MethodModel>
{
    /// <summary>
    /// Only values at or above zero are stored. Null, negatives and NaN are ignored, because NaN
    /// fails the &gt;= 0 pattern.
    /// </summary>
    [Column("Percent"), Format("QualifierPercent")] public double? Percent { get => Item?.AreaThresholdPercent; set { if (Item is not null && value is >= 0) Item.AreaThresholdPercent = value.Value; } }
    /// <summary>
    /// A blank or whitespace entry falls back to MethodAreaThresholdLookup.LowestDoseName; other
    /// text is stored trimmed.
    /// </summary>
    [Column("Dose")] public string Dose { get => Item?.AreaThresholdDoseName ?? string.Empty; set { if (Item is not null) Item.AreaThresholdDoseName = string.IsNullOrWhiteSpace(value) ? MethodAreaThresholdLookup.LowestDoseName : value.Trim(); } }
    /// <summary>
    /// Clamped to 0–100: 120 is stored as 100 and -5 as 0. A cleared cell is ignored.
    /// </summary>
    [Column("Q confirm"), Format("QualifierPercent")] public double? QConfirm { get => Item?.QValueConfirmationThreshold; set { if (Item is not null && value is { } v) Item.QValueConfirmationThreshold = Math.Clamp(v, 0, 100); } }
}

/// <summary>A method and its general settings.</summary>
public sealed class MethodView : ItemViewBase<MethodModel>
{
    /// <summary>
    /// All columns of this view are read-only and mirror the method's settings. A view with no item
    /// shows blanks or nulls.
    /// </summary>
    [Column("Method")] public string Name => Item?.Name ?? string.Empty;
    [Column("Path")] public string Path => Item?.Path ?? string.Empty;
    [Column("Method file")] public string PathAndName => Item?.PathAndName ?? string.Empty;
    [Column("Provider")] public string MethodProvider => Item?.MethodProvider ?? string.Empty;
    [Column("Cal mode")] public CalibrationMode? CalibrationMode => Item?.CalibrationMode;
    [Column("Borrow")] public bool? BorrowFromAdjacentBracket => Item?.BorrowFromAdjacentBracket;
    [Column("Area thr %")] public double? AreaThresholdPercent => Item?.AreaThresholdPercent;
    [Column("Area thr dose")] public string AreaThresholdDose => Item?.AreaThresholdDoseName ?? string.Empty;
    [Column("Q confirm")] public double? QValueConfirmationThreshold => Item?.QValueConfirmationThreshold;
}

/// <summary>The method's general settings as the method properties sheet edits them.</summary>
public sealed class MethodPropertiesAdapter(MethodModel method)
{
    /// <summary>
    /// Every setter here passes the value straight to the method, with none of the trimming, range
    /// checks or clamping of the grid views: a Q threshold of 150 is stored as 150.
    /// </summary>
    public string Name => method.Name;
    public string PathAndName => method.PathAndName;
    public string MethodProvider => method.MethodProvider;
    public CalibrationMode CalibrationMode { get => method.CalibrationMode; set => method.CalibrationMode = value; }
    public bool BorrowFromAdjacentBracket { get => method.BorrowFromAdjacentBracket; set => method.BorrowFromAdjacentBracket = value; }
    public double AreaThresholdPercent { get => method.AreaThresholdPercent; set => method.AreaThresholdPercent = value; }
    public string AreaThresholdDose { get => method.AreaThresholdDoseName; set => method.AreaThresholdDoseName = value; }
    public double QValueConfirmationThreshold { get => method.QValueConfirmationThreshold; set => method.QValueConfirmationThreshold = value; }
    public bool UseResultConcentrationMax { get => method.UseResultConcentrationMax; set => method.UseResultConcentrationMax = value; }
    public double ResultConcentrationMax { get => method.ResultConcentrationMax; set => method.ResultConcentrationMax = value; }
    public bool UseChannelCollisionEnergy { get => method.UseChannelCollisionEnergy; set => method.UseChannelCollisionEnergy = value; }
    public bool UseChannelFragmentorVoltage { get => method.UseChannelFragmentorVoltage; set => method.UseChannelFragmentorVoltage = value; }
}

/// <summary>An analyte of the method.</summary>
public sealed class AnalyteView : ItemViewBase<Analyte>
{
    [Column("Analyte")] public string Name => Item?.Name ?? string.Empty;
    [Column("AcqKey")] public string AcqKey => Item?.AcqKey ?? string.Empty;
    [Column("Sum group")] public string SumGroup => Item?.SumGroup ?? string.Empty;
    [Column("Groups")] public string Groups => string.Join(", ", Item?.GroupNames ?? []);
    [Column("Comment")] public string Comment { get => Item?.Comment ?? string.Empty; set { if (Item is not null) Item.Comment = value; } }
    [Column("Units")] public string Units { get => Item?.Units ?? string.Empty; set { if (Item is not null) Item.Units = value; } }
    /// <summary>
    /// A NaN time shows as an empty cell, and clearing the cell stores NaN, so an unset method RT
    /// stays blank when written back.
    /// </summary>
    [Column("Mth RT"), Format("RetentionTime")] public double? MthRt { get => Item is null ? null : Finite(Item.Time); set { if (Item is not null) Item.Time = value ?? double.NaN; } }
    [Column("Avg RT"), Format("RetentionTime")] public double? AvgRt => Item is null ? null : Finite(Item.AvgRt);
    /// <summary>
    /// The offsets accept any number of either sign. A cleared cell keeps the old value.
    /// </summary>
    [Column("BegOff"), Format("RetentionTime")] public double? BeginOffset { get => Item?.BeginOffset; set { if (Item is not null && value is { } v) Item.BeginOffset = v; } }
    [Column("EndOff"), Format("RetentionTime")] public double? EndOffset { get => Item?.EndOffset; set { if (Item is not null && value is { } v) Item.EndOffset = v; } }
    /// <summary>
    /// Unlike the offsets, a cleared cell is passed on as null.
    /// </summary>
    [Column("RT window"), Format("RetentionTime")] public double? TimeWindow { get => Item?.TimeWindow; set { if (Item is not null) Item.TimeWindow = value; } }
    [Column("Type")] public AnalyteType? Type { get => Item?.AnalyteType; set { if (Item is not null) Item.AnalyteType = value; } }
    [Column("Time ref")] public bool? TimeRef { get => Item?.IsTimeReference; set { if (Item is not null && value is { } v) Item.IsTimeReference = v; } }
    /// <summary>
    /// Only values at or above zero are stored. Negatives, NaN and null are ignored.
    /// </summary>
    [Column("Corr window"), Format("RetentionTime")] public double? CorrWindow { get => Item?.CorrelationWindow; set { if (Item is not null && value is >= 0) Item.CorrelationWindow = value.Value; } }
    [Column("Use height")] public bool? UseHeight { get => Item?.QuantitateByHeight; set { if (Item is not null && value is { } v) Item.QuantitateByHeight = v; } }
    [Column("CO factor")] public double? CarryOverFactor { get => Item?.CarryOverFactor; set { if (Item is not null && value is >= 0) Item.CarryOverFactor = value.Value; } }
    [Column("Unexp Y by cal")] public bool? UseHighestCalUnexpectedQuantY { get => Item?.UseHighestCalUnexpectedQuantY; set { if (Item is not null && value is { } v) Item.UseHighestCalUnexpectedQuantY = v; } }
    [Column("General Q")] public bool? UseGeneralQValueThreshold { get => Item?.UseGeneralQValueThreshold; set { if (Item is not null && value is { } v) Item.UseGeneralQValueThreshold = v; } }
    /// <summary>
    /// Clamped to 0–100 like the method-wide threshold. The effective threshold in the next column
    /// is read from the analyte and is not set here.
    /// </summary>
    [Column("Q threshold"), Format("QualifierPercent")] public double? QValueConfirmationThreshold { get => Item?.QValueConfirmationThreshold; set { if (Item is not null && value is { } v) Item.QValueConfirmationThreshold = Math.Clamp(v, 0, 100); } }
    [Column("Eff Q threshold"), Format("QualifierPercent")] public double? EffectiveQValueConfirmationThreshold => Item?.EffectiveQValueConfirmationThreshold;
    /// <summary>
    /// Counts live quants only; null when there is no item.
    /// </summary>
    [Column("Quants")] public int? QuantCount => Item?.QuantList.Count(q => !q.IsDeleted);
}

/// <summary>A channel of an analyte.</summary>
public sealed class ChannelView : ItemViewBase<Channel>
{
    [Column("Channel")] public string Name => Item?.Name ?? string.Empty;
    [Column("Analyte")] public string AnalyteName => Item?.Analyte?.Name ?? string.Empty;
    [Column("AcqKey")] public string AcqKey => Item?.Analyte?.AcqKey ?? string.Empty;
    /// <summary>
    /// Through EnumDisplayFormatting, Primary shows as "MS/MS", SIM as "SIM", SCAN as "Scan" and
    /// None as an empty cell.
    /// </summary>
    [Column("Detector")] public string Detector => EnumDisplayFormatting.FormatValue(Item?.Detector);
    [Column("Mass 1"), Format("Mass1")] public double? Mass1 { get => Item?.Mass1; set { if (Item is not null && value is { } v) Item.Mass1 = v; } }
    [Column("Mass 2"), Format("Mass2")] public double? Mass2 { get => Item?.Mass2; set { if (Item is not null && value is { } v) Item.Mass2 = v; } }
    /// <summary>
    /// True only for the Primary detector, the MS/MS transition mode.
    /// </summary>
    [Column("Transition")] public bool? IsTransition => Item is null ? null : Item.Detector == ChannelDetector.Primary;
    /// <summary>
    /// Begin offsets must be zero or below, and end offsets zero or above. For example, -0.3 as a
    /// begin offset and 0.7 as an end offset are stored. A begin offset of 0.3, an end offset of
    /// -0.7 and a cleared cell are ignored.
    /// </summary>
    [Column("M1 beg"), Format("Mass1")] public double? Mass1BeginOffset { get => Item?.Mass1BeginOffset; set { if (Item is not null && value is <= 0) Item.Mass1BeginOffset = value.Value; } }
    [Column("M1 end"), Format("Mass1")] public double? Mass1EndOffset { get => Item?.Mass1EndOffset; set { if (Item is not null && value is >= 0) Item.Mass1EndOffset = value.Value; } }
    [Column("M2 beg"), Format("Mass2")] public double? Mass2BeginOffset { get => Item?.Mass2BeginOffset; set { if (Item is not null && value is <= 0) Item.Mass2BeginOffset = value.Value; } }
    [Column("M2 end"), Format("Mass2")] public double? Mass2EndOffset { get => Item?.Mass2EndOffset; set { if (Item is not null && value is >= 0) Item.Mass2EndOffset = value.Value; } }
    [Column("CE"), Format("CollisionEnergy")] public double? CollisionEnergy { get => Item?.CollisionEnergy; set { if (Item is not null) Item.CollisionEnergy = value; } }
    [Column("Frag"), Format("FragmentorVoltage")] public double? FragmentorVoltage { get => Item?.FragmentorVoltage; set { if (Item is not null) Item.FragmentorVoltage = value; } }
    [Column("Polarity")] public IonPolarity? IonPolarity { get => Item?.IonPolarity; set { if (Item is not null) Item.IonPolarity = value; } }
    /// <summary>
    /// A blank entry resets to Channel.DefaultIntegrator; other text is stored trimmed.
    /// </summary>
    [Column("Integrator")] public string Integrator { get => Item?.Integrator ?? string.Empty; set { if (Item is not null) Item.Integrator = string.IsNullOrWhiteSpace(value) ? Channel.DefaultIntegrator : value.Trim(); } }
    [Column("SG order")] public int? SavitzkyGolaySmoothPolynomialOrder { get => Item?.SavitzkyGolaySmoothPolynomialOrder; set { if (Item is not null) Item.SavitzkyGolaySmoothPolynomialOrder = value; } }
    [Column("SG points")] public int? SavitzkyGolaySmoothPeakPointCount { get => Item?.SavitzkyGolaySmoothPeakPointCount; set { if (Item is not null) Item.SavitzkyGolaySmoothPeakPointCount = value; } }
    [Column("General area")] public bool? UseGeneralAreaThreshold { get => Item?.UseGeneralAreaThreshold; set { if (Item is not null && value is { } v) Item.UseGeneralAreaThreshold = v; } }
    /// <summary>
    /// Negative values, NaN and null are ignored.
    /// </summary>
    [Column("Area thr"), Format("Area")] public double? AreaThreshold { get => Item?.AreaThreshold; set { if (Item is not null && value is >= 0) Item.AreaThreshold = value.Value; } }
    [Column("Eff area thr"), Format("Area")] public double? EffectiveAreaThreshold => Item?.EffectiveAreaThreshold;
}

/// <summary>A qualifier of a quant.</summary>
public sealed class QualifierView : ItemViewBase<Qualifier>
{
    [Column("Exp %"), Format("QualifierPercent")] public double? Percent { get => Item?.Percent; set { if (Item is not null && value is >= 0) Item.Percent = value.Value; } }
    [Column("Tol %"), Format("QualifierPercent")] public double? Tolerance { get => Item?.Tolerance; set { if (Item is not null && value is >= 0) Item.Tolerance = value.Value; } }
    [Column("General tol")] public bool? UseGeneralTolerance { get => Item?.UseGeneralTolerance; set { if (Item is not null && value is { } v) Item.UseGeneralTolerance = v; } }
    [Column("Eff tol %"), Format("QualifierPercent")] public double? EffectiveTolerance => Item?.EffectiveTolerance;
    [Column("Signal")] public string Signal => Item?.Channel?.Name ?? string.Empty;
    [Column("Analyte")] public string AnalyteName => Item?.Quant?.Analyte?.Name ?? string.Empty;
    [Column("QntKey")] public string QntKey => Item?.Quant?.QntKey ?? string.Empty;
    [Column("AcqKey")] public string AcqKey => Item?.Quant?.Analyte?.AcqKey ?? string.Empty;
    /// <summary>
    /// Numbers the qualifier by its 1-based position among the quant's live qualifiers. Example:
    /// the second live qualifier shows "Q2", and deleted ones in between are not counted.
    /// </summary>
    [Column("Role")] public string Role => Item?.Quant is { } quant ? $"Q{quant.QualifierList.Where(q => !q.IsDeleted).ToList().IndexOf(Item) + 1}" : string.Empty;
}

/// <summary>A method file found by a method importer, or a method package, as the method list shows it.</summary>
public sealed class MethodFileView : ItemViewBase<MethodFile>
{
    /// <summary>
    /// Package details read from a method archive when the item is set. It is null for any other
    /// file, which leaves the package columns empty.
    /// </summary>
    private MethodPackageInfo? _package;

    public void SetItem(MethodFile methodFile)
    {
        base.SetItem(methodFile);
        // Only a path whose extension equals ZipService.MethodExtension, compared ignoring case,
        // is read as an archive. The read happens once per SetItem, not once per cell.
        _package = string.Equals(System.IO.Path.GetExtension(methodFile.PathAndName), ZipService.MethodExtension, StringComparison.OrdinalIgnoreCase)
            ? ZipService.ReadMethodInfo(methodFile.PathAndName)
            : null;
    }

    public override void SetItem(object item)
    {
        // Routes a MethodFile to the typed overload so the package details are read. Any other
        // object goes to the base, which leaves Item null.
        if (item is MethodFile methodFile)
            SetItem(methodFile);
        else
            base.SetItem(item);
    }

    /// <summary>
    /// Uses the archive's method name when it is not empty, else the item's name.
    /// </summary>
    public string MethodName => _package?.MethodName is { Length: > 0 } name ? name : Item?.Name ?? string.Empty;
    /// <summary>
    /// Falls back to the folder of PathAndName when MethodPath is empty. A path with no folder part
    /// gives an empty string.
    /// </summary>
    public string MethodPath => Item?.MethodPath is { Length: > 0 } path ? path : System.IO.Path.GetDirectoryName(Item?.PathAndName ?? string.Empty) ?? string.Empty;
    /// <summary>
    /// A plain settable value kept by the view itself; it is not written to the item.
    /// </summary>
    public string AcqKey { get; set; } = string.Empty;
    public string Status => Item?.Status ?? string.Empty;
    public DateTime? LastSaved => _package?.LastSaved;
    public string LastUser => _package?.LastUser ?? string.Empty;
    public string ProductVersion => _package?.ProductVersion ?? string.Empty;
    /// <summary>
    /// The archive's count comes first. The item's count is used when the archive gives none.
    /// </summary>
    public int? CompoundCount => _package?.CompoundCount ?? Item?.CompoundCount;
    public int? AcqKeyCount => _package?.AcqKeyCount;
    public int? QntKeyCount => _package?.QntKeyCount;
    public int? DoseCount => _package?.DoseCount;
    public DateTime? Calibrated => _package?.Calibrated;
    public string CalibratedBy => _package?.CalibratedBy ?? string.Empty;
    public string CalibrateProductVersion => _package?.CalibrateProductVersion ?? string.Empty;
    public string CalibrationMode => _package?.CalibrationMode ?? string.Empty;
    /// <summary>
    /// The archive's provider when it is not empty, else the name AddInRegistry gives the item's
    /// importer, else empty.
    /// </summary>
    public string DataProvider => _package?.MethodProvider is { Length: > 0 } provider ? provider
        : Item?.MethodImporter is { } importer ? AddInRegistry<IMethodImporter>.NameOf(importer) : string.Empty;
    /// <summary>
    /// Checked on every read. A file path gives the file's last write time, a directory path the
    /// folder's, and a path that no longer exists gives null.
    /// </summary>
    public DateTime? FileDateTime => Item is null ? null
        : File.Exists(Item.PathAndName) ? File.GetLastWriteTime(Item.PathAndName)
        : Directory.Exists(Item.PathAndName) ? Directory.GetLastWriteTime(Item.PathAndName) : null;
    public string Comment => _package?.Comment ?? string.Empty;
    public string FileName => Item?.PathAndName ?? string.Empty;
}

/// <summary>A calibration sample of the brackets.</summary>
public sealed class CalibrationSampleView : ItemViewBase<CalibrationSample>
{
    [Column("Calibrated")] public DateTime? CalibrationTime => Item?.CalibrationTime;
    [Column("Cal user")] public string CalibrationUser => Item?.CalibrationUser ?? string.Empty;
    [Column("Version")] public string ValrebexVersion => Item?.ValrebexVersion ?? string.Empty;
    /// <summary>
    /// Trailing separators are trimmed first, so a folder path such as "Batch1\S01.d\" yields
    /// "S01.d" and not an empty name.
    /// </summary>
    [Column("File")] public string File => Path.GetFileName((Item?.RelativeFilePath ?? string.Empty).TrimEnd('\\', '/'));
    [Column("Rel Path")] public string RelativePath => Item?.RelativeFilePath ?? string.Empty;
    [Column("Acquired")] public DateTime? Acquired => Item?.AcqDateTime;
    [Column("Instrument")] public string Instrument => Item?.InstrumentName ?? string.Empty;

    /// <summary>
    /// Live quants of live analytes in the sample's method that hold a live response from this
    /// calibration sample's file; paths are compared ignoring case. The sequence is empty when the
    /// sample or method is missing, and it is evaluated again by each column that uses it.
    /// </summary>
    private IEnumerable<Quant> Quants => Item?.Sample?.Method?.AnalyteList.Where(a => !a.IsDeleted)
        .SelectMany(a => a.QuantList.Where(q => !q.IsDeleted))
        .Where(q => q.ResponseList.Any(r => !r.IsDeleted && string.Equals(r.RelativeFilePath, Item.RelativeFilePath, StringComparison.OrdinalIgnoreCase))) ?? [];

    /// <summary>
    /// Takes this file's live responses of those quants, drops empty dose names and lists each name
    /// once, ignoring case: responses at "Cal1", "cal1" and "Cal2" give "Cal1, Cal2".
    /// </summary>
    [Column("Doses")] public string DoseNames => string.Join(", ", Quants.SelectMany(q => q.ResponseList)
        .Where(r => !r.IsDeleted && string.Equals(r.RelativeFilePath, Item?.RelativeFilePath, StringComparison.OrdinalIgnoreCase))
        .Select(r => r.DisplayDoseName).Where(n => n.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase));
    /// <summary>
    /// Counts distinct analytes, so an analyte with two matching quants counts once.
    /// </summary>
    [Column("Analytes")] public int AnalyteCount => Quants.Select(q => q.Analyte).Distinct().Count();
    [Column("Analyte names")] public string AnalyteNames => string.Join(", ", Quants.Select(q => q.Analyte?.Name).Distinct());
    /// <summary>
    /// Counts one per matching quant, so it can exceed the analyte count.
    /// </summary>
    [Column("Quants")] public int QuantCount => Quants.Count();
    /// <summary>
    /// Labels are 1-based from CalBracket.Index, so index 0 shows "B1". Each label appears once
    /// even when several quants have the same bracket number. Membership is tested against
    /// SampleRelativePaths, which ignores case.
    /// </summary>
    [Column("Brackets")] public string Brackets => string.Join(", ", Quants.SelectMany(q => q.CalBrackets)
        .Where(b => b.SampleRelativePaths.Contains(Item?.RelativeFilePath ?? string.Empty)).Select(b => $"B{b.Index + 1}").Distinct());
    /// <summary>
    /// Counts live brackets whose calibration samples reference this item's Sample instance. The
    /// count is summed over the bracket lists of the matching quants, and repeats are not removed.
    /// </summary>
    [Column("Bracket count")] public int BracketCount => Quants.SelectMany(q => q.BracketList)
        .Count(b => !b.IsDeleted && b.CalibrationSampleList.Any(c => ReferenceEquals(c.Sample, Item?.Sample)));
}
