/*
 * Coordinates saving and refreshing of report spreadsheet views. Each spread gets a debouncer,
 * kept in a ConditionalWeakTable, that saves through ReportLayoutStore in one of three ways: 500
 * ms after the last ScheduleSave, when the spread unloads, or on an explicit Flush. A separate
 * weak-reference list lets FlushPendingReportWrites flush every live debouncer without keeping any
 * of them alive. Batch and method events fan out to every open ReportSpreadView. A flag set by
 * OnBatchWorkbooksLoaded defers formula recalculation until ScheduleCompleteBatchLoadRefresh
 * queues it on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Spreado.Workbooks;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Configuration;
using Valrebex.Core.CrashRecovery;
using Valrebex.WPF.Views.Report.Services;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Report.Persistence;

public static class ReportLayoutPersistence
{
    /// <summary>
    /// Keyed weakly on the spread, so a debouncer lives only as long as its spread and needs no
    /// explicit removal.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BelnoRex, LayoutSaveDebouncer>
        _saveDebouncers
            = new System.Runtime.CompilerServices.ConditionalWeakTable<BelnoRex, LayoutSaveDebouncer>();

    /// <summary>
    /// Guards only _debouncersForFlush; lookups in _saveDebouncers do not take this lock.
    /// </summary>
    private static readonly object _debouncerFlushLock = new object();

    /// <summary>
    /// Weak references keep this list from holding debouncers alive. Dead entries are pruned on
    /// every registration and every flush-all.
    /// </summary>
    private static readonly System.Collections.Generic.List<System.WeakReference<LayoutSaveDebouncer>>
        _debouncersForFlush
            = new System.Collections.Generic.List<System.WeakReference<LayoutSaveDebouncer>>();

    /// <summary>
    /// Set after batch workbooks load and cleared only by CompleteBatchLoadRefresh. It is read
    /// without a lock, hence volatile.
    /// </summary>
    private static volatile bool _pendingValrebexFormulaRefreshAfterBatch;

    internal static bool IsBatchFormulaRecalcPending => _pendingValrebexFormulaRefreshAfterBatch;

    /// <summary>
    /// Writes immediately and bypasses the debouncer, so a pending debounced save is neither
    /// cancelled nor marked clean.
    /// </summary>
    public static void Save(BelnoRex spread, ReportPersistenceContext context)
    {
        ReportLayoutStore.Save(spread, context);
    }

    /// <summary>
    /// Does nothing for a spread that never had ScheduleSave called with a persistable context.
    /// </summary>
    public static void Flush(BelnoRex spread)
    {
        if (_saveDebouncers.TryGetValue(spread, out LayoutSaveDebouncer debouncer))
        {
            debouncer.Flush();
        }
    }

    /// <summary>
    /// Returns false for spreads without a debouncer.
    /// </summary>
    public static bool HasPendingChanges(BelnoRex spread)
    {
        return _saveDebouncers.TryGetValue(spread, out LayoutSaveDebouncer debouncer) && debouncer.HasPendingChanges;
    }

    public static void MarkClean(BelnoRex spread)
    {
        if (_saveDebouncers.TryGetValue(spread, out LayoutSaveDebouncer debouncer))
        {
            debouncer.MarkClean();
        }
    }

    public static void CancelPendingSave(BelnoRex spread)
    {
        if (_saveDebouncers.TryGetValue(spread, out LayoutSaveDebouncer debouncer))
        {
            debouncer.CancelPending();
        }
    }

    /// <summary>
    /// Drops any pending save instead of writing it under the old or the new context.
    /// </summary>
    internal static void ReplacePendingContext(BelnoRex spread, ReportPersistenceContext context)
    {
        if (_saveDebouncers.TryGetValue(spread, out LayoutSaveDebouncer debouncer))
        {
            debouncer.ReplaceContext(context);
        }
    }

    public static void ReloadAllOpenReports()
    {
        ReportSpreadView[] reportViews = BaseView.AllViews.OfType<ReportSpreadView>().ToArray();
        foreach (ReportSpreadView reportView in reportViews)
        {
            reportView.ScheduleReloadFromDisk();
        }
    }

    /// <summary>
    /// Queued at ApplicationIdle; silently does nothing when there is no current Application or
    /// dispatcher.
    /// </summary>
    public static void ScheduleReloadAllOpenReports()
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, ReloadAllOpenReports);
    }

    /// <summary>
    /// For each view, the workbook is reloaded first, then the selector is refreshed and an example
    /// workbook is created if none exists. Only after all views are handled is the recalculation
    /// flag raised.
    /// </summary>
    public static void OnBatchWorkbooksLoaded()
    {
        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>().ToArray())
        {
            reportView.ReloadWorkbookFromDiskForCurrentLayout();
            reportView.RefreshWorkbookSelectorItems(selectCurrent: true);
            reportView.CreateExampleWorkbookIfEmpty();
        }

        _pendingValrebexFormulaRefreshAfterBatch = true;
    }

    public static void OnNewBatchCreated()
    {
        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>().ToArray())
        {
            reportView.ResetWorkbookForNewBatch();
        }
    }

    public static void OnMethodLoaded()
    {
        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>().ToArray())
        {
            reportView.CreateExampleWorkbookIfEmpty();
        }
    }

    public static void EnsureDefaultTemplatesForOpenReports()
    {
        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>().ToArray())
        {
            reportView.CreateExampleWorkbookIfEmpty();
        }
    }

    public static void ScheduleEnsureDefaultTemplatesForOpenReports()
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        // Queued twice, once at Loaded priority and again at ApplicationIdle, so
        // CreateExampleWorkbookIfEmpty runs on every open view in both passes.
        dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, EnsureDefaultTemplatesForOpenReports);
        dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, EnsureDefaultTemplatesForOpenReports);
    }

    public static void ScheduleCompleteBatchLoadRefresh()
    {
        // Returns early so nothing is queued when no batch load is awaiting recalculation.
        if (!_pendingValrebexFormulaRefreshAfterBatch)
            return;

        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, CompleteBatchLoadRefresh);
    }

    private static void CompleteBatchLoadRefresh()
    {
        // Checked again because several refreshes may be queued before the first one runs; only
        // the first recalculates.
        if (!_pendingValrebexFormulaRefreshAfterBatch)
            return;

        // Cleared before the loop, so a recalculation that throws is not retried by a later
        // schedule.
        _pendingValrebexFormulaRefreshAfterBatch = false;

        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>().ToArray())
        {
            reportView.RecalculateValrebexFormulas();
        }
    }

    internal static void FlushPendingReportWrites()
    {
        LayoutSaveDebouncer[] debouncers;
        // The live debouncers are copied out under the lock and flushed outside it, so saves never
        // run while the lock is held.
        lock (_debouncerFlushLock)
        {
            PruneDeadDebouncers_NoLock();
            debouncers = _debouncersForFlush
                .Select(wr => wr.TryGetTarget(out LayoutSaveDebouncer debouncer) ? debouncer : null)
                .Where(d => d != null)
                .Cast<LayoutSaveDebouncer>()
                .ToArray();
        }

        foreach (LayoutSaveDebouncer debouncer in debouncers)
        {
            debouncer.Flush();
        }

        // Runs after the debounced layout saves, and view state is flushed last.
        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>())
        {
            reportView.FlushReportDocument();
        }

        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>())
        {
            reportView.FlushViewState();
        }
    }

    public static void ScheduleSave(BelnoRex spread, ReportPersistenceContext context)
    {
        // Returns before any debouncer is created, so a non-persistable context registers nothing.
        if (!context.CanPersist)
            return;

        // The first schedule for a spread creates its debouncer and adds it to both the table and
        // the flush list.
        if (!_saveDebouncers.TryGetValue(spread, out LayoutSaveDebouncer debouncer))
        {
            debouncer = new LayoutSaveDebouncer(spread);
            _saveDebouncers.Add(spread, debouncer);
            RegisterDebouncerForFlush(debouncer);
        }

        debouncer.Schedule(context);
    }

    private static void RegisterDebouncerForFlush(LayoutSaveDebouncer debouncer)
    {
        lock (_debouncerFlushLock)
        {
            PruneDeadDebouncers_NoLock();
            _debouncersForFlush.Add(new System.WeakReference<LayoutSaveDebouncer>(debouncer));
        }
    }

    private static void PruneDeadDebouncers_NoLock()
    {
        for (int i = _debouncersForFlush.Count - 1; i >= 0; i--)
        {
            if (!_debouncersForFlush[i].TryGetTarget(out _))
            {
                _debouncersForFlush.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Timer ticks on the spread's dispatcher at Background priority. Each Schedule restarts it, so
    /// edits at 0, 300 and 600 ms produce a single save at about 1100 ms.
    /// </summary>
    private sealed class LayoutSaveDebouncer
    {
        private readonly BelnoRex _spread;
        private readonly System.Windows.Threading.DispatcherTimer _timer;
        private ReportPersistenceContext _context;
        private bool _hookedUnloaded;
        private bool _hasPendingChanges;

        public bool HasPendingChanges => _hasPendingChanges;

        public void MarkClean()
        {
            _hasPendingChanges = false;
        }

        public void CancelPending()
        {
            _timer.Stop();
            _hasPendingChanges = false;
        }

        /// <summary>
        /// Stops the timer and clears the pending flag, so the new context is used only by a later
        /// Schedule.
        /// </summary>
        internal void ReplaceContext(ReportPersistenceContext context)
        {
            _context = context;
            _hasPendingChanges = false;
            _timer.Stop();
        }

        public LayoutSaveDebouncer(BelnoRex spread)
        {
            _spread = spread;
            _timer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Background,
                spread.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            _timer.Tick += OnTick;
        }

        /// <summary>
        /// Subscribes to Unloaded once, on the first Schedule, so unloading the spread flushes any
        /// pending save.
        /// </summary>
        private void EnsureUnloadedHook()
        {
            if (_hookedUnloaded)
                return;

            _hookedUnloaded = true;
            _spread.Unloaded += (_, _) => Flush();
        }

        public void Schedule(ReportPersistenceContext context)
        {
            EnsureUnloadedHook();
            _context = context;
            _hasPendingChanges = true;
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// A pending change under a context that can no longer persist is discarded. If Save
        /// throws, the pending flag stays set and no batch-modified notification is sent.
        /// </summary>
        public void Flush()
        {
            _timer.Stop();
            if (!_hasPendingChanges || !_context.CanPersist)
            {
                _hasPendingChanges = false;
                return;
            }

            ReportLayoutPersistence.Save(_spread, _context);
            _hasPendingChanges = false;
            ReportBatchDirtyNotifier.NotifyBatchModified(_spread);
        }

        private void OnTick(object sender, EventArgs e)
        {
            Flush();
        }
    }
}
