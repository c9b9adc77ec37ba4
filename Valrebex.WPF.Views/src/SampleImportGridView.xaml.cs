/*
 * Shows the sample import entries of the batch's method in a grid, after first making sure the
 * default entries exist. Rows are rebuilt when the view loads and on every batch data change, and
 * the grid is emptied when there is no batch or no method. Layout settings are stored under the
 * view's title, or under the type name when the title is blank.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    public partial class SampleImportGridView : BaseView
    {
        readonly FastGridHost _host;

        public SampleImportGridView() : this(string.Empty) { }

        public SampleImportGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(
                GridControl,
                nameof(SampleImportGridView),
                FastSampleImportCatalog.Create(),
                () => Window.GetWindow(this),
                title);

            // Rows load when the view opens, not only on a later data change.
            Loaded += (_, _) => ReloadRecords();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? nameof(SampleImportGridView)
                : settingsPrefix);
            _host.LoadLayout();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? nameof(SampleImportGridView)
                : newTitle);
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            if (add)
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }

        /// <summary>
        /// Reloads on every change, whatever the sender.
        /// </summary>
        void DataChanged(object sender)
        {
            ReloadRecords();
        }

        void ReloadRecords()
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
            {
                _host.SetRows(Array.Empty<MethodSampleImport>());
                return;
            }

            var method = BatchMethod.GetMethod(batch);
            if (method == null)
            {
                _host.SetRows(Array.Empty<MethodSampleImport>());
                return;
            }

            // Defaults are ensured before the rows are read. Only non-deleted entries are shown,
            // ordered by the sort key derived from each entry's Field.
            MethodSampleImportDefaults.EnsureDefaults(method, batch.Data);
            _host.SetRows(method.SampleImportList
                .Where(t => !t.IsDeleted)
                .OrderBy(t => MethodSampleImportDefaults.RowSortKey(t.Field)));
        }
    }
}
