/*
 * Lists the batch's navigation history in a grid, marks the entry at NavigationHistoryIndex as
 * current, and lets the user jump to, remove or clear entries. Rows are rebuilt when the panel
 * loads and on every batch DataChanged. Each row carries its list index, so later actions address
 * NavigationHistory directly and must re-check the bounds. A jump first moves the index and then
 * applies the stored entry to the results grid between EnterSuppressNavigationRecord and
 * ExitSuppressNavigationRecord. Removing an entry shifts the index so it keeps pointing at the
 * same entry, or at a neighbour when the current entry is the one deleted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Valrebex.Core;
using Valrebex.WPF.Views.Grids;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views
{
    public partial class ResultHistorySidePanel : BaseView
    {

        private readonly FastGridHost _host;

        public ResultHistorySidePanel(string title)
            : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            _host = new FastGridHost(
                HistoryGridControl,
                "ResultHistorySidePanel",
                FastHistoryCatalog.Create(),
                () => Window.GetWindow(this),
                title);

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.History";
            ToolBarHost.Strip.HeaderFallback = "History";
            ToolBarHost.Strip.AddIcon("\uE111", "ToolBar.Go", "Go to selected history entry", HistoryGo);
            ToolBarHost.Strip.AddIcon("\uE894", "ToolBar.ClearAll", "Remove all history entries for this batch", HistoryClearAll);
            ToolBarHost.Strip.AddIcon("\uE75C", "ToolBar.RemoveSelected", "Remove the selected history entry", HistoryRemoveSelected);

            // Preview tunnelling lets the double-click be taken before the grid handles it.
            HistoryGridControl.PreviewMouseDown += HistoryGrid_PreviewMouseDown;

            Loaded += (_, _) => SyncHistoryPanel();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "ResultHistorySidePanel" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "ResultHistorySidePanel");
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "ResultHistorySidePanel" : newTitle);
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            // ApplicationContext.Batch must be set whenever this runs, because it is dereferenced
            // without a check.
            if (add)
                ApplicationContext.Batch.Data.DataChanged += OnBatchDataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= OnBatchDataChanged;
        }

        private void OnBatchDataChanged(object sender)
        {       
                SyncHistoryPanel();
        }

        public void SyncHistoryPanel()
        {
            SyncHistoryDataSource();
        }

        public void FlushGridSettings()
        {
            _host.SaveLayout();
        }

        private void HistoryGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2 || e.ChangedButton != MouseButton.Left)
                return;
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            ApplyHistoryRow(current);
            e.Handled = true;
        }

        private void SyncHistoryDataSource()
        {
            var bi = ApplicationContext.Batch?.BatchInfo;
            var hist = bi?.Values.NavigationHistory;
            // A null history and an empty history both leave the grid empty.
            if (hist == null || hist.Count <= 0)
            {
                _host.SetRows(Array.Empty<HistoryGridRow>());
                return;
            }
            // Read once for all rows; an index of -1, or any value outside the list, marks no row
            // as current.
            int curIx = bi.Values.NavigationHistoryIndex;
            List<HistoryGridRow> rows = new List<HistoryGridRow>();
            // Index = i ties each row to its list position. If the list changes before the next
            // sync, that index can be stale, which is why ApplyHistoryRow and
            // HistoryRemoveSelected check its bounds.
            for (int i = 0; i < hist.Count; i++)
            {
                var p = hist[i];
                var c = ResultNavigationResolve.TryResolveCompound(p.SampleRelativeFilePath, p.AnalyteName);
                rows.Add(new HistoryGridRow
                {
                    Index = i,
                    Position = p,
                    IsCurrent = i == curIx,
                    Resolved = c
                });
            }

            _host.SetRows(rows);
        }

        private void ApplyHistoryRow(HistoryGridRow row)
        {
            var bi = ApplicationContext.Batch?.BatchInfo;
            var hist = bi?.Values.NavigationHistory;
            // Rejects a row whose index no longer fits the list, for example after entries were
            // removed since the last sync.
            if (hist == null || row.Index < 0 || row.Index >= hist.Count)
                return;
            var host = ResultNavigationPanelHelpers.TryGetResultsGridOrWarn();
            if (host == null)
                return;
            // The current index moves before the grid is changed and stays moved even if applying
            // the position throws.
            bi.Values.NavigationHistoryIndex = row.Index;
            // The try/finally makes sure every Enter is matched by an Exit, even when applying or
            // refreshing throws.
            BatchUiNavigationService.EnterSuppressNavigationRecord();
            try
            {
                // The stored history entry is passed as it is; bookmarks, by contrast, are copied
                // into a new position object.
                host.ApplyPersistedSampleCompound(hist[row.Index]);
                BatchUiNavigationService.SchedulePersistBatchInfoValues();
                ResultNavigationUi.RefreshAll();
            }
            finally
            {
                BatchUiNavigationService.ExitSuppressNavigationRecord();
            }
        }

        private void HistoryGo()
        {
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            ApplyHistoryRow(current);
        }

        private void HistoryClearAll()
        {
            // The grid is synced right after the clear instead of waiting for a data change.
            BatchUiNavigationService.ClearNavigationHistory();
            SyncHistoryPanel();
        }

        private void HistoryRemoveSelected()
        {
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            var bi = ApplicationContext.Batch?.BatchInfo;
            var hist = bi?.Values.NavigationHistory;
            if (hist == null || current.Index < 0 || current.Index >= hist.Count)
                return;
            int removeIx = current.Index;
            // Captured before RemoveAt, because the removal shifts every later entry down by one.
            bool wasCurrent = bi.Values.NavigationHistoryIndex == removeIx;
            hist.RemoveAt(removeIx);
            // Example with 5 entries and current index 3. Removing 3 keeps index min(3,3)=3, which
            // is now the next entry. Removing 1 decrements the index to 2, the same entry as
            // before. Removing 4 gives min(3,3)=3, unchanged. If current is 4 and 4 is removed,
            // the index becomes min(4,3)=3. An emptied list gets -1.
            if (hist.Count == 0)
                bi.Values.NavigationHistoryIndex = -1;
            else if (wasCurrent)
                bi.Values.NavigationHistoryIndex = Math.Min(removeIx, hist.Count - 1);
            else if (removeIx < bi.Values.NavigationHistoryIndex)
                bi.Values.NavigationHistoryIndex--;
            else
                bi.Values.NavigationHistoryIndex = Math.Min(bi.Values.NavigationHistoryIndex, hist.Count - 1);
            // Saving is scheduled, and RefreshAll is left to update the views; this method does
            // not resync the panel itself.
            BatchUiNavigationService.SchedulePersistBatchInfoValues();
            ResultNavigationUi.RefreshAll();
        }

        private bool TryGetCurrentRecord(out HistoryGridRow record)
        {
            record = FastGridRowMap.GetCurrentRecord<HistoryGridRow>(HistoryGridControl);
            return record != null;
        }
        
    }
}
