using Fast.Grid;
using Fast.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views;

public partial class FieldRegistrationGridView : BaseView
{
    private readonly FastGridHost _host;
    /// <summary>
    /// Rows last handed to the grid; the selection restore looks up indexes in this list.
    /// </summary>
    private List<FieldRegistrationEditor.FieldRegistrationRow> _rows = new();
    /// <summary>
    /// Keys in the order the grid last showed them, reused as the sort order on the next reload.
    /// </summary>
    private List<string> _priorDisplayOrderKeys = new();
    // While this view writes settings itself, the settings-changed notification would reload the grid.
    // Suppress that burst by counting outgoing changes and skipping the matching incoming reloads.
    private int _centralReloadSuppress;

    public FieldRegistrationGridView() : this("Field Registrations")
    {
    }

    public FieldRegistrationGridView(string title) : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        _host = new FastGridHost(GridControl, "FieldRegistrationGridView", FastFieldRegistrationCatalog.Create(), () => Window.GetWindow(this), title);
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.AddIcon("\uE72C", "Dialog.Refresh", "Refresh from registrations", Refresh);
        ToolBarHost.Strip.AddIcon("\uE7C3", "ToolBar.ResetAll", "Reset all overrides to defaults", ResetAll);
        ToolBarHost.Strip.AddIcon("\uE73E", "ToolBar.Apply", "Refresh view + force push central field defs (headers, shorts, formats, descriptions) to open grids, html and plot segments. (Edits are now live via settings events; this forces reload everywhere.)", Apply);
        LoadRegistrations();
    }

    private void LoadRegistrations()
    {
        // Capture the current row key plus every selected row key, then rebuild rows from settings and
        // restore the selection by key; row and column are clamped into the model bounds.
        FieldRegistrationRepository.Initialize();
        // The selection is saved by key, not by index, because the rebuilt rows can move or drop
        // entries.
        string? currentKey = null;
        int currentColumn = 0;
        var selectedKeys = new List<(string Key, int Column)>();
        if (_host.Rows.Count > 0 && GridControl.Model.ColumnCount > 0)
        {
            var current = GridControl.Selection.Current;
            if (current.IsValid)
            {
                // Selection coordinates are view rows; they are mapped to model rows before
                // reading _host.Rows.
                int modelRow = GridControl.Model.ViewToModelRow(current.Row);
                if (modelRow >= 0 && modelRow < _host.Rows.Count && TryGetRowKey(_host.Rows[modelRow], out string key))
                {
                    currentKey = key;
                    currentColumn = current.Column;
                }
            }
            // Capture the displayed order before rebuilding rows so the reload does not snap back to the default order.
            _priorDisplayOrderKeys = _host.Rows.OfType<FieldRegistrationEditor.FieldRegistrationRow>().Select(r => r.Key).ToList();
            // All selected model-row keys, so a multi-selection survives the reload, not just the anchor row.
            foreach (var range in GridControl.Selection.Ranges)
                for (int v = range.Top; v <= range.Bottom; v++)
                {
                    int m = GridControl.Model.ViewToModelRow(v);
                    if (m >= 0 && m < _host.Rows.Count && TryGetRowKey(_host.Rows[m], out string k))
                        selectedKeys.Add((k, Math.Clamp(range.Left, 0, GridControl.Model.ColumnCount - 1)));
                }
        }
        var rows = FieldRegistrationEditor.GetRegistrationRows();
        // Stable sort by the prior display order; keys not seen before go last, ordered ordinally.
        if (_priorDisplayOrderKeys.Count > 0)
        {
            // Duplicate keys keep their first position, so ToDictionary never sees the same key
            // twice.
            var orderMap = _priorDisplayOrderKeys.Select((k, ix) => (Key: k, Ix: ix))
                                                .GroupBy(x => x.Key, StringComparer.Ordinal)
                                                .ToDictionary(g => g.Key, g => g.First().Ix, StringComparer.Ordinal);
            // Example: prior order [B, A] with reloaded rows A, B, C gives B, A, C, because the
            // unseen C sorts after them with int.MaxValue.
            rows = rows.OrderBy(r => orderMap.TryGetValue(r.Key, out int ix) ? ix : int.MaxValue)
                       .ThenBy(r => r.Key, StringComparer.Ordinal)
                       .ToList();
        }
        _rows = rows;
        _host.SetRows(_rows);
        // An empty grid has no cell to restore a selection to.
        if (_rows.Count == 0 || GridControl.Model.ColumnCount == 0)
            return;

        // The anchor column defaults to the saved current column and is clamped to the present
        // column count.
        int lastColumn = GridControl.Model.ColumnCount - 1, anchorRow = -1, anchorColumn = Math.Clamp(currentColumn, 0, lastColumn);
        var restoredRows = new HashSet<int>();
        foreach (var (key, column) in selectedKeys)
        {
            int row = _rows.FindIndex(x => string.Equals(x.Key, key, StringComparison.Ordinal));
            if (row < 0)
                continue; // row removed by reload
            restoredRows.Add(row);
            if (string.Equals(key, currentKey, StringComparison.Ordinal))
            {
                anchorRow = row;
                anchorColumn = Math.Clamp(column, 0, lastColumn);
            }
        }
        // Current key wins; otherwise the first restored row, otherwise the first row when anything was selected.
        if (anchorRow < 0 && currentKey != null)
            anchorRow = _rows.FindIndex(x => string.Equals(x.Key, currentKey, StringComparison.Ordinal));
        if (anchorRow < 0)
            anchorRow = restoredRows.Count > 0 ? restoredRows.Min() : (currentKey != null || selectedKeys.Count > 0 ? 0 : -1);
        if (anchorRow < 0)
            return;
        anchorRow = Math.Clamp(anchorRow, 0, _rows.Count - 1);
        // The anchor row is always selected, even when none of the selected keys survived the
        // reload.
        if (restoredRows.Count == 0)
            restoredRows.Add(anchorRow);
        // Rows are selected before the current cell is set.
        FastGridRowMap.SelectModelRows(GridControl, restoredRows);
        FastGridRowMap.SetCurrentModelRow(GridControl, anchorRow, anchorColumn);
    }

    private void Refresh() => LoadRegistrations();

    private void ResetAll()
    {
        // Overrides are cleared before the broadcast, so open documents pick up the defaults.
        AppSettings.Settings.FieldRegistrationOverrides.Clear();
        BroadcastAndRefresh();
    }

    private void Apply()
    {
        BroadcastAndRefresh();
    }

    private IEnumerable<FieldRegistrationEditor.FieldRegistrationRow> GetSelectedRows()
    {
        // An empty grid yields no selection, so an empty array is returned.
        if (_host.Rows.Count == 0)
            return Array.Empty<FieldRegistrationEditor.FieldRegistrationRow>();
        return FastGridRowMap.EnumerateSelectedRecords<FieldRegistrationEditor.FieldRegistrationRow>(GridControl);
    }

    /// <summary>Sets the chosen format category on every selected row and refreshes the grid.</summary>
    public void ApplyFormatCategoryToSelected(string categoryName)
    {
        if (string.IsNullOrWhiteSpace(categoryName))
            return;
        var selected = GetSelectedRows().ToList();
        if (selected.Count == 0)
            return;
        // Account one suppressed settings-changed callback per changed row before writing.
        _centralReloadSuppress += selected.Count;
        foreach (FieldRegistrationEditor.FieldRegistrationRow row in selected)
            FieldRegistrationRepository.SetFormat(row.Key, categoryName);
        // The central reloads for these writes are skipped, so the grid is only repainted and
        // keeps its current selection and order.
        GridControl.Refresh();
    }

    public override void LoadViewSettings(string settingsPrefix) => _host.LoadLayout();

    public void FlushGridSettings() => _host.SaveLayout();

    public override void SaveViewSettings() => _host.SaveLayout();

    public override void SubscribeEvents(bool add)
    {
    }

    protected override void OnCentralFieldMetadataChanged()
    {
        // Skip the burst caused by this view's own broadcasts; any other change reloads.
        if (_centralReloadSuppress > 0) { _centralReloadSuppress--; return; }
        LoadRegistrations();
    }

    private void BroadcastAndRefresh()
    {
        // Account for the callback our own broadcast produces, so it does not trigger a second reload.
        _centralReloadSuppress++;
        Valrebex.Core.Configuration.AppSettings.Settings.SetSettingsChanged();
        // This view reloads itself directly, since the matching callback is skipped.
        LoadRegistrations();
    }

    private static bool TryGetRowKey(object row, out string key)
    {
        if (row is FieldRegistrationEditor.FieldRegistrationRow registration)
        {
            key = registration.Key;
            return true;
        }
        // The empty key is paired with a false return, and callers ignore the key in that case.
        key = string.Empty;
        return false;
    }
}
