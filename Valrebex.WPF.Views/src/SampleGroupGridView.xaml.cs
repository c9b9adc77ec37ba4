/*
 * Shows the current batch method's sample groups in a grid and lets the user add or delete them
 * from two toolbar buttons. Every change path ends in ReloadRecords, which rebuilds the rows from
 * the method's non-deleted groups. It runs on Loaded, after settings load, on the batch's
 * DataChanged event, after Add and Delete, and through the Dispatcher callback handed to the
 * catalog. Add and Delete also flag the batch data as changed.
 */
using System;
using System.Linq;
using System.Windows;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// View with sample groups of the current method.
    /// </summary>
    public partial class SampleGroupGridView : BaseView
    {
        private readonly FastGridHost _host;

        public SampleGroupGridView() : this("") { }

        public SampleGroupGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            // The catalog's reload callback goes through Dispatcher.BeginInvoke, so the rebuild is
            // queued on the UI thread rather than run inside the catalog's own call.
            _host = new FastGridHost(
                GridControl,
                "SampleGroupGridView",
                FastSampleGroupCatalog.Create(() => Window.GetWindow(this), () => Dispatcher.BeginInvoke(ReloadRecords)),
                () => Window.GetWindow(this),
                title);
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.SampleGroups";
            ToolBarHost.Strip.HeaderFallback = "Sample groups";
            ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add sample group (e.g. Group1)", Add);
            ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected sample group(s)", Delete);

            Loaded += (_, __) => ReloadRecords();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the view's type name, so the layout key passed on is
            // never blank.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "SampleGroupGridView" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "SampleGroupGridView");
            ReloadRecords();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "SampleGroupGridView" : newTitle);
            ToolBarHost.Initialize(_host.ViewUserName, "SampleGroupGridView");
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
            ToolBarHost.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            // Callers must pair true and false calls: each true adds one more handler, so two
            // attaches without a detach would run ReloadRecords twice per event.
            if (add)
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }

        private void DataChanged(dynamic sender) => ReloadRecords();

        /// <summary>
        /// With no batch or no method the grid is emptied rather than left showing stale groups.
        /// Name ordering ignores case, so group2 sorts between Group1 and Group3.
        /// </summary>
        private void ReloadRecords()
        {
            var method = ApplicationContext.Batch?.Method;
            if (method is null)
            {
                _host.SetRows(Array.Empty<SampleGroup>());
                return;
            }

            BatchMethod.EnsureSampleGroupMasters(method);
            _host.SetRows(
                method.SampleGroupList
                    .Where(g => !g.IsDeleted)
                    .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase));
        }

        private void Add()
        {
            var batch = ApplicationContext.Batch;
            if (batch is null)
                return;

            var method = batch.Method;
            // Without a method, one is obtained from BatchMethod, given a default name when blank,
            // and attached to the batch, so the name search below and ReloadRecords have a method
            // to read.
            if (method is null)
            {
                method = BatchMethod.GetOrCreateMethod(batch, Valrebex.Services.ServiceProvider.Current.ModelFactory);
                if (string.IsNullOrWhiteSpace(method.PathAndName))
                    method.PathAndName = "NewMethod";
                BatchMethod.SetBatchMethod(batch, method);
            }

            // Picks the lowest free GroupN name, comparing case-insensitively against non-deleted
            // groups only. For example, with Group1 and group2 present the loop tries Group1 and
            // Group2 and stops at Group3, while a deleted Group1 could be reused.
            string name;
            var suffix = 1;
            do
            {
                name = $"Group{suffix++}";
            }
            while (method.SampleGroupList.Any(g => !g.IsDeleted
                && string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)));

            BatchMethod.EnsureSampleGroup(batch.Data, name);
            batch.Data.SetDataChanged(true);
            ReloadRecords();
        }

        private void Delete()
        {
            // Already deleted groups are filtered out, and an empty selection returns before the
            // data is flagged as changed.
            var selected = FastGridRowMap.EnumerateSelectedRecords<SampleGroup>(GridControl)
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
}
