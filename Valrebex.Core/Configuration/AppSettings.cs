using System.Text.Json;
using System.Text.Json.Serialization;
using Valrebex.Core.Configuration.Settings;
using Valrebex.Core.Infrastructure;
using SettingsModel = Valrebex.Core.Infrastructure.Settings;

namespace Valrebex.Core.Configuration;

/// <summary>The program's settings, read from and saved to the user's settings file.</summary>
public class AppSettings
{
    public const string SettingsFileName = "Settings.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = { new JsonStringEnumConverter(), new ColorJsonConverter() }
    };

    private static SettingsModel? _settings;

    public static string ProductName => "Valrebex";

    public static string SettingsFilePath => Path.Combine(Paths.UserSettingsPath, SettingsFileName);

    public static SettingsModel Settings => _settings ??= Load();

    public static ValueFormatSettings Formats => Settings.Formats;

    public static FormSettingsCollection FormSettings { get; } = new();

    public static string? GetFormat(string name) => Settings.GetFormat(name);

    /// <summary>The format of a known key; an unknown key is an error.</summary>
    public static string RequireFormat(string name) =>
        GetFormat(name) ?? throw new KeyNotFoundException($"No value format is named '{name}'.");

    /// <summary>The format a key names, or the text itself when it is a format rather than a key.</summary>
    public static string ResolveFormatSpecifier(string keyOrFormat) =>
        string.IsNullOrEmpty(keyOrFormat) ? keyOrFormat : GetFormat(keyOrFormat) ?? keyOrFormat;

    public static void Save()
    {
        SettingsModel settings = Settings;
        Directory.CreateDirectory(Paths.UserSettingsPath);
        File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(settings, JsonOptions));
        settings.HasUnsavedChanges = false;
    }

    /// <summary>Drops unsaved changes: the settings are read from the file again.</summary>
    public static void ReloadSettings() => _settings = Load();

    private static SettingsModel Load()
    {
        try
        {
            if (File.Exists(SettingsFilePath))
                return JsonSerializer.Deserialize<SettingsModel>(File.ReadAllText(SettingsFilePath), JsonOptions) ?? new SettingsModel();
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            Logging.Exception(ex, $"The settings file {SettingsFilePath} could not be read; the defaults are used");
        }

        return new SettingsModel();
    }

    /// <summary>The saved positions of the program's windows, by window name.</summary>
    public sealed class FormSettingsCollection
    {
        public FormSizeAndPosition this[string name]
        {
            get
            {
                if (!Settings.FormSettings.TryGetValue(name, out FormSizeAndPosition? position))
                    Settings.FormSettings[name] = position = new FormSizeAndPosition();
                return position;
            }
            set => Settings.FormSettings[name] = value;
        }

        public void Save() => AppSettings.Save();
    }
}
