using System;

namespace Fast.Config;

/// <summary>
/// Хост подключает виджет или окно одной строкой:
/// <code>
/// var services = FastServices.Create();
/// editor = HostAttachment.Attach(editor, services);
/// // или: HostAttachment.Require(services) — снэпшот без привязки
/// </code>
/// </summary>
public static class HostAttachment
{
    /// <summary>
    /// Полный набор «за один вызов»: провайдеры + масштаб. Deconstructor позволяет писать
    /// <c>var (theme, lang, layout, settings, zoom) = HostAttachment.Require(services);</c>.
    /// </summary>
    public readonly record struct Snapshot(IThemeProvider Themes, ILanguageProvider Languages, ILayoutProvider Layouts,
                                           IAppSettings Settings, UiZoom Zoom);

    /// <summary>
    /// Собрать снэпшот провайдеров, настроек и масштаба из <paramref name="services"/>.
    /// </summary>
    public static Snapshot Require(FastServices services)
    {
        // Only the argument itself is checked; the properties are set once in the private
        // constructor and are not null-checked there.
        ArgumentNullException.ThrowIfNull(services);

        return new Snapshot(services.Themes, services.Languages, services.Layouts, services.Settings, services.Zoom);
    }

    /// <summary>
    /// Подключить <paramref name="host"/> к <paramref name="services"/> через
    /// <see cref="IFastAttachable{TSelf}"/>.
    ///
    /// <para>Возвращает результат <c>host.Attach(services)</c>
    /// (например, <c>editor = HostAttachment.Attach(editor, services)</c>).</para>
    /// </summary>
    public static T Attach<T>(T host, FastServices services) where T : class, IFastAttachable<T>
    {
        ArgumentNullException.ThrowIfNull(host);
        // Called just for its null check; the snapshot it builds is discarded.
        Require(services); // валидация аргументов
        // The host's own Attach decides whether to return itself or a new instance, so callers
        // must use the returned value.
        return host.Attach(services);
    }

    /// <summary>
    /// Записать выбранное назад в настройки (последние выбранные тема/язык/раскладка) — вызывать из
    /// обработчиков выбора host'а.
    /// </summary>
    public static void PersistSelection(Snapshot snapshot)
    {
        // Each SetString restarts the debounce timer, so these three writes lead to a single file
        // write about 300 ms after the last one.
        snapshot.Settings.SetString("Fast.Theme", snapshot.Themes.CurrentTheme);
        snapshot.Settings.SetString("Fast.Language", snapshot.Languages.CurrentLanguage);
        snapshot.Settings.SetString("Fast.Layout", snapshot.Layouts.CurrentLayout);
    }
}
