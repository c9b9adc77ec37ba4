/*
 * Shows, in a grid, every non-deleted dose of every non-deleted analyte in the current batch's
 * method, sorted by analyte name and then by dose name. All grid work (columns from the dose
 * catalog, layout saving and row binding) goes through one FastGridHost. Rows are rebuilt when the
 * view loads and, once SubscribeEvents(true) has run, on each batch data-change event.
 */
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class AnalyteDoseGridView : BaseView
{
    private readonly FastGridHost _host;

    public AnalyteDoseGridView()
        : this(string.Empty)
    {
    }

    public AnalyteDoseGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();

        _host = new FastGridHost(GridControl, nameof(AnalyteDoseGridView),
            FastAnalyteDoseCatalog.Create(),
            () => System.Windows.Window.GetWindow(this),
            title);

        // Rows load when the view opens, not only on a later data change.
        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        // A blank or whitespace prefix falls back to the class name, so the layout key is never
        // empty; for example, "" becomes "AnalyteDoseGridView". The name is set before LoadLayout
        // so the layout is read under that key.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(AnalyteDoseGridView) : settingsPrefix);
        _host.LoadLayout();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(AnalyteDoseGridView) : newTitle);
    }

    public override void SaveViewSettings()
    {
        _host.SaveLayout();
    }

    public override void SubscribeEvents(bool add)
    {
        // Calls for add and remove must be paired, because each extra += adds another handler and
        // so another reload per change.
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
        var method = ApplicationContext.Batch?.Method;
        // With no batch or no method the grid is set to an empty array, so rows from an earlier
        // method do not stay visible.
        if (method == null)
        {
            _host.SetRows(Array.Empty<Dose>());
            return;
        }

        // Doses of a deleted analyte are left out even when the dose itself is not deleted. A dose
        // with a null Analyte sorts as an empty name, ahead of the others. Analytes "b" and "A"
        // order as A, b because the comparison ignores case.
        var rows = method.AnalyteList
            .Where(a => !a.IsDeleted)
            .SelectMany(a => a.DoseList.Where(d => !d.IsDeleted))
            .OrderBy(d => d.Analyte?.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenBy(d => d.Name, DoseNames.NameComparer)
            .ToList();
        _host.SetRows(rows);
    }
}
