namespace Fast;

/// <summary>
/// Process-wide display preference for per-entity identity colors: one <see cref="Mode"/> for
/// rows and one <see cref="CheckboxMode"/> for checkboxes. The grid reads <see cref="Current"/>
/// and renders accordingly. Persisted via <see cref="IAppSettings"/> once a platform supplies it.
/// </summary>
public sealed class IdentityColorDisplay
{
    public const string SwatchValue = "Swatch";
    public const string BackgroundValue = "Background";
    public const string HaloValue = "Halo";
    public const string NoneValue = "None";

    /// <summary>Shared display-policy slot. A platform may replace
    /// it on startup (a settings-backed singleton). Default never persists.</summary>
    public static IdentityColorDisplay Current { get; set; } = new();

    /// <summary>
    /// This is null until AttachSettings is called. Until then, Set and SetCheckbox change only the
    /// in-memory modes.
    /// </summary>
    IAppSettings? _settings;

    public IdentityColorMode Mode { get; private set; }

    public CheckboxIdentityMode CheckboxMode { get; private set; } = CheckboxIdentityMode.Swatch;

    public bool UseSwatch => Mode == IdentityColorMode.Swatch;
    public bool UseBackground => Mode == IdentityColorMode.Background;

    public event Action? Changed;

    /// <summary>
    /// Attach the settings store and load the persisted modes. Loading raises no
    /// <see cref="Changed"/>; missing or unknown values fall back to Swatch.
    /// </summary>
    public void AttachSettings(IAppSettings settings)
    {
        // Both modes are replaced without raising Changed, so existing subscribers are not
        // notified of the loaded values.
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        Mode = Parse(settings.GetString("Fast.Grid.IdentityColorMode"));
        CheckboxMode = ParseCheckbox(settings.GetString("Fast.Grid.CheckboxIdentityColorMode"));
    }

    public void Set(IdentityColorMode mode)
    {
        if (Mode == mode)
        {
            // An unchanged mode is still written, so a missing or unknown stored value is replaced
            // by its canonical string. Changed is not raised in this case.
            _settings?.SetString("Fast.Grid.IdentityColorMode", Format(mode));
            return;
        }

        Mode = mode;
        _settings?.SetString("Fast.Grid.IdentityColorMode", Format(mode));
        // Raised only after both Mode and the store have been updated.
        Changed?.Invoke();
    }

    public void SetCheckbox(CheckboxIdentityMode mode)
    {
        if (CheckboxMode == mode)
        {
            _settings?.SetString("Fast.Grid.CheckboxIdentityColorMode", FormatCheckbox(mode));
            return;
        }

        CheckboxMode = mode;
        _settings?.SetString("Fast.Grid.CheckboxIdentityColorMode", FormatCheckbox(mode));
        Changed?.Invoke();
    }

    /// <summary>
    /// Matching ignores case. Null, unknown text and "Halo" all read as Swatch.
    /// </summary>
    public static IdentityColorMode Parse(string? stored) =>
        string.Equals(stored, BackgroundValue, StringComparison.OrdinalIgnoreCase)
            ? IdentityColorMode.Background
            : string.Equals(stored, NoneValue, StringComparison.OrdinalIgnoreCase)
                ? IdentityColorMode.None
                : IdentityColorMode.Swatch;

    public static CheckboxIdentityMode ParseCheckbox(string? stored) =>
        string.Equals(stored, HaloValue, StringComparison.OrdinalIgnoreCase)
            ? CheckboxIdentityMode.Halo
            : string.Equals(stored, BackgroundValue, StringComparison.OrdinalIgnoreCase)
                ? CheckboxIdentityMode.Background
                : string.Equals(stored, NoneValue, StringComparison.OrdinalIgnoreCase)
                    ? CheckboxIdentityMode.None
                    : CheckboxIdentityMode.Swatch;

    /// <summary>
    /// Values outside the enum format as Swatch here, but as Halo in FormatCheckbox.
    /// </summary>
    public static string Format(IdentityColorMode mode) => mode switch
    {
        IdentityColorMode.Background => BackgroundValue,
        IdentityColorMode.None => NoneValue,
        _ => SwatchValue,
    };

    public static string FormatCheckbox(CheckboxIdentityMode mode) => mode switch
    {
        CheckboxIdentityMode.Swatch => SwatchValue,
        CheckboxIdentityMode.Background => BackgroundValue,
        CheckboxIdentityMode.None => NoneValue,
        _ => HaloValue,
    };
}
