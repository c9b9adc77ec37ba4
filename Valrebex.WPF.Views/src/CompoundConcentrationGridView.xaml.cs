/*
 * Shows spike-analyte levels for the current batch in a grid driven by a FastGridHost and a
 * compound concentration catalog. ReloadRecords builds the sample and analyte lists, swaps in a
 * new catalog for the chosen orientation and refills the rows; the Transpose check, Loaded,
 * LoadViewSettings and batch DataChanged events all lead there. Grid edits call NotifyEdited,
 * which publishes one coalesced change with this view as sender. DataChanged skips the view's own
 * notifications and queues at most one background reload through the _reloadScheduled gate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fast.Grid;
using Fast.Wpf;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.WPF.Views.Suite;
using Catalogs = Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Grid of ISTD / surrogate spike levels on the Fast.Wpf.Grid surface. The
    /// Transpose toggle switches between samples as rows (one column per spike
    /// analyte) and analytes as rows (samples as columns). Edits are reported
    /// through the catalog and published as one coalesced data change.
    /// </summary>
    public partial class CompoundConcentrationGridView : BaseView
    {
        /// <summary>
        /// Owns the grid control, its saved layout and the current catalog; ReplaceCatalog swaps
        /// the catalog on every reload.
        /// </summary>
        private readonly FastGridHost _host;
        private bool _transposed;
        /// <summary>
        /// Holds 0 or 1 and is only changed through Interlocked, acting as a gate for queued
        /// reloads.
        /// </summary>
        private int _reloadScheduled;
        /// <summary>Set while persisting edits so our own DataChanged doesn't reload.</summary>
        private bool _suppressDataChanged;
        public CompoundConcentrationGridView()
            : this(string.Empty)
        {
        }
        public CompoundConcentrationGridView(string title)
            : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            // The first catalog is built with no samples or analytes; ReloadRecords replaces it
            // with one built from the batch.
            _host = new FastGridHost(GridControl,
                "CompoundConcentrationGridView",
                Catalogs.FastCompoundConcentrationCatalog.Create(null, null, false, NotifyEdited),
                () => Window.GetWindow(this),
                title);
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.CompoundConcentrations";
            ToolBarHost.Strip.HeaderFallback = "ISTD / Surrogate conc";
            ToolBarHost.Strip.AddCheck("CompoundConc.Transpose", "Transpose", _transposed,
                v =>
                {
                    // Reloads only when the state actually changes, so a repeated report of the
                    // same value costs nothing.
                    if (_transposed != v)
                    {
                        _transposed = v;
                        ReloadRecords();
                    }
                },
                "CompoundConc.TransposeTip", "Swap samples and analytes");
            Loaded += (_, _) => ReloadRecords();
        }
        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the type name, so the layout key is never empty.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? "CompoundConcentrationGridView" : settingsPrefix);
            _host.LoadLayout();
            // The toolbar is keyed by the same user name, so its settings follow the view's name.
            ToolBarHost.Initialize(_host.ViewUserName, "CompoundConcentrationGridView");
            ReloadRecords();
        }
        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? "CompoundConcentrationGridView" : newTitle);
            ToolBarHost.Initialize(_host.ViewUserName, "CompoundConcentrationGridView");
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
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            }
            else
            {
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
            }
        }
        private void DataChanged(object? sender)
        {
            // The flag catches DataChanged raised while NotifyEdited is publishing; the sender
            // check catches this view's own notifications that arrive later.
            if (_suppressDataChanged || ReferenceEquals(sender, this))
            {
                return;
            }
            ScheduleReloadRecords();
        }

        private void ScheduleReloadRecords()
        {
            // CompareExchange sets 1 only when the value is 0 and returns the old value. If three
            // DataChanged events arrive before the dispatcher runs, the first queues a reload and
            // the next two return here.
            if (System.Threading.Interlocked.CompareExchange(ref _reloadScheduled, 1, 0) != 0)
            {
                return;
            }
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                try
                {
                    ReloadRecords();
                }
                finally
                {
                    // Reset in finally so an exception in ReloadRecords cannot leave the gate
                    // stuck at 1 and block all later reloads.
                    System.Threading.Interlocked.Exchange(ref _reloadScheduled, 0);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        private void ReloadRecords()
        {
            var batch = ApplicationContext.Batch;
            // Drops deleted samples and sorts by acquisition time, then by name ignoring case;
            // with no batch the list is empty.
            var samples = batch?.Samples
                .Where(s => !s.IsDeleted)
                .OrderBy(s => s.AcqDateTime)
                .ThenBy(s => s.Name, System.StringComparer.OrdinalIgnoreCase)
                .ToList() ?? new List<Core.Models.Run.Sample>();
            // Keeps only analytes that IstdLevels.IsSpikeAnalyte accepts, sorted by type then
            // name; a missing batch or method gives an empty list.
            var analytes = batch?.Method?.AnalyteList
                .Where(a => IstdLevels.IsSpikeAnalyte(a))
                .OrderBy(a => a.AnalyteType)
                .ThenBy(a => a.Name, System.StringComparer.OrdinalIgnoreCase)
                .ToList() ?? new List<Core.Models.Method.Analyte>();
            var records = new List<Catalogs.CompoundConcentrationRow>();
            // Transposed gives one row per analyte, otherwise one row per sample; the catalog gets
            // both lists, so the other axis becomes the columns.
            if (_transposed)
            {
                foreach (var a in analytes)
                {
                    records.Add(new Catalogs.CompoundConcentrationRow { Analyte = a });
                }
            }
            else
            {
                foreach (var s in samples)
                {
                    records.Add(new Catalogs.CompoundConcentrationRow { Sample = s });
                }
            }
            // Rows are emptied before the catalog is swapped and refilled after
            // EnsureEssentialsVisible, so the new catalog is applied to an empty grid.
            _host.SetRows(System.Array.Empty<object>());
            _host.ReplaceCatalog(Catalogs.FastCompoundConcentrationCatalog.Create(samples, analytes, _transposed, NotifyEdited));
            _host.EnsureEssentialsVisible();
            _host.SetRows(records);
        }
        private void NotifyEdited()
        {
            // Set before publishing so a DataChanged callback raised during the call returns
            // early; finally clears it even when there is no batch or the call throws.
            _suppressDataChanged = true;
            try
            {
                var batch = ApplicationContext.Batch;
                if (batch == null)
                {
                    return;
                }
                batch.Data.SetDataChangedCoalesced(this);
            }
            finally
            {
                _suppressDataChanged = false;
            }
        }
    }
}
