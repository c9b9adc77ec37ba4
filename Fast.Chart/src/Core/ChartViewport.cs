namespace Fast.Chart.Core;

/// <summary>Visible data range mapped to the plot rectangle.</summary>
public readonly record struct ChartRange(double XMin, double XMax, double YMin, double YMax);

/// <summary>
/// Visible data window for one chart. Zoom/pan here; wire
/// <see cref="Changed"/> to any host sync (linked multi charts, etc.).
/// </summary>
public sealed class ChartViewport
{
    private double _xMin, _xMax, _yMin, _yMax;
    /// <summary>
    /// False means the view follows FullRangeProvider. The fields keep stale values until
    /// EnsureView reloads them.
    /// </summary>
    private bool _hasView;
    // During a pointer pan/zoom the viewport is updated in place (so the chart
    // repaints smoothly) without raising Changed; the host is notified once on
    // pointer-up. This keeps host view-sync handlers off the per-sample hot path.
    private bool _silentDirty;

    /// <summary>Supplies the full data extent until the user zooms.</summary>
    public Func<ChartRange>? FullRangeProvider { get; set; }

    public double XMin => _xMin;
    public double XMax => _xMax;
    public double YMin => _yMin;
    public double YMax => _yMax;
    public double XSpan => _xMax - _xMin;
    public double YSpan => _yMax - _yMin;

    /// <summary>True after the first explicit <see cref="Set"/> (not auto-fit).</summary>
    public bool IsZoomed => _hasView;

    /// <summary>Which axes changed on the most recent completed <see cref="Set"/> or reset.</summary>
    public ChartViewAxes LastChangedAxes { get; private set; }

    /// <summary>True when silent changes are pending host notification.</summary>
    internal bool HasSilentChanges => _silentDirty;

    /// <summary>Call when a new pointer gesture begins (clears per-gesture axis flags).</summary>
    internal void BeginPointerGesture()
    {
        LastChangedAxes = ChartViewAxes.None;
        _silentDirty = false;
    }

    public void EnsureView()
    {
        // Once a view is set, the provider is not consulted until Reset.
        if (_hasView) return;
        // With no provider, both axes default to 0..1.
        var r = FullRangeProvider?.Invoke() ?? new ChartRange(0, 1, 0, 1);
        _xMin = r.XMin;
        _xMax = r.XMax;
        _yMin = r.YMin;
        _yMax = r.YMax;
    }

    public void Set(double xMin, double xMax, double yMin, double yMax)
    {
        // Inverted spans, or spans under 1e-12, are ignored: nothing changes and no event fires.
        if (xMax - xMin < 1e-12 || yMax - yMin < 1e-12) return;
        bool xChanged = _xMin != xMin || _xMax != xMax;
        bool yChanged = _yMin != yMin || _yMax != yMax;
        LastChangedAxes = (xChanged ? ChartViewAxes.X : ChartViewAxes.None)
                        | (yChanged ? ChartViewAxes.Y : ChartViewAxes.None);
        // Setting identical values still fires Changed and reports both axes.
        if (LastChangedAxes == ChartViewAxes.None)
        {
            LastChangedAxes = ChartViewAxes.Both;
        }
        _xMin = xMin; _xMax = xMax; _yMin = yMin; _yMax = yMax;
        _hasView = true;
        Changed?.Invoke();
    }

    /// <summary>Request auto-fit to full data range.</summary>
    public void Reset()
    {
        LastChangedAxes = ChartViewAxes.Both;
        // The range is not reloaded here; the next EnsureView refits it.
        _hasView = false;
        Changed?.Invoke();
    }

    /// <summary>Update x bounds without firing <see cref="Changed"/> (used while dragging).</summary>
    internal void SetXSilent(double min, double max)
    {
        // The no-op skip applies only when a view is already set, so the first silent call always
        // takes effect.
        if (_xMin == min && _xMax == max && _hasView) return;
        _xMin = min;
        _xMax = max;
        _hasView = true;
        // Each call overwrites LastChangedAxes, so a drag reports only the last axis it touched.
        LastChangedAxes = ChartViewAxes.X;
        _silentDirty = true;
    }

    /// <summary>Update y bounds without firing <see cref="Changed"/> (used while dragging).</summary>
    internal void SetYSilent(double min, double max)
    {
        if (_yMin == min && _yMax == max && _hasView) return;
        _yMin = min;
        _yMax = max;
        _hasView = true;
        LastChangedAxes = ChartViewAxes.Y;
        _silentDirty = true;
    }

    /// <summary>Fires <see cref="Changed"/> for any pending silent updates.</summary>
    internal void NotifyChanged()
    {
        // Cleared before invoking, so handlers see no pending silent changes.
        _silentDirty = false;
        Changed?.Invoke();
    }

    public event Action? Changed;
}
