using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// Concrete chart colors, resolved from an <see cref="IThemeProvider"/>
/// (app hands "another application's colors"): neutral darkness comes from
/// the provider palette ("Background"/"Foreground"/"BorderColor" are
/// SkStudio-native keys), chart-specific extras from the "Chart.*" keyset.
/// </summary>
public sealed class ChartTheme
{
    /// <summary>Peak fill alpha on light plots.</summary>
    private const byte PeakFillAlpha = 90;
    /// <summary>Per-card accepted/alternate peak fill on dark chart plots: brighter translucent (Fast Cell Graph ~0.35).</summary>
    private const byte PeakFillAlphaDark = 140;
    /// <summary>Reset-overlay original fill on dark plots (ResetOverlay ~0.4 + QuantTrace recolor).</summary>
    private const byte PeakFillAlphaDarkOverlay = 100;

    /// <summary>
    /// This shared palette is the fallback for missing host keys and the only source for the
    /// FallbackKey and ChartColor lookups.
    /// </summary>
    private static readonly DefaultThemeProvider Fallback = new();

    private IThemeProvider _provider = Fallback;
    private SKColor[] _seriesColors = [];
    private readonly Action _onThemeChanged;
    private readonly Action _relay;

    public ChartTheme()
    {
        _onThemeChanged = () =>
        {
            Rebuild();
            Changed?.Invoke();
        };
        // A change to the static chrome overrides triggers the same rebuild and Changed
        // notification as a provider palette change.
        _relay = SubscribeChromeOverrides(this);
        // The palette is built once here, so every colour and the series cycle are valid before
        // any provider is assigned.
        Rebuild();
    }

    /// <summary>Fires when the provider's palette changes.</summary>
    public event Action? Changed;

    private static Action SubscribeChromeOverrides(ChartTheme theme)
    {
        var weak = new WeakReference<ChartTheme>(theme);
        Action? relay = null;
        relay = () =>
        {
            if (weak.TryGetTarget(out var target))
                target._onThemeChanged();
            else
                ChartChromeOverrides.Changed -= relay;
        };
        ChartChromeOverrides.Changed += relay;
        return relay;
    }

    public IThemeProvider Provider
    {
        get => _provider;
        set
        {
            if (ReferenceEquals(_provider, value))
                return;
            _provider.ThemeChanged -= _relay;
            // A null value maps to the fallback palette, so Key() always has a provider to query.
            _provider = value ?? Fallback;
            _provider.ThemeChanged += _relay;
            Rebuild();
            Changed?.Invoke();
        }
    }

    public SKColor Background { get; private set; }
    public SKColor PlotBackground { get; private set; }
    public SKColor Foreground { get; private set; }
    public SKColor MutedForeground { get; private set; }
    public SKColor GridLine { get; private set; }
    public SKColor AxisLine { get; private set; }
    public SKColor LegendBackground { get; private set; }
    public SKColor TooltipBackground { get; private set; }
    public SKColor TooltipForeground { get; private set; }

    public SKColor MainSignal { get; private set; }
    /// <summary>The Quant (SIM-quantifier) trace color — plum in the classic
    /// Agilent-like color (Fast Cell Graph LegacyQuantifierChromatogramColor).</summary>
    public SKColor QuantTrace { get; private set; }
    public SKColor AutoIntegration { get; private set; }
    public SKColor ManualIntegration { get; private set; }
    public SKColor SelectedPeakFill { get; private set; }
    public SKColor AcceptedPeakFill { get; private set; }
    public SKColor AlternatePeakFill { get; private set; }
    public SKColor SelectionRectFill { get; private set; }
    public SKColor SelectionRectBorder { get; private set; }
    public SKColor PositiveIndicator { get; private set; }
    public SKColor NegativeIndicator { get; private set; }
    public SKColor LowIndicator { get; private set; }
    public SKColor ExpectedRt { get; private set; }
    public SKColor RtRecognitionWindow { get; private set; }

    public IReadOnlyList<SKColor> SeriesColors => _seriesColors;

    /// <summary>Deep hosting (app brings its own TransferManager): wire the
    /// provider; the palette resolves once up front and on every change.</summary>
    public ChartTheme AttachAndBuild(IThemeProvider provider)
    {
        Provider = provider;
        return this;
    }

    /// <summary>Cycling color for the n-th qualifier.</summary>
    public SKColor Series(int index) => _seriesColors[((index % _seriesColors.Length) + _seriesColors.Length) % _seriesColors.Length];

    private SKColor Key(string key)
    {
        // A key missing from the host provider is looked up in the fallback palette.
        if (_provider.TryGetColor(key, out FastColor c))
            return new SKColor(c.R, c.G, c.B, c.A);
        Fallback.TryGetColor(key, out c);
        return new SKColor(c.R, c.G, c.B, c.A);
    }

    private static SKColor FallbackKey(string key)
    {
        Fallback.TryGetColor(key, out FastColor c);
        return new SKColor(c.R, c.G, c.B, c.A);
    }

    /// <summary>
    /// PlotBackground is only ever pure black or white, so this is true exactly when Rebuild judged
    /// the surface dark.
    /// </summary>
    public bool IsDarkPlot => Luminance(PlotBackground) < 0.5;

    /// <summary>
    /// Peak fill readable on black (MeasureUI ~0.35 translucency). Explicit peak colors are preserved
    /// (hue, sat, val); alpha raised and sat/val floored on dark plots (Fast Cell Graph ColorHSV pipeline).
    /// </summary>
    public SKColor AdaptPeakFill(SKColor color, bool overlay = false)
    {
        if (!IsDarkPlot)
            return color.Alpha == 0 ? color.WithAlpha(PeakFillAlpha) : color;

        // Alpha is dropped before the HSV round trip, so the result's alpha depends only on the
        // overlay flag.
        var opaque = new SKColor(color.Red, color.Green, color.Blue, 255);
        opaque.ToHsv(out float h, out float s, out float v);
        s = Math.Clamp(Math.Max(s, 0.92f), 0f, 1f);
        v = Math.Clamp(Math.Max(v, 1f), 0f, 1f);
        var bright = SKColor.FromHsv(h, s * 100f, v * 100f);
        byte alpha = overlay ? PeakFillAlphaDarkOverlay : PeakFillAlphaDark;
        return bright.WithAlpha(alpha);
    }

    /// <summary>
    /// Geometric peak fill: plain source-over on light plots; Screen + bright colour lifts traces off black.
    /// </summary>
    public SKBlendMode PeakFillBlendMode =>
        IsDarkPlot ? SKBlendMode.Screen : SKBlendMode.SrcOver;

    private void Rebuild()
    {
        // The order matters: host keys come first, then derived colours, then chrome overrides,
        // and the dark-surface floors run last so they also catch override colours.
        Background = Key("Background");
        Foreground = Key("Foreground");
        AxisLine = Key("BorderColor");
        MainSignal = Key("CurrentCellColor");
        // Darkness is judged on the host Background, and the plot is then forced to pure black or
        // white.
        bool darkSurface = Luminance(Background) < 0.5;
        PlotBackground = darkSurface ? SKColors.Black : SKColors.White;
        MutedForeground = ReadableMuted(Foreground, PlotBackground, darkSurface);
        // Grid lines are the axis colour pulled 45% (dark) or 55% (light) toward the plot
        // background.
        GridLine = Blend(AxisLine, PlotBackground, darkSurface ? 0.45 : 0.55);
        LegendBackground = Background.WithAlpha(220);
        TooltipBackground = Key("Chart.TooltipBackground");
        TooltipForeground = Key("Chart.TooltipForeground");
        // These chart colours never come from the host provider.
        QuantTrace = FallbackKey("Chart.QuantTrace");
        AutoIntegration = FallbackKey("Chart.AutoIntegration");
        ManualIntegration = FallbackKey("Chart.ManualIntegration");
        SelectedPeakFill = FallbackKey("Chart.SelectedPeakFill").WithAlpha(PeakFillAlpha);
        AcceptedPeakFill = FallbackKey("Chart.AcceptedPeak").WithAlpha(PeakFillAlpha);
        AlternatePeakFill = FallbackKey("Chart.AlternatePeak").WithAlpha(PeakFillAlpha);
        SelectionRectFill = Key("SelectionColor").WithAlpha(45);
        SelectionRectBorder = Key("SelectionColor").WithAlpha(200);
        PositiveIndicator = Key("Chart.Positive");
        NegativeIndicator = Key("Chart.Negative");
        LowIndicator = Key("Chart.Low");
        ExpectedRt = Key("Chart.ExpectedRt");
        RtRecognitionWindow = Key("Chart.RtRecognitionWindow");
        // The cycle is derived from MainSignal, so it must run after MainSignal is set above.
        _seriesColors = BuildSeriesCycle(darkSurface);

        // Overrides are applied after the base palette so they replace provider colours.
        if (ChartChromeOverrides.AxisLine is { } al)
            AxisLine = al;
        if (ChartChromeOverrides.AxisLabel is { } lb)
            Foreground = lb;
        // On dark surfaces the foreground is white even when an AxisLabel override is set.
        if (darkSurface)
            Foreground = SKColors.White;
        // This is recomputed because the override or the dark-surface rule may have changed
        // Foreground.
        MutedForeground = ReadableMuted(Foreground, PlotBackground, darkSurface);
        if (ChartChromeOverrides.TitleBackground is { } tb)
            LegendBackground = tb.WithAlpha(220);
        if (ChartChromeOverrides.SelectedPeakFill is { } spf)
            SelectedPeakFill = spf.WithAlpha(spf.Alpha == 255 ? PeakFillAlpha : spf.Alpha);
        if (ChartChromeOverrides.AcceptedPeakFill is { } apf)
            AcceptedPeakFill = apf.WithAlpha(apf.Alpha == 255 ? PeakFillAlpha : apf.Alpha);
        if (ChartChromeOverrides.AlternatePeakFill is { } anf)
            AlternatePeakFill = anf.WithAlpha(anf.Alpha == 255 ? PeakFillAlpha : anf.Alpha);
        if (ChartChromeOverrides.AutoIntegration is { } aii)
            AutoIntegration = aii;
        if (ChartChromeOverrides.ManualIntegration is { } mgi)
            ManualIntegration = mgi;
        if (ChartChromeOverrides.QuantTrace is { } qt)
            QuantTrace = qt;
        // Overrides replace only the leading cycle entries, and extras beyond the cycle length are
        // dropped. Three overrides on a ten-colour cycle replace entries 0–2 and keep 3–9.
        if (ChartChromeOverrides.QualifierTraces is { Length: > 0 } qts)
        {
            var cycle = (SKColor[])_seriesColors.Clone();
            for (int i = 0; i < qts.Length && i < cycle.Length; i++)
                cycle[i] = qts[i];
            _seriesColors = cycle;
        }

        // These floors run after the overrides, so a dark override colour is also lifted to white.
        if (darkSurface)
        {
            // Navy/black-leaning host trace colours vanish on a black plot (Fast Cell Graph
            // ColorHSV-style readability floor).
            if (Luminance(QuantTrace) < 0.5)
                QuantTrace = SKColors.White;
            if (Luminance(AutoIntegration) < 0.5)
                AutoIntegration = SKColors.White;
        }
    }

    /// <summary>Muted text must hit WCAG-ish contrast (SkiaSharp <c>SetColor(theme)</c> / labels were faint gray).</summary>
    internal static SKColor ReadableMuted(SKColor fg, SKColor bg, bool dark)
    {
        // The foreground is pulled 16% (dark) or 30% (light) toward the background. For white on
        // black this gives about 214, a luminance gap of about 0.84, so the blend is kept.
        var blend0 = Blend(fg, bg, dark ? 0.16 : 0.3);
        if (Math.Abs(Luminance(blend0) - Luminance(bg)) >= 0.38)
            return blend0;
        // If the gap is below 0.38, the blend is pushed toward white or black to restore contrast.
        return dark ? Blend(blend0, SKColors.White, 0.45) : Blend(blend0, SKColors.Black, 0.35);
    }

    /// <summary>
    /// Ordered qualifier/overlay palette: the explicit "ChartColor1".."ChartColor10"
    /// keys when at least two exist, else a 36° hue cycle rotated off the main
    /// signal colour.
    /// </summary>
    private SKColor[] BuildSeriesCycle(bool dark)
    {
        var explicitColors = new List<SKColor>();
        for (int i = 1; i <= 10; i++)
        {
            // Explicit ChartColor keys are read only from the fallback palette.
            if (Fallback.TryGetColor("ChartColor" + i, out FastColor c))
                explicitColors.Add(new SKColor(c.R, c.G, c.B, c.A));
        }
        // A single explicit colour is ignored, and the generated cycle is used instead.
        if (explicitColors.Count >= 2)
            return [.. explicitColors];

        MainSignal.ToHsv(out float baseHue, out float baseSat, out float baseVal);
        baseSat = Math.Clamp(baseSat, 0.55f, 0.85f);
        baseVal = dark ? Math.Clamp(baseVal, 0.7f, 0.95f) : Math.Clamp(baseVal, 0.45f, 0.75f);
        var colors = new SKColor[10];
        for (int i = 0; i < colors.Length; i++)
        {
            // Hue steps of 36° cover the full circle in ten entries. Base hue 200 gives 200, 236,
            // 272, 308, 344, 20 and so on.
            float hue = (baseHue + i * 36f) % 360f;
            // Odd entries are shifted in value (up on dark, down on light), so neighbouring hues
            // also differ in brightness.
            float value = Math.Clamp(baseVal + (i % 2 == 0 ? 0f : (dark ? 0.12f : -0.1f)), 0.3f, 0.98f);
            colors[i] = SKColor.FromHsv(hue, baseSat * 100f, value * 100f);
        }
        return colors;
    }

    /// <summary>
    /// The weighted RGB sum is scaled to 0..1, so white is 1.0 and pure red is 0.299.
    /// </summary>
    internal static double Luminance(SKColor c) => (0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue) / 255.0;

    /// <summary>
    /// The byte cast truncates, and the result is always opaque because input alphas are dropped. t
    /// = 0 returns a, and t = 1 returns b.
    /// </summary>
    internal static SKColor Blend(SKColor a, SKColor b, double t) => new(
        (byte)(a.Red + (b.Red - a.Red) * t),
        (byte)(a.Green + (b.Green - a.Green) * t),
        (byte)(a.Blue + (b.Blue - a.Blue) * t));

    internal static SKColor Lighten(SKColor c, double f) => Blend(c, SKColors.White, f);
}
