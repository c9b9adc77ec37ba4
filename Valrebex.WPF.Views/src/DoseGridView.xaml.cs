/*
 * Shows the non-deleted dose names of the current batch's method in a grid and lets the toolbar
 * add or delete them. The constructor builds a FastGridHost around the dose catalog and wires the
 * toolbar actions. ReloadRecords rebuilds the rows on load, on settings load, after each add or
 * delete, and on the batch's DataChanged event while subscribed. Add and Delete change the
 * method's DoseList, then mark the batch data changed before reloading.
 */
using System;
using System.Linq;
using System.Windows;
using Fast.Grid;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;
using ItemViewFieldColorSupport = Valrebex.WPF.Views.Utilities.ItemViewFieldColorSupport;

namespace Valrebex.WPF.Views;

public partial class DoseGridView : BaseView
{
    private readonly FastGridHost _host;

    public DoseGridView() : this(string.Empty)
    {
    }

    public DoseGridView(string title) : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        // The name-edit rejection callback queues ReloadRecords through Dispatcher.BeginInvoke
        // instead of calling it, so the reload runs after the current call into the catalog has
        // returned.
        _host = new FastGridHost(
            GridControl,
            "DoseGridView",
            FastDoseCatalog.Create(
                owner: () => Window.GetWindow(this),
                onNameEditRejected: () => Dispatcher.BeginInvoke(ReloadRecords)),
            () => Window.GetWindow(this),
            title);
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.DoseNames";
        ToolBarHost.Strip.HeaderFallback = "Doses";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add dose name (e.g. Dose1) with next color", Add);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected dose name(s)", Delete);
        // Rows are loaded here and again in LoadViewSettings, so the grid is filled even if
        // settings are never loaded.
        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        // A blank prefix falls back to the class name, so the layout key is never empty.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(DoseGridView) : settingsPrefix);
        _host.LoadLayout();
        ToolBarHost.Initialize(_host.ViewUserName, nameof(DoseGridView));
        ReloadRecords();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(DoseGridView) : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(DoseGridView));
    }

    public override void SaveViewSettings()
    {
        _host.SaveLayout();
        ToolBarHost.SaveLayout();
    }

    public override void SubscribeEvents(bool add)
    {
        if (add)
        {
            // Both branches read ApplicationContext.Batch.Data without a null check, so a batch
            // must exist when this is called; removal works because the same instance method is
            // passed.
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
        }
        else
        {
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }
    }

    private void DataChanged(object sender) => ReloadRecords();

    private void ReloadRecords()
    {
        // A missing batch or method yields an empty grid rather than an error.
        var method = ApplicationContext.Batch?.Method;
        if (method == null)
        {
            _host.SetRows(Array.Empty<DoseName>());
            return;
        }

        // Deleted doses remain in DoseList and are only hidden here.
        _host.SetRows(method.DoseList.Where(d => !d.IsDeleted)
            .OrderBy(d => d.Name, DoseNames.NameComparer));
    }

    /// <summary>Add flow – proposes <c>Dose{N}</c> with the smallest unused number and
    /// the next catalog color.</summary>
    private void Add()
    {
        var batch = ApplicationContext.Batch;
        if (batch == null)
        {
            return;
        }

        var method = batch.Method;
        if (method == null)
        {
            // With no method yet, one is created, named "NewMethod" if blank, and attached to the
            // batch before a dose can be added to it.
            method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
            if (string.IsNullOrWhiteSpace(method.PathAndName))
            {
                method.PathAndName = "NewMethod";
            }

            BatchMethod.SetBatchMethod(batch, method);
        }

        var doses = batch.Data.GetList<DoseName>();
        // Post-increment tries Dose1, Dose2, … in turn; if Dose1 and dose3 exist, Dose1 matches
        // ignoring case and Dose2 is free, so the name is Dose2.
        int n = 1;
        string name;
        do
        {
            name = $"Dose{n++}";
        }
        while (method.DoseList.Any(d => !d.IsDeleted &&
                                        string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)));

        // The color is chosen from the colors of the current non-deleted doses, before the new
        // dose is added.
        var dose = new DoseName(doses)
        {
            Name = name,
            Color = ItemViewFieldColorSupport.PickNextCatalogColor(method.DoseList.Where(d => !d.IsDeleted)
                .Select(d => d.Color)),
        };

        method.DoseList.Add(dose);

        batch.Data.SetDataChanged(true);
        ReloadRecords();
    }

    /// <summary>Delete flow – deletes the selected dose names and marks the batch
    /// dirty.</summary>
    private void Delete()
    {
        // Already deleted rows are skipped, and an empty selection returns without marking the
        // batch changed.
        var targets = GridControl.EnumerateSelectedRecords<DoseName>()
             .Where(d => !d.IsDeleted)
             .ToList();
        if (targets.Count == 0)
        {
            return;
        }

        foreach (var dose in targets)
        {
            dose.Delete();
        }

        ApplicationContext.Batch?.Data.SetDataChanged(true);
        ReloadRecords();
    }
}
