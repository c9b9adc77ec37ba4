/*
 * Edits the sample extraction rules of the batch's method in a grid, with toolbar actions to
 * duplicate a row, append default rows and delete the selected rows. ReloadRecords first ensures
 * the default rules exist on the method and then sets the ordered rules as rows. Every data change
 * and every toolbar action ends in a reload. A cell edit applies the rules again to the batch's
 * samples, and an edit in a target column also rebuilds the per-row value lists.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using System;

namespace Valrebex.WPF.Views
{
    public partial class SampleExtractionGridView : BaseView
    {
        readonly FastGridHost _host;
        /// <summary>
        /// Makes sure the CellValueEdited handler is attached only once, although
        /// ApplyValueDropdowns runs after every rebind. Without it, each rebind would add another
        /// handler, and one edit would apply the rules several times.
        /// </summary>
        bool _valueDropdownHooked;

        public SampleExtractionGridView() : this(string.Empty) { }

        public SampleExtractionGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(
                GridControl,
                nameof(SampleExtractionGridView),
                FastSampleExtractionCatalog.Create(),
                () => Window.GetWindow(this),
                title)
            {
                AfterRebind = ApplyValueDropdowns
            };
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.SampleExtraction";
            ToolBarHost.Strip.HeaderFallback = "Extraction table";
            // Each action is registered with an icon glyph, a localization key, tooltip text and
            // its handler.
            ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Duplicate the current row and increment Order", Add);
            ToolBarHost.Strip.AddIcon("\uE8C8", "ToolBar.AppendDefault", "Turn Use off on existing rows and append default copy-through rows", AppendDefault);
            ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected extraction row(s)", Delete);
            Loaded += (_, _) => ReloadRecords();
        }

        /// <summary>
        /// Per-row value source lists on the grid cells.
        /// Re-applied after every rebind, and again when a target column's value is edited.
        /// </summary>
        void ApplyValueDropdowns()
        {
            FastSampleExtractionCatalog.ApplyPerRowValueSourceLists(GridControl, _host.Rows, _host.VisibleKeys);
            if (_valueDropdownHooked)
                return;
            _valueDropdownHooked = true;
            GridControl.Model.CellValueEdited += OnCellValueEdited;
        }

        void OnCellValueEdited(int row, int col, object value)
        {
            // The edited rules are applied to the samples the batch already holds.
            var batch = ApplicationContext.Batch;
            // Runs for an edit in any column, but only when both a batch and a method exist.
            if (batch != null && BatchMethod.GetMethod(batch) is { } method)
                BatchMethod.ApplySampleExtraction(batch, method);
            // Only a change in a target column changes which value sources a row offers, so other
            // columns stop here.
            if (!FastSampleExtractionCatalog.IsTargetColumn(_host.VisibleKeys, col))
                return;
            FastSampleExtractionCatalog.ApplyPerRowValueSourceLists(GridControl, _host.Rows, _host.VisibleKeys);
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? nameof(SampleExtractionGridView)
                : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, nameof(SampleExtractionGridView));
            ReloadRecords();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? nameof(SampleExtractionGridView)
                : newTitle);
            ToolBarHost.Initialize(_host.ViewUserName, nameof(SampleExtractionGridView));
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

        void DataChanged(object sender)
        {
            // Reloads synchronously for every change, whatever the sender.
            ReloadRecords();
        }

        void ReloadRecords()
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
            {
                _host.SetRows(Array.Empty<MethodSampleExtraction>());
                return;
            }

            var method = BatchMethod.GetMethod(batch);
            if (method == null)
            {
                _host.SetRows(Array.Empty<MethodSampleExtraction>());
                return;
            }

            // Defaults are ensured on the method, using the batch data, before the ordered rules
            // are read as rows.
            MethodSampleExtractionDefaults.EnsureDefaults(method, batch.Data);
            _host.SetRows(MethodSampleExtractionDefaults.OrderedRules(method));
        }

        void Add()
        {
            // The pending edit is committed first so that the cell's value reaches its record
            // before the rows are rebuilt.
            if (GridControl.IsEditing)
                GridControl.CommitEdit();

            var batch = ApplicationContext.Batch;
            if (batch == null)
                return;

            // If there is no method, Add creates one, names it "NewMethod" when its path is blank,
            // and attaches it to the batch. This lets the first rule be added to a batch that has
            // no method.
            var method = batch.Method ?? BatchMethod.GetMethod(batch);
            if (method == null)
            {
                method = BatchMethod.GetOrCreateMethod(batch, Services.ServiceProvider.Current.ModelFactory);
                if (string.IsNullOrWhiteSpace(method.PathAndName))
                    method.PathAndName = "NewMethod";
                BatchMethod.SetBatchMethod(batch, method);
            }

            var current = FastGridRowMap.GetCurrentRecord<MethodSampleExtraction>(GridControl);
            var added = MethodSampleExtractionDefaults.DuplicateAfter(method, batch.Data, current);

            // Marks the batch as changed, reloads, and then moves the grid to the new row.
            batch.Data.SetDataChanged(true);
            ReloadRecords();
            SelectRow(added);
        }

        void SelectRow(MethodSampleExtraction row)
        {
            var rowIndex = -1;
            // Finds the new row by reference among the reloaded rows. If it is not there, the
            // selection stays where it was.
            for (var r = 0; r < _host.Rows.Count; r++)
            {
                if (ReferenceEquals(_host.Rows[r], row))
                {
                    rowIndex = r;
                    break;
                }
            }

            if (rowIndex < 0)
                return;

            // Keeps the current column so that only the row changes.
            FastGridRowMap.SetCurrentModelRow(GridControl, rowIndex, GridControl.Selection.Current.Column);
        }

        void AppendDefault()
        {
            if (GridControl.IsEditing)
                GridControl.CommitEdit();

            var batch = ApplicationContext.Batch;
            if (batch == null)
                return;

            var method = batch.Method ?? BatchMethod.GetMethod(batch);
            // Unlike Add, this action does not create a method and simply returns when there is
            // none.
            if (method == null)
                return;

            MethodSampleExtractionDefaults.AppendDefaults(method, batch.Data);
            batch.Data.SetDataChanged(true);
            ReloadRecords();
        }

        void Delete()
        {
            if (GridControl.IsEditing)
                GridControl.CommitEdit();

            // Rows already marked deleted are skipped. If none remain, nothing changes and no data
            // change is raised.
            var toDelete = FastGridRowMap.EnumerateSelectedRecords<MethodSampleExtraction>(GridControl)
                .Where(t => !t.IsDeleted)
                .ToList();
            if (toDelete.Count == 0)
                return;

            foreach (var row in toDelete)
                row.Delete();

            // The change flag is set once after all rows are deleted, followed by a single reload.
            ApplicationContext.Batch?.Data.SetDataChanged(true);
            ReloadRecords();
        }
    }
}
