/*
 * Abstract base for a SkiaSharp chart that keeps the series, quality indicators, theme,
 * localization and axis options, and paints them in one pass. Each Draw call lays out the title,
 * axis strips and plot rectangle, draws the axes, then the subclass content clipped to the plot,
 * then frames, overlays, indicators, a cursor readout and a tooltip. Data-to-pixel conversion uses
 * the Viewport's current range, and the Viewport asks ComputeFullRange for the range to reset to.
 * Pointer and wheel input goes to a ChartInteraction, which calls back through the explicit
 * IInteractiveChart members. Theme, localization and viewport changes all raise NeedsRepaint.
 * PlotRect is empty until the first Draw, so the pixel conversions only make sense after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fast.Chart.Axes;
using Fast.Chart.Core;
using Fast.Chart.Interaction;
using Fast.Chart.Rendering;
using SkiaSharp;

namespace Fast.Chart;

public abstract class ChartBase : IChart, IChartRenderContext, IInteractiveChart
{
    /// <summary>
    /// Holds the hover point, drag state and rubber-band rectangle that Draw and the pointer
    /// methods read; it is given this chart so it can call back through IInteractiveChart.
    /// </summary>
    private readonly ChartInteraction _interaction;

    /// <summary>
    /// Called by Draw after the axes, with the canvas clipped to PlotRect, so subclasses can paint
    /// freely without spilling into the margins.
    /// </summary>
    protected abstract void DrawContent(SKCanvas canvas);

    public ChartTheme Theme { get; }
    public ChartLocalization Localization { get; }

    public string? Title { get; set; }
    public string? CornerLabel { get; set; }
    public bool ShowTitle { get; set; } = true;
    public bool ShowLegend { get; set; }
    public CursorReadoutCorner CursorReadoutCorner { get; set; } = CursorReadoutCorner.TopLeft;
    public ChartSurfaceMode Surface { get; set; }
    public CompactCellOptions Compact { get; } = new();
    public bool DrawChartBackground { get; set; } = true;
    public AxisOptions XAxis { get; } = new();
    public AxisOptions YAxis { get; } = new();

    public List<ChartSeries> Series { get; } = [];
    public List<QualityIndicator> Indicators { get; } = [];
    public bool ShowIndicators { get; set; } = true;
    public IndicatorEdge IndicatorEdge { get; set; }

    public float FontSize { get; set; } = 10f;
    public float TitleFontSize { get; set; } = 10f;
    public float PeakLabelFontSize { get; set; } = 0f;

    /// <summary>
    /// Raised by Invalidate; the host is expected to call Draw again when it fires.
    /// </summary>
    public event Action? NeedsRepaint;

    protected ChartBase()
    {
        Theme = new ChartTheme();
        Localization = new ChartLocalization();
        Theme.Changed += Invalidate;
        Localization.Changed += Invalidate;
        // The provider runs ComputeFullRange each time the viewport asks, so it always reflects
        // the current Series and the fixed ranges at that moment.
        Viewport = new ChartViewport
        {
            FullRangeProvider = () =>
            {
                var (xMin, xMax, yMin, yMax) = ComputeFullRange();
                return new ChartRange(xMin, xMax, yMin, yMax);
            },
        };
        Viewport.Changed += Invalidate;
        _interaction = new ChartInteraction(this);
    }

    protected void Invalidate() => NeedsRepaint?.Invoke();

    public ChartViewport Viewport { get; }

    public double ViewXMin => Viewport.XMin;
    public double ViewXMax => Viewport.XMax;
    public double ViewYMin => Viewport.YMin;
    public double ViewYMax => Viewport.YMax;
    public bool IsZoomed => Viewport.IsZoomed;

    /// <summary>
    /// When set, it replaces the data-derived range in ComputeFullRange; a fixed Y range also turns
    /// off the 5% padding.
    /// </summary>
    public (double xMin, double xMax)? FixedXRange { get; set; }
    public (double yMin, double yMax)? FixedYRange { get; set; }

    public void SetView(double xMin, double xMax, double yMin, double yMax) => Viewport.Set(xMin, xMax, yMin, yMax);
    public void ResetZoom() => Viewport.Reset();

    /// <summary>
    /// Takes x from the first and last X of each series, so X is expected in ascending order, and
    /// scans every Y. Example: y spanning 2..12 gets a pad of 0.5, giving 1.5..12.5.
    /// </summary>
    protected virtual (double xMin, double xMax, double yMin, double yMax) ComputeFullRange()
    {
        double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
        foreach (var s in Series)
        {
            int n = s.Count;
            if (n == 0) continue;
            xMin = Math.Min(xMin, s.X[0]);
            xMax = Math.Max(xMax, s.X[n - 1]);
            for (int i = 0; i < n; i++)
            {
                double v = s.Y[i];
                if (v < yMin) yMin = v;
                if (v > yMax) yMax = v;
            }
        }
        // MaxValue/MinValue start values stay crossed when no series has points, so 0..1 is used
        // instead.
        if (xMin > xMax) { xMin = 0; xMax = 1; }
        if (yMin > yMax) { yMin = 0; yMax = 1; }

        if (FixedXRange is var (fx0, fx1)) { xMin = fx0; xMax = fx1; }

        if (FixedYRange is var (fy0, fy1)) { yMin = fy0; yMax = fy1; }
        else
        {
    	    double pad = (yMax - yMin) * 0.05;
	    // Flat data gives zero padding. For y constant at 4 the pad becomes max(0.2, 0.5) = 0.5,
	    // giving 3.5..4.5.
	    if (pad <= 0) pad = Math.Max(Math.Abs(yMax) * 0.05, 0.5);
	    yMin -= pad; yMax += pad;
        }

        // A single x value, or a degenerate fixed range, is widened by one unit. For example x = 3
        // becomes 2.5..3.5.
        if (xMax - xMin < 1e-12) { xMin -= 0.5; xMax += 0.5; }
        return (xMin, xMax, yMin, yMax);
    }

    protected SKRect Bounds { get; private set; }
    protected SKRect PlotRect { get; private set; }
    private SKRect _xAxisStrip;
    private SKRect _yAxisStrip;
    SKRect IChartRenderContext.PlotRect => PlotRect;
    SKRect IChartRenderContext.XAxisStrip => _xAxisStrip;
    SKRect IChartRenderContext.YAxisStrip => _yAxisStrip;

    /// <summary>
    /// These are linear maps between the view range and PlotRect. Y is flipped because pixel y
    /// grows downward. Example: view x 0..10 with the plot at left 50, width 200, gives x = 5 → 150
    /// px; PxToX inverts it.
    /// </summary>
    public float XToPx(double x) => (float)(PlotRect.Left + (x - ViewXMin) / (ViewXMax - ViewXMin) * PlotRect.Width);
    public float YToPx(double y) => (float)(PlotRect.Bottom - (y - ViewYMin) / (ViewYMax - ViewYMin) * PlotRect.Height);
    public double PxToX(float px) => ViewXMin + (px - PlotRect.Left) / PlotRect.Width * (ViewXMax - ViewXMin);
    public double PxToY(float py) => ViewYMin + (PlotRect.Bottom - py) / PlotRect.Height * (ViewYMax - ViewYMin);

    /// <summary>
    /// Before the first Draw, PlotRect is empty, so the height is estimated from Bounds through the
    /// layout engine. Compact cells with axes first measure the x-axis strip so that it is
    /// subtracted.
    /// </summary>
    protected float EstimatePlotHeight()
    {
        if (PlotRect.Height > 0) return PlotRect.Height;
        float estXStrip = 0f;
        if (IsCompactCell && Compact.ShowAxes)
        {
            float fontSize = Compact.ResolveFontSize(Bounds.Height);
            using var f = new SKFont(SKTypeface.Default, fontSize) { Embolden = false };
            estXStrip = Compact.MeasureXAxisHeight(f, XAxis);
        }
        return ChartLayoutEngine.EstimatePlotHeight(Bounds, Surface, Compact, estXStrip);
    }

    protected float CompactPeakLabelFontSize() => Compact.ResolveFontSize(Bounds.Height);

    /// <summary>
    /// Compact cells scale with the cell height. Otherwise an explicit positive size wins, else
    /// FontSize − 1 with a floor of 8. FontSize 10 gives 9, and FontSize 8 gives 8.
    /// </summary>
    protected float ResolvePeakLabelFontSize()
    {
	if (IsCompactCell)
	{
	    return CompactPeakLabelFontSize();
	}
	return PeakLabelFontSize > 0 ? PeakLabelFontSize : Math.Max(8f, FontSize - 1f);
    }

    protected bool IsCompactCell => Surface == ChartSurfaceMode.CompactCell;
    protected bool IsFullSurface => Surface == ChartSurfaceMode.Full;

    /// <summary>
    /// Bounds must be stored and the view ensured before anything is measured, because font size,
    /// axis label widths and layout all depend on them.
    /// </summary>
    public void Draw(SKCanvas canvas, SKRect bounds)
    {
	Bounds = bounds;
	Viewport.EnsureView();

	float fontSize = IsCompactCell ? Compact.ResolveFontSize(bounds.Height) : FontSize;
	using var font = new SKFont(SKTypeface.Default, fontSize) { Embolden = false };
	using var paint = new SKPaint { IsAntialias = true };

	// Fills the whole cell; the plot rectangle is filled again later, after the title, in the same
	// colour.
	if (DrawChartBackground)
	{
	    paint.Style = SKPaintStyle.Fill;
	    paint.Color = Theme.PlotBackground;
	    canvas.DrawRect(bounds, paint);
	}

	bool haveTitle = ShowTitle && !string.IsNullOrWhiteSpace(Title);
	// Each newline-separated part becomes its own centred title line; the line count feeds the
	// layout.
	string[] titleLines = haveTitle ? Title!.Split('\n') : [];
	using var titleFont = new SKFont(SKTypeface.Default, IsCompactCell ? Math.Max(8f, Compact.ResolveFontSize(bounds.Height)) : TitleFontSize) { Embolden = true };

	// Compact axis labels are measured against the current view range, which is why the view is
	// ensured again right before.
	float yExpectedWidth = 0f;
	float xLabelMaxHeight = 0f;
	if (IsCompactCell && Compact.ShowAxes)
	{
	    Viewport.EnsureView();
	    yExpectedWidth = Compact.MeasureYAxisWidth(font, YAxis, ViewYMin, ViewYMax, Localization);
	    xLabelMaxHeight = Compact.MeasureXAxisHeight(font, XAxis);
	}

	bool compactXAxisVisible = IsCompactCell && Compact.ShowAxisTitles && XAxis.TitleWithUnit != null;
	bool compactYAxisVisible = IsCompactCell && Compact.ShowAxisTitles && YAxis.TitleWithUnit != null;

	var titleMetrics = titleFont.Metrics;
	float titleAscentH = Math.Abs(titleMetrics.Ascent);
	float titleDescentH = Math.Abs(titleMetrics.Descent);
	// The line height is the larger of the font spacing and ascent+descent, plus 1 px, so stacked
	// title lines do not touch.
	float titleLineHeight = Math.Max(titleFont.Spacing, titleAscentH + titleDescentH) + 1f;

	var layout = ChartLayoutEngine.Arrange(new ChartLayoutRequest
	{
	    Bounds = bounds,
	    Surface = Surface,
	    Compact = Compact,
	    TitleLines = titleLines.Length,
	    TitleLineHeight = titleLineHeight,
	    TickLabelHeight = font.Spacing,
	    XAxisVisible = XAxis.Visible,
	    XAxisTitled = IsFullSurface ? XAxis.TitleWithUnit != null : compactXAxisVisible,
	    YAxisVisible = YAxis.Visible,
	    YAxisTitled = IsFullSurface ? YAxis.TitleWithUnit != null : compactYAxisVisible,
	    YLabelsWidth = IsFullSurface && YAxis.Visible ? AxisRenderer.MeasureYLabelWidth(this, font, YAxis) : 0f,
	    CompactYAxisWidth = yExpectedWidth,
	    CompactXAxisHeight = xLabelMaxHeight
        });

	PlotRect = layout.PlotRect;
	_xAxisStrip = layout.XAxisStrip;
	_yAxisStrip = layout.YAxisStrip;

	if (haveTitle && !layout.TitleRect.IsEmpty)
	{
	    paint.Style = SKPaintStyle.Fill;
	    paint.Color = Theme.Foreground;
	    float ty = layout.TitleRect.Top;
	    foreach (var line in titleLines)
	    {
		// The baseline sits one ascent below each line's top so the glyphs start inside TitleRect.
		canvas.DrawText(line, layout.TitleRect.MidX, ty + titleAscentH, SKTextAlign.Center, titleFont, paint);
		ty += titleLineHeight;
	    }
	}

	// A plot area under one pixel ends drawing after the background and title; no axes, content,
	// indicators or hover output appear.
	if (PlotRect.Width < 1f || PlotRect.Height < 1f) return;

	if (DrawChartBackground)
	{
	    paint.Style = SKPaintStyle.Fill;
	    paint.Color = Theme.PlotBackground;
	    canvas.DrawRect(PlotRect, paint);
	}

	bool showCompactAxes = IsCompactCell && Compact.ShowAxes;
	int? xExp = null, yExp = null;
	// In compact mode DrawCompact can move the x-axis line off PlotRect.Bottom; the returned value
	// is reused for the frame, exponent markers and indicator obstacles.
	float lineY = PlotRect.Bottom;

	// The axes are drawn before the content. The returned exponents record whether ×10ⁿ markers
	// are needed, and they are drawn later on top.
	if (showCompactAxes)
	{
	    (xExp, yExp, lineY) = AxisRenderer.DrawCompact(this, canvas, font, paint, XAxis, YAxis, Compact);
	}
	else if (IsFullSurface)
	{
	    (xExp, yExp) = AxisRenderer.DrawFull(this, canvas, font, paint, XAxis, YAxis);
	}

	// Save/Restore scopes the clip, so later overlays can draw outside the plot again.
	canvas.Save();
	canvas.ClipRect(PlotRect);
	DrawContent(canvas);
	canvas.Restore();

	DrawForegroundOverlay(canvas);

	// The drag selection rectangle is drawn above the content but below the frame and the
	// indicators.
	if (_interaction.RubberBandRect is { } rubberBand)
	    SelectionRectRenderer.Draw(Theme, canvas, rubberBand);

	// The frame and exponent markers come after the content so that series lines cannot cover
	// them.
	if (showCompactAxes)
	{
	    paint.Color = Theme.MutedForeground;
	    AxisRenderer.DrawCompactPlotFrame(canvas, paint, PlotRect, lineY);
	    paint.Style = SKPaintStyle.Fill;
	    AxisRenderer.DrawExponentMarkers(this, canvas, font, paint, XAxis, YAxis, xExp, yExp, lineY);
	}
	else if (IsFullSurface)
	{
	    paint.Style = SKPaintStyle.Stroke;
	    paint.StrokeWidth = 1f;
	    paint.Color = Theme.AxisLine;
	    canvas.DrawRect(PlotRect, paint);
	    paint.Style = SKPaintStyle.Fill;

	    AxisRenderer.DrawExponentMarkers(this, canvas, font, paint, XAxis, YAxis, xExp, yExp);

	    // An exponent counts as shown only when the axis is visible and it is non-null and
	    // non-zero; the corner label uses this to avoid the marker.
	    bool yExpShown = YAxis.Visible && yExp is not (null or 0);

	    if (!string.IsNullOrWhiteSpace(CornerLabel))
		CornerLabelRenderer.Draw(this, canvas, font, paint, CornerLabel!, yExpShown);

	    if (ShowLegend)
		LegendRenderer.Draw(this, canvas, font, paint, LegendEntries().ToList());
	}

	// Indicators are laid out around the rectangles already occupied by markers, title, label,
	// legend and subclass content.
	if (ShowIndicators && Indicators.Count > 0)
	{
	    bool yExpShown = YAxis.Visible && yExp is not (null or 0);
	    bool xExpShown = XAxis.Visible && xExp is not (null or 0);
	    var indicatorObstacles = CollectIndicatorObstacles(font, yExpShown, xExpShown, lineY);
	    IndicatorRenderer.Draw(this, canvas, font, paint, Indicators, indicatorObstacles, IndicatorEdge);
	}

	// The readout is hidden while dragging. The cursor pixel is mapped back to data coordinates,
	// with X formatted to 3 and Y to 1 (the second argument).
	if (HoverPoint is { } hp)
	{
	    if (!_interaction.IsDragging)
	    {
		double vx = PxToX(hp.X);
		double vy = PxToY(hp.Y);
		string readout = "X: " + Localization.Number(vx, 3) + "   Y: " + Localization.AxisNumber(vy, 1);
		CursorReadoutRenderer.Draw(this, canvas, font, paint, readout, CursorReadoutCorner);
	    }
	}

	if (HoverPoint is { } hp2 && !_interaction.IsDragging)
	{
	    if (TryGetHoverTooltip(hp2, out var tooltipText, out var tooltipAnchor, out var tooltipPlacement))
		TooltipRenderer.Draw(this, canvas, font, paint, bounds, tooltipAnchor, tooltipText, tooltipPlacement);
	}
    }

    /// <summary>
    /// Hook for subclasses, run after the clipped content and outside the clip, before the rubber
    /// band and frame.
    /// </summary>
    protected virtual void DrawForegroundOverlay(SKCanvas canvas) { }

    /// <summary>
    /// Builds the rectangles inside the plot that indicator placement should avoid. The list has an
    /// initial capacity of 16 and subclasses may append more.
    /// </summary>
    private List<SKRect> CollectIndicatorObstacles(SKFont font, bool yExpShown, bool xExpShown, float compactXAxisLineY)
    {
        var o = new List<SKRect>(16);
        var p = PlotRect;

        if (yExpShown)
        {
            float gap = font.Spacing * 1.2f;
            float exw = font.MeasureText("×10") + font.Size * 1.2f;
            var yExpRect = new SKRect(p.Left, p.Top, p.Left + exw + 10f, p.Top + gap + 4);
            o.Add(yExpRect);
        }
        if (xExpShown)
        {
	    // In compact mode the x exponent marker sits above the compact axis line, not the plot
	    // bottom.
	    float axisLineY = IsCompactCell ? compactXAxisLineY : p.Bottom;

	    float gap = font.Spacing + 2;
            float exw = font.MeasureText("×10") + font.Size * 1.2f;
            var xExpRect = new SKRect(p.Left, axisLineY - gap, p.Left + exw + 10f, p.Bottom);
            o.Add(xExpRect);
        }
        if (ShowTitle && !string.IsNullOrWhiteSpace(Title))
        {
            // Only a thin band is reserved: 2 title lines at spacing 12 give h = 32, so the band
            // is min(11.2, 12) = 11.2 px tall.
            float h = Title!.Split('\n').Length * (font.Spacing + 2) + 4;
            var titleRect = new SKRect(p.Left, p.Top, p.Right, p.Top + Math.Min(h * 0.35f, font.Spacing));
            o.Add(titleRect);
        }

        if (!string.IsNullOrWhiteSpace(CornerLabel))
            o.Add(CornerLabelRenderer.Measure(this, font, CornerLabel!, yExpShown));

        if (ShowLegend)
        {
            var entries = LegendEntries().ToList();
            if (LegendRenderer.MeasureBox(this, font, entries) is { } legendBox)
                o.Add(legendBox);
        }

        // Thin strips along the bottom (0.4 line spacing) and left edge (2 px) keep indicators off
        // the axis lines.
        var xAxisRect = new SKRect(p.Left, p.Bottom - font.Spacing * 0.4f, p.Right, p.Bottom);
        o.Add(xAxisRect);

        var yAxisRect = new SKRect(p.Left, p.Top, p.Left + 2f, p.Bottom);
        o.Add(yAxisRect);

        CollectContentIndicatorObstacles(o);
        return o;
    }

    protected virtual void CollectContentIndicatorObstacles(List<SKRect> obstacles) { }

    /// <summary>
    /// Series hidden from the legend, or with no name, are skipped; the colour uses the same rule
    /// as the series drawing.
    /// </summary>
    protected virtual IEnumerable<(string text, SKColor color, bool dashed)> LegendEntries()
    {
        foreach (var s in Series)
        {
            if (!s.VisibleInLegend || string.IsNullOrEmpty(s.Name)) continue;
            yield return (s.Name!, ResolveSeriesColor(s), s.Dashed);
        }
    }

    /// <summary>
    /// Quant uses the theme trace. Overlay uses the same hue with the series' own alpha, or 110.
    /// Total contrasts with the plot background. Other roles use an explicit colour or the theme
    /// palette by cycle index.
    /// </summary>
    protected SKColor ResolveSeriesColor(ChartSeries s) => s.Role switch
    {
        SignalRole.Quant => Theme.QuantTrace,
        SignalRole.Overlay => Theme.QuantTrace.WithAlpha(s.Color?.Alpha ?? 110),
        SignalRole.Total => Theme.IsDarkPlot ? SKColors.White : SKColors.Black,
        _ => s.Color ?? Theme.Series(s.CycleIndex),
    };

    protected void DrawSeriesLine(SKCanvas canvas, ChartSeries s, SKColor color, float strokeWidth, bool dashed)
        => SeriesRenderer.DrawLine(this, canvas, s, color, strokeWidth, dashed);

    protected void DrawMarkers(SKCanvas canvas, ChartSeries s, SKColor color, float radius = 3.5f)
        => SeriesRenderer.DrawMarkers(this, canvas, s, color, radius);

    /// <summary>
    /// Passes SortedSearch through to subclasses; only the first n entries of a are searched.
    /// </summary>
    protected static int LowerBound(double[] a, int n, double v)
        => SortedSearch.LowerBound(a, n, v);

    protected static int UpperBound(double[] a, int n, double v)
        => SortedSearch.UpperBound(a, n, v);
    protected SKPoint? HoverPoint => _interaction.HoverPoint;

    public ChartCursor CursorHint => _interaction.CursorHint;
    public bool IsPointerDragging => _interaction.IsDragging;
    public SKRect? RubberBandOverlay => _interaction.RubberBandRect;

    /// <summary>
    /// Read by the interaction through IInteractiveChart when zooming; false by default.
    /// </summary>
    protected virtual bool AnchorZoomYAtViewMin => false;

    /// <summary>
    /// Left-button hooks that ChartInteraction reaches through the explicit IInteractiveChart
    /// members below.
    /// </summary>
    protected virtual void OnPlotLeftDown(SKPoint p, bool ctrl) { }
    protected virtual void OnPlotLeftMove(SKPoint p) { }
    protected virtual void OnPlotLeftUp(SKPoint p) { }
    protected virtual void OnPlotLeftDoubleClick(SKPoint p) { }
    protected virtual ChartCursor PlotCursorHint(SKPoint p) => ChartCursor.Default;

    public void OnPointerDown(SKPoint p, ChartPointerButton button, bool ctrl)
        => _interaction.PointerDown(p, button, ctrl);

    /// <summary>
    /// The interaction is updated first, then exactly one subclass hook runs, chosen by whether the
    /// point lies inside PlotRect.
    /// </summary>
    public void OnPointerMove(SKPoint p, bool ctrl = false)
    {
        _interaction.PointerMove(p, ctrl);
        if (PlotRect.Contains(p))
            OnPlotPointerMove(p, ctrl);
        else
            OnPlotPointerMoveOutside();
    }
    protected virtual void OnPlotPointerMove(SKPoint p, bool ctrl) { }
    protected virtual void OnPlotPointerMoveOutside() { }

    public void OnPointerUp(SKPoint p, ChartPointerButton button) => _interaction.PointerUp(p, button);

    public void OnPointerDoubleClick(SKPoint p, ChartPointerButton button)
        => _interaction.PointerDoubleClick(p, button);

    public void OnMouseWheel(SKPoint p, int delta, bool ctrl = false, bool shift = false)
        => _interaction.MouseWheel(p, delta, ctrl, shift);

    public void OnMouseLeave() => _interaction.PointerLeave();

    protected virtual string? HitTest(SKPoint p) => null;

    /// <summary>
    /// By default the tooltip is whatever HitTest returns, anchored at the pointer; a null text
    /// means no tooltip is drawn.
    /// </summary>
    protected virtual bool TryGetHoverTooltip(SKPoint p, out string? text, out SKPoint anchor, out TooltipPlacement placement)
    {
        text = HitTest(p);
        anchor = p;
        placement = TooltipPlacement.NearPointer;
        return text != null;
    }

    /// <summary>
    /// Explicit members expose layout and hooks to ChartInteraction without making them public on
    /// the chart.
    /// </summary>
    SKRect IInteractiveChart.PlotRect => PlotRect;
    SKRect IInteractiveChart.XAxisStrip => _xAxisStrip;
    SKRect IInteractiveChart.YAxisStrip => _yAxisStrip;
    bool IInteractiveChart.AnchorZoomYAtViewMin => AnchorZoomYAtViewMin;
    void IInteractiveChart.PlotLeftDown(SKPoint p, bool ctrl) => OnPlotLeftDown(p, ctrl);
    void IInteractiveChart.PlotLeftMove(SKPoint p) => OnPlotLeftMove(p);
    void IInteractiveChart.PlotLeftUp(SKPoint p) => OnPlotLeftUp(p);
    void IInteractiveChart.PlotLeftDoubleClick(SKPoint p) => OnPlotLeftDoubleClick(p);
    ChartCursor IInteractiveChart.PlotCursor(SKPoint p) => PlotCursorHint(p);
    void IInteractiveChart.RequestRepaint() => Invalidate();
}
