using System;
using System.IO;

namespace Fast.Config;

/// <summary>
/// Где лежат <c>Themes.xlsx</c>, <c>Languages.xlsx</c>, <c>Layouts.xlsx</c> по умолчанию.
/// Начальные файлы создаёт <see cref="SampleConfigGenerator"/>;
/// пользователь может их редактировать — <see cref="FastServices"/> перечитывает каталог
/// при следующей инициализации, без перекомпиляции.
/// </summary>
public static class ConfigPaths
{
    /// <summary>
    /// Каталог конфигурации для общего использования (<b>все</b> приложения видят
    /// один и тот же список тем/языков/раскладок).
    ///
    /// <para><b>Windows</b>: <c>%PUBLIC%\Documents\Fast\Config</c>.</para>
    /// </summary>
    public static string PublicConfigDirectory => ForApplication("Fast");

    /// <summary>
    /// Каталог конфигурации приложения с заданным именем в общих документах —
    /// структура та же: <c>Themes.xlsx</c>, <c>Languages.xlsx</c>, <c>Layouts.xlsx</c>.
    /// Пустое имя заменяется на <c>Fast</c>.
    /// </summary>
    public static string ForApplication(string applicationName)
    {
        // Null, empty and whitespace-only names all fall back to "Fast", so an unnamed caller
        // shares the common configuration rather than building a path with no application segment.
        if (string.IsNullOrWhiteSpace(applicationName))
            applicationName = "Fast";

        var documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        // The name is trimmed only here, so " Fast " and "Fast" resolve to the same folder,
        // whereas the settings file in JsonAppSettings uses the name untrimmed.
        return Path.Combine(documentsDir, applicationName.Trim(), "Config");
    }
}
