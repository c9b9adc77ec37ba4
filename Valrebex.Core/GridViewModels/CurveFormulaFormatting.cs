namespace Valrebex.GridViewModels;

public static class CurveFormulaFormatting
{
    /// <summary>The curve formula as shown: trimmed, with "·" for the products; empty for none.</summary>
    public static string FormatForDisplay(string? formula) =>
        string.IsNullOrWhiteSpace(formula) ? string.Empty : formula.Trim().Replace("*", "·");
}
