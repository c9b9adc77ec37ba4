/*
 * Holds fixed catalogues of plot segment fields and predicates that classify a segment by its
 * source object name and property name. Each catalogue row gives a source, a property, a default
 * header and a description, and the rows are grouped into curve, calibration point, sample title
 * and compound lists. Every comparison is ordinal and ignores case, so "result"/"signalname"
 * counts as the signal name. A null name fails the match rather than throwing. Each field
 * predicate scans its catalogue row by row, so adding a row is enough for that predicate to accept
 * the new pair.
 */
using System;
using System.Linq;

namespace Valrebex.WPF.Views.Suite;

internal static class FastPlotSegmentFields
{
    // Transition identity displayed as Mass1→Mass2.
    public const string SignalSource = "Result";
    /// <summary>
    /// Paired with SignalSource, since IsSignalName requires both to match: a SignalName property
    /// under any other source is not the signal name.
    /// </summary>
    public const string SignalNameProperty = "SignalName";
    /// <summary>
    /// Also the source name that IsSignalGroupSource matches, so editing this header text changes
    /// which sources count as signal-group sources.
    /// </summary>
    public const string SignalNameHeader = "Signal";
    public const string SignalNameDescription = "Transition / signal name (Mass1→Mass2)";
    public const string CalBracketSource = "CalBracket";
    public const string QuantSource = "Quant";
    /// <summary>
    /// The point label, sample title and compound tables spell their sources as literals rather
    /// than using these constants, so renaming a constant leaves those tables unchanged.
    /// </summary>
    public const string ResponseSource = "Response";
    public const string SampleSource = "Sample";
    public const string CompoundSource = "Compound";

    // Calibration line field catalogue (source / property / default header / description).
    public static readonly (string Source, string Property, string Header, string Description)[] CurveFields = new[]
    {
        (CalBracketSource, "Formula", "Formula", "Calibration curve formula"),
        (CalBracketSource, "R2", "R²", "Coefficient of determination (R²)"),
        (CalBracketSource, "R", "R", "Correlation coefficient (R)"),
        (CalBracketSource, "Coeff0", "a0", "Curve coefficient a0"),
        (CalBracketSource, "Coeff1", "a1", "Curve coefficient a1"),
        (CalBracketSource, "Coeff2", "a2", "Curve coefficient a2"),
        (CalBracketSource, "CurveYMaximum", "YMax", "Maximum Y of the fitted curve"),
        (CalBracketSource, "MaxRelResidual", "Max %res", "Maximum relative residual"),
        (CalBracketSource, "MaxRelResidualDose", "Max %res dose", "Dose at maximum relative residual"),
        (QuantSource, "CurveFit", "Fit", "Curve fit type"),
        (QuantSource, "CurveWeight", "Weight", "Curve weighting"),
    };

    // Calibration point label fields.
    public static readonly (string Source, string Property, string Header, string Description)[] PointLabelFields = new[]
    {
        ("Response", "DoseName", "Dose", "Calibration / QC dose name"),
        ("Response", "Concentration", "Conc.", "Nominal concentration"),
        ("Response", "Resp", "Response", "Response (Y)"),
        ("Response", "ResidualPercent", "Residual %", "Relative residual percent"),
        ("Response", "AccuracyPercent", "Accuracy %", "Accuracy percent"),
        ("Response", "ActualConcentration", "Actual", "Back-calculated concentration"),
        ("Response", "Use", "Use", "Included in curve fit"),
        ("Response", "CalType", "Type", "Calibration type"),
        ("Response", "File", "File", "Source file name"),
        ("Response", "Acquired", "Acquired", "Acquisition date/time"),
        ("Response", "Instrument", "Instrument", "Instrument name"),
    };

    // Sample title fields.
    public static readonly (string Source, string Property, string Header, string Description)[] SampleTitleFields = new[]
    {
        ("Sample", "Name",         "Name",     "Sample name"),
        ("Sample", "SampleType",   "Type",     "Sample type"),
        ("Sample", "DoseName",     "Dose",     "Dose name"),
        ("Sample", "SamplePosition","Position","Sample position"),
        ("Sample", "Acquired",     "Acquired", "Acquisition date/time"),
        ("Sample", "Comment",      "Comment",  "Sample comment"),
        ("Sample", "AcqKey",       "Acq set",  "Acquisition set"),
    };

    // Compound identity fields.
    public static readonly (string Source, string Property, string Header, string Description)[] CompoundLabelFields = new[]
    {
        ("Compound",     "Name",  "Name",  "Analyte / compound name"),
        ("Compound",     "Type",  "Type",  "Analyte type (Target / ISTD / Surrogate)"),
        ("Compound",     "Time",  "RT",    "Compound retention time"),
        ("Compound",     "AcqKey","Acq set","Acquisition set"),
    };

    public static bool IsSignalName(FastPlotSegment seg) =>
        IsSignalName(seg.SourceObjectName, seg.PropertyName);

    /// <summary>
    /// For example, ("RESULT", "signalName") returns true, while ("Result", null) returns false
    /// because string.Equals with one null side is false.
    /// </summary>
    public static bool IsSignalName(string? sourceObjectName, string? propertyName) =>
        string.Equals(sourceObjectName, SignalSource, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(propertyName, SignalNameProperty, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True for exactly four source names, "Channel", "Signal", "Compound.Peak" and "Peak", in any
    /// letter case.
    /// </summary>
    public static bool IsChartSignalScopedSource(string? sourceObjectName) =>
        IsChannelSource(sourceObjectName) ||
        IsSignalGroupSource(sourceObjectName) ||
        IsPeakSource(sourceObjectName);

    public static bool IsChannelSource(string? sourceObjectName) =>
        string.Equals(sourceObjectName, "Channel", StringComparison.OrdinalIgnoreCase);

    public static bool IsSignalGroupSource(string? sourceObjectName) =>
        string.Equals(sourceObjectName, SignalNameHeader, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Accepts both the qualified and the bare peak name, but a plain "Compound" source is not a
    /// peak source.
    /// </summary>
    public static bool IsPeakSource(string? sourceObjectName) =>
        string.Equals(sourceObjectName, "Compound.Peak", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(sourceObjectName, "Peak", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Source and property must match within one row. Sample/Name passes, but Compound/Name does
    /// not, even though Name appears in this table.
    /// </summary>
    public static bool IsSampleTitleField(string sourceObjectName, string propertyName) =>
        SampleTitleFields.Any(f =>
            string.Equals(f.Source, sourceObjectName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(f.Property, propertyName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Compound/AcqKey passes here, while Sample/AcqKey passes only IsSampleTitleField, so the same
    /// property is classified by its source.
    /// </summary>
    public static bool IsCompoundLabelField(string sourceObjectName, string propertyName) =>
        CompoundLabelFields.Any(f =>
            string.Equals(f.Source, sourceObjectName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(f.Property, propertyName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// CurveFields mixes two sources, so Quant/CurveFit is a curve field but CalBracket/CurveFit is
    /// not.
    /// </summary>
    public static bool IsCurveField(string sourceObjectName, string propertyName) =>
        CurveFields.Any(f =>
            string.Equals(f.Source, sourceObjectName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(f.Property, propertyName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Response/Resp passes. Sample/DoseName fails here even though DoseName is also listed with
    /// the Response source.
    /// </summary>
    public static bool IsPointLabelField(string sourceObjectName, string propertyName) =>
        PointLabelFields.Any(f =>
            string.Equals(f.Source, sourceObjectName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(f.Property, propertyName, StringComparison.OrdinalIgnoreCase));
}
