/*
 * Lists saved workspace layout presets in a grid and lets the user save, save-as, create the
 * default, restore, delete and reprioritise them. Rows come from WorkspaceLayoutArchiveService
 * through RefreshList into the FastGridHost. Toolbar buttons and grid double-clicks act on the
 * current row. Loading and capturing go through the owning window only when it is an
 * IWorkspaceLayoutReloadHost, and PrepareWorkspacePresetCapture is called before each capture from
 * active settings. Before any version is loaded, the outgoing layout is snapshotted as its
 * auto-saved version. After every change, the list and ResultNavigationUi are refreshed.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Fast.Flow;
using Fast.Grid;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views;

public partial class LayoutGridView : BaseView
{
    /// <summary>
    /// Owns the grid's rows, visible columns and persisted grid layout, which are stored under
    /// ViewUserName.
    /// </summary>
    private readonly FastGridHost _host;

    public LayoutGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();

        // The window is passed as a lambda, so it is resolved when the host needs it rather than
        // at construction, when the view may not be in a window yet.
        _host = new FastGridHost(
            LayoutsGridControl,
            "LayoutGridView",
            FastLayoutCatalog.Create(),
            () => Window.GetWindow(this),
            title);

        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.Layouts";
        ToolBarHost.Strip.HeaderFallback = "Layouts";
        // Each button gets a glyph, a localisation key, a tooltip and the action it runs.
        ToolBarHost.Strip.AddIcon("\uE74E", "ToolBar.SaveLayout", "Save (commit current live state to the Saved version of the active or selected layout)", Save);
        ToolBarHost.Strip.AddIcon("\uE792", "ToolBar.SaveLayoutAs", "Save current layout as a new named preset…", SaveAs);
        ToolBarHost.Strip.AddIcon("\uE70F", "ToolBar.CreateDefaultLayout", "Create/update Default layout from current _active workspace settings", CreateDefaultFromActive);
        ToolBarHost.Strip.AddSeparator();
        ToolBarHost.Strip.AddIcon("\uE111", "ToolBar.RestoreLayout", "Load the selected version (Saved or Auto-saved). Silently snapshots current layout first.", Restore);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete", Delete);
        ToolBarHost.Strip.AddSeparator();
        ToolBarHost.Strip.AddIcon("\uE72C", "Dialog.Refresh", "Refresh", RefreshList);

        LayoutsGridControl.PreviewMouseDown += LayoutsGrid_PreviewMouseDown;
        // Dragging a row out of the grid carries the row's preset file path.
        FileListDrag.Attach(LayoutsGridControl, (LayoutPresetRow row) => row.FilePath);

        Loaded += (_, _) => RefreshList();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        // A blank prefix falls back to "LayoutGridView". The name is set before LoadLayout so the
        // grid reads the matching settings, and the toolbar is initialised with the same name.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "LayoutGridView" : settingsPrefix);
        _host.LoadLayout();
        ToolBarHost.Initialize(_host.ViewUserName, "LayoutGridView");
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "LayoutGridView" : newTitle);
    }

    public override void SaveViewSettings()
    {
        _host.SaveLayout();
    }

    public override void SubscribeEvents(bool add) { }

    public void FlushGridSettings()
    {
        _host.SaveLayout();
    }

    private void LayoutsGrid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Only left-button double-clicks load a layout. Single clicks and other buttons are left
        // to the grid.
        if (e.ClickCount != 2 || e.ChangedButton != System.Windows.Input.MouseButton.Left)
            return;

        if (!TryGetCurrentRecord(out var row) || row == null)
            return;

        // Double-click on the Saved column loads the saved version; any other column
        // prefers the auto-saved version.
        var col = LayoutsGridControl.Selection.Current.Column;
        // The column index is checked against VisibleKeys before use. For example, index -1 with
        // no current cell, or an index past the end, falls through to the auto-preferring load.
        if (col >= 0 && col < _host.VisibleKeys.Count
            && string.Equals(_host.VisibleKeys[col].PropertyName, nameof(LayoutPresetRow.SavedUtcText), StringComparison.Ordinal))
        {
            TryLoadSavedVersion(row);
        }
        else
        {
            TryLoadVersion(row, preferAuto: true);
        }

        UpdateActionButtonsEnabled();
    }

    public void RefreshList()
    {
        var items = new List<LayoutPresetRow>();
        // The manifest is assumed non-null. TrySetPriority is handed to each row as a callback, so
        // priority edits in a row come back here.
        foreach (var (path, manifest) in WorkspaceLayoutArchiveService.ListSavedLayouts())
            items.Add(new LayoutPresetRow(path, manifest!, TrySetPriority));

        _host.SetRows(items);
        UpdateActionButtonsEnabled();
    }

    private void UpdateActionButtonsEnabled()
    {
        TryGetCurrentRecord(out _);
    }

    private void Save()
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);

        TryGetCurrentRecord(out var selected);

        // Prefer the selected row. Fall back to the active layout's saved location
        // so Save still works when the grid is empty/just refreshed.
        string? targetKey = null;
        string? targetPath = null;

        // A selected row wins; its baseline key comes from the file name alone.
        if (selected != null)
        {
            targetKey  = WorkspaceLayoutArchiveService.GetBaselineKey(Path.GetFileName(selected.FilePath));
            targetPath = selected.FilePath;
        }
        else
        {
            var activeKey = WorkspaceLayoutArchiveService.GetBaselineKey(
                WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName);
            // Neither an empty key nor "<Factory>" names a preset file that could be overwritten,
            // so with no selection those cases go to Save As.
            if (!string.IsNullOrEmpty(activeKey) && activeKey != "<Factory>")
            {
                targetKey  = activeKey;
                targetPath = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, activeKey);
            }
        }

        // The target must already exist on disk. Otherwise the code falls through to DoSaveAs,
        // which prompts for a new name.
        if (!string.IsNullOrEmpty(targetKey) && !string.IsNullOrEmpty(targetPath) && File.Exists(targetPath))
        {
            // Explicit Save: overwrite the Saved preset from the active settings,
            // then clear any pending auto snapshot.
            if (owner is IWorkspaceLayoutReloadHost host)
                host.PrepareWorkspacePresetCapture();

            WorkspaceLayoutArchiveService.OverwritePresetFromActive(targetPath);
            // The auto snapshot is cleared after the overwrite, so the Saved file and the cleared
            // state both describe the same layout.
            WorkspaceLayoutArchiveService.ClearAutoSnapshot(targetKey);

            // If the user just clicked Save on the currently-active layout, the saved
            // version is now what's loaded — switch the current version back to Saved.
            if (string.Equals(
                    WorkspaceLayoutArchiveService.GetBaselineKey(
                        WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName),
                    targetKey, StringComparison.OrdinalIgnoreCase))
                WorkspaceLayoutArchiveService.SetCurrentLayoutVersion("Saved");

            RefreshList();
            ResultNavigationUi.RefreshAll();
            return;
        }

        // Reached with no selection and no usable active layout, or when the target file is
        // missing.
        DoSaveAs(owner);
    }

    private void SaveAs()
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);
        DoSaveAs(owner);
    }

    private void CreateDefaultFromActive()
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);
        if (owner is not IWorkspaceLayoutReloadHost host)
        {
            WpfMessageBox.Show(owner, "Create default is only available from the main window.",
                "Layouts", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        host.PrepareWorkspacePresetCapture();
        WorkspaceLayoutArchiveService.SaveDefaultPresetFromActive();
        RefreshList();
        ResultNavigationUi.RefreshAll();
    }

    private void DoSaveAs(Window? owner)
    {
        if (owner is IWorkspaceLayoutReloadHost host)
        {
            // Without a reload host nothing is saved, but the list is still refreshed.
            WorkspaceLayoutSaveUi.SaveActiveLayoutFromPrompt(owner, host);
        }
        RefreshList();
    }

    private bool TrySetPriority(LayoutPresetRow row, object? value)
    {
        // Returns false for unusable input, true when nothing needs to change, and otherwise the
        // result of the manifest update. The list is refreshed only after a successful write.
        if (!TryCoercePriority(value, out var priority))
            return false;
        if (priority == row.Manifest.Priority)
            return true;

        var ok = WorkspaceLayoutArchiveService.TryUpdateManifest(row.FilePath, m =>
        {
            m.Priority = priority;
            return m;
        });
        if (ok)
            RefreshList();
        return ok;
    }

    /// <summary>
    /// Accepts only whole numbers of at least 1. Examples: int 3 gives 3 and true; " 2 " gives 2
    /// and true; "0" or int 0 gives false; null or whitespace gives false with priority 1; "abc"
    /// gives false with priority 0, because TryParse zeroes it.
    /// </summary>
    private static bool TryCoercePriority(object? value, out int priority)
    {
        priority = 1;
        if (value is int i)
        {
            priority = i;
            return priority >= 1;
        }
        var s = value?.ToString()?.Trim();
        if (string.IsNullOrWhiteSpace(s))
            return false;
        if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out priority))
            return false;
        return priority >= 1;
    }

    private void Restore()
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);
        if (!TryGetCurrentRecord(out var selected) || selected == null)
        {
            WpfMessageBox.Show(owner, "Select a layout first.", "Layouts", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        TryLoadVersion(selected, preferAuto: true);
        UpdateActionButtonsEnabled();
    }

    private void TryLoadSavedVersion(LayoutPresetRow row)
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);
        // The saved/auto state is tracked per baseline key, which is derived from the preset's
        // file name.
        var baseline = WorkspaceLayoutArchiveService.GetBaselineKey(Path.GetFileName(row.FilePath));

        // Warn before discarding a pending auto snapshot.
        if (WorkspaceLayoutArchiveService.HasAutoSnapshot(baseline)
            && WpfMessageBox.Show(owner,
                "Loading the saved version will discard the auto-saved working state for this layout. Continue?",
                "Load saved layout", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        TryLoadVersion(row, preferAuto: false);
    }

    private void TryLoadVersion(LayoutPresetRow row, bool preferAuto)
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);
        var prevKey = WorkspaceLayoutArchiveService.GetBaselineKey(
            WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName);
        // The outgoing layout is captured before the new one loads, so switching away keeps its
        // working state. With no active layout or no reload host, nothing is captured.
        if (!string.IsNullOrEmpty(prevKey) && owner is IWorkspaceLayoutReloadHost capHost)
        {
            capHost.PrepareWorkspacePresetCapture();
            // The snapshot is stored under the previous key, not the row being loaded. The time it
            // was taken is recorded right after.
            WorkspaceLayoutArchiveService.SnapshotCurrentAsAutoFor(prevKey);
            WorkspaceLayoutArchiveService.SetAutoSavedUtc(prevKey, DateTime.UtcNow);
        }

        if (owner is IWorkspaceLayoutReloadHost host)
        {
            var path = row.FilePath;
            // preferAuto picks the auto-saved version when true; false loads the Saved version.
            host.LoadLayoutVersion(path, preferAuto);
            RefreshList();
            ResultNavigationUi.RefreshAll();
        }
        else
        {
            WpfMessageBox.Show(owner, "Restore is only available from the main window.",
                "Layouts", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Delete()
    {
        var owner = WindowOwnerHelper.ResolveOwner(this);
        if (!TryGetCurrentRecord(out var selected) || selected == null)
        {
            WpfMessageBox.Show(owner, "Select a layout to delete.", "Layouts", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (string.IsNullOrEmpty(selected.FilePath))
        {
            WpfMessageBox.Show(owner, "Select a layout to delete.", "Layouts", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Shipped presets are refused before the confirmation prompt, so the user is never asked
        // about a delete that cannot happen.
        if (WorkspaceLayoutArchiveService.IsShippedPreset(selected.FilePath))
        {
            WpfMessageBox.Show(owner,
                "Delivered layouts cannot be deleted. Save or Create/update Default to replace them.",
                "Layouts", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (WpfMessageBox.Show(owner, "Delete saved layout \"" + selected.Manifest.Name + "\"?", "Layouts",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        // A failed delete is shown to the user, and the list is not refreshed, so the row stays
        // visible.
        try
        {
            File.Delete(selected.FilePath);
            RefreshList();
        }
        catch (Exception ex)
        {
            WpfMessageBox.Show(owner, ex.Message, "Layouts", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private bool TryGetCurrentRecord(out LayoutPresetRow? record)
    {
        // Null when the grid has no current row or the current row is not a LayoutPresetRow.
        record = FastGridRowMap.GetCurrentRecord<LayoutPresetRow>(LayoutsGridControl);
        return record != null;
    }
}
