/*
 * An internal contract exposing layout, viewport, pixel-to-data conversions, plot left-button
 * handlers, cursor queries and repaint requests for code that drives chart interaction.
 */
using SkiaSharp;

namespace Fast.Chart.Core;

internal interface IInteractiveChart
{
    SKRect PlotRect { get; }

    SKRect XAxisStrip { get; }

    SKRect YAxisStrip { get; }

    ChartViewport Viewport { get; }

    double PxToX(float px);

    double PxToY(float py);

    bool AnchorZoomYAtViewMin { get; }

    void PlotLeftDown(SKPoint p, bool ctrl);

    void PlotLeftMove(SKPoint p);

    void PlotLeftUp(SKPoint p);

    void PlotLeftDoubleClick(SKPoint p);

    ChartCursor PlotCursor(SKPoint p);

    void RequestRepaint();
}
