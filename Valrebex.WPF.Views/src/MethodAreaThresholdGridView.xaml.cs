/*
 * Shows the batch's method as the single row of a grid whose columns come from
 * FastMethodAreaThresholdCatalog. ReloadRecords takes the method from Batch.Method or
 * BatchMethod.GetMethod. When neither gives one, it creates a method, names it "NewMethod" if its
 * name is blank, and attaches it to the batch, so reloading this view can attach a method. Before
 * setting the row it refreshes the catalog's dose source list. Reloads run on Loaded, in
 * LoadViewSettings and on the batch's DataChanged event while subscribed.
 */
using System;
using System.Windows;
using Fast.Grid;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views;

public partial class MethodAreaThresholdGridView : BaseView
{
    private readonly FastGridHost _host;

    public MethodAreaThresholdGridView()
        : this(string.Empty)
    {
    }

    public MethodAreaThresholdGridView(string title) : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        _host = new FastGridHost(
            GridControl,
            nameof(MethodAreaThresholdGridView),
            FastMethodAreaThresholdCatalog.Create(),
            () => Window.GetWindow(this),
            title);
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.AreaThreshold";
        ToolBarHost.Strip.HeaderFallback = "Area threshold";
        Loaded += (_, _) => ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        // A blank prefix falls back to the class name, so the layout key is never empty.
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                                  ? nameof(MethodAreaThresholdGridView)
                                  : settingsPrefix);
        _host.LoadLayout();
        ToolBarHost.Initialize(_host.ViewUserName, nameof(MethodAreaThresholdGridView));
        ReloadRecords();
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                                     ? nameof(MethodAreaThresholdGridView)
                                     : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(MethodAreaThresholdGridView));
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
            // Both branches dereference ApplicationContext.Batch directly, so a batch must exist
            // when this is called.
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
        // Without a batch the grid is emptied and no method is created.
        var batch = ApplicationContext.Batch;
        if (batch == null)
        {
            _host.SetRows(Array.Empty<Method>());
            return;
        }

        // Batch.Method is tried first, and BatchMethod.GetMethod is asked only when it is null.
        var method = batch.Method ?? BatchMethod.GetMethod(batch);
        if (method == null)
        {
            method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
            if (string.IsNullOrWhiteSpace(method.PathAndName))
            {
                method.PathAndName = "NewMethod";
            }

            BatchMethod.SetBatchMethod(batch, method);
        }

        // The dose source list is refreshed only when the catalog is an IList of
        // FastColumnDefinition; otherwise this step is skipped and the rows are still set.
        if (_host.Catalog is System.Collections.Generic.IList<FastColumnDefinition> columns)
        {
            FastMethodAreaThresholdCatalog.RefreshDoseSourceList(columns);
        }

        // The grid always holds exactly one row, the resolved method.
        _host.SetRows(new[] { method });
    }
}
