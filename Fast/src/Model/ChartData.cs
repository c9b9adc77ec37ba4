/*
 * Holds chart values plus a flag that defaults to bars.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fast.Model;

public sealed record ChartData(IReadOnlyList<double> Values, bool Bars = true)
{
    /// <summary>
    /// Values 1.234 and 5 give "1.23;5".
    /// </summary>
    public override string ToString() => string.Join(";", Values.Select(v => v.ToString("0.##")));
}
