/*
 * Shows the application's named number formats in a grid and lets the user add or delete them. Add
 * and Delete edit the shared settings map directly, raise the settings-changed flag, then call
 * Reload, which rebuilds every row from that map.
 */
using Fast.Grid;
using Fast.Wpf;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class FieldFormatEditorView : UserControl
{
    private readonly FastGridHost _host;

    public FieldFormatEditorView()
    {
        FastAppServices.Initialize();
        InitializeComponent();
        // GridControl is created by InitializeComponent, so the host must be built after it.
        _host = new FastGridHost(GridControl, "FieldFormatEditorView", FastFormatCatalog.Create(), () => Window.GetWindow(this));
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.Formats";
        ToolBarHost.Strip.HeaderFallback = "Formats";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add format", Add);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected format", Delete);
        _host.LoadLayout();
        _host.ApplyVisibleKeys(FastFormatCatalog.ColumnOrder);
        Reload();
    }

    public void LoadViewSettings(string settingsPrefix)
    {
        // A blank or whitespace prefix falls back to the default view name before the layout is
        // reloaded under it.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "FieldFormatEditorView" : settingsPrefix);
        _host.LoadLayout();
        _host.ApplyVisibleKeys(FastFormatCatalog.ColumnOrder);
    }

    public void FlushGridSettings()
    {
        _host.SaveLayout();
    }

    public void Reload()
    {
        // Keys are sorted case-insensitively, so "abc" and "Abc" end up next to each other; each
        // row pairs a format name with its format string.
        var rows = Valrebex.Core.Configuration.AppSettings.Settings.FormatsMap
            .OrderBy(kv => kv.Key, System.StringComparer.OrdinalIgnoreCase)
            .Select(kv => new FormatEditorRow(kv.Key, kv.Value))
            .ToList();
        _host.SetRows(rows);
    }

    private void Add()
    {
        var map = Valrebex.Core.Configuration.AppSettings.Settings.FormatsMap;
        string baseName = "NewFormat", candidate = baseName;
        int suffix = 1;
        while (map.ContainsKey(candidate)) candidate = baseName + (suffix++);
        // New entries start with the format string "F2".
        map[candidate] = "F2";
        Valrebex.Core.Configuration.AppSettings.Settings.SetSettingsChanged();
        Reload();
    }

    private void Delete()
    {
        var rows = GetSelectedRows().ToList();
        // An empty selection leaves the settings untouched and raises no change.
        if (rows.Count == 0) return;
        var map = Valrebex.Core.Configuration.AppSettings.Settings.FormatsMap;
        foreach (var row in rows) map.Remove(row.Name);
        Valrebex.Core.Configuration.AppSettings.Settings.SetSettingsChanged();
        Reload();
    }

    private System.Collections.Generic.IEnumerable<FormatEditorRow> GetSelectedRows()
        => FastGridRowMap.EnumerateSelectedRecords<FormatEditorRow>(GridControl);
}
