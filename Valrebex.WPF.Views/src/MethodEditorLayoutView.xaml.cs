/*
 * Lists the saved method editor layout presets in a grid and offers toolbar actions to save, save
 * as, restore, delete and refresh them. Each action reads the grid's current row and works through
 * the containing window, cast to IMethodEditorLayoutHost; the actions that need that host return
 * quietly when the window is not one. Layouts are loaded through TryLoadSaved, which picks between
 * the auto-snapshot and the saved version of a preset. After every change the rows are rebuilt
 * from MethodEditorLayoutArchiveService.ListSavedLayouts, so the grid reflects the files on disk.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    public partial class MethodEditorLayoutView : UserControl
    {
        /// <summary>
        /// Used as the view user name both when the grid host is built and again in
        /// LoadGridSettings, so grid and toolbar settings share one key.
        /// </summary>
        const string ViewUserName = "MethodEditorLayout";
        readonly FastGridHost _host;

        public MethodEditorLayoutView()
        {
            FastAppServices.Initialize();
            InitializeComponent();
            // Built after InitializeComponent, because LayoutsGridControl exists only once the
            // XAML has been loaded.
            _host = new FastGridHost(
                LayoutsGridControl,
                "MethodEditorLayoutView",
                Suite.Catalogs.FastMethodEditorLayoutCatalog.Create(),
                () => Window.GetWindow(this),
                ViewUserName);
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Layouts";
            ToolBarHost.Strip.HeaderFallback = "Layouts";

            ToolBarHost.Strip.AddIcon("\uE74E", "ToolBar.SaveLayout",
                "Save (commit current live state to the Saved version of the active or selected layout)", Save);
            ToolBarHost.Strip.AddIcon("\uE792", "ToolBar.SaveLayoutAs",
                "Save current layout as a new named preset…", SaveAs);
            ToolBarHost.Strip.AddSeparator();
            ToolBarHost.Strip.AddIcon("\uE111", "ToolBar.RestoreLayout",
                "Load the selected version (Saved or Auto-saved). Silently snapshots current layout first.", Restore);
            ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete",
                "Delete", Delete);
            ToolBarHost.Strip.AddSeparator();
            ToolBarHost.Strip.AddIcon("\uE72C", "Dialog.Refresh", "Refresh", RefreshList);

            // The preview event reaches this view before the grid handles the click, and the
            // handler marks a processed double-click as handled.
            LayoutsGridControl.PreviewMouseDown += LayoutsGrid_PreviewMouseDown;

            // Lets rows be dragged out as files, using each row's FilePath.
            FileListDrag.Attach<MethodEditorLayoutRow>(LayoutsGridControl, row => row.FilePath);

            // The list is filled on Loaded rather than in the constructor.
            Loaded += (_, _) => RefreshList();
        }

        /// <summary>
        /// Sets the view user name before loading, so the grid layout is read under that name.
        /// </summary>
        public void LoadGridSettings()
        {
            _host.SetViewUserName(ViewUserName);
            _host.LoadLayout();
            ToolBarHost.Initialize(ViewUserName, "MethodEditorLayoutView", null);
        }

        public void FlushGridSettings()
        {
            _host.SaveLayout();
        }

        /// <summary>
        /// Rebuilds every row on each call, one row per (path, manifest) pair; an empty listing
        /// clears the grid.
        /// </summary>
        public void RefreshList()
        {
            var rows = new System.Collections.Generic.List<MethodEditorLayoutRow>();
            foreach ((string filePath, WorkspaceLayoutManifest manifest) in MethodEditorLayoutArchiveService.ListSavedLayouts())
                rows.Add(new MethodEditorLayoutRow(filePath, manifest));
            _host.SetRows(rows);
        }

        void LayoutsGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click loads a layout; single clicks fall through to normal
            // grid selection.
            if (e.ChangedButton != MouseButton.Left || e.ClickCount != 2)
                return;
            if (!TryGetCurrentRecord(out var row) || row == null)
                return;
            if (ResolveHost() == null)
                return;

            // An index outside VisibleKeys, such as -1, counts as not the saved column. For
            // example, if VisibleKeys[2] is SavedUtcText and column 2 is current, preferAuto
            // becomes false and the saved version loads.
            int column = LayoutsGridControl.Selection.Current.Column;
            bool savedColumn = column >= 0 && column < _host.VisibleKeys.Count
                                          && string.Equals(_host.VisibleKeys[column].PropertyName, "SavedUtcText", System.StringComparison.Ordinal);

            TryLoadSaved(row, preferAuto: !savedColumn);
            RefreshList();
            e.Handled = true;
        }

        /// <summary>
        /// Overwrites the selected preset file with the live state, then clears that preset's
        /// auto-snapshot. Without the clear, a later Restore would find the snapshot through
        /// HasAutoSnapshot and load it instead of what was just saved.
        /// </summary>
        void Save()
        {
            var host = ResolveHost();
            if (host == null)
                return;

            if (!TryGetCurrentRecord(out var row) || row == null)
                return;

            // Called before writing, as in DoSaveAs, so the host is ready for the capture.
            host.PrepareLayoutPresetCapture();
            MethodEditorLayoutArchiveService.OverwritePresetFromActive(row.FilePath);
            MethodEditorLayoutArchiveService.ClearAutoSnapshot(
                MethodEditorLayoutArchiveService.GetBaselineKey(Path.GetFileName(row.FilePath)));
            RefreshList();
        }

        void SaveAs()
        {
            var owner = Window.GetWindow(this);
            var host = ResolveHost();
            if (host == null)
                return;
            DoSaveAs(owner, host);
        }

        void DoSaveAs(Window owner, IMethodEditorLayoutHost host)
        {
            // A cancelled, empty or whitespace-only answer ends the save without a message.
            string name = FastInputDialog.Prompt(owner, "Save method editor layout", "Layout name:", "Method layout", true);
            if (string.IsNullOrWhiteSpace(name))
                return;
            // The trimmed name goes into the manifest; only the sanitized form is used for the
            // file name, and an empty result is rejected.
            name = name.Trim();
            string safe = Utilities.MethodEditorLayoutArchiveService.SanitizeFileName(name);
            if (string.IsNullOrEmpty(safe))
            {
                WpfMessageBox.Show(owner, "Invalid layout name.", "Layout", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Reusing a name targets the same .qtl file. That file's Priority and Comment are
            // carried over, and a new file gets 10 and an empty comment.
            string path = Path.Combine(Utilities.MethodEditorLayoutPaths.PresetsDirectory, safe + ".qtl");
            host.PrepareLayoutPresetCapture();
            var existing = Utilities.MethodEditorLayoutArchiveService.TryReadManifest(path);
            var manifest = new Utilities.WorkspaceLayoutManifest
            {
                Name = name,
                Priority = existing?.Priority ?? 10,
                Comment = existing?.Comment ?? string.Empty,
            };
            // On a write error the message is shown and the list is not refreshed.
            try
            {
                Utilities.MethodEditorLayoutArchiveService.SaveActiveWorkspaceToZip(path, manifest);
                RefreshList();
            }
            catch (System.Exception ex)
            {
                WpfMessageBox.Show(owner, ex.Message, "Layout", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Passes preferAuto true, so a silent auto-snapshot wins over the saved version when one
        /// exists.
        /// </summary>
        void Restore()
        {
            if (!TryGetCurrentRecord(out var row) || row == null)
                return;
            TryLoadSaved(row, preferAuto: true);
            RefreshList();
        }

        void Delete()
        {
            var owner = Window.GetWindow(this);
            if (!TryGetCurrentRecord(out var row) || row == null)
            {
                WpfMessageBox.Show(owner, "Select a saved layout to delete.", "Layout", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only an explicit Yes deletes; closing the box or choosing No leaves the file.
            if (WpfMessageBox.Show(owner, $"Delete saved layout \"{row.Manifest.Name}\"?", "Layout", MessageBoxButton.YesNo, MessageBoxImage.Question)
                != MessageBoxResult.Yes)
                return;
            try
            {
                // File errors, such as a locked file, are caught and shown rather than thrown.
                File.Delete(row.FilePath);
                RefreshList();
            }
            catch (System.Exception ex)
            {
                WpfMessageBox.Show(owner, ex.Message, "Layout", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>Prefers the silent auto-snapshot when it exists (handles auto-snap Restore click).</summary>
        void TryLoadSaved(Utilities.MethodEditorLayoutRow row, bool preferAuto)
        {
            var host = ResolveHost();
            if (host == null)
                return;
            // The key is derived from the file name alone, so the directory part of FilePath plays
            // no role.
            string baselineKey = MethodEditorLayoutArchiveService.GetBaselineKey(Path.GetFileName(row.FilePath));
            // Both branches load the same file; the snapshot flag is true only when preferAuto is
            // set and a snapshot exists for the key.
            if (preferAuto && MethodEditorLayoutArchiveService.HasAutoSnapshot(baselineKey))
            {
                host.LoadLayoutPreset(row.FilePath, useAutoSnapshotIfExists: true);
                return;
            }
            host.LoadLayoutPreset(row.FilePath, useAutoSnapshotIfExists: false);
        }

        /// <summary>
        /// Returns null when the window is missing or does not implement IMethodEditorLayoutHost.
        /// </summary>
        IMethodEditorLayoutHost ResolveHost()
        {
            return Window.GetWindow(this) as IMethodEditorLayoutHost;
        }

        /// <summary>
        /// Succeeds only when the grid's current record is a MethodEditorLayoutRow; callers still
        /// guard against null.
        /// </summary>
        bool TryGetCurrentRecord(out MethodEditorLayoutRow? record)
        {
            record = FastGridRowMap.GetCurrentRecord<MethodEditorLayoutRow>(LayoutsGridControl);
            return record != null;
        }
    }
}
