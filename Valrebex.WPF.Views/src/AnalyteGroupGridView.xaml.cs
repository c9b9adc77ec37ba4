/*
 * Lists the non-deleted analyte groups of the current batch's method by name in a grid, with
 * toolbar buttons to add and delete groups. Each rebuild first ensures the group master list and
 * then hands the sorted rows to the FastGridHost. Add picks the first free name of the form
 * GroupN, creating and attaching a method if the batch has none. Delete marks the selected groups
 * as deleted. Both then mark the batch data as changed and reload. Data-change events reload at
 * once, without merging.
 */
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class AnalyteGroupGridView : BaseView
{
    private readonly FastGridHost _host;

    public AnalyteGroupGridView()
        : this(string.Empty)
    {
    }

    public AnalyteGroupGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();

        _host = new FastGridHost(GridControl, nameof(AnalyteGroupGridView),
            FastAnalyteGroupCatalog.Create(() => System.Windows.Window.GetWindow(this), () => Dispatcher.BeginInvoke(ReloadRecords)),
            () => System.Windows.Window.GetWindow(this),
            title);

        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.AnalyteGroups";
        ToolBarHost.Strip.HeaderFallback = "Analyte groups";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add analyte group (e.g. Group1)", Add);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected analyte group(s)", Delete);

        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(AnalyteGroupGridView) : settingsPrefix);
        _host.LoadLayout();
        // The toolbar layout is keyed by the same view user name as the grid, and is set up only
        // after the grid layout has loaded.
        ToolBarHost.Initialize(_host.ViewUserName, nameof(AnalyteGroupGridView));
        ReloadRecords();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(AnalyteGroupGridView) : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(AnalyteGroupGridView));
    }

    public override void SaveViewSettings()
    {
        _host.SaveLayout();
        ToolBarHost.SaveLayout();
    }

    public override void SubscribeEvents(bool add)
    {
        if (add)
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
        else
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
    }

    private void DataChanged(object? sender)
    {
        ReloadRecords();
    }

    private void ReloadRecords()
    {
        // With no batch or no method the grid is emptied, so groups from an earlier method do not
        // stay visible.
        var method = ApplicationContext.Batch?.Method;
        if (method == null)
        {
            _host.SetRows(Array.Empty<AnalyteGroup>());
            return;
        }

        // The group master list is ensured before the list is read, so the rows reflect it.
        BatchMethod.EnsureAnalyteGroupMasters(method);
        var rows = method.AnalyteGroupList
            .Where(g => !g.IsDeleted)
            .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        _host.SetRows(rows);
    }

    private void Add()
    {
        var batch = ApplicationContext.Batch;
        if (batch == null)
            return;

        var method = batch.Method;
        if (method == null)
        {
            // When the batch has no method, one is obtained from the batch or created, given
            // "NewMethod" as its name if the name is blank, and attached to the batch.
            method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
            if (string.IsNullOrWhiteSpace(method.PathAndName))
                method.PathAndName = "NewMethod";
            BatchMethod.SetBatchMethod(batch, method);
        }

        // i++ is a post-increment, so Group1 is tried first. With "Group1" and "group2"
        // non-deleted, the loop rejects both (case is ignored) and picks Group3; deleted groups do
        // not block a name.
        int i = 1;
        string name;
        do
        {
            name = $"Group{i++}";
        }
        while (method.AnalyteGroupList.Any(g => !g.IsDeleted && string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)));

        // The group is created by name through the batch data rather than built here; the reload
        // after it makes the new group show up in the grid.
        BatchMethod.EnsureAnalyteGroup(batch.Data, name);
        batch.Data.SetDataChanged(true);
        ReloadRecords();
    }

    private void Delete()
    {
        // Only non-deleted selected groups count; with none, nothing is deleted and the batch is
        // not marked as changed.
        var selected = GridControl.EnumerateSelectedRecords<AnalyteGroup>()
            .Where(g => !g.IsDeleted)
            .ToList();
        if (selected.Count == 0)
            return;

        foreach (var group in selected)
            group.Delete();

        ApplicationContext.Batch?.Data.SetDataChanged(true);
        ReloadRecords();
    }
}
