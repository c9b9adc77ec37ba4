/*
 * A WPF grid view that flattens the current batch method into rows: each non-deleted quant gets
 * one quantifier row, followed by one row per non-deleted qualifier, sorted by analyte name and
 * then by quant key. ReloadRecords rebuilds the row list and hands it to a FastGridHost, then
 * gives each row's Channel cell its own drop-down list. Toolbar actions create or delete model
 * objects through the service model factory, mark the batch data changed and reload. Grid edits
 * report back through NotifyEdited. External data changes queue at most one pending background
 * reload.
 */
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class QuantChannelGridView : BaseView
{
    /// <summary>
    /// Reused on every reload. ApplyPerRowChannelSourceLists pairs grid row r with _rows[r], so the
    /// list must match the rows last passed to SetRows.
    /// </summary>
    private readonly List<QuantChannelRow> _rows = [];
    private readonly FastGridHost _host;
    /// <summary>
    /// An int so Interlocked can use it as a 0/1 flag, where 1 means a reload is already queued on
    /// the dispatcher.
    /// </summary>
    private int _reloadScheduled;
    /// <summary>
    /// True only while NotifyEdited runs, so the change it raises does not rebuild the grid the
    /// user is editing.
    /// </summary>
    private bool _suppressDataChanged;

    public QuantChannelGridView() : this(string.Empty)
    {
    }

    public QuantChannelGridView(string title) : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        // The catalog gets NotifyEdited as its edit callback, and AfterRebind reapplies the
        // per-row channel lists whenever the host rebinds.
        _host = new FastGridHost(
            GridControl,
            "QuantChannelGridView",
            FastQuantChannelCatalog.Create(NotifyEdited),
            () => Window.GetWindow(this),
            title)
        {
            AfterRebind = ApplyPerRowChannelSourceLists
        };

        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.QuantChannels";
        ToolBarHost.Strip.HeaderFallback = "Quant channels";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.AddQuant", "Add quant to selected/first analyte", AddQuant);
        ToolBarHost.Strip.AddIcon("\uE8FD", "ToolBar.AddQualifier", "Add qualifier (Qn) under current quant", AddQualifier);
        ToolBarHost.Strip.AddIcon("\uE8BD", "ToolBar.AddChannel", "Add channel to analyte pool and assign to current row", AddChannel);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected qualifier row(s), or quant if T is selected", Delete);

        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        // A blank or whitespace prefix falls back to the fixed view name, so the layout keys are
        // never empty.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "QuantChannelGridView" : settingsPrefix);
        _host.LoadLayout();
        ToolBarHost.Initialize(_host.ViewUserName, "QuantChannelGridView");
        ReloadRecords();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "QuantChannelGridView" : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, "QuantChannelGridView");
    }

    public override void SaveViewSettings()
    {
        _host.SaveLayout();
        ToolBarHost.SaveLayout();
    }

    public override void SubscribeEvents(bool add)
    {
        // Calls should be paired: each call with true adds another handler to the multicast event.
        if (add) ApplicationContext.Batch.Data.DataChanged += DataChanged;
        else ApplicationContext.Batch.Data.DataChanged -= DataChanged;
    }

    private void DataChanged(object? sender)
    {
        // Changes raised by this view, or raised while an edit is being reported, are ignored.
        if (_suppressDataChanged || ReferenceEquals(sender, this)) return;
        ScheduleReloadRecords();
    }

    private void ScheduleReloadRecords()
    {
        // Only the call that switches the flag from 0 to 1 queues work, so a burst of DataChanged
        // events costs one reload. The finally block clears the flag even if ReloadRecords throws,
        // so later changes can queue again.
        if (Interlocked.CompareExchange(ref _reloadScheduled, 1, 0) != 0) return;
        Dispatcher.BeginInvoke(() =>
        {
            try { ReloadRecords(); }
            finally { Interlocked.Exchange(ref _reloadScheduled, 0); }
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ReloadRecords()
    {
        var method = ApplicationContext.Batch?.Method;
        // With no method, the grid is emptied rather than left showing stale rows.
        if (method is null)
        {
            _rows.Clear();
            _host.SetRows(_rows);
            return;
        }
        _rows.Clear();
        // Analytes and quants are sorted ordinal and case-insensitive, so "b", "A" becomes A, b.
        // Qualifiers keep their list order.
        foreach (var analyte in method.AnalyteList.Where(a => !a.IsDeleted).OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase))
        {
            foreach (var quant in analyte.QuantList.Where(q => !q.IsDeleted).OrderBy(q => q.QntKey, StringComparer.OrdinalIgnoreCase))
            {
                // RoleIndex 0 marks the quantifier row. Qualifiers are numbered from 1, skipping
                // deleted ones, so [Q1, deleted, Q3] gets 1 and 2.
                _rows.Add(new QuantChannelRow { Quant = quant, Qualifier = null, RoleIndex = 0 });
                var qIndex = 0;
                foreach (var qual in quant.QualifierList.Where(ql => !ql.IsDeleted))
                {
                    qIndex++;
                    _rows.Add(new QuantChannelRow { Quant = quant, Qualifier = qual, RoleIndex = qIndex });
                }
            }
        }
        _host.SetRows(_rows);
        ApplyPerRowChannelSourceLists();
    }

    private void ApplyPerRowChannelSourceLists()
    {
        // Finds the visible column bound to the QuantChannel Channel property. If that column is
        // hidden there is nothing to set.
        var keys = _host.VisibleKeys;
        var channelCol = -1;
        for (var c = 0; c < keys.Count; c++)
        {
            if (string.Equals(keys[c].PropertyName, "Channel", StringComparison.Ordinal)
                && string.Equals(keys[c].SourceObjectName, "QuantChannel", StringComparison.Ordinal))
            {
                channelCol = c;
                break;
            }
        }
        if (channelCol < 0) return;

        var model = GridControl.Model;
        // Groups the cell updates into one model update. The finally block ends the update even if
        // building a list fails.
        model.BeginUpdate();
        try
        {
            for (var r = 0; r < _rows.Count; r++)
            {
                var cell = model.GetOrCreateCell(r, channelCol);
                cell.SourceList = _rows[r].ChannelSourceList();
            }
        }
        finally
        {
            model.EndUpdate();
        }
    }

    // ---- Toolbar ----
    private void AddQuant()
    {
        var batch = ApplicationContext.Batch;
        if (batch is null) return;
        // Creates and attaches a method when the batch has none.
        var method = EnsureMethod(batch);
        if (method is null) return;
        var analyte = ResolveTargetAnalyte(method);
        if (analyte is null) { Info("Add an analyte first."); return; }
        var factory = Valrebex.Services.ServiceProvider.Current.ModelFactory;
        var quant = factory.CreateQuant(analyte);
        quant.QntKey = EnsureUniqueQntKey(analyte, "Q");
        // Channel choice in order: the first non-deleted channel not already a quantifier of this
        // analyte, otherwise the first non-deleted channel, otherwise a new channel.
        var channel = analyte.ChannelList.FirstOrDefault(c => !c.IsDeleted && !IsChannelUsedAsQuantifier(analyte, c))
                      ?? analyte.ChannelList.FirstOrDefault(c => !c.IsDeleted)
                      ?? factory.CreateChannel(analyte);
        quant.Channel = channel;
        batch.Data.SetDataChanged(true);
        ReloadRecords();
    }

    private void AddQualifier()
    {
        var batch = ApplicationContext.Batch;
        if (batch is null) return;
        var current = CurrentRow();
        var quant = current?.Quant;
        // A qualifier row carries its quant, so selecting either a T or a Qn row works.
        if (quant is null || quant.IsDeleted) { Info("Select a quant (T or Qn) row first."); return; }
        var analyte = quant.Analyte;
        if (analyte is null) return;
        var factory = Valrebex.Services.ServiceProvider.Current.ModelFactory;
        var used = CollectUsedChannels(quant);
        // Skips channels already used by this quant or its qualifiers, and creates a new one when
        // the pool is exhausted.
        var channel = analyte.ChannelList.FirstOrDefault(c => !c.IsDeleted && !used.Contains(c))
                      ?? factory.CreateChannel(analyte);
        var qualifier = factory.CreateQualifier(quant);
        qualifier.Channel = channel;
        // New qualifiers start at 100 percent with a 20 tolerance.
        qualifier.Percent = 100.0;
        qualifier.Tolerance = 20.0;
        batch.Data.SetDataChanged(true);
        ReloadRecords();
    }

    private void AddChannel()
    {
        var batch = ApplicationContext.Batch;
        if (batch is null) return;
        var method = EnsureMethod(batch);
        if (method is null) return;
        var current = CurrentRow();
        var analyte = current?.Analyte ?? ResolveTargetAnalyte(method);
        if (analyte is null) { Info("Add an analyte first."); return; }
        var factory = Valrebex.Services.ServiceProvider.Current.ModelFactory;
        var channel = factory.CreateChannel(analyte);
        // When a row is current, its channel serves as a template for masses, collision energy and
        // polarity.
        var source = current?.Channel;
        if (source != null)
        {
            channel.Mass1 = source.Mass1;
            channel.Mass2 = source.Mass2;
            channel.CollisionEnergy = source.CollisionEnergy;
            channel.IonPolarity = source.IonPolarity;
        }
        // Without a current row, the channel is only added to the analyte's pool.
        current?.AssignChannel(channel);
        batch.Data.SetDataChanged(true);
        ReloadRecords();
    }

    private void Delete()
    {
        var selected = FastGridRowMap.EnumerateSelectedRecords<QuantChannelRow>(GridControl).ToList();
        if (selected.Count == 0) return;
        foreach (var row in selected)
        {
            // A quantifier row deletes the whole quant, while a qualifier row deletes only that
            // qualifier. Already-deleted objects are skipped.
            if (row.IsQuantifier)
            {
                if (!row.Quant.IsDeleted) row.Quant.Delete();
            }
            else if (row.Qualifier is { IsDeleted: false } q)
            {
                q.Delete();
            }
        }
        ApplicationContext.Batch?.Data.SetDataChanged(true);
        ReloadRecords();
    }

    private QuantChannelRow? CurrentRow() => FastGridRowMap.GetCurrentRecord<QuantChannelRow>(GridControl);

    private Analyte? ResolveTargetAnalyte(Method method)
    {
        // Prefers the current row's analyte. Otherwise it takes the first non-deleted analyte in
        // list order, not the grid's sorted order.
        var current = CurrentRow()?.Analyte;
        if (current is { IsDeleted: false }) return current;
        return method.AnalyteList.FirstOrDefault(a => !a.IsDeleted);
    }

    private static Method? EnsureMethod(Batch batch)
    {
        var existing = batch.Method;
        if (existing is not null) return existing;
        var factory = Valrebex.Services.ServiceProvider.Current.ModelFactory;
        var method = Core.BatchOperations.BatchMethod.GetOrCreateMethod(batch, factory);
        // A blank path is given "NewMethod" before the method is attached to the batch.
        if (string.IsNullOrWhiteSpace(method.PathAndName)) method.PathAndName = "NewMethod";
        Core.BatchOperations.BatchMethod.SetBatchMethod(batch, method);
        return method;
    }

    private static string EnsureUniqueQntKey(Analyte analyte, string baseKey)
    {
        // Null keys count as empty, and matching ignores case, so "q" blocks "Q".
        var existing = analyte.QuantList.Where(q => !q.IsDeleted).Select(q => q.QntKey ?? string.Empty).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!existing.Contains(baseKey)) return baseKey;
        var n = 1;
        string candidate;
        // Trace: with existing {"Q"}, n=1 retries "Q", which is taken, then n=2 gives "Q2", which
        // is free and is returned.
        do
        {
            candidate = n == 1 ? baseKey : $"{baseKey}{n}";
            n++;
        }
        while (existing.Contains(candidate));
        return candidate;
    }

    private static bool IsChannelUsedAsQuantifier(Analyte analyte, Channel channel) =>
        analyte.QuantList.Any(q => !q.IsDeleted && ReferenceEquals(q.Channel, channel));

    private static HashSet<Channel> CollectUsedChannels(Quant quant)
    {
        var used = new HashSet<Channel>();
        // Deleted quant or qualifier channels are left out of the set.
        if (quant.Channel is { IsDeleted: false } ch) used.Add(ch);
        foreach (var q in quant.QualifierList.Where(q => q is { IsDeleted: false, Channel.IsDeleted: false }))
        {
            used.Add(q.Channel!);
        }
        return used;
    }

    private void NotifyEdited()
    {
        _suppressDataChanged = true;
        try
        {
            // Passes this view as sender, so DataChanged skips it, and updates the cells in place
            // instead of rebuilding the rows.
            ApplicationContext.Batch?.Data.SetDataChangedCoalesced(this);
            ApplyPerRowChannelSourceLists();
            GridControl.Refresh();
        }
        finally
        {
            _suppressDataChanged = false;
        }
    }

    /// <summary>
    /// Shows an informational OK box owned by the view's window.
    /// </summary>
    private void Info(string message) => WpfMessageBox.Show(Window.GetWindow(this), message, "Quant channels", MessageBoxButton.OK, MessageBoxImage.Information);
}
