// Moved out of src/ChartFluent.cs: ChartControl is a WPF control, so this extension is compiled by
// the WPF project that holds ChartControl (<Compile Include="../Fast.Chart/wpf/*.cs" />), not by Fast.Chart.
using Fast.Chart.Core;

namespace Fast.Chart;

public static class ChartHostFluent
{
    /// <summary>Reusable host: standalone preview, table cell
    /// renderer, and grid embedding all get the same screen. The chart's
    /// <see cref="ChartBase.Preset"/> drives tight/centered margins and the
    /// measured preset height.</summary>
    public static ChartControl CreateHost(this IChart chart) => new() { Chart = chart };
}
