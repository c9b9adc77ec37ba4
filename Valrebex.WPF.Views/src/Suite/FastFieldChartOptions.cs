/*
 * Holds per-field chart display options for grid cells and keeps the ordered indicator segments in
 * step with the ShowIndicator* and related flags. DefaultsFor builds a starting instance for a
 * cell value type, and FastChartFieldKinds maps the same value types to a FastChartFieldKind.
 * EnsureIndicatorSegments creates or repairs IndicatorSegments from the per-kind table in
 * DefaultIndicators, reading initial Enabled values from the flags. ApplyIndicatorSegmentsToFlags
 * runs it and then writes each segment's Enabled state back into the flags. Clone gives a copy
 * whose segment lists and segment objects are separate from the original's.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrebex.WPF.Views.Suite;

public sealed class FastFieldChartOptions
{
    /// <summary>
    /// Fallback used by NormalizeMaxQualifiers and the starting value of MaxQualifiers.
    /// </summary>
    public const int DefaultMaxQualifiers = 2;

    /// <summary>
    /// Options declared without an initializer, here and at ImmediateChartEdit and
    /// PeakLabelRotation, start false or 0; those declared from ShowExpectedRt onward start with
    /// the values their initializers give.
    /// </summary>
    public bool LabelSelectedPeakOnly { get; set; }
    public bool ShowIndicatorDeltaRt { get; set; }
    public bool ShowIndicatorConcentration { get; set; }
    public bool ShowIndicatorIstdResponse { get; set; }
    public bool ShowIndicatorRelativeDeviation { get; set; }
    public bool ShowIndicatorAccuracy { get; set; }
    public bool ShowIndicatorManualIntegration { get; set; }
    public bool ShowIndicatorQualifierStatus { get; set; }
    public bool ShowIndicatorR2 { get; set; }
    public bool ShowIndicatorMaxResidual { get; set; }
    /// <summary>
    /// ShowQualifierFailedPercent and ShowCoelutionFailedPercent are driven by the indicator keys
    /// IonRatio and Coelution, not by keys matching their own names; see IsIndicatorEnabled and
    /// SetIndicatorEnabled.
    /// </summary>
    public bool ShowQualifierFailedPercent { get; set; }
    public bool ShowCoelutionFailedPercent { get; set; }
    public bool ShowTOverlay { get; set; }
    public bool ShowTSelectedPeakFill { get; set; }
    public bool LabelTOverlay { get; set; }

    /// <summary>
    /// Maps any value below 1 to DefaultMaxQualifiers and keeps the rest, so 0 or -3 become 2 and 5
    /// stays 5; the MaxQualifiers setter stores values unchanged.
    /// </summary>
    public static int NormalizeMaxQualifiers(int value) => value >= 1 ? value : DefaultMaxQualifiers;
    public bool ImmediateChartEdit { get; set; }
    public int PeakLabelRotation { get; set; }

    public bool ShowExpectedRt { get; set; } = true;
    public bool ShowRtWindow { get; set; } = true;
    public bool ShowPeakFills { get; set; } = true;
    public bool ShowIntegration { get; set; } = true;
    public bool ShowAlternatePeakFills { get; set; } = true;
    public bool UseSelectionPeakFill { get; set; } = true;
    public bool ZoomAcceptedPeak { get; set; } = true;
    public bool ShowIndicatorCarryOver { get; set; } = true;
    public bool ShowIndicatorUnexpectedQuantY { get; set; } = true;
    /// <summary>
    /// Normalized by default; DefaultsFor sets it again for qualifier cells.
    /// </summary>
    public TOverlayScaleMode TOverlayScale { get; set; } = TOverlayScaleMode.Normalized;
    public int MaxQualifiers { get; set; } = DefaultMaxQualifiers;
    public bool ShowTicSignal { get; set; } = true;
    public bool ShowTicScan { get; set; } = true;
    public bool ShowTicSim { get; set; } = true;
    public bool ShowTicMsMs { get; set; } = true;
    public bool OverlayIstdPeaks { get; set; } = true;
    public bool OverlaySurrogatePeaks { get; set; } = true;
    public bool OverlayTargetPeaks { get; set; } = true;
    public bool ShowAxes { get; set; } = true;
    public bool ShowAxisTitles { get; set; } = true;
    public bool ShowPoints { get; set; } = true;
    public bool ShowSamplePoints { get; set; } = true;
    public bool ShowQcPoints { get; set; } = true;
    public bool ShowFitCurve { get; set; } = true;
    public bool AvoidPeakLabelOverlap { get; set; } = true;
    public bool ShowSelectedAnalyteArrow { get; set; } = true;
    public bool ShowSelectedAnalyteRtLine { get; set; } = true;
    /// <summary>
    /// Starts empty; DefaultsFor fills the title and marker lists only for calibration and sample
    /// TIC cells.
    /// </summary>
    public List<FastPlotSegment> TitleSegments { get; set; } = new();
    public List<FastPlotSegment> MarkerLabelSegments { get; set; } = new();
    /// <summary>
    /// EnsureIndicatorSegments may assign a new list here, so a reference taken before that call
    /// can go stale.
    /// </summary>
    public List<FastIndicatorSegment> IndicatorSegments { get; set; } = new();

    /// <summary>
    /// Copies the scalar options one by one and rebuilds the three lists with copied segments, so
    /// editing the clone's segments leaves this instance alone. A new property must be added here
    /// as well, or the clone keeps its initializer value.
    /// </summary>
    public FastFieldChartOptions Clone() => new()
    {
        LabelSelectedPeakOnly = LabelSelectedPeakOnly,
        ShowExpectedRt = ShowExpectedRt,
        ShowRtWindow = ShowRtWindow,
        ShowPeakFills = ShowPeakFills,
        ShowIntegration = ShowIntegration,
        ShowAlternatePeakFills = ShowAlternatePeakFills,
        UseSelectionPeakFill = UseSelectionPeakFill,
        ZoomAcceptedPeak = ZoomAcceptedPeak,
        ShowIndicatorDeltaRt = ShowIndicatorDeltaRt,
        ShowIndicatorConcentration = ShowIndicatorConcentration,
        ShowIndicatorIstdResponse = ShowIndicatorIstdResponse,
        ShowIndicatorRelativeDeviation = ShowIndicatorRelativeDeviation,
        ShowIndicatorAccuracy = ShowIndicatorAccuracy,
        ShowIndicatorManualIntegration = ShowIndicatorManualIntegration,
        ShowIndicatorQualifierStatus = ShowIndicatorQualifierStatus,
        ShowIndicatorR2 = ShowIndicatorR2,
        ShowIndicatorMaxResidual = ShowIndicatorMaxResidual,
        ShowIndicatorCarryOver = ShowIndicatorCarryOver,
        ShowIndicatorUnexpectedQuantY = ShowIndicatorUnexpectedQuantY,
        ShowQualifierFailedPercent = ShowQualifierFailedPercent,
        ShowCoelutionFailedPercent = ShowCoelutionFailedPercent,
        ShowTOverlay = ShowTOverlay,
        TOverlayScale = TOverlayScale,
        ShowTSelectedPeakFill = ShowTSelectedPeakFill,
        LabelTOverlay = LabelTOverlay,
        MaxQualifiers = MaxQualifiers,
        ShowTicSignal = ShowTicSignal,
        ShowTicScan = ShowTicScan,
        ShowTicSim = ShowTicSim,
        ShowTicMsMs = ShowTicMsMs,
        OverlayIstdPeaks = OverlayIstdPeaks,
        OverlaySurrogatePeaks = OverlaySurrogatePeaks,
        OverlayTargetPeaks = OverlayTargetPeaks,
        ShowAxes = ShowAxes,
        ShowAxisTitles = ShowAxisTitles,
        ImmediateChartEdit = ImmediateChartEdit,
        ShowPoints = ShowPoints,
        ShowSamplePoints = ShowSamplePoints,
        ShowQcPoints = ShowQcPoints,
        ShowFitCurve = ShowFitCurve,
        PeakLabelRotation = PeakLabelRotation,
        AvoidPeakLabelOverlap = AvoidPeakLabelOverlap,
        ShowSelectedAnalyteArrow = ShowSelectedAnalyteArrow,
        ShowSelectedAnalyteRtLine = ShowSelectedAnalyteRtLine,
        TitleSegments = TitleSegments.Select(CloneSegment).ToList(),
        MarkerLabelSegments = MarkerLabelSegments.Select(CloneSegment).ToList(),
        IndicatorSegments = IndicatorSegments.Select(CloneIndicatorSegment).ToList()
    };
    /// <summary>
    /// Field-by-field copy of a FastPlotSegment, shared with FastFieldHtmlOptions.Clone; a
    /// FastPlotSegment property not listed here is not carried into the copy.
    /// </summary>
    internal static FastPlotSegment CloneSegment(FastPlotSegment s) => new()
    {
        SourceObjectName = s.SourceObjectName,
        PropertyName = s.PropertyName,
        Enabled = s.Enabled,
        AddLineBreakBefore = s.AddLineBreakBefore,
        WordWrap = s.WordWrap,
        UseCustomHeader = s.UseCustomHeader,
        AltTitle = s.AltTitle,
        Header = s.Header,
        FormatString = s.FormatString
    };
    /// <summary>
    /// Same kind of copy for indicator segments; Order is copied so a clone keeps the current
    /// ordering.
    /// </summary>
    internal static FastIndicatorSegment CloneIndicatorSegment(FastIndicatorSegment s) => new()
    {
        Key = s.Key,
        Enabled = s.Enabled,
        Header = s.Header,
        UseCustomHeader = s.UseCustomHeader,
        AltTitle = s.AltTitle,
        FormatString = s.FormatString,
        Order = s.Order
    };

    /// <summary>
    /// Makes IndicatorSegments match the defaults for kind. Kinds with no default table, such as
    /// SampleTic or None, end up with an empty list. An empty list is built from the table in its
    /// order, with Enabled read from the current flags. A non-empty list keeps its entries and
    /// Enabled values and gets blank Header or FormatString filled from the default with the same
    /// key. It also loses entries whose key is not in the table and is re-sorted and renumbered.
    /// Table keys missing from it are not added back.
    /// </summary>
    public void EnsureIndicatorSegments(FastChartFieldKind kind)
    {
        var defaults = DefaultIndicators(kind);
        if (defaults.Count == 0) { IndicatorSegments.Clear(); return; }

        // 1) With no segments yet, build them from the defaults and the current flags;
        //    otherwise fill blank Header / FormatString from the matching default.
        if (IndicatorSegments.Count == 0)
        {
            for (var i = 0; i < defaults.Count; i++)
            {
                var (key, header, format) = defaults[i];
                IndicatorSegments.Add(new FastIndicatorSegment
                {
                    Key = key,
                    Header = header,
                    FormatString = format,
                    Enabled = IsIndicatorEnabled(key),
                    Order = i,
                });
            }
            return;
        }

        foreach (var existing in IndicatorSegments)
        {
            // Ordinal key match; when nothing matches, FirstOrDefault yields the default tuple,
            // which the next line skips.
            var def = defaults.FirstOrDefault(x => string.Equals(x.Key, existing.Key, StringComparison.Ordinal));
            if (def == default) continue;
            // Whitespace-only counts as blank here, so a header made only of spaces is replaced
            // too.
            if (string.IsNullOrWhiteSpace(existing.Header)) existing.Header = def.Header;
            if (string.IsNullOrWhiteSpace(existing.FormatString)) existing.FormatString = def.FormatString;
        }

        // 2) Drop unknown keys and sort by Order; segments without an order go last.
        IndicatorSegments = IndicatorSegments
            .Where(s => defaults.Any(d => string.Equals(d.Key, s.Key, StringComparison.Ordinal)))
            .OrderBy(s => s.Order < 0 ? int.MaxValue : s.Order)
            .ThenBy(s => s.Header)
            .ToList();
        // Renumbers to 0..n-1, for example Orders 3, -1, 0 sort as 0, 3, -1 and become 0, 1, 2.
        for (var i = 0; i < IndicatorSegments.Count; i++) IndicatorSegments[i].Order = i;
    }

    /// <summary>
    /// Pushes segment state into the flags. EnsureIndicatorSegments runs first so the list holds
    /// only keys valid for kind. The flags for kind are then cleared so any indicator without a
    /// segment ends up off. When the list was empty, Ensure copies Enabled from the flags, so the
    /// round trip leaves every flag that has a segment as it was.
    /// </summary>
    public void ApplyIndicatorSegmentsToFlags(FastChartFieldKind kind)
    {
        EnsureIndicatorSegments(kind);
        ClearIndicatorFlags(kind);
        foreach (var seg in IndicatorSegments) SetIndicatorEnabled(seg.Key, seg.Enabled);
    }

    /// <summary>
    /// Resets only flags tied to kind's indicator table: Calibration resets six, the three
    /// chromatogram kinds eleven, and other kinds none. For AnalyteT and IstdI the Coelution flag
    /// is reset although their table has no Coelution entry, so it stays false after
    /// ApplyIndicatorSegmentsToFlags.
    /// </summary>
    private void ClearIndicatorFlags(FastChartFieldKind kind)
    {
        if (kind == FastChartFieldKind.Calibration)
        {
            ShowIndicatorR2 = false;
            ShowIndicatorMaxResidual = false;
            ShowIndicatorConcentration = false;
            ShowIndicatorIstdResponse = false;
            ShowIndicatorRelativeDeviation = false;
            ShowIndicatorAccuracy = false;
            return;
        }
        if (kind is FastChartFieldKind.AnalyteT or FastChartFieldKind.IstdI or FastChartFieldKind.QualifierQn)
        {
            ShowIndicatorDeltaRt = false;
            ShowIndicatorConcentration = false;
            ShowIndicatorIstdResponse = false;
            ShowIndicatorRelativeDeviation = false;
            ShowIndicatorAccuracy = false;
            ShowIndicatorManualIntegration = false;
            ShowIndicatorQualifierStatus = false;
            ShowQualifierFailedPercent = false;
            ShowCoelutionFailedPercent = false;
            ShowIndicatorCarryOver = false;
            ShowIndicatorUnexpectedQuantY = false;
        }
    }

    /// <summary>
    /// Reads the flag behind an indicator key; unknown keys read as false, which gives a disabled
    /// segment.
    /// </summary>
    private bool IsIndicatorEnabled(string key) => key switch
    {
        "DeltaRt" => ShowIndicatorDeltaRt,
        "Concentration" => ShowIndicatorConcentration,
        "IstdResponse" => ShowIndicatorIstdResponse,
        "RelativeDeviation" => ShowIndicatorRelativeDeviation,
        "Accuracy" => ShowIndicatorAccuracy,
        "ManualIntegration" => ShowIndicatorManualIntegration,
        "QualifierStatus" => ShowIndicatorQualifierStatus,
        "R2" => ShowIndicatorR2,
        "MaxResidual" => ShowIndicatorMaxResidual,
        "CarryOver" => ShowIndicatorCarryOver,
        "UnexpectedQuantY" => ShowIndicatorUnexpectedQuantY,
        "IonRatio" => ShowQualifierFailedPercent,
        "Coelution" => ShowCoelutionFailedPercent,
        _ => false,
    };

    /// <summary>
    /// Inverse of IsIndicatorEnabled; unknown keys change nothing.
    /// </summary>
    private void SetIndicatorEnabled(string key, bool value)
    {
        switch (key)
        {
            case "DeltaRt": ShowIndicatorDeltaRt = value; break;
            case "Concentration": ShowIndicatorConcentration = value; break;
            case "IstdResponse": ShowIndicatorIstdResponse = value; break;
            case "RelativeDeviation": ShowIndicatorRelativeDeviation = value; break;
            case "Accuracy": ShowIndicatorAccuracy = value; break;
            case "ManualIntegration": ShowIndicatorManualIntegration = value; break;
            case "QualifierStatus": ShowIndicatorQualifierStatus = value; break;
            case "R2": ShowIndicatorR2 = value; break;
            case "MaxResidual": ShowIndicatorMaxResidual = value; break;
            case "CarryOver": ShowIndicatorCarryOver = value; break;
            case "UnexpectedQuantY": ShowIndicatorUnexpectedQuantY = value; break;
            case "IonRatio": ShowQualifierFailedPercent = value; break;
            case "Coelution": ShowCoelutionFailedPercent = value; break;
        }
    }

    /// <summary>
    /// Fresh segments straight from the default table with every entry enabled, unlike
    /// EnsureIndicatorSegments, which takes Enabled from the flags; the result is empty for kinds
    /// without a table.
    /// </summary>
    public static IReadOnlyList<FastIndicatorSegment> DefaultIndicatorSegmentsFor(FastChartFieldKind kind) =>
        DefaultIndicators(kind).Select((d, i) => new FastIndicatorSegment
        {
            Key = d.Key,
            Header = d.Header,
            FormatString = d.FormatString,
            Enabled = true,
            Order = i,
        }).ToList();

    /// <summary>
    /// Per-kind indicator table of key, header and optional format name, whose list order is the
    /// default display order. Calibration has six entries, AnalyteT and IstdI ten, and QualifierQn
    /// eleven. A new list is built on every call.
    /// </summary>
    private static List<(string Key, string Header, string? FormatString)> DefaultIndicators(FastChartFieldKind kind)
    {
        if (kind == FastChartFieldKind.Calibration)
            return new List<(string, string, string?)>
            {
                ("R2", "R²", "CurveR2"),
                ("MaxResidual", "Res", "RelativeDeviation"),
                ("Concentration", "Conc", null),
                ("RelativeDeviation", "%Dev", "RelativeDeviation"),
                ("Accuracy", "Acc", "RelativeDeviation"),
                ("IstdResponse", "IS", "RelativeDeviation"),
            };
        if (kind is FastChartFieldKind.AnalyteT or FastChartFieldKind.IstdI or FastChartFieldKind.QualifierQn)
        {
            var list = new List<(string, string, string?)>
            {
                ("DeltaRt", "dRT", "RetentionTime"),
                ("Concentration", "Conc", null),
                ("RelativeDeviation", "%Dev", "RelativeDeviation"),
                ("Accuracy", "Acc", "RelativeDeviation"),
                ("IstdResponse", "IS", "RelativeDeviation"),
                ("ManualIntegration", "Man-int", null),
                ("QualifierStatus", "Q", null),
                ("IonRatio", "Q", "RelativeDeviation"),
            };
            // Only qualifier cells get Coelution, placed before CarryOver and UnexpectedQuantY.
            if (kind == FastChartFieldKind.QualifierQn) list.Add(("Coelution", "Coe", "QualifierCoelutionScore"));
            list.Add(("CarryOver", "COFactor", null));
            list.Add(("UnexpectedQuantY", "Extra Y", null));
            return list;
        }
        return new List<(string, string, string?)>();
    }

    /// <summary>
    /// Starts from the property initializers and adjusts by exact cell value type; null or an
    /// unrecognised type returns the plain defaults. Many assignments below restate the initializer
    /// value. IndicatorSegments is left empty in every branch, so EnsureIndicatorSegments would
    /// build it from the flags.
    /// </summary>
    public static FastFieldChartOptions DefaultsFor(Type? valueType)
    {
        var o = new FastFieldChartOptions();
        if (valueType == typeof(AnalyteChromCell) || valueType == typeof(IstdChromCell))
        {
            o.ShowExpectedRt = true;
            o.ShowRtWindow = true;
            o.ShowAxes = true;
            o.ShowAxisTitles = true;
            o.ZoomAcceptedPeak = true;
            // Internal-standard cells turn off the selection peak fill, the only change from the
            // analyte defaults.
            if (valueType == typeof(IstdChromCell)) o.UseSelectionPeakFill = false;
        }
        else if (valueType == typeof(QualifierChromCell))
        {
            o.ShowExpectedRt = true;
            o.ShowRtWindow = true;
            o.ShowAxes = true;
            o.ShowAxisTitles = true;
            o.TOverlayScale = TOverlayScaleMode.Normalized;
            o.ZoomAcceptedPeak = true;
            o.MaxQualifiers = DefaultMaxQualifiers;
        }
        else if (valueType == typeof(CalibrationCurveCell))
        {
            o.ShowAxes = true;
            o.ShowAxisTitles = true;
            o.ShowPoints = true;
            o.ShowSamplePoints = true;
            o.ShowQcPoints = true;
            o.ShowFitCurve = true;
            // Title shows R² and then, on a new line, Formula, both taken from CalBracket.
            o.TitleSegments = new List<FastPlotSegment>
            {
                new() { SourceObjectName = "CalBracket", PropertyName = "R2", Header = "R²", Enabled = true, AddLineBreakBefore = false },
                new() { SourceObjectName = "CalBracket", PropertyName = "Formula", Header = "Formula", Enabled = true, AddLineBreakBefore = true },
            };
            o.MarkerLabelSegments = new List<FastPlotSegment>
            {
                new() { SourceObjectName = "Response", PropertyName = "DoseName", Header = "", Enabled = true },
            };
        }
        else if (valueType == typeof(SampleTicCell))
        {
            // TIC cells hide expected RT, the RT window and integration; the other assignments in
            // this branch repeat initializer values apart from the rotation and segments.
            o.ShowExpectedRt = false;
            o.ShowRtWindow = false;
            o.ShowPeakFills = true;
            o.ShowIntegration = false;
            o.ShowTicSignal = true;
            o.ShowTicScan = true;
            o.ShowTicSim = true;
            o.ShowTicMsMs = true;
            o.OverlayIstdPeaks = true;
            o.OverlaySurrogatePeaks = true;
            o.OverlayTargetPeaks = true;
            o.ShowAxes = true;
            o.ShowAxisTitles = true;
            // Peak labels use a rotation of 270 instead of the initial 0.
            o.PeakLabelRotation = 270;
            o.AvoidPeakLabelOverlap = true;
            o.ShowSelectedAnalyteArrow = true;
            o.ShowSelectedAnalyteRtLine = true;
            o.TitleSegments = new List<FastPlotSegment>
            {
                new() { SourceObjectName = "Sample", PropertyName = "Name", Header = "", Enabled = true },
            };
            o.MarkerLabelSegments = new List<FastPlotSegment>
            {
                new() { SourceObjectName = "Compound", PropertyName = "Name", Header = "", Enabled = true },
            };
        }
        return o;
    }
}

public static class FastChartFieldKinds
{
    /// <summary>
    /// A null definition passes null on and yields None.
    /// </summary>
    public static FastChartFieldKind Of(FastColumnDefinition? def) => Of(def?.ValueType);

    /// <summary>
    /// Matches exact types only, so a subclass of any listed cell type yields None.
    /// </summary>
    public static FastChartFieldKind Of(Type? valueType) => valueType switch
    {
        var t when t == typeof(AnalyteChromCell) => FastChartFieldKind.AnalyteT,
        var t when t == typeof(IstdChromCell) => FastChartFieldKind.IstdI,
        var t when t == typeof(QualifierChromCell) => FastChartFieldKind.QualifierQn,
        var t when t == typeof(SampleTicCell) => FastChartFieldKind.SampleTic,
        var t when t == typeof(CalibrationCurveCell) => FastChartFieldKind.Calibration,
        _ => FastChartFieldKind.None,
    };

    public static bool IsChart(FastColumnDefinition? def) => Of(def) != FastChartFieldKind.None;
    public static bool IsChart(Type? valueType) => Of(valueType) != FastChartFieldKind.None;

    /// <summary>
    /// True for any value type that participates in the field-presentation pipeline
    /// (chart, HTML-summary and key-review fields).
    /// </summary>
    public static bool IsGridPresentationField(Type? valueType) =>
        IsChart(valueType) || FastHtmlFieldKinds.IsHtmlSummary(valueType) ||
        valueType == typeof(Valrebex.WPF.Views.Suite.KeyReview.KeyReviewSuperCell);
}
