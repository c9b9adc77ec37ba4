/*
 * Supplies a fixed set of buttons, each inserting a dot-path prefix such as Sample. into a
 * property path and carrying a tooltip that describes what the segment leads to. The list is
 * created once by the static property initializer, and every caller shares that same instance.
 */
namespace Spreado.Design;

/// <summary>
/// Dot-path prefix buttons for inserting property path segments.
/// </summary>
public static class PropertyPathPrefixes
{
    /// <summary>
    /// Label and insert text match for every entry except the calibration button, whose label Cal.
    /// inserts the full Calibration. prefix.
    /// </summary>
    public static IReadOnlyList<Button> NavigationButtons { get; } =
    [
        new("Sample.", "Sample.", "Parent sample (Sample.SampleName, Sample.Type, Sample.Acquired)."),
        new("Method.", "Method.", "Analytical method on the sample."),
        new("Analyte.", "Analyte.", "Method analyte (Analyte.Name, Analyte.MthRt)."),
        new("AnalyteName.", "AnalyteName.", "Analyte name master (code, sum group, aliases)."),
        new("Quant.", "Quant.", "Quantifier settings (curve fit, ISTD, concentration limits)."),
        new("Result.", "Result.", "Selected quant result (Result.Concentration, Result.FinalConcentration)."),
        new("Peak.", "Peak.", "Selected peak (Peak.Area, Peak.ActRt, Peak.AutoInt.Area)."),
        new("Signal.", "Signal.", "Result signal (masses, CE, polarity)."),
        new("Channel.", "Channel.", "Acquisition channel on the signal."),
        new("Candidate.", "Candidate.", "Selected peak candidate (Time, DeltaTime)."),
        new("CalBracket.", "CalBracket.", "Calibration bracket (Index, Formula, R, coefficients)."),
        new("Level.", "Level.", "Calibration level response for this sample."),
        new("ISTD.", "ISTD.", "Internal-standard compound for this analyte."),
        new("Q1.", "Q1.", "Qualifier 1. Q1.Percent ≈ Q1.Qualified.Percent; Q1.Qualifier.Percent is expected."),
        new("Q2.", "Q2.", "Qualifier 2."),
        new("Q3.", "Q3.", "Qualifier 3."),
        new("Prev.", "Prev.", "Previous sample in the batch."),
        new("Blank.", "Blank.", "Previous blank sample."),
        new("QC.", "QC.", "Previous QC sample."),
        new("Cal.", "Calibration.", "Previous calibration sample."),
        new("AutoInt.", "AutoInt.", "Original automated integration (Peak.AutoInt.Area)."),
        new("ManInt.", "ManInt.", "Manual integration (Peak.ManInt.Area)."),
    ];

    /// <summary>
    /// ToolTip is optional and defaults to null, although every entry in the list above supplies
    /// one.
    /// </summary>
    public sealed record Button(string Label, string InsertText, string? ToolTip = null);
}
