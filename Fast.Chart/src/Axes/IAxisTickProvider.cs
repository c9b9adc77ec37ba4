/*
 * Defines how an axis turns a view range into tick positions and labels, with two providers
 * exposed as shared singletons. HeckbertTickProvider formats each tick through the localization
 * with the decimal count the Heckbert routine reports, and sets no shared exponent.
 * ScientificMantissaTickProvider labels ticks by mantissa and returns the exponent, which
 * AxisRenderer draws separately as a "×10" marker.
 */
using Fast.Chart.Core;

namespace Fast.Chart.Axes;

public interface IAxisTickProvider
{
    AxisTickSet GetTicks(double min, double max, int maxTicks, ChartLocalization localization);
}

public sealed class HeckbertTickProvider : IAxisTickProvider
{
    public static readonly HeckbertTickProvider Instance = new();

    public AxisTickSet GetTicks(double min, double max, int maxTicks, ChartLocalization localization)
    {
        // The third tuple element is not needed for labelling, so it is discarded.
        var (ticks, decimals, _) = HeckbertTicks.Loose(min, max, maxTicks);
        var labels = new string[ticks.Length];
        for (int i = 0; i < ticks.Length; i++)
            labels[i] = localization.AxisNumber(ticks[i], decimals);
        return new AxisTickSet(ticks, labels, null);
    }
}

public sealed class ScientificMantissaTickProvider : IAxisTickProvider
{
    public static readonly ScientificMantissaTickProvider Instance = new();

    public AxisTickSet GetTicks(double min, double max, int maxTicks, ChartLocalization localization)
    {
        var (ticks, exponent) = ScientificMantissaTicks.Loose(min, max, maxTicks);
        var labels = new string[ticks.Length];
        for (int i = 0; i < ticks.Length; i++)
            labels[i] = ScientificMantissaTicks.MantissaLabel(ticks[i], exponent);
        return new AxisTickSet(ticks, labels, exponent);
    }
}
