/*
 * Small enums shared by the chart core: cursor hints, pointer buttons, surface modes, and a flags
 * set of axes in which Both equals X | Y.
 */
namespace Fast.Chart.Core;

public enum ChartCursor
{
    Default = 0,
    Cross = 1,
    SizeWE = 2,
    SizeNS = 3,
    Hand = 4,
    DownArrow = 5,
}

public enum ChartPointerButton
{
    Left = 0,
    Right = 1,
}

public enum ChartSurfaceMode
{
    Full = 0,
    Bare = 1,
    CompactCell = 2,
}

[Flags]
public enum ChartViewAxes
{
    None = 0,
    X = 1,
    Y = 2,
    Both = 3,
}
