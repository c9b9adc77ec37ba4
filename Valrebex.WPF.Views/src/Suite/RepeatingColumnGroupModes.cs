using System;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Stable values for the repeating column group mode.
/// </summary>
public static class RepeatingColumnGroupModes
{
    public const string BySource = "BySource";
    public const string ByProperty = "ByProperty";

    /// <summary>Unknown strings ⇒ <see cref="BySource"/>.</summary>
    public static string Normalize(string value) =>
        string.Equals(value, ByProperty, StringComparison.OrdinalIgnoreCase) ? ByProperty : BySource;

    /// <summary>
    /// Compares the normalised value, so any casing of ByProperty counts.
    /// </summary>
    public static bool IsByProperty(string value) =>
        string.Equals(Normalize(value), ByProperty, StringComparison.Ordinal);
}
