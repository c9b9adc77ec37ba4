/*
 * Turns pointer and wheel input on a chart into viewport changes. A press picks a drag mode from
 * the button and from which region was hit (plot, x strip or y strip), and it snapshots the
 * current view. Later moves pan or zoom relative to that snapshot. Pan and zoom drags update the
 * viewport silently, and release raises a single Changed. Rubber-band and wheel zooms go through
 * Set, which notifies at once. Left presses inside the plot are passed to the chart's PlotLeft
 * callbacks. PointerDown has to run first, because it sets the mode and the snapshot that
 * PointerMove and PointerUp read.
 */
using SkiaSharp;
using Fast.Chart.Core;

namespace Fast.Chart.Interaction;

/// <summary>
/// Default mouse interaction: wheel zoom, drag to rubber-band zoom or pan,
/// right double-click resets the view.
/// </summary>
internal sealed class ChartInteraction
{
    /// <summary>
    /// PlotLeft means a left press inside the plot; the chart handles it instead of the viewport.
    /// </summary>
    private enum DragMode { None, RubberBand, PanX, PanY, ZoomX, ZoomY, PlotLeft }

    private readonly IInteractiveChart _chart;
    private DragMode _drag;
    private SKPoint _dragStart, _dragCurrent;
    /// <summary>
    /// View bounds at press time; each move is computed from this snapshot rather than from the
    /// current view, so successive move samples do not compound.
    /// </summary>
    private (double X0, double X1, double Y0, double Y1) _dragView;

    public ChartInteraction(IInteractiveChart chart) => _chart = chart;

    public SKPoint? HoverPoint { get; private set; }
    public bool IsDragging => _drag != DragMode.None;
    public ChartCursor CursorHint { get; private set; }

    /// <summary>
    /// Normalised with Min and Abs so the rectangle has non-negative size whichever way the drag
    /// goes; null in any other mode.
    /// </summary>
    public SKRect? RubberBandRect =>
        _drag == DragMode.RubberBand
            ? SKRect.Create(
                Math.Min(_dragStart.X, _dragCurrent.X), Math.Min(_dragStart.Y, _dragCurrent.Y),
                Math.Abs(_dragCurrent.X - _dragStart.X), Math.Abs(_dragCurrent.Y - _dragStart.Y))
            : null;

    public void PointerDown(SKPoint p, ChartPointerButton button, bool ctrl)
    {
        var vp = _chart.Viewport;
        // EnsureView runs before the snapshot so an unzoomed chart captures its auto-fit range
        // instead of stale bounds.
        vp.EnsureView();
        vp.BeginPointerGesture();
        _dragStart = _dragCurrent = p;
        _dragView = (vp.XMin, vp.XMax, vp.YMin, vp.YMax);

        if (button == ChartPointerButton.Right)
        {
            // With the right button the plot is tested first, but with the left button the strips
            // come first. On the y strip, AnchorZoomYAtViewMin swaps which button pans and which
            // zooms.
            if (_chart.PlotRect.Contains(p))      _drag = DragMode.RubberBand;
            else if (_chart.XAxisStrip.Contains(p)) _drag = DragMode.ZoomX;
            else if (_chart.YAxisStrip.Contains(p)) _drag = _chart.AnchorZoomYAtViewMin ? DragMode.PanY : DragMode.ZoomY;
            else                                    _drag = DragMode.None;
        }
        else
        {
            if (_chart.XAxisStrip.Contains(p))      _drag = DragMode.PanX;
            else if (_chart.YAxisStrip.Contains(p)) _drag = _chart.AnchorZoomYAtViewMin ? DragMode.ZoomY : DragMode.PanY;
            else if (_chart.PlotRect.Contains(p))
            {
                _drag = DragMode.PlotLeft;
                _chart.PlotLeftDown(p, ctrl);
            }
            else _drag = DragMode.None;
        }

        _chart.RequestRepaint();
    }

    public void PointerMove(SKPoint p, bool ctrl = false)
    {
        _dragCurrent = p;
        var plot = _chart.PlotRect;
        HoverPoint = plot.Contains(p) ? p : null;
        CursorHint = _drag switch
        {
            DragMode.RubberBand => ChartCursor.Cross,
            DragMode.PanX or DragMode.ZoomX => ChartCursor.SizeWE,
            DragMode.PanY or DragMode.ZoomY => ChartCursor.SizeNS,
            _ => _chart.XAxisStrip.Contains(p) ? ChartCursor.SizeWE
               : _chart.YAxisStrip.Contains(p) ? ChartCursor.SizeNS
               : plot.Contains(p) ? _chart.PlotCursor(p) : ChartCursor.Default,
        };

        var vp = _chart.Viewport;
        switch (_drag)
        {
            case DragMode.PanX:
            {
                // Pixel offset as a fraction of plot width, times the span. For example, a 400 px
                // plot showing a span of 10, dragged 40 px right, gives dx = 1, so the view shifts
                // down by 1 and the data follows the pointer.
                double dx = (p.X - _dragStart.X) / plot.Width * (_dragView.X1 - _dragView.X0);
                vp.SetXSilent(_dragView.X0 - dx, _dragView.X1 - dx);
                break;
            }
            case DragMode.PanY:
            {
                double dy = (p.Y - _dragStart.Y) / plot.Height * (_dragView.Y1 - _dragView.Y0);
                // Screen y grows downward, so dy is added. Dragging down raises both bounds and
                // the data moves down with the pointer.
                vp.SetYSilent(_dragView.Y0 + dy, _dragView.Y1 + dy);
                break;
            }
            case DragMode.ZoomX:
            {
                // The span halves for every 150 px dragged right and doubles for every 150 px
                // left. c is the data x under the press point, and it stays fixed. For example,
                // with view 0..10, a press a quarter of the way across, and a 150 px drag right: c
                // = 2.5, f = 0.5, and the new view is 1.25..6.25.
                double f = Math.Pow(2, -(p.X - _dragStart.X) / 150.0);
                double c = _dragView.X0 + (_dragStart.X - plot.Left) / plot.Width * (_dragView.X1 - _dragView.X0);
                vp.SetXSilent(c - (c - _dragView.X0) * f, c + (_dragView.X1 - c) * f);
                break;
            }
            case DragMode.ZoomY:
            {
                // When anchored, the view min stays fixed and only the max stretches.
                double f = Math.Pow(2, (p.Y - _dragStart.Y) / 150.0);
                // Dragging down gives f > 1 and widens the span. The centre is measured up from
                // the plot bottom because pixel y is inverted.
                double c = _chart.AnchorZoomYAtViewMin
                    ? _dragView.Y0
                    : _dragView.Y0 + (plot.Bottom - _dragStart.Y) / plot.Height * (_dragView.Y1 - _dragView.Y0);
                vp.SetYSilent(c - (c - _dragView.Y0) * f, c + (_dragView.Y1 - c) * f);
                break;
            }
            case DragMode.PlotLeft:
                // Plot-area drags are left entirely to the chart; the viewport is not touched
                // here.
                _chart.PlotLeftMove(p);
                break;
        }
        _chart.RequestRepaint();
    }

    public void PointerUp(SKPoint p, ChartPointerButton button)
    {
        // The mode is saved because _drag is cleared before the notification check below.
        var mode = _drag;
        if (_drag == DragMode.RubberBand)
        {
            var r = SKRect.Create(
                Math.Min(_dragStart.X, p.X), Math.Min(_dragStart.Y, p.Y),
                Math.Abs(p.X - _dragStart.X), Math.Abs(p.Y - _dragStart.Y));
            // A rectangle 6 px or smaller in either dimension is ignored, so a right click without
            // a real drag does not zoom.
            if (r.Width > 6 && r.Height > 6)
            {
                double x0 = _chart.PxToX(r.Left), x1 = _chart.PxToX(r.Right);
                double yBottom = _chart.PxToY(r.Bottom), yTop = _chart.PxToY(r.Top);
                // If the top edge does not map above the bottom, the y max is forced to bottom +
                // 5% of the press-time span (at least 1e-9). Set would otherwise reject the span.
                if (yTop <= yBottom) yTop = yBottom + Math.Max((_dragView.Y1 - _dragView.Y0) * 0.05, 1e-9);
                _chart.Viewport.Set(x0, x1, yBottom, yTop);
            }
        }
        else if (_drag == DragMode.PlotLeft)
        {
            _chart.PlotLeftUp(p);
        }
        _drag = DragMode.None;
        // All view changes during a pan/zoom drag are applied silently; notify the
        // host once, now, instead of on every pointer-move sample.
        if (mode is DragMode.PanX or DragMode.PanY or DragMode.ZoomX or DragMode.ZoomY
            && _chart.Viewport.HasSilentChanges)
        {
            _chart.Viewport.NotifyChanged();
        }
        _chart.RequestRepaint();
    }

    public void PointerDoubleClick(SKPoint p, ChartPointerButton button)
    {
        // A right double-click drops back to auto-fit; a left double-click is only forwarded when
        // it lands inside the plot.
        if (button == ChartPointerButton.Right) { _chart.Viewport.Reset(); return; }
        if (_chart.PlotRect.Contains(p)) _chart.PlotLeftDoubleClick(p);
    }

    public void PointerLeave()
    {
        HoverPoint = null;
        _chart.RequestRepaint();
    }

    public void MouseWheel(SKPoint p, int delta, bool ctrl, bool shift)
    {
        var vp = _chart.Viewport;
        vp.EnsureView();
        // Only the sign of delta is used. Each notch scales the span by 0.8 (in) or 1.25 (out),
        // and a zero delta counts as out.
        double f = delta > 0 ? 0.8 : 1.25; // zoom in / out
        var plot = _chart.PlotRect;

        // Over the plot, Shift limits zooming to y and Ctrl limits it to x. Over a strip, only
        // that strip's axis zooms.
        bool zoomX = (plot.Contains(p) && !shift) || _chart.XAxisStrip.Contains(p);
        bool zoomY = (plot.Contains(p) && !ctrl) || _chart.YAxisStrip.Contains(p);
        // Ctrl + wheel zooms X even over the plot
        if (ctrl && plot.Contains(p)) zoomX = true;
        if (!zoomX && !zoomY) return;
        double x0 = vp.XMin, x1 = vp.XMax, y0 = vp.YMin, y1 = vp.YMax;
        if (zoomX)
        {
            double cx = plot.Contains(p) || _chart.XAxisStrip.Contains(p)
                ? _chart.PxToX(Math.Clamp(p.X, plot.Left, plot.Right))
                : (vp.XMin + vp.XMax) / 2;
            // The point under the cursor keeps its screen position. For example, view 0..10 with
            // cx = 4 and f = 0.8 becomes 0.8..8.8.
            x0 = cx - (cx - vp.XMin) * f;
            x1 = cx + (vp.XMax - cx) * f;
        }
        if (zoomY)
        {
            // Anchored axis stays fixed (rather than scaling around the centre).
            double cy = _chart.AnchorZoomYAtViewMin
                ? vp.YMin
                : (plot.Contains(p) || _chart.YAxisStrip.Contains(p)
                    ? _chart.PxToY(Math.Clamp(p.Y, plot.Top, plot.Bottom))
                    : (vp.YMin + vp.YMax) / 2);
            y0 = cy - (cy - vp.YMin) * f;
            y1 = cy + (vp.YMax - cy) * f;
        }
        // Each wheel notch calls Set, which raises Changed immediately (unlike drags). Set skips
        // the update if either span falls below 1e-12.
        vp.Set(x0, x1, y0, y1);
    }
}
