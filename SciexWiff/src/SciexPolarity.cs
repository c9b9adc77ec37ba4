/*
 * Converts Sciex experiment polarity to the Valrebex IonPolarity and decides whether an experiment
 * satisfies a requested polarity. Method text is parsed with IonPolaritySpec first, then by
 * keyword search. Null results from the mapping flow into MatchesRequest as a matching case.
 */
using Clearcore2.Data.DataAccess.SampleData;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Types;

namespace SciexWiff;

/// <summary>
/// Maps Sciex <see cref="MSExperimentInfo.PolarityEnum"/> to Valrebex polarity and matching rules.
/// </summary>
internal static class SciexPolarity
{
    public static IonPolarity? FromExperiment(MSExperimentInfo details) =>
        FromSciex(details.Polarity);

    /// <summary>
    /// An unrecognized vendor value yields null, which MatchesRequest then treats as matching any
    /// request.
    /// </summary>
    public static IonPolarity? FromSciex(MSExperimentInfo.PolarityEnum polarity) =>
        polarity switch
        {
            MSExperimentInfo.PolarityEnum.Positive => IonPolarity.Positive,
            MSExperimentInfo.PolarityEnum.Negative => IonPolarity.Negative,
            MSExperimentInfo.PolarityEnum.Switch => IonPolarity.Switching,
            _ => null,
        };

    /// <summary>
    /// A null, switching or wildcard experiment polarity (mixed experiment) matches any requested polarity.
    /// Otherwise, polarity must match exactly.
    /// </summary>
    public static bool MatchesRequest(IonPolarity? requested, IonPolarity? experimentPolarity)
    {
        // A wildcard request returns true before the experiment polarity is examined.
        if (IonPolaritySpec.IsWildcard(requested))
            return true;
        if (experimentPolarity is null or IonPolarity.Switching or IonPolarity.Any)
            return true;

        return requested == experimentPolarity;
    }

    /// <summary>
    /// Blank input counts as success with a null polarity. Only unparseable text that contains
    /// neither keyword returns false. Text containing both "positive" and "negative" yields
    /// Positive, because that keyword is checked first.
    /// </summary>
    public static bool TryParseMethodValue(string? value, out IonPolarity? ionPolarity)
    {
        ionPolarity = null;
        if (string.IsNullOrWhiteSpace(value))
            return true;
        if (IonPolaritySpec.TryParse(value, out ionPolarity))
            return true;

        if (value.Contains("positive", StringComparison.OrdinalIgnoreCase))
        {
            ionPolarity = IonPolarity.Positive;
            return true;
        }

        if (value.Contains("negative", StringComparison.OrdinalIgnoreCase))
        {
            ionPolarity = IonPolarity.Negative;
            return true;
        }

        return false;
    }
}
