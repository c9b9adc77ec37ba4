/*
 * Tick positions with parallel labels and an optional shared exponent; Empty holds none.
 */
namespace Fast.Chart.Axes;

public readonly record struct AxisTickSet(double[] Ticks, string[] Labels, int? SharedExponent)
{
    public static readonly AxisTickSet Empty = new([], [], null);
}
