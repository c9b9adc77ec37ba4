/*
 * Shows the application log in a grid and keeps it in step with the log as entries arrive. Each
 * log change restarts a short timer, so a burst of changes leads to a single grid refresh once the
 * log goes quiet. A request to jump to an error is stored as pending and applied after the rows
 * are set, then tried again at idle priority. The toolbar copies the whole log as tab-separated
 * text or clears it, and the grid layout is saved and loaded through the host under the current
 * view name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    public partial class LogbookView : BaseView
    {
        /// <summary>
        /// Owns the grid's rows and its saved layout. Every refresh and layout call goes through
        /// it.
        /// </summary>
        private readonly FastGridHost _host;
        /// <summary>
        /// Debounce timer. Log changes restart it, and its tick does the refresh.
        /// </summary>
        private readonly DispatcherTimer _updateTimer;
        /// <summary>
        /// The entry to select once it appears in the rows. It is cleared when that entry is
        /// selected or when no error entry can be found.
        /// </summary>
        private Log? _pendingScrollToError;

        public LogbookView() : this(string.Empty)
        {
        }

        public LogbookView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            _host = new FastGridHost(
                GridControl,
                viewClassName: nameof(LogbookView),
                catalog: FastLogCatalog.Create(),
                resolveOwner: () => Window.GetWindow(this),
                initialUserName: title);

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.AddIcon("\uE8C8", "ToolBar.CopyAll", "Copy all to clipboard", CopyToClipboard);
            ToolBarHost.Strip.AddIcon("\uE894", "ToolBar.Clear", "Clear", () => Logging.Clear());

            _updateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(200)
            };
            _updateTimer.Tick += UpdateGrid;

            _host.LoadLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                Logging.ListChanged += Logging_ListChanged;
            }
            else
            {
                Logging.ListChanged -= Logging_ListChanged;
            }
        }

        /// <summary>
        /// Restarting the timer pushes the refresh back each time. For example, changes at 0, 100
        /// and 150 ms give one refresh at about 350 ms.
        /// </summary>
        private void Logging_ListChanged(object? sender, EventArgs e)
        {
            if (_updateTimer is null) return;
            _updateTimer.Stop();
            _updateTimer.Start();
        }

        private void UpdateGrid(object? sender, EventArgs e)
        {
            // A DispatcherTimer repeats until stopped, so stopping here limits each burst of
            // changes to one refresh.
            _updateTimer.Stop();
            Dispatcher.Invoke(() =>
            {
                SetItems(Logging.Items);
                ApplyPendingScrollToError();
            });
        }

        /// <summary>
        /// Refreshes the rows at once rather than waiting for the timer, so the target row exists
        /// before the selection is tried.
        /// </summary>
        public void ScrollToError(Log log)
        {
            _pendingScrollToError = log;
            _updateTimer.Stop();

            if (Dispatcher.CheckAccess())
            {
                SetItems(Logging.Items);
                ApplyPendingScrollToError();
                // Tries again once the dispatcher is idle, in case the first attempt did not find
                // the row. If the first attempt succeeded, the pending value is already null and
                // this call does nothing.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(ApplyPendingScrollToError));
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    SetItems(Logging.Items);
                    ApplyPendingScrollToError();
                });
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(ApplyPendingScrollToError));
            }
        }

        /// <summary>
        /// Matches rows by reference, not by value. If the target is not among the rows yet, it
        /// stays pending and the next timer refresh retries.
        /// </summary>
        private void ApplyPendingScrollToError()
        {
            if (_pendingScrollToError is null) return;

            var target = ResolveScrollTarget(_pendingScrollToError);
            if (target is null)
            {
                _pendingScrollToError = null;
                return;
            }

            for (var row = 0; row < _host.Rows.Count; row++)
            {
                if (!ReferenceEquals(_host.Rows[row], target)) continue;
                GridControl.Selection.SetCurrent(new Fast.CellRef(row, 0));
                GridControl.EnsureVisible(new Fast.CellRef(row, 0));
                _pendingScrollToError = null;
                return;
            }
        }

        /// <summary>
        /// With the log holding Info, Error A, Warning, Fatal B and a preferred Info entry, this
        /// returns B, the last error or fatal entry.
        /// </summary>
        private static Log? ResolveScrollTarget(Log? preferred)
        {
            if (preferred != null && IsErrorSeverity(preferred))
                return preferred;

            Log? last = null;
            foreach (var item in Logging.Items)
            {
                if (IsErrorSeverity(item))
                    last = item;
            }

            return last;
        }

        private static bool IsErrorSeverity(Log log) => log.Severity == Severity.Error || log.Severity == Severity.Fatal;

        private void SetItems(IEnumerable<Log> items)
        {
            _host.SetRows(items);
        }

        private void CopyToClipboard()
        {
            // The first line holds the column names. Each following line holds one entry, with its
            // fields joined by tabs and missing values left empty.
            var sb = new List<string>();
            var headers = new[] { "Time", "Severity", "Source", "Line", "Method", "Elapsed", "Message" };
            sb.Add(string.Join("\t", headers));

            foreach (var item in Logging.Items)
            {
                string[] row =
                [
                    item.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    item.Severity.ToString(),
                    Path.GetFileNameWithoutExtension(item.CallerFile) ?? string.Empty,
                    item.CallerLine?.ToString() ?? string.Empty,
                    item.CallerMember ?? string.Empty,
                    item.Elapsed?.TotalMilliseconds.ToString() ?? string.Empty,
                    item.Message ?? string.Empty,
                ];
                sb.Add(string.Join("\t", row));
            }

            // A clipboard failure is logged instead of thrown. The success message is logged only
            // after the copy, so it is not part of the copied text.
            try
            {
                Clipboard.SetText(string.Join(Environment.NewLine, sb));
                Logging.Info("Log copied to clipboard");
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }

        /// <summary>
        /// A blank prefix falls back to the class name. The layout is then reloaded under the new
        /// name, and the toolbar uses that same name.
        /// </summary>
        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(LogbookView) : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, nameof(LogbookView));
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
        }

        public void FlushGridSettings()
        {
            _host.SaveLayout();
        }
    }
}
