/*
 * Keeps a per-batch navigation history and a bookmark list of sample and analyte positions, each
 * tagged with the workspace layout preset, and writes them back to the batch file after a short
 * delay. Recording reads the current sample and analyte from the selection coordinators. Back and
 * forward move an index through the history and apply that entry to the loaded results grid while
 * recording is suppressed. Changes restart a 500 ms dispatcher timer whose tick writes the batch
 * info values into the batch zip. Static flags and counters let other code request a restore from
 * saved state or suppress recording and layout reloads.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Data.PersistentServices.Services;
using InfoValues = Valrebex.Core.Models.BatchFile.InfoValues;

namespace Valrebex.WPF.Views.Utilities;

public static class BatchUiNavigationService
{
    /// <summary>
    /// History is trimmed from its oldest end once it exceeds this many entries.
    /// </summary>
    public const int MaxNavigationHistoryEntries = 10;

    /// <summary>
    /// Counts nested Enter/Exit calls; any nonzero value suppresses recording. Interlocked keeps
    /// the count right across threads.
    /// </summary>
    private static int _suppressRecord;
    /// <summary>
    /// Created lazily on the first scheduled write and reused after that.
    /// </summary>
    private static DispatcherTimer _persistTimer;
    /// <summary>
    /// Volatile so a flag set on one thread is seen by a reader on another.
    /// </summary>
    private static volatile bool _pendingRestoreFromBatch;
    /// <summary>
    /// A one-shot position, handed out once by TryConsumePendingNavigationPosition.
    /// </summary>
    private static SampleCompoundPosition _pendingNavigationPosition;
    /// <summary>
    /// Same nesting counter as _suppressRecord, but it blocks TryRestoreLayoutForNavigation.
    /// </summary>
    private static int _suppressLayoutRestore;

    public static void RequestRestoreFromPersistedState() => _pendingRestoreFromBatch = true;

    public static bool IsRestorePending => _pendingRestoreFromBatch;

    public static void ClearRestorePending()
    {
        _pendingRestoreFromBatch = false;
        _pendingNavigationPosition = null;
    }

    public static void RequestRestoreFromPersistedPosition(SampleCompoundPosition position)
    {
        // Only the sample path, analyte name and layout preset are copied, so later changes to the
        // caller's object do not alter the pending one.
        _pendingNavigationPosition = new SampleCompoundPosition
        {
            SampleRelativeFilePath = position.SampleRelativeFilePath,
            AnalyteName = position.AnalyteName,
            LayoutPresetFileName = position.LayoutPresetFileName
        };
    }

    public static bool TryConsumePendingNavigationPosition(out SampleCompoundPosition position)
    {
        // Clears the slot as it reads it, so each request is consumed at most once.
        position = _pendingNavigationPosition;
        _pendingNavigationPosition = null;
        return position is not null;
    }

    public static void EnterSuppressNavigationRecord() => Interlocked.Increment(ref _suppressRecord);

    public static void ExitSuppressNavigationRecord() => Interlocked.Decrement(ref _suppressRecord);

    private static bool IsRecordSuppressed => Volatile.Read(in _suppressRecord) != 0;

    public static bool IsNavigationRecordSuppressed => IsRecordSuppressed;

    public static bool IsLayoutRestoreSuppressed => Volatile.Read(in _suppressLayoutRestore) != 0;

    public static void EnterSuppressLayoutRestore() => Interlocked.Increment(ref _suppressLayoutRestore);

    public static void ExitSuppressLayoutRestore() => Interlocked.Decrement(ref _suppressLayoutRestore);

    /// <summary>
    /// Appends the current sample and analyte to the history unless they equal the entry at the
    /// index, then schedules a write and refreshes the navigation UI.
    /// </summary>
    public static void RecordCurrentNavigationStateIfChanged()
    {
        if (IsRecordSuppressed)
        {
            return;
        }

        BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
        if (batchInfo is null)
        {
            return;
        }

        string samplePath = SampleSelectionCoordinator.Current.CurrentRelativePath;
        if (string.IsNullOrWhiteSpace(samplePath))
        {
            return;
        }

        string analyteName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.Item2;
        if (string.IsNullOrWhiteSpace(analyteName))
        {
            return;
        }

        InfoValues v = batchInfo.Values;
        v.NavigationHistory ??= [];

        SampleCompoundPosition current = new()
        {
            SampleRelativeFilePath = samplePath,
            AnalyteName = analyteName,
            LayoutPresetFileName = WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName
        };

        // The layout preset is ignored here: revisiting the same sample and analyte under another
        // layout records nothing.
        if (v.NavigationHistoryIndex >= 0 && v.NavigationHistoryIndex < v.NavigationHistory.Count)
        {
            SampleCompoundPosition tip = v.NavigationHistory[v.NavigationHistoryIndex];
            if (PathsEqual(tip.SampleRelativeFilePath, samplePath)
                && string.Equals(tip.AnalyteName, analyteName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
        }

        // Navigating after going back drops the forward entries. With [A, B, C, D] at index 1,
        // moving to E leaves [A, B] before E is added.
        if (v.NavigationHistoryIndex >= 0 && v.NavigationHistoryIndex < v.NavigationHistory.Count - 1)
        {
            int start = v.NavigationHistoryIndex + 1;
            v.NavigationHistory.RemoveRange(start, v.NavigationHistory.Count - start);
        }

        // Removes older copies of the same position so each appears once. With [A, B, C] at index
        // 2, moving to A removes A, leaving [B, C] and index 1, then A is appended.
        for (int i = v.NavigationHistory.Count - 1; i >= 0; i--)
        {
            SampleCompoundPosition item = v.NavigationHistory[i];
            if (PathsEqual(item.SampleRelativeFilePath, samplePath)
                && string.Equals(item.AnalyteName, analyteName, StringComparison.OrdinalIgnoreCase))
            {
                v.NavigationHistory.RemoveAt(i);
                if (i <= v.NavigationHistoryIndex)
                {
                    v.NavigationHistoryIndex--;
                }
            }
        }

        // The new entry becomes the tip before the size cap is applied.
        v.NavigationHistory.Add(current);
        v.NavigationHistoryIndex = v.NavigationHistory.Count - 1;
        TrimNavigationHistoryToLimit(v);

        SchedulePersistBatchInfoValues();
        ResultNavigationUi.RefreshAll();
    }

    public static bool TryAppendBookmarkFromCurrentCoordinators(out string failureMessage)
    {
        string samplePath = SampleSelectionCoordinator.Current.CurrentRelativePath;
        string analyteName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.Item2;

        if (string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(analyteName))
        {
            failureMessage = "Select a sample and compound in the result grid.";
            return false;
        }

        return TryAppendBookmark(samplePath, analyteName, out failureMessage);
    }

    public static bool TryAppendBookmark(string sampleRelativeFilePath, string analyteName, out string failureMessage)
    {
        failureMessage = null;
        if (string.IsNullOrWhiteSpace(sampleRelativeFilePath))
        {
            failureMessage = "Sample path is missing.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(analyteName))
        {
            failureMessage = "Analyte name is missing.";
            return false;
        }

        BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
        if (batchInfo is null)
        {
            failureMessage = "No batch loaded.";
            return false;
        }

        InfoValues v = batchInfo.Values;
        v.NavigationBookmarks ??= [];

        // Bookmarks are stored trimmed, and duplicates are detected by trimmed path and analyte
        // ignoring case.
        string normalizedSample = sampleRelativeFilePath.Trim();
        string normalizedAnalyte = analyteName.Trim();
        foreach (SampleCompoundBookmark existing in batchInfo.Values.NavigationBookmarks)
        {
            if (PathsEqual(existing.SampleRelativeFilePath, normalizedSample)
                && string.Equals(
                    (existing.AnalyteName ?? string.Empty).Trim(),
                    normalizedAnalyte,
                    StringComparison.OrdinalIgnoreCase))
            {
                failureMessage = "Bookmark already exists for this sample and compound.";
                return false;
            }
        }

        // Bookmarks have no size cap, unlike the history.
        batchInfo.Values.NavigationBookmarks.Add(new SampleCompoundBookmark
        {
            SampleRelativeFilePath = normalizedSample,
            AnalyteName = normalizedAnalyte,
            LayoutPresetFileName = WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName,
            CreatedUtc = DateTime.UtcNow,
        });
        SchedulePersistBatchInfoValues();
        ResultNavigationUi.RefreshAll();
        return true;
    }

    /// <summary>
    /// Drops entries from the front, shifting the index down by one per removal, then clamps it to
    /// the list. Example: 11 entries at index 10 become 10 entries at index 9. An empty list gets
    /// index -1.
    /// </summary>
    private static void TrimNavigationHistoryToLimit(InfoValues values)
    {
        System.Collections.Generic.List<SampleCompoundPosition> history = values.NavigationHistory;
        if (history is null || history.Count == 0)
        {
            return;
        }

        while (history.Count > MaxNavigationHistoryEntries)
        {
            history.RemoveAt(0);
            values.NavigationHistoryIndex--;
        }

        if (values.NavigationHistoryIndex < 0 && history.Count > 0)
        {
            values.NavigationHistoryIndex = 0;
        }

        if (history.Count == 0)
        {
            values.NavigationHistoryIndex = -1;
            return;
        }

        if (values.NavigationHistoryIndex >= history.Count)
        {
            values.NavigationHistoryIndex = history.Count - 1;
        }
    }

    public static void ClearNavigationHistory()
    {
        BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
        if (batchInfo is null)
        {
            return;
        }

        batchInfo.Values.NavigationHistory?.Clear();
        batchInfo.Values.NavigationHistoryIndex = -1;
        SchedulePersistBatchInfoValues();
        ResultNavigationUi.RefreshAll();
    }

    public static void ClearAllBookmarks()
    {
        BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
        if (batchInfo?.Values.NavigationBookmarks is null)
        {
            return;
        }

        batchInfo.Values.NavigationBookmarks.Clear();
        SchedulePersistBatchInfoValues();
        ResultNavigationUi.RefreshAll();
    }

    public static bool TryGoBackInHistory()
    {
        ResultsGridView gridView = ResultsGridView.TryFindLoadedResultsGrid();
        if (gridView is null)
        {
            return false;
        }

        BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
        System.Collections.Generic.List<SampleCompoundPosition> history = batchInfo?.Values.NavigationHistory;
        if (history is null || history.Count == 0)
        {
            return false;
        }

        // Index 0 or -1 means there is no earlier entry to go back to.
        int index = batchInfo.Values.NavigationHistoryIndex;
        if (index <= 0)
        {
            return false;
        }

        // While suppressed, RecordCurrentNavigationStateIfChanged returns at once, so applying the
        // entry to the grid cannot add or reorder history. The finally block restores the count
        // even if applying throws.
        EnterSuppressNavigationRecord();
        try
        {
            index--;
            batchInfo.Values.NavigationHistoryIndex = index;
            SampleCompoundPosition position = history[index];
            gridView.ApplyPersistedSampleCompound(position);
            SchedulePersistBatchInfoValues();
            ResultNavigationUi.RefreshAll();
            return true;
        }
        finally
        {
            ExitSuppressNavigationRecord();
        }
    }

    public static bool TryGoForwardInHistory()
    {
        ResultsGridView gridView = ResultsGridView.TryFindLoadedResultsGrid();
        if (gridView is null)
        {
            return false;
        }

        BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
        System.Collections.Generic.List<SampleCompoundPosition> history = batchInfo?.Values.NavigationHistory;
        if (history is null || history.Count == 0)
        {
            return false;
        }

        int index = batchInfo.Values.NavigationHistoryIndex;
        // Fails when the index is unset or already at the newest entry.
        if (index < 0 || index >= history.Count - 1)
        {
            return false;
        }

        EnterSuppressNavigationRecord();
        try
        {
            index++;
            batchInfo.Values.NavigationHistoryIndex = index;
            SampleCompoundPosition position = history[index];
            gridView.ApplyPersistedSampleCompound(position);
            SchedulePersistBatchInfoValues();
            ResultNavigationUi.RefreshAll();
            return true;
        }
        finally
        {
            ExitSuppressNavigationRecord();
        }
    }

    /// <summary>
    /// Debounces batch writes: each call restarts the timer, so the write happens 500 ms after the
    /// last call. Without a WPF application dispatcher nothing is scheduled.
    /// </summary>
    public static void SchedulePersistBatchInfoValues()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return;
        }

        if (dispatcher.CheckAccess())
        {
            RestartPersistTimer(dispatcher);
            return;
        }

        // Calls from other threads are marshalled, so the timer is only touched on its dispatcher
        // thread.
        dispatcher.BeginInvoke(() => RestartPersistTimer(dispatcher));
    }

    private static void PersistTick(object sender, EventArgs e)
    {
        if (_persistTimer is null)
        {
            return;
        }

        // Stopping in the tick makes each restart yield a single write.
        _persistTimer.Stop();

        try
        {
            BatchFile batchInfo = ApplicationContext.Batch?.BatchInfo;
            // Skips the write when the batch has no file path or the file no longer exists on
            // disk.
            if (string.IsNullOrWhiteSpace(batchInfo?.FilePath) || !File.Exists(batchInfo.FilePath))
            {
                return;
            }

            // The return value of the zip write is discarded, and exceptions are logged rather
            // than passed to the dispatcher.
            _ = ZipService.WriteBatchInfoValuesToZip(batchInfo);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
        }
    }

    /// <summary>
    /// Compares trimmed paths ignoring case; both arguments must be non-null.
    /// </summary>
    private static bool PathsEqual(string a, string b)
    {
        return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static void RestartPersistTimer(Dispatcher dispatcher)
    {
        if (_persistTimer is null)
        {
            // The timer is bound to the given dispatcher and ticks at Background priority.
            _persistTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, PersistTick, dispatcher);
        }
        else
        {
            // Stopping and restarting resets the interval: three calls 200 ms apart give one
            // write, 500 ms after the third.
            _persistTimer.Stop();
        }

        _persistTimer.Start();
    }

    /// <summary>
    /// Reloads the workspace from the position's layout preset. It returns false when reloads are
    /// suppressed, the preset is blank or already current, the origin's window cannot reload, or
    /// the preset file is missing.
    /// </summary>
    public static bool TryRestoreLayoutForNavigation(SampleCompoundPosition position, DependencyObject origin)
    {
        if (IsLayoutRestoreSuppressed || string.IsNullOrWhiteSpace(position.LayoutPresetFileName))
        {
            return false;
        }

        if (IsCurrentLayoutPreset(position.LayoutPresetFileName))
        {
            return false;
        }

        if (origin is null)
        {
            return false;
        }

        if (Window.GetWindow(origin) is not IWorkspaceLayoutReloadHost host)
        {
            return false;
        }

        // Stored preset names are resolved inside the presets directory.
        string presetPath = System.IO.Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, position.LayoutPresetFileName);
        if (!File.Exists(presetPath))
        {
            return false;
        }

        try
        {
            // Reload failures are logged and reported as false instead of propagating.
            host.ReloadMainWorkspaceFromPresetArchive(presetPath);
            return true;
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
            return false;
        }
    }

    /// <summary>
    /// Compares file names only, trimmed and ignoring case. A blank current preset never matches,
    /// so a reload is attempted.
    /// </summary>
    private static bool IsCurrentLayoutPreset(string layoutPresetFileName)
    {
        string current = WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName;
        if (string.IsNullOrWhiteSpace(current))
        {
            return false;
        }

        string fileName = System.IO.Path.GetFileName(layoutPresetFileName.Trim());
        return string.Equals(
            fileName,
            System.IO.Path.GetFileName(current.Trim()),
            StringComparison.OrdinalIgnoreCase);
    }
}
