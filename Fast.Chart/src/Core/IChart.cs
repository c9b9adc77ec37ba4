/*
 * The public contract a host uses to render a chart and forward input: Draw paints into the given
 * bounds, pointer, wheel and leave calls feed interaction, and NeedsRepaint asks the host to
 * redraw.
 */
using SkiaSharp;

namespace Fast.Chart.Core;

public interface IChart
{
    ChartTheme Theme { get; }

    ChartLocalization Localization { get; }

    ChartCursor CursorHint { get; }

    SKRect? RubberBandOverlay { get; }

    event Action NeedsRepaint;

    void Draw(SKCanvas canvas, SKRect bounds);

    void OnPointerDown(SKPoint p, ChartPointerButton button, bool ctrl);

    void OnPointerMove(SKPoint p, bool ctrl = false);

    void OnPointerUp(SKPoint p, ChartPointerButton button);

    void OnPointerDoubleClick(SKPoint p, ChartPointerButton button);

    void OnMouseWheel(SKPoint p, int delta, bool ctrl = false, bool shift = false);

    void OnMouseLeave();
}
