/*
 * Shows the current batch method's sample types in a grid, with rows filled when the view loads
 * and again on each batch data-change notification while subscribed. The FastGridHost owns both
 * the displayed rows and the saved layout, and every settings call goes through it under a
 * view-user name that falls back to the class name. ReloadRecords clears the grid when there is no
 * batch or no method. Otherwise it lists the method's non-deleted sample types, fixed ones first.
 */
using System;
using System.Linq;
using System.Windows;
using Fast.Grid;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

/// <summary>Method ▸ Sample type — sample type list.</summary>
public partial class SampleTypeGridView : BaseView
{
    /// <summary>
    /// Single owner of grid rows and layout persistence for this view, so row updates and settings
    /// calls all go through it.
    /// </summary>
    private readonly FastGridHost _host;

    public SampleTypeGridView()
        : this(string.Empty)
    {
    }

    public SampleTypeGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        _host = new FastGridHost(
            GridControl,
            nameof(SampleTypeGridView),
            FastSampleTypeCatalog.Create(),
            () => Window.GetWindow(this),
            title);

        // Rows load when the view opens, not only on a later data change.
        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        // A blank or whitespace prefix falls back to the class name, so the layout always has a
        // non-empty key.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(SampleTypeGridView) : settingsPrefix);
        _host.LoadLayout();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
        => _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(SampleTypeGridView) : newTitle);

    public override void SaveViewSettings()
        => _host.SaveLayout(null);

    public override void SubscribeEvents(bool add)
    {
        if (add)
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
        else
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
    }

    private void DataChanged(object sender)
        => ReloadRecords();

    private void ReloadRecords()
    {
        Batch? batch = ApplicationContext.Batch;
        if (batch is null)
        {
            // An empty sequence clears any rows left from an earlier batch instead of leaving them
            // on screen.
            _host.SetRows(Array.Empty<MethodSampleType>());
            return;
        }

        Method? method = BatchMethod.GetMethod(batch);
        if (method is null)
        {
            _host.SetRows(Array.Empty<MethodSampleType>());
            return;
        }

        // Defaults are applied to the method before its list is read, so any sample types this
        // adds appear in the same reload.
        MethodSampleTypeDefaults.EnsureDefaults(method, batch.Data);
        // Example: fixed "Std" with non-fixed "qc" and "Blank" orders as Std, Blank, qc, because
        // fixed types sort first and names then compare case-insensitively.
        _host.SetRows(method.SampleTypeList
            .Where(t => !t.IsDeleted)
            .OrderBy(t => t.IsFixed ? 0 : 1)
            .ThenBy(t => t.Name, StringComparer.OrdinalIgnoreCase));
    }
}
