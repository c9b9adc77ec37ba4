namespace Fast;

/// <summary>A simple key/value settings backend surfaced through
/// <see cref="FastApp.Settings"/>. String-backed.</summary>
public interface IAppSettings {
/// <summary>
/// Null when the key is absent; every typed value is stored as this string form.
/// </summary>
string? GetString(string key);
void SetString(string key, string? value);

/// <summary>Convenience round-trip parse/format of <see cref="GetString"/>/<see cref="SetString"/>;
/// null when the key is absent or unparseable.</summary>
double? GetDouble(string key);
void SetDouble(string key, double value);

void Save();
/// <summary>Discards every stored entry.</summary>
void Clear();
}
