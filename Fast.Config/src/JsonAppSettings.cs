using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Fast.Config;

/// <summary>
/// Хранилище выбранного пользователем на машине
/// (тема, язык, раскладка), например
/// <c>%LOCALAPPDATA%\Fast\settings.json</c>.
///
/// <para>Если файл отсутствует или сломан, начинаем с пустого набора значений.</para>
/// </summary>
public sealed class JsonAppSettings : IAppSettings
{
    private readonly string _path;
    private readonly Dictionary<string, string> _values;
    private readonly object _gate = new();
    private Timer? _saveTimer;
    private const int DebounceMs = 300;

    public JsonAppSettings(string path)
    {
        _path = path;
        // Loading happens once, here; later edits to the file by another process are not seen
        // until a new instance is created.
        _values = Load(path);
    }

    /// <summary>
    /// JSON-файл настроек приложения: <c>&lt;LocalApplicationData&gt;\&lt;appName&gt;\settings.json</c>;
    /// каталог создаётся при необходимости.
    /// </summary>
    public static JsonAppSettings ForApplication(string appName)
    {
        // appName goes in untrimmed and unchecked, unlike ConfigPaths.ForApplication.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
        Directory.CreateDirectory(folder);
        return new JsonAppSettings(Path.Combine(folder, "settings.json"));
    }

    private static Dictionary<string, string> Load(string path)
    {
        try
        {
            if (File.Exists(path))
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new();
        }
        catch {/* сломанный файл — начинаем с пустого */}
        return new();
    }

    /// <summary>
    /// Reads are made without taking _gate, even though a timer thread may be serializing at the
    /// same moment.
    /// </summary>
    public string? GetString(string key)
        => _values.GetValueOrDefault(key);

    public void SetString(string key, string value)
    {
        _values[key] = value;
        ScheduleSave();
    }

    public double? GetDouble(string key)
        => _values.TryGetValue(key, out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? d
            : null;

    public void SetDouble(string key, double value)
        => SetString(key, value.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Дебаунс: частые изменения не пишут файл на каждое событие —
    /// только последнее значение, через <see cref="DebounceMs"/> мс. <see cref="Save"/> можно вызвать
    /// напрямую, чтобы сохранить ожидающие изменения сразу.
    /// </summary>
    public void ScheduleSave()
    {
        lock (_gate)
        {
            // Disposing the pending timer and starting a new one is what produces the debounce:
            // five changes 100 ms apart give a single write 300 ms after the fifth.
            _saveTimer?.Dispose();
            _saveTimer = new Timer(_ =>
            {
                lock (_gate)
                {
                    _saveTimer?.Dispose();
                    _saveTimer = null;
                }
                // Save is called outside the lock; it takes _gate itself to cancel any timer.
                Save();
            }, null, DebounceMs, Timeout.Infinite);
        }
    }

    public void Save()
    {
        lock (_gate)
        {
            _saveTimer?.Dispose();
            _saveTimer = null;
        }
        try
        {
            // Serialization is not done under _gate, so a concurrent SetString can change the
            // dictionary while it is being written.
            File.WriteAllText(_path, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch {/* нельзя писать — храним только в памяти этого запуска */}
    }

    /// <summary>
    /// Удалить все значения из памяти и отменить ожидающее сохранение; файл не трогается.
    /// </summary>
    public void Clear()
    {
        lock (_gate)
        {
            _saveTimer?.Dispose();
            _saveTimer = null;
            // The file is left unchanged: after Clear, the old values come back on the next load
            // unless something is set and saved.
            _values.Clear();
        }
    }
}
