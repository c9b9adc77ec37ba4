/*
 * Lists the non-deleted analytes of the current batch's method by name and adds Add and Delete
 * toolbar buttons. Before each rebuild it makes sure the analyte name, sum-group and group master
 * lists exist, then refreshes the catalog's source lists. Data-change events are merged through a
 * flag into one background-priority dispatcher reload. Add and Delete change the method, mark the
 * batch data as changed and reload straight away. Add creates and attaches a method when the batch
 * has none.
 */
#nullable disable
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class AnalyteGridView : BaseView
{
    private readonly FastGridHost _host;
    /// <summary>
    /// 0 means no reload is queued and 1 means one is queued; the flag is only read and written
    /// through Interlocked.
    /// </summary>
    private int _reloadScheduled;

    public AnalyteGridView()
        : this(string.Empty)
    {
    }

    public AnalyteGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();

        _host = new FastGridHost(GridControl, nameof(AnalyteGridView),
            FastAnalyteCatalog.Create(() => System.Windows.Window.GetWindow(this), () => Dispatcher.BeginInvoke(ReloadRecords)),
            () => System.Windows.Window.GetWindow(this),
            title);

        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.Analytes";
        ToolBarHost.Strip.HeaderFallback = "Analytes";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add analyte (creates AnalyteName master if needed)", Add);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected analyte(s)", Delete);

        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(AnalyteGridView) : settingsPrefix);
        _host.LoadLayout();
        // The toolbar is set up under the same view user name as the grid, after the layout has
        // loaded, and then the rows are reloaded.
        ToolBarHost.Initialize(_host.ViewUserName, nameof(AnalyteGridView));
        ReloadRecords();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(AnalyteGridView) : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(AnalyteGridView));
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

    private void DataChanged(object sender)
    {
        ScheduleReloadRecords();
    }

    private void ScheduleReloadRecords()
    {
        // Only the call that changes the flag from 0 to 1 queues work. Later events that arrive
        // while that reload is pending return here, so a burst of five changes leads to one
        // reload.
        if (Interlocked.CompareExchange(ref _reloadScheduled, 1, 0) != 0)
            return;

        Dispatcher.BeginInvoke(new Action(() =>
        {
            try
            {
                ReloadRecords();
            }
            finally
            {
                // The flag is reset in finally so that an exception from ReloadRecords does not
                // leave it at 1, which would block every later scheduled reload.
                Interlocked.Exchange(ref _reloadScheduled, 0);
            }
        }), System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ReloadRecords()
    {
        var method = ApplicationContext.Batch?.Method;
        if (method == null)
        {
            _host.SetRows(new Analyte[0]);
            return;
        }

        // The master lists are ensured before RefreshMethodSourceLists, so the refreshed catalog
        // lists are built from the updated masters.
        BatchMethod.EnsureAnalyteNameMasters(method);
        BatchMethod.EnsureAnalyteSumGroupMasters(method);
        BatchMethod.EnsureAnalyteGroupMasters(method);
        FastAnalyteCatalog.RefreshMethodSourceLists(_host.Catalog);

        var rows = method.AnalyteList
            .Where(a => !a.IsDeleted)
            .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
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

        var newAnalyte = new Analyte(batch.Data.GetList<Analyte>())
        {
            Method = method
        };

        // The name is unique among the method's non-deleted analyte names, compared without regard
        // to case.
        var defaultName = EnsureUniqueAnalyteName(method, "Analyte");
        var analyteNames = batch.Data.GetList<AnalyteName>();
        var existingAnalyteName = method.AnalyteNameList.FirstOrDefault(x =>
            !x.IsDeleted && string.Equals(x.Name, defaultName, StringComparison.OrdinalIgnoreCase));

        // When no matching name exists, a new AnalyteName is made; the Contains check below keeps
        // it from being added to the method list twice.
        existingAnalyteName ??= new AnalyteName(analyteNames)
        {
            Name = defaultName
        };

        if (!method.AnalyteNameList.Contains(existingAnalyteName))
            method.AnalyteNameList.Add(existingAnalyteName);
        newAnalyte.AnalyteName = existingAnalyteName;

        // The analyte receives the method's default acquisition key name before it is added to the
        // method's analyte list.
        newAnalyte.AcqKeyRef = BatchMethod.EnsureDefaultAcqKeyName(method);
        method.AnalyteList.Add(newAnalyte);
        batch.Data.SetDataChanged(true);

        ReloadRecords();
    }

    private void Delete()
    {
        // Only non-deleted selected rows count; with none, nothing is deleted and the batch is not
        // marked as changed.
        var selected = GridControl.EnumerateSelectedRecords<Analyte>()
            .Where(a => !a.IsDeleted)
            .ToList();
        if (selected.Count == 0)
            return;

        foreach (var analyte in selected)
            analyte.Delete();

        ApplicationContext.Batch?.Data.SetDataChanged(true);
        ReloadRecords();
    }

    internal HashSet<Analyte> GetSelectedAnalytes()
    {
        // Returns the same non-deleted selection as a set, for callers outside the class.
        return GridControl.EnumerateSelectedRecords<Analyte>().Where(a => !a.IsDeleted).ToHashSet();
    }

    private static string EnsureUniqueAnalyteName(Method method, string baseName)
    {
        // The first candidate is the bare base name and the later ones have numbers added. With
        // "Analyte" and "analyte2" taken, the loop tries Analyte, then Analyte2, which matches
        // because case is ignored, and returns Analyte3. Deleted names do not block a candidate.
        int i = 1;
        string candidate;
        do
        {
            candidate = i == 1 ? baseName : $"{baseName}{i}";
            i++;
        }
        while (method.AnalyteNameList.Any(cn => !cn.IsDeleted && string.Equals(cn.Name, candidate, StringComparison.OrdinalIgnoreCase)));
        return candidate;
    }
}
