/*
 * Provides the base for the program's docked WPF views. It keeps every live view in a static
 * registry so that settings changes can be pushed to all of them, and it runs the derived view's
 * SubscribeEvents(true) once at construction and SubscribeEvents(false) once at disposal. On each
 * load it attaches to the docking content and host window, so that view settings load once and
 * grid edit mode is cancelled when the view goes inactive. A view disposes itself only when it is
 * unloaded after a close that was not cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Fast.Dock.Host;
using Fast.Dock.Layout;

using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Extensions;

namespace Valrebex.WPF.Views
{
    public abstract class BaseView : UserControl, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Pairs the derived SubscribeEvents(true) and SubscribeEvents(false) calls, so each runs
        /// at most once however often the wrappers are called.
        /// </summary>
        private bool _eventsSubscribed;
        private Window? _hostWindow;
        /// <summary>
        /// Kept apart from _hostWindow because the Closing handler stays on the first window the
        /// view loaded in, while the Deactivated handler follows the current host window.
        /// </summary>
        private Window? _closingWindow;
        private LayoutContent? _layoutContentForEditExit;
        private bool _isToolClosingSubscribed;
        private bool _isWindowClosingSubscribed;
        /// <summary>
        /// Written by OnClosing and read by OnUnloaded; it alone decides whether an unload disposes
        /// the view.
        /// </summary>
        private bool _isClosing;
        private bool _gridSettingsLoaded;

        // Registry of live views, so settings changes can be pushed to them.
        private static readonly List<BaseView> _allViews = [];
        /// <summary>
        /// Returns a copy, so callers can keep iterating while views dispose and remove themselves
        /// from the list.
        /// </summary>
        public static IReadOnlyList<BaseView> AllViews => _allViews.ToArray();

        public abstract void SubscribeEvents(bool add);

        protected BaseView(string title)
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            this.AddToLog($"Instantiated {this.GetName()}");
            // The view stays in the registry until Dispose removes it.
            _allViews.Add(this);
            SubscribeEvents();

            // Refreshes this view whenever the settings change.
            AppSettings.Settings.SettingsChanged += OnAppSettingsChanged;
        }

        /// <summary>
        /// When the settings object has been replaced, each registered view's handler moves from
        /// the previous instance to the current one. The handler is then called directly, because
        /// moving a subscription raises no event.
        /// </summary>
        public static void RebindAppSettings(Core.Infrastructure.Settings previous)
        {
            var current = AppSettings.Settings;
            if (ReferenceEquals(previous, current))
            {
                // Same instance reloaded: notify in place.
                current.NotifySettingsReloaded();
                return;
            }

            // Iterates over a copy so that the set of registered views stays fixed during the
            // loop.
            foreach (var view in _allViews.ToArray())
            {
                previous.SettingsChanged -= view.OnAppSettingsChanged;
                current.SettingsChanged += view.OnAppSettingsChanged;
                view.OnAppSettingsChanged(current, EventArgs.Empty);
            }
        }

        // Derived views override these with their own layout key sets.
        public virtual void LoadViewSettings(string settingsPrefix) { }
        public virtual void RenameViewSettings(string oldTitle, string newTitle) { }
        public virtual void SaveViewSettings() { }

        /// <summary>
        /// Idempotent wrapper; repeated calls do not subscribe the derived view's events twice.
        /// </summary>
        private void SubscribeEvents()
        {
            if (_eventsSubscribed)
            {
                return;
            }

            _eventsSubscribed = true;
            SubscribeEvents(true);
        }

        private void UnSubscribeEvents()
        {
            if (!_eventsSubscribed)
            {
                return;
            }

            // The derived view unsubscribes before the flag is cleared; if that call throws, the
            // flag stays set and a later call tries again.
            SubscribeEvents(false);
            _eventsSubscribed = false;
        }

        protected LayoutContent? FindLayoutContent()
        {
            return LayoutContentDiscovery.FindLayoutContentFor(this);
        }

        /// <summary>
        /// Loaded can fire many times, for example after re-docking. The flags make settings
        /// loading and Closing subscription one-time, while the edit-exit handlers are retargeted
        /// to whatever content and window host the view now.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Logging.Info($"OnLoaded {this.GetName()}");
            var layoutContent = FindLayoutContent();
            if (layoutContent is not null)
            {
                if (!_gridSettingsLoaded)
                {
                    // The layout content's title is used as the settings prefix.
                    LoadViewSettings(layoutContent.Title);
                    _gridSettingsLoaded = true;
                }

                if (!_isToolClosingSubscribed)
                {
                    layoutContent.Closing += OnClosing;
                    _isToolClosingSubscribed = true;
                }

                AttachEditExitOnInactive(layoutContent);
            }

            var window = Window.GetWindow(this);
            if (window is not null)
            {
                if (!_isWindowClosingSubscribed)
                {
                    window.Closing += OnClosing;
                    _closingWindow = window;
                    _isWindowClosingSubscribed = true;
                }

                AttachEditExitOnWindowDeactivate(window);
            }
        }

        /// <summary>
        /// Moves the IsActiveChanged handler to new content; for the same content it does nothing,
        /// so there is never a double subscription.
        /// </summary>
        private void AttachEditExitOnInactive(LayoutContent layoutContent)
        {
            if (ReferenceEquals(_layoutContentForEditExit, layoutContent))
            {
                return;
            }

            if (_layoutContentForEditExit is not null)
            {
                _layoutContentForEditExit.IsActiveChanged -= OnLayoutContentIsActiveChanged;
            }

            _layoutContentForEditExit = layoutContent;
            layoutContent.IsActiveChanged += OnLayoutContentIsActiveChanged;
        }

        private void AttachEditExitOnWindowDeactivate(Window parentWindow)
        {
            if (ReferenceEquals(_hostWindow, parentWindow))
            {
                return;
            }

            if (_hostWindow is not null)
            {
                _hostWindow.Deactivated -= OnHostWindowDeactivated;
            }

            _hostWindow = parentWindow;
            parentWindow.Deactivated += OnHostWindowDeactivated;
        }

        private void OnLayoutContentIsActiveChanged(object? sender, EventArgs e)
        {
            // Acts only when the content has just become inactive; activation events are ignored.
            if (_disposed
             || _layoutContentForEditExit is null
             || _layoutContentForEditExit.IsActive)
            {
                return;
            }

            this.CancelGridEditMode();
        }

        private void OnHostWindowDeactivated(object? sender, EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            this.CancelGridEditMode();
        }

        private void DetachEditExitHandlers()
        {
            if (_layoutContentForEditExit is not null)
            {
                _layoutContentForEditExit.IsActiveChanged -= OnLayoutContentIsActiveChanged;
                _layoutContentForEditExit = null;
            }

            if (_hostWindow is not null)
            {
                _hostWindow.Deactivated -= OnHostWindowDeactivated;
                _hostWindow = null;
            }

            // Closing stays on the window the view first loaded in, which may not be the host now.
            if (_closingWindow is not null)
            {
                // Clearing the flag lets a later load subscribe Closing again on its own window.
                _closingWindow.Closing -= OnClosing;
                _closingWindow = null;
                _isWindowClosingSubscribed = false;
            }
        }

        private void OnClosing(object? sender, CancelEventArgs e)
        {
            // Reflects cancellation by handlers that ran earlier. The deferred check runs after
            // the whole Closing event has finished, so a later cancel resets the flag and the
            // following Unloaded does not dispose.
            _isClosing = !e.Cancel;
            // Handlers that run after this one may still cancel the close.
            Dispatcher.InvokeAsync(() =>
            {
                if (e.Cancel)
                {
                    _isClosing = false;
                }
            });
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // For example, re-docking unloads the view with _isClosing false, so the view is kept
            // with its subscriptions intact.
            if (!_isClosing)
            {
                // Unloaded without closing (e.g. re-docked); keep the view alive.
                return;
            }

            Logging.Info($"OnUnloaded {this.GetName()}");
            Dispose();
        }

        public virtual void Dispose()
        {
            // Repeated calls return at once, so handlers are removed and the log entry is written
            // only once.
            if (_disposed)
            {
                return;
            }

            var layoutContent = FindLayoutContent();
            if (layoutContent is not null)
            {
                layoutContent.Closing -= OnClosing;
            }

            DetachEditExitHandlers();
            UnSubscribeEvents();
            AppSettings.Settings.SettingsChanged -= OnAppSettingsChanged;

            // Set before the registry removal; the guards in the event handlers check this flag
            // and ignore late events.
            _disposed = true;
            _allViews.Remove(this);

            this.AddToLog($"Disposed {this.GetName()}");
        }

        private void OnAppSettingsChanged(object? sender, EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            // Settings changes reach derived views only through this hook.
            OnCentralFieldMetadataChanged();
        }

        /// <summary>
        /// Empty by default; derived views override it to refresh whatever depends on the settings.
        /// </summary>
        protected virtual void OnCentralFieldMetadataChanged()
        {
        }
    }
}
