using System.Collections.Frozen;

namespace Fast;

/// <summary>
/// UI density: scales the theme's font sizes and the rendered metrics together, so a higher
/// zoom shows proportionally more content rather than enlarging type over a fixed layout.
/// Persisted per device; changes notify <see cref="Changed"/>.
/// </summary>
public sealed class UiZoom
{
    /// <summary>The shared zoom instance.</summary>
    public static UiZoom Current { get; set; } = new();

    /// <summary>
    /// Starts on 1.0, which is one of the defined levels.
    /// </summary>
    public double Value { get; private set; } = 1.0;

    /// <summary>True while local overlays should back off.</summary>
    public bool SuppressLocalOverlays { get; set; }

    /// <summary>The lowest level; a stored value below it snaps up.</summary>
    public const double Min = 0.5;
    public const double Max = 2.0;
    public const double StepSize = 0.15;
    public event Action? Changed;

    /// <summary>
    /// Request to open the zoom overlay. Overlay controllers subscribe once the app is built (the
    /// subscriber lives in the shell); the subject stays independent so a view can surface the
    /// control without touching any window's chrome.
    /// </summary>
    public event Action? OverlayRequested;
    /// <summary>
    /// With no subscriber this does nothing.
    /// </summary>
    public void RequestOverlay() => OverlayRequested?.Invoke();

    /// <summary>The stepper levels: 15% steps either side of 100%, bounded by 50% and 200%.</summary>
    static double[] BuildLevels()
    {
        // SortedSet keeps the levels ascending and free of duplicates, which NearestIndex and
        // StepFrom rely on. The result is 50, 55, 70, 85, 100, 115, 130, 145, 160, 175, 190, 200.
        // Only the end gaps differ from 15.
        var ticks = new SortedSet<int> { 100, 50, 200 };
        for (var s = 85; s > 50; s -= 15) ticks.Add(s);  // 55-85 below 100
        for (var s = 115; s < 200; s += 15) ticks.Add(s);  // 115-190 above 100
        // Whole percents are divided once, so each level is exactly s/100 rather than a running
        // sum of 0.15s.
        return ticks.Select(s => s / 100.0).ToArray();
    }

    /// <summary>
    /// Static initializers run in declaration order, so Current is built before Levels is set. The
    /// constructor must not touch Levels.
    /// </summary>
    static readonly double[] Levels = BuildLevels();

    /// <summary>Bind to app settings and apply the last selection.</summary>
    public void AttachSettings(IAppSettings settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        // A stored value is re-snapped and written back. For example, a stored 1.07 snaps to 1.0
        // and is stored as 1.0. When nothing is stored, nothing is written.
        if (settings.GetDouble("Fast.Zoom") is { } z) Set(z, persist: true, notify: true);
    }

    /// <summary>Set and persist.</summary>
    public void Set(double zoom) => Set(zoom, persist: true, notify: true);

    void Set(double zoom, bool persist, bool notify)
    {
        // Snap already returns a level between 0.5 and 2.0. For example, 3.0 becomes 2.0 and 0.1
        // becomes 0.5.
        zoom = Math.Clamp(Snap(zoom), Min, Max);
        // An unchanged level is still persisted, normalizing storage, but raises no Changed.
        if (Math.Abs(zoom - Value) < 1e-9) { if (persist) _settings?.SetDouble("Fast.Zoom", zoom); return; }
        Value = zoom;
        // Before AttachSettings there is nowhere to persist, so only Value changes.
        if (persist) _settings?.SetDouble("Fast.Zoom", zoom);
        if (notify) Changed?.Invoke();
    }

    static int NearestIndex(double zoom)
    {
        var best = 0; var bestDist = double.MaxValue;
        for (var i = 0; i < Levels.Length; i++)
        {
            var d = Math.Abs(Levels[i] - zoom);
            // Strict < means a tie keeps the lower level. NaN never compares less, so it snaps to
            // 0.5.
            if (d < bestDist) { bestDist = d; best = i; }
        }
        return best;
    }

    /// <summary>Snap a free value to the nearest defined level, so the indicator and steps stay legible.</summary>
    public static double Snap(double zoom) => Levels[NearestIndex(zoom)];

    /// <summary>The defined levels for non-linear steppers (eg the zoom overlay's vertical ladder).</summary>
    public static IReadOnlyList<double> DiscreteLevels => Levels;

    /// <summary>The next defined level toward <paramref name="direction"/> (-1 = down, +1 = up).</summary>
    public static double StepFrom(double current, int direction)
    {
        if (direction == 0) return Snap(current);
        if (direction > 0)
        {
            // The current value need not be a level. For example, 1.07 steps up to 1.15 and down
            // to 1.0. At either end the end level is returned.
            for (int i = 0; i < Levels.Length; i++)
                if (Levels[i] > current + 1e-9) return Levels[i];
            return Levels[^1];
        }
        for (int i = Levels.Length - 1; i >= 0; i--)
            if (Levels[i] < current - 1e-9) return Levels[i];
        return Levels[0];
    }

    /// <summary>Step through the discrete levels (<paramref name="direction"/> is -1 or +1).</summary>
    public void Step(int direction)
    {
        if (direction == 0) return;
        var next = StepFrom(Value, direction);
        // At a limit nothing is set, so nothing is persisted or raised.
        if (Math.Abs(next - Value) < 1e-9) return;
        Set(next);
    }

    private IAppSettings? _settings;
}
