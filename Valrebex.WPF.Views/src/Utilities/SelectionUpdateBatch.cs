/*
 * Holds all state in static fields, so every caller shares one batch. Begin raises a depth
 * counter, and Notify stores notifications by key, so a later one with the same key replaces the
 * earlier. Only disposing the outermost scope runs the queued notifications and then raises
 * SelectionChanged at most once.
 */
namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Coalesces selection-driven plot refreshes: setters queue notifications during a batch,
/// then one <see cref="SelectionChanged"/> fires on scope end (last sender wins).
/// </summary>
internal static class SelectionUpdateBatch
{
    private static int _depth;
    private static object? _lastSender;
    private static bool _selectionChanged;

    private static readonly Dictionary<string, Action> _pendingNotifications = new();

    public static event EventHandler? SelectionChanged;

    public static bool IsActive => _depth > 0;

    public static IDisposable Begin()
    {
        return new Scope();
    }

    /// <summary>
    /// Queues a plot notification. Outside a batch, runs a single-scope flush immediately.
    /// </summary>
    public static void Notify(string key, object? sender, Action notification)
    {
        // Outside a batch it opens a scope and calls itself, which now queues. Disposing that
        // scope then flushes at once.
        if (!IsActive)
        {
            using (Begin())
            {
                Notify(key, sender, notification);
            }

            return;
        }

        // The same key overwrites, so three quick notifications for one plot run once, with the
        // last action.
        _pendingNotifications[key] = notification;
        _lastSender = sender;
        _selectionChanged = true;
    }

    private sealed class Scope : IDisposable
    {
        private bool _disposed;

        public Scope()
        {
            _depth++;
        }

        public void Dispose()
        {
            // Guards against a double dispose lowering the shared depth twice.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _depth--;

            if (_depth > 0)
            {
                return;
            }

            // With no sender recorded, the pending dictionary is passed as the event sender.
            object? sender = _lastSender ?? _pendingNotifications;
            bool selectionChanged = false;

            // Depth is held at 1 while flushing so notifications that call Notify queue for
            // another pass of the loop instead of starting a nested flush.
            _depth = 1;

            try
            {
                while (_pendingNotifications.Count > 0)
                {
                    // The actions are copied before Clear because running them can add new
                    // entries.
                    Action[] notifications = _pendingNotifications.Values.ToArray();
                    sender = _lastSender ?? sender;
                    selectionChanged |= _selectionChanged;

                    _pendingNotifications.Clear();
                    _lastSender = null;
                    _selectionChanged = false;

                    foreach (Action notification in notifications)
                    {
                        notification();
                    }
                }
            }
            finally
            {
                // Depth returns to zero even if a notification throws. In that case the exception
                // propagates and SelectionChanged is not raised.
                _depth = 0;
            }

            if (selectionChanged)
            {
                SelectionChanged?.Invoke(sender, EventArgs.Empty);
            }
        }
    }
}
