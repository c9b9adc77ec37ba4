/*
 * Maps abbreviated grid header texts to full titles, and keys of the form "Source.Property" to
 * tooltip texts, both ignoring case. TitleFor trims the header before the lookup and falls back to
 * the header itself. GetTooltip builds its key from the source and property names and returns null
 * when there is no entry.
 */
namespace Valrebex.GridViewModels.Metadata;

/// <summary>Titles of short grid headers, and tooltips of the fields.</summary>
public static class GridMetadata
{
    /// <summary>
    /// Keys match ignoring case, so "acc %" also finds "Accuracy %". TitleFor trims only the outer
    /// spaces, so inner spacing must match exactly: "Dil exp" is found, "Dil  exp" is not.
    /// </summary>
    private static readonly Dictionary<string, string> Titles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Acc %"] = "Accuracy %", ["Resid %"] = "Residual %", ["Rsp"] = "Response", ["Resp"] = "Response",
        ["Conc"] = "Concentration", ["Dil"] = "Dilution", ["Dil exp"] = "Dilution exponent", ["Instr"] = "Instrument",
        ["Acq mth"] = "Acquisition method", ["MB"] = "File size (MB)", ["QP"] = "Qualifiers passed", ["QF"] = "Qualifiers failed",
        ["QC"] = "Qualifier count", ["Q"] = "Q value", ["Exp RT"] = "Expected retention time", ["Act RT"] = "Actual retention time",
        ["FW50"] = "Full width at 50 %", ["FW5"] = "Full width at 5 %", ["Sym"] = "Symmetry", ["CE"] = "Collision energy",
        ["Frag"] = "Fragmentor voltage", ["Coe"] = "Co-elution score", ["Prev resp"] = "Previous response"
    };

    /// <summary>
    /// Keys join source and property name with a dot, the form GetTooltip builds:
    /// GetTooltip("Sample", "Dil") looks up "Sample.Dil". A field with no entry gets a null
    /// tooltip.
    /// </summary>
    private static readonly Dictionary<string, string> Tooltips = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Result.Response"] = "Quantitation response: area or height, divided by the internal standard's when the quant has one.",
        ["Result.Concentration"] = "Concentration read from the calibration curve, before dilution.",
        ["Result.FinalConcentration"] = "Reported concentration: concentration × sample dilution.",
        ["Result.Accuracy"] = "Concentration in percent of the dosed concentration.",
        ["Result.QualifierMatch"] = "Q value (0–100) from the qualifier ratios.",
        ["Compound.Peak.Area"] = "Area of the current integration above its baseline.",
        ["Compound.Peak.Height"] = "Height of the apex above the baseline.",
        ["Compound.Peak.ActRt"] = "Retention time of the apex.",
        ["Compound.Peak.Symmetry"] = "Tailing factor at 5 % of the height.",
        ["Sample.Dil"] = "Sample dilution factor. FinalConcentration = Concentration × Dilution.",
        ["CalBracket.R2"] = "Coefficient of determination of the curve.",
        ["Qualified.PercentDeviation"] = "Measured minus expected qualifier percent."
    };

    /// <summary>The title of a short header; the header itself when it has none.</summary>
    public static string TitleFor(string header) => Titles.TryGetValue(header?.Trim() ?? string.Empty, out string? title) ? title : header ?? string.Empty;

    /// <summary>The tooltip of a field; null when it has none.</summary>
    public static string? GetTooltip(string source, string propertyName) =>
        Tooltips.TryGetValue($"{source}.{propertyName}", out string? tooltip) ? tooltip : null;
}
