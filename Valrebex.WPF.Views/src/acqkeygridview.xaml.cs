/*
 * Lists the non-deleted acquisition-key names of the current batch's method, sorted
 * case-insensitively by name, and lets the user add or delete them. ReloadRecords rebuilds the
 * grid. It runs when the control loads, when settings load, when the batch data changes (only
 * after SubscribeEvents(true)), and through a callback queued on the dispatcher by the column
 * catalog. Add creates and attaches a method first if the batch has none. Delete marks the
 * selected keys as deleted instead of removing them. Both then flag the batch data as changed and
 * reload.
 */
using Fast.Grid;
using Fast.Wpf;
using System.Linq;
using System.Windows;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views;

public partial class AcqKeyGridView : BaseView
{
    private readonly FastGridHost _host;

    public AcqKeyGridView() : this(string.Empty)
    {
    }

    public AcqKeyGridView(string title) : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        // The catalog gets a callback that queues ReloadRecords through Dispatcher.BeginInvoke, so
        // the reload runs after the current work instead of inline.
        _host = new FastGridHost(
            GridControl, "AcqKeyGridView",
            FastAcqKeyCatalog.Create(() => Window.GetWindow(this), () => Dispatcher.BeginInvoke(ReloadRecords)),
            () => Window.GetWindow(this), title);
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.AcqKeyNames";
        ToolBarHost.Strip.HeaderFallback = "Acq keys";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add AcqKey with the next number and color", Add);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected AcqKey name(s)", Delete);
        // Rows are first filled when the control is loaded, not in the constructor.
        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "AcqKeyGridView" : settingsPrefix);
        _host.LoadLayout();
        // The toolbar layout is keyed by the same view name as the grid, so it must be initialized
        // after the host's name is set.
        ToolBarHost.Initialize(_host.ViewUserName, "AcqKeyGridView");
        ReloadRecords();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        // A blank new title falls back to the default name, and the toolbar is reinitialized under
        // the resulting name.
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "AcqKeyGridView" : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, "AcqKeyGridView");
    }

    public override void SaveViewSettings()
    {
        _host.SaveLayout();
        ToolBarHost.SaveLayout();
    }

    public override void SubscribeEvents(bool add)
    {
        // Each call with true adds one more handler, so add and remove calls need to be paired.
        if (add)
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
        else
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
    }

    private void DataChanged(object? sender) => ReloadRecords();

    private void ReloadRecords()
    {
        var method = ApplicationContext.Batch?.Method;
        // Without a method, the grid is cleared instead of keeping rows from an earlier batch.
        if (method == null)
        {
            _host.SetRows(System.Array.Empty<AcqKeyName>());
            return;
        }
        _host.SetRows(method.AcqKeyList.Where(a => !a.IsDeleted)
                                       .OrderBy(a => a.Name, System.StringComparer.OrdinalIgnoreCase));
    }

    private void Add()
    {
        var batch = ApplicationContext.Batch;
        if (batch == null)
            return;

        var method = batch.Method;
        if (method == null)
        {
            // With no method yet, one is created, given a placeholder name if unnamed, and
            // attached to the batch before any key is added.
            method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
            if (string.IsNullOrWhiteSpace(method.PathAndName))
                method.PathAndName = "NewMethod";
            BatchMethod.SetBatchMethod(batch, method);
        }

        var acqKeyList = batch.Data.GetList<AcqKeyName>();
        var existingList = method.AcqKeyList.Where(a => !a.IsDeleted).ToList();
        string newName;
        bool isDefault = false;
        // The first live key gets an empty name and becomes the default. Later keys get the next
        // proposed numeric name.
        if (existingList.Count == 0)
        {
            newName = string.Empty;
            isDefault = true;
        }
        else
            newName = BatchMethod.ProposeNextNumericAcqKey(method);

        string newColor = string.Empty;
        try
        {
            // The colour is chosen against the colours of the live keys. Any exception leaves it
            // empty.
            newColor = ItemViewFieldColorSupport.PickNextCatalogColor(
                method.AcqKeyList.Where(a => !a.IsDeleted).Select(a => a.Color));
        }
        catch { }

        var acq = new AcqKeyName(acqKeyList) { Name = newName, Color = newColor, Default = isDefault };
        if (isDefault)
        {
            foreach (var previous in method.AcqKeyList.Where(a => !a.IsDeleted && a != acq))
                previous.Default = false;
        }
        method.AcqKeyList.Add(acq);
        batch.Data.SetDataChanged(true);
        ReloadRecords();
    }

    private void Delete()
    {
        // Records that are already deleted are filtered out, so only live keys are deleted.
        var selected = FastGridRowMap.EnumerateSelectedRecords<AcqKeyName>(GridControl)
            .Where(a => !a.IsDeleted)
            .ToList();
        if (selected.Count == 0)
            return;
        foreach (var acq in selected)
            acq.Delete();
        // The batch is checked for null here because it may have been cleared since the selection
        // was made.
        ApplicationContext.Batch?.Data.SetDataChanged(true);
        ReloadRecords();
    }
}
