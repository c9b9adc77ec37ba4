namespace Spreado.Functions.Visibility;

internal static class HideShowFunctionDescriptions
{
    /// <summary>
    /// Tells users to use double negation so that empty text from comparisons becomes numeric 0
    /// before it is tested.
    /// </summary>
    internal const string EmptyToZeroNote =
        "When the argument is a comparison or may return an empty cell for blank inputs, apply double negation to the cell reference (--cell#) so empty text becomes numeric 0, e.g. =Q.ShowIfTrue(--I5#>10) or =Q.HideIfFalse(--A1#>0).";

    internal static string HideIfError => "Hide rows/columns when values are errors.";

    internal static string HideIfBlank => "Hide rows/columns when values are blank.";

    internal static string HideIfFalse => "Hide rows/columns when values are FALSE (blanks are not FALSE).";

    internal static string ShowIfTrue => "Show rows/columns only when values are TRUE (blanks stay hidden).";

    internal static string ToHtml(string plainDescription) => $"<p>{plainDescription}</p>";
}
