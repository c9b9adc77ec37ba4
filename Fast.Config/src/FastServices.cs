using System;
using System.IO;

namespace Fast.Config;

/// <summary>
/// <b>Точка входа «всё сразу»</b> для host-приложения или плагина: одной строкой получаешь
/// готовый набор движков (Theme/Language/Layout) поверх каталога конфигурации,
/// JSON-настройки выбора и масштаб окна, после чего подключаешься к ним — см.
/// <see cref="HostAttachment.Attach{T}"/>.
/// </summary>
public sealed class FastServices
{
    /// <summary>Провайдер тем из <c>Themes.xlsx</c>.</summary>
    public IThemeProvider Themes { get; }

    /// <summary>см. <see cref="ILanguageProvider"/>.</summary>
    public ILanguageProvider Languages { get; }

    /// <summary>см. <see cref="ILayoutProvider"/>.</summary>
    public ILayoutProvider Layouts { get; }

    /// <summary>Хранилище последнего выбранного варианта (см. <see cref="IAppSettings"/>).</summary>
    public IAppSettings Settings { get; }

    /// <summary>Масштаб всего окна (<see cref="UiZoom"/>).</summary>
    public UiZoom Zoom { get; }

    /// <summary>Каталог, из которого фактически читались xlsx-файлы.</summary>
    public string ConfigDirectory { get; }

    private FastServices(IThemeProvider themes, ILanguageProvider languages, ILayoutProvider layouts,
                        IAppSettings settings, UiZoom zoom, string configDirectory)
    {
        Themes = themes;
        Languages = languages;
        Layouts = layouts;
        Settings = settings;
        Zoom = zoom;
        ConfigDirectory = configDirectory;
    }

    /// <summary>
    /// Одной строкой поднять весь комплект: сначала (по желанию) сгенерировать недостающие
    /// xlsx-файлы начальным контентом, потом открыть провайдеры, восстановить
    /// последний выбор из настроек, привязать масштаб.
    /// </summary>
    /// <param name="configure">что переопределить сверх дефолтов (имя приложения заодно
    /// меняет и файл настроек, и каталог конфигурации).</param>
    public static FastServices Create(Action<FastServicesOptions>? configure = null)
    {
        var options = new FastServicesOptions();
        configure?.Invoke(options);

        // An explicit directory wins outright; ApplicationName then affects only the settings
        // file, not where the spreadsheets are read from.
        var directory = options.ConfigDirectory ?? ConfigPaths.ForApplication(options.ApplicationName);

        // Samples are written before the providers open so that a first run finds all three files
        // present.
        if (options.EnsureSampleConfig)
            SampleConfigGenerator.EnsureAll(directory, false);

        // Settings must be loaded before the providers are built, because each provider receives
        // its restored choice in its constructor; a missing key passes null.
        var settings = options.Settings ?? JsonAppSettings.ForApplication(options.ApplicationName);

        // The keys "Fast.Theme", "Fast.Language" and "Fast.Layout" must match those written by
        // HostAttachment.PersistSelection, or choices will not survive a restart.
        var themes = new XlsxThemeProvider(Path.Combine(directory, "Themes.xlsx"), settings.GetString("Fast.Theme"));
        var languages = new XlsxLanguageProvider(Path.Combine(directory, "Languages.xlsx"), settings.GetString("Fast.Language"));
        var layouts = new XlsxLayoutProvider(Path.Combine(directory, "Layouts.xlsx"), settings.GetString("Fast.Layout"));

        // Zoom is the shared UiZoom.Current, so every FastServices created in one process attaches
        // settings to the same instance, and the most recent Create decides which store it uses.
        var zoom = UiZoom.Current;
        zoom.AttachSettings(settings);

        // Identity colour display is bound to the same settings store but is not exposed as a
        // property here.
        IdentityColorDisplay.Current.AttachSettings(settings);

        return new FastServices(themes, languages, layouts, settings, zoom, directory);
    }

    /// <summary>
    /// Перечитать языки из <c>Languages.xlsx</c> без перезапуска (если провайдер языков —
    /// <see cref="XlsxLanguageProvider"/>).
    /// </summary>
    public void ReloadLanguages()
    {
        // Any other language provider is left as it is; reloading is a silent no-op for those.
        if (Languages is XlsxLanguageProvider x)
            x.Reload();
    }
}

/// <summary>Опции <see cref="FastServices.Create"/> (всё необязательно — есть разумные дефолты).</summary>
public sealed class FastServicesOptions
{
    /// <summary>
    /// Имя приложения — каталог конфигурации и файл настроек под своим именем.
    /// </summary>
    public string ApplicationName { get; set; } = "Fast";

    /// <summary>
    /// Каталог конфигурации xlsx-файлов — по умолчанию
    /// <see cref="ConfigPaths.ForApplication"/>(<see cref="ApplicationName"/>).
    /// </summary>
    public string? ConfigDirectory { get; set; }

    /// <summary>
    /// Генерировать начальный контент для xlsx-файлов перед открытием провайдеров;
    /// <b>существующие файлы не перезаписываются</b>.
    /// </summary>
    public bool EnsureSampleConfig { get; set; } = true;

    /// <summary>
    /// Нестандартное хранилище настроек — по умолчанию
    /// <see cref="JsonAppSettings.ForApplication"/>(<see cref="ApplicationName"/>).
    /// </summary>
    public IAppSettings? Settings { get; set; }
}
