/*
 * Lists the current batch's navigation bookmarks in a grid and lets the user add, open, remove or
 * clear them. Rows are rebuilt from BatchInfo.Values.NavigationBookmarks when the panel loads and
 * on each batch DataChanged. Each row pairs a stored bookmark with the compound resolved from its
 * sample path and analyte name. Opening a bookmark, by double-click or from the toolbar, copies
 * its sample path, analyte and layout preset into a new SampleCompoundPosition, applies it to the
 * results grid and refreshes the navigation UI. Edits act on the bookmark collection directly or
 * through BatchUiNavigationService.
 */
using Fast.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Valrebex.Core;
using Valrebex.Core.Models;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Grids;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;
using System.Windows.Input;
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views
{
    public partial class ResultBookmarksSidePanel : BaseView
    {

        private readonly FastGridHost _host;

        public ResultBookmarksSidePanel(string title)
            : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            // The key string matches the fallback name used by the settings methods below.
            _host = new FastGridHost(
                BookmarksGridControl,
                "ResultBookmarksSidePanel",
                FastBookmarksCatalog.Create(),
                () => Window.GetWindow(this),
                title);

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Bookmarks";
            ToolBarHost.Strip.HeaderFallback = "Bookmarks";
            ToolBarHost.Strip.AddIcon("\uE734", "ToolBar.AddBookmark", "Bookmark current sample and compound", AddBookmark);
            ToolBarHost.Strip.AddIcon("\uE111", "ToolBar.Go", "Go to selected bookmark", BookmarkGo);
            ToolBarHost.Strip.AddIcon("\uE894", "ToolBar.ClearAll", "Clear all bookmarks", BookmarksClearAll);
            ToolBarHost.Strip.AddIcon("\uE75C", "ToolBar.RemoveSelected", "Remove selected bookmark", BookmarksRemoveSelected);

            // Preview tunnelling lets the double-click be handled before the grid reacts to it.
            BookmarksGridControl.PreviewMouseDown += BookmarksGrid_PreviewMouseDown;

            // The first fill waits for Loaded, so the rows match the batch at the time the panel
            // is shown.
            Loaded += (_, _) => SyncBookmarksPanel();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "ResultBookmarksSidePanel" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "ResultBookmarksSidePanel");
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "ResultBookmarksSidePanel" : newTitle);
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            // ApplicationContext.Batch is dereferenced without a check, so a batch must be set
            // whenever this is called with either value.
            if (add)
                ApplicationContext.Batch.Data.DataChanged += OnBatchDataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= OnBatchDataChanged;
        }

        private void OnBatchDataChanged(object sender)
        {            
            // Every data change rebuilds all rows, whatever part of the batch changed.
            SyncBookmarksPanel();
        }

        public void SyncBookmarksPanel()
        {
            SyncBookmarksDataSource();
        }

        public void FlushGridSettings()
        {
            _host.SaveLayout();
        }

        private void BookmarksGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2 || e.ChangedButton != MouseButton.Left)
                return;
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            // Nothing is applied when no results grid host is returned.
            var host = ResultNavigationPanelHelpers.TryGetResultsGridOrWarn();
            if (host == null)
                return;
            // The three fields are copied into a new position object, so the stored bookmark
            // itself is not handed to the results grid.
            host.ApplyPersistedSampleCompound(new SampleCompoundPosition
            {
                SampleRelativeFilePath = current.Source.SampleRelativeFilePath,
                AnalyteName = current.Source.AnalyteName,
                LayoutPresetFileName = current.Source.LayoutPresetFileName
            });
            ResultNavigationUi.RefreshAll();
            // Handled is set only after a successful jump; early returns leave the click to the
            // grid.
            e.Handled = true;
        }

        private void SyncBookmarksDataSource()
        {
            // With no batch or no batch info, the grid gets an empty array instead of keeping rows
            // from the previous batch.
            var bi = ApplicationContext.Batch?.BatchInfo;
            if (bi == null)
            {
                _host.SetRows(Array.Empty<BookmarkGridRow>());
                return;
            }
            // Creates the collection if it is missing, so later Remove and append calls have a
            // list to work on; this writes to the batch values even on a plain refresh.
            bi.Values.NavigationBookmarks ??= new ObservableCollection<SampleCompoundBookmark>();
            // The compound is resolved again on each sync, so rows follow the current batch
            // contents. The bookmark object is kept as the row's Source for the go and remove
            // actions.
            var rows = bi.Values.NavigationBookmarks
                .Select(b => new BookmarkGridRow(b, ResultNavigationResolve.TryResolveCompound(b.SampleRelativeFilePath, b.AnalyteName)))
                .ToList();
            _host.SetRows(rows);
        }

        

        private void BookmarksClearAll()
        {
            // The owner is resolved so the confirmation dialog is parented to this panel's window.
            var owner = WindowOwnerHelper.ResolveOwner(this);
            var bms = ApplicationContext.Batch?.BatchInfo?.Values.NavigationBookmarks;
            // With no bookmarks the user is not asked at all.
            if (bms == null || bms.Count <= 0)
                return;
            // Any answer other than Yes cancels the clear.
            if (WpfMessageBox.Show(owner, "Remove all bookmarks for this batch?", "Bookmarks", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            BatchUiNavigationService.ClearAllBookmarks();
            // The grid is synced right after the clear instead of waiting for a data change.
            SyncBookmarksPanel();
        }

        private void BookmarksRemoveSelected()
        {
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            // Removes the exact bookmark object wrapped by the row. The null-conditionals make
            // this a no-op when the batch or the collection is gone.
            ApplicationContext.Batch?.BatchInfo?.Values.NavigationBookmarks?.Remove(current.Source);
            // Saving is scheduled rather than done here. This method does not call
            // SyncBookmarksPanel, so the grid changes through RefreshAll or a later DataChanged.
            BatchUiNavigationService.SchedulePersistBatchInfoValues();
            ResultNavigationUi.RefreshAll();
        }

        private void BookmarkGo()
        {
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            var host = ResultNavigationPanelHelpers.TryGetResultsGridOrWarn();
            if (host == null)
                return;
            // Same jump as the double-click path, without marking any event handled.
            host.ApplyPersistedSampleCompound(new SampleCompoundPosition
            {
                SampleRelativeFilePath = current.Source.SampleRelativeFilePath,
                AnalyteName = current.Source.AnalyteName,
                LayoutPresetFileName = current.Source.LayoutPresetFileName
            });
            ResultNavigationUi.RefreshAll();
        }

        private void AddBookmark()
        {
            // On failure the service's reason is shown, and a null reason falls back to a generic
            // message. On success no explicit sync happens here.
            if (!BatchUiNavigationService.TryAppendBookmarkFromCurrentCoordinators(out var reason))
                WpfMessageBox.Show(reason ?? "Could not add bookmark.", "Bookmark", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool TryGetCurrentRecord(out BookmarkGridRow record)
        {
            record = FastGridRowMap.GetCurrentRecord<BookmarkGridRow>(BookmarksGridControl);
            return record != null;
        }
    }
}
