using System.Globalization;

namespace Fast.Chart;

/// <summary>
/// Number/date formatting bound to the host language (key from
/// <see cref="ILanguageProvider"/>), exactly like
/// <c>LocalizedText.CurrentCulture</c> in Fast.Core. Not a singleton: assign
/// <see cref="Provider"/> (per host, or app-wide from app code).
/// </summary>
public sealed class ChartLocalization
{
    private static readonly DefaultLanguageProvider Fallback = new();
    private readonly Action _onLanguageChanged;
    private ILanguageProvider _provider = Fallback;
    /// <summary>
    /// This holds the current culture until a provider is assigned, because the constructor never
    /// resolves a culture.
    /// </summary>
    private CultureInfo _culture = CultureInfo.CurrentCulture;

    public ChartLocalization()
    {
        // The handler is kept in a field so the same delegate instance can be unsubscribed from
        // the old provider when Provider is reassigned.
        _onLanguageChanged = () =>
        {
            ResolveCulture();
            Changed?.Invoke();
        };
    }

    public event Action? Changed;

    public ILanguageProvider Provider
    {
        get => _provider;
        set
        {
            if (ReferenceEquals(_provider, value))
                return;
            // The handler is detached from the outgoing provider before the swap, so a replaced
            // provider no longer raises Changed here.
            _provider.LanguageChanged -= _onLanguageChanged;
            // A null value maps to the shared fallback, so _provider is never null.
            _provider = value ?? Fallback;
            _provider.LanguageChanged += _onLanguageChanged;
            ResolveCulture();
            Changed?.Invoke();
        }
    }

    public CultureInfo Culture => _culture;

    public string Translate(string key, LocalizedField field = LocalizedField.Title) =>
        _provider.Translate(key, field);

    public string Number(double value, int decimals) =>
        value.ToString("N" + Math.Clamp(decimals, 0, 15), _culture);

    public string Number(double value, string format) => value.ToString(format, _culture);

    /// <summary>
    /// Axis tick / crosshair label: scientific beyond a readable fixed range
    /// (1e6+ or micro-scale), group-separated up to 6 decimals otherwise.
    /// </summary>
    public string AxisNumber(double value, int decimals)
    {
        double magnitude = Math.Abs(value);
        // Zero stays fixed-point because of the magnitude > 0 check. For example, 2e6 and 5e-5 go
        // scientific, while 1234.5 becomes a grouped "N" string.
        bool scientific = magnitude >= 1e6 || (magnitude > 0 && magnitude < 1e-4);
        return scientific
            ? value.ToString("0.##e+0", _culture)
            : value.ToString("N" + Math.Clamp(decimals, 0, 15), _culture);
    }

    public string Date(DateTime value, string? format = null) =>
        value.ToString(format ?? "g", _culture);

    private void ResolveCulture()
    {
        try
        {
            // If the provider's language key is not a known culture, the current culture is used
            // instead of failing.
            _culture = CultureInfo.GetCultureInfo(_provider.CurrentLanguage);
        }
        catch (CultureNotFoundException)
        {
            _culture = CultureInfo.CurrentCulture;
        }
    }
}
