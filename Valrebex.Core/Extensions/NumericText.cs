namespace Valrebex.Core.Extensions;

public static class NumericText
{
    /// <summary>The text of a value that is not a finite number: "NaN", "∞" or "-∞".</summary>
    public static bool TryFormatNonFinite(this double value, out string text)
    {
        text = double.IsNaN(value) ? "NaN" : double.IsPositiveInfinity(value) ? "∞" : double.IsNegativeInfinity(value) ? "-∞" : string.Empty;
        return text.Length > 0;
    }

    public static bool TryFormatNonFinite(this float value, out string text) => TryFormatNonFinite((double)value, out text);
}
