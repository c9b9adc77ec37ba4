/*
 * Keeps a control's per-instance theme, language, layout and zoom providers and subscribes to
 * their change events and to a static ProvidersChanged event shared by all instances. Every
 * notification ends in the owner's callback on the owner's Dispatcher. Set or ResolveFromStatics
 * fills the slots and then calls Attach; Detach removes all subscriptions but keeps the providers
 * for a later Attach.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// <see cref="ProvidersChanged"/> is the class-binding signal: container chrome sites call
/// <see cref="NotifyProvidersChanged"/> after storing new static providers/capability.
/// </summary>
internal sealed class ChromeProviderSupport
{
    /// <summary>
    /// Static, so each attached instance stays in its invocation list until Detach.
    /// </summary>
    private static event System.Action? ProvidersChanged;

    private readonly Action _onChanged;
    private readonly Dispatcher _dispatcher;
    private IThemeProvider? _themes;
    private ILanguageProvider? _languages;
    private ILayoutProvider? _layouts;
    private UiZoom? _zoom;
    /// <summary>
    /// The flags make Attach idempotent and let Detach remove only handlers that were actually
    /// added.
    /// </summary>
    private bool _themeHooked;
    private bool _languageHooked;
    private bool _layoutHooked;
    private bool _zoomHooked;
    private bool _providersChangedHooked;

    public ChromeProviderSupport(Dispatcher dispatcher, Action onChanged)
    {
        _dispatcher = dispatcher;
        _onChanged = onChanged;
    }

    public IThemeProvider? Themes => _themes;

    public ILanguageProvider? Languages => _languages;

    public ILayoutProvider? Layouts => _layouts;

    public UiZoom? Zoom => _zoom;

    public static void NotifyProvidersChanged()
    {
        ProvidersChanged?.Invoke();
    }

    /// <summary>
    /// Detach runs first so the old providers are unhooked while their references are still held.
    /// This overload does not invoke the callback itself.
    /// </summary>
    public void Set(IThemeProvider themes, ILanguageProvider languages, ILayoutProvider layouts, UiZoom zoom)
    {
        Detach();
        _themes = themes;
        _languages = languages;
        _layouts = layouts;
        _zoom = zoom;
        Attach();
    }

    /// <summary>
    /// Per-instance providers from a <see cref="FastServices"/> (null throws), then the change
    /// callback at once.
    /// </summary>
    public void Set(FastServices services)
    {
        ArgumentNullException.ThrowIfNull(services);
        Set(services.Themes, services.Languages, services.Layouts, services.Zoom);
        _onChanged();
    }

    /// <summary>
    /// While <paramref name="element"/> is loaded it follows the <see cref="ChromeControl"/> class
    /// statics: they are resolved and the change callback runs on each load, and every hook is
    /// detached on unload.
    /// </summary>
    public void FollowStaticsWhileLoaded(FrameworkElement element)
    {
        // Adds new handlers on every call, so it belongs once per element.
        element.Loaded += (_, _) =>
        {
            ResolveFromStatics(ChromeControl.Themes, ChromeControl.Languages, ChromeControl.Layouts, ChromeControl.Zoom);
            _onChanged();
        };
        element.Unloaded += (_, _) => Detach();
    }

    /// <summary>
    /// ??= fills only empty slots, so providers from Set are kept. Zoom is never null afterwards.
    /// </summary>
    public void ResolveFromStatics(IThemeProvider? themes, ILanguageProvider? languages, ILayoutProvider? layouts, UiZoom? zoom)
    {
        _themes ??= themes;
        _languages ??= languages;
        _layouts ??= layouts;
        _zoom ??= zoom ?? UiZoom.Current;
        Attach();
    }

    public void Attach()
    {
        if (!_providersChangedHooked)
        {
            ProvidersChanged += OnStaticProvidersChanged;
            _providersChangedHooked = true;
        }
        if (!_themeHooked && _themes is not null)
        {
            _themes.ThemeChanged += Raise;
            _themeHooked = true;
        }
        if (!_languageHooked && _languages is not null)
        {
            _languages.LanguageChanged += Raise;
            _languageHooked = true;
        }
        if (!_layoutHooked && _layouts is not null)
        {
            _layouts.LayoutChanged += Raise;
            _layoutHooked = true;
        }
        // Zoom is always subscribed, defaulting to UiZoom.Current when no zoom was given.
        if (!_zoomHooked)
        {
            _zoom ??= UiZoom.Current;
            _zoom.Changed += Raise;
            _zoomHooked = true;
        }
    }

    public void Detach()
    {
        if (_providersChangedHooked)
        {
            ProvidersChanged -= OnStaticProvidersChanged;
            _providersChangedHooked = false;
        }
        if (_themeHooked && _themes is not null) _themes.ThemeChanged -= Raise;
        if (_languageHooked && _languages is not null) _languages.LanguageChanged -= Raise;
        if (_layoutHooked && _layouts is not null) _layouts.LayoutChanged -= Raise;
        if (_zoomHooked && _zoom is not null) _zoom.Changed -= Raise;
        _themeHooked = _languageHooked = _layoutHooked = _zoomHooked = false;
    }

    private void OnStaticProvidersChanged()
    {
        // NotifyProvidersChanged can run on any thread; off-thread calls are re-posted
        // asynchronously to the owner's Dispatcher.
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(OnStaticProvidersChanged));
            return;
        }
        Raise();
    }

    /// <summary>
    /// Provider events use the same marshalling, so the callback only ever runs on the owner's
    /// Dispatcher thread.
    /// </summary>
    private void Raise()
    {
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(Raise));
            return;
        }
        _onChanged();
    }
}
