/*
 * A read-only view of theme, localization, layout rectangles, visible data ranges and
 * data-to-pixel mappings, which AxisRenderer draws from.
 */
using SkiaSharp;

namespace Fast.Chart.Core;

internal interface IChartRenderContext
{
    ChartTheme Theme { get; }

    ChartLocalization Localization { get; }

    SKRect PlotRect { get; }

    SKRect XAxisStrip { get; }

    SKRect YAxisStrip { get; }

    double ViewXMin { get; }

    double ViewXMax { get; }

    double ViewYMin { get; }

    double ViewYMax { get; }

    float XToPx(double x);

    float YToPx(double y);
}
