using System.Text.Json.Serialization;
using Valrebex.Core.Configuration;
using Valrebex.Core.Configuration.Settings;

namespace Valrebex.Core.Infrastructure;

/// <summary>
/// The user's settings: value formats, grid field overrides, colours, window positions and the
/// designer panes. <see cref="Configuration.AppSettings"/> loads and saves them.
/// </summary>
public sealed class Settings
{
    public Settings()
    {
        Formats = new ValueFormatSettings(() => FormatsMap);
    }

    /// <summary>Format of each value key, where the user changed the built-in one.</summary>
    public Dictionary<string, string> FormatsMap { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [JsonIgnore]
    public ValueFormatSettings Formats { get; }

    public Dictionary<string, FieldRegistrationOverride> FieldRegistrationOverrides { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public ItemColorSettings ItemColors { get; set; } = new();

    public Dictionary<string, string> GlobalDoseColorMap { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, string> GlobalBracketColorMap { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, string> GlobalSampleTypeColorMap { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public ReportSaveSettings ReportSave { get; set; } = new();

    public SpreadDesignerSettings SpreadDesigner { get; set; } = new();

    public Dictionary<string, FormSizeAndPosition> FormSettings { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>True after a change that was not saved yet.</summary>
    [JsonIgnore]
    public bool HasUnsavedChanges { get; internal set; }

    public event EventHandler? SettingsChanged;

    /// <summary>The format of the key: the user's, else the built-in one; null for an unknown key.</summary>
    public string? GetFormat(string name) =>
        FormatsMap.TryGetValue(name, out string? format) && !string.IsNullOrWhiteSpace(format)
            ? format
            : ValueFormatSettings.Defaults.GetValueOrDefault(name);

    public void SetFormat(string name, string format)
    {
        if (string.IsNullOrWhiteSpace(format))
            FormatsMap.Remove(name);
        else
            FormatsMap[name] = format;
        SetSettingsChanged();
    }

    /// <summary>Marks the settings changed and tells the views.</summary>
    public void SetSettingsChanged()
    {
        HasUnsavedChanges = true;
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Tells the views that the settings were read again.</summary>
    public void NotifySettingsReloaded() => SettingsChanged?.Invoke(this, EventArgs.Empty);
}
