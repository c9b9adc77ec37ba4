/*
 * Holds the plot segments for a super cell. Clone builds a new list by passing each segment
 * through FastFieldChartOptions.CloneSegment, and Defaults and EnsureSegments supply
 * FastSuperCellSegments.DefaultSegments when no segments exist.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrebex.WPF.Views.Suite;

public sealed class FastFieldSuperCellOptions
{
    public List<FastPlotSegment> Segments { get; set; } = new();

    public FastFieldSuperCellOptions Clone()
    {
        return new FastFieldSuperCellOptions
        {
            Segments = Segments.Select(FastFieldChartOptions.CloneSegment).ToList()
        };
    }

    public void EnsureSegments()
    {
        // A non-empty list is kept as it is.
        if (Segments.Count > 0) return;
        Segments = FastSuperCellSegments.DefaultSegments();
    }

    public static FastFieldSuperCellOptions Defaults()
        => new FastFieldSuperCellOptions { Segments = FastSuperCellSegments.DefaultSegments() };
}
