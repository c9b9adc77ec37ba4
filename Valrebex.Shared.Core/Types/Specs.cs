using Valrebex.Shared.Core.Enums;

namespace Valrebex.Shared.Core.Types;

/// <summary>Collision energy of a request: a missing or NaN value matches any.</summary>
public static class CollisionEnergySpec
{
    /// <summary>Requested and acquired values match within this many volts.</summary>
    public const double Tolerance = 0.5;

    public static bool IsWildcard(double? collisionEnergy) =>
        collisionEnergy is not { } value || double.IsNaN(value);

    public static bool Matches(double? requested, double actual) =>
        IsWildcard(requested) || Math.Abs(requested!.Value - actual) <= Tolerance;
}

/// <summary>Fragmentor voltage of a request: a missing or NaN value matches any.</summary>
public static class FragmentorVoltageSpec
{
    public const double Tolerance = 0.5;

    public static bool IsWildcard(double? fragmentorVoltage) =>
        fragmentorVoltage is not { } value || double.IsNaN(value);

    public static bool Matches(double? requested, double actual) =>
        IsWildcard(requested) || Math.Abs(requested!.Value - actual) <= Tolerance;
}

/// <summary>Polarity of a request: missing, Unassigned or Mixed matches any.</summary>
public static class IonPolaritySpec
{
    public static bool IsWildcard(IonPolarity? ionPolarity) =>
        ionPolarity is null or IonPolarity.Unassigned or IonPolarity.Mixed;

    /// <summary>An acquired Unassigned or Mixed polarity matches every request.</summary>
    public static bool Matches(IonPolarity? requested, IonPolarity actual) =>
        IsWildcard(requested) || actual is IonPolarity.Unassigned or IonPolarity.Mixed || requested == actual;

    /// <summary>
    /// Reads a polarity name ("Positive", "negative", ...) or sign ("+", "-", "pos", "neg"); blank
    /// or unknown text gives false and null.
    /// </summary>
    public static bool TryParse(string? value, out IonPolarity? ionPolarity)
    {
        ionPolarity = null;
        string text = value?.Trim() ?? string.Empty;
        if (text.Length == 0)
            return false;
        if (text is "+" || text.Equals("pos", StringComparison.OrdinalIgnoreCase))
            ionPolarity = IonPolarity.Positive;
        else if (text is "-" || text.Equals("neg", StringComparison.OrdinalIgnoreCase))
            ionPolarity = IonPolarity.Negative;
        else if (!int.TryParse(text, out _) && Enum.TryParse(text, ignoreCase: true, out IonPolarity parsed))
            ionPolarity = parsed;
        return ionPolarity is not null;
    }
}

/// <summary>Rules of the time window around a method's retention time.</summary>
public static class SignalExtractionWindows
{
    /// <summary>A retention time counts as set when it is positive and finite; NaN and 0 mean unset.</summary>
    public static bool HasMethodRetentionTime(double rt) => rt > 0 && double.IsFinite(rt);
}
