/*
 * Shows the calibration and quality-control rows of the currently selected compound in a grid
 * hosted by FastGridHost, narrowed by toolbar overlay options. Rows are rebuilt by ReloadRecords
 * whenever the selection, the batch data or the overlay settings change, but only while the view
 * is loaded. ReloadRecords collects rows into a set, sorts them, filters them through ApplyFilter
 * and hands them to the host. The overlay held in _overlay is shared by loading, saving and
 * filtering; LoadViewSettings seeds it, and ApplyFilter reads it on every reload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Grids;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views {
    /// <summary>
    /// Result response grid backed by <see cref="FastGridHost"/>, listing the rows of the
    /// currently selected compound.
    /// Filter options (a row is kept when any enabled option selects it):
    /// <list type="bullet">
    ///   <item>FilterCal – calibration rows.</item>
    ///   <item>FilterIncludedInCurve – calibration rows whose <c>BracketPoint.Use</c> is true.</item>
    ///   <item>FilterQc – quality-control rows.</item>
    ///   <item>FilterPrevQc – quality-control rows acquired at or before the reference sample.</item>
    ///   <item>FilterNextQc – quality-control rows acquired at or after the reference sample.</item>
    /// </list>
    /// </summary>
    public partial class ResultResponseGridView : BaseView {
        /// <summary>
        /// Grid host that owns the layout, the view user name used as the settings key, and the
        /// displayed rows.
        /// </summary>
        private readonly FastGridHost _host;
        /// <summary>
        /// Ensures the first Loaded event triggers a reload and later ones do not.
        /// </summary>
        private bool _initialLoadDone;

        /// <summary>
        /// Delegates with an empty title.
        /// </summary>
        public ResultResponseGridView() : this(string.Empty) { }

        /// <summary>Grid-toolbar overlay state; replaced through <see cref="ApplyToolBarOverlay"/>.</summary>
        private GridToolBarOverlaySettings _overlay = new GridToolBarOverlaySettings();

        /// <summary>Creates a result response grid view for post-run compound inspection.</summary>
        public ResultResponseGridView(string title) : base(title) {
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(GridControl, "ResultResponseGridView",
                FastResultResponseCatalog.Create(), () => Window.GetWindow(this), title);
            FastAppServices.Attach(ToolBarHost.Strip);
            FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
            Unloaded += (_, __) => FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
            // The handler is removed before it is added again, so repeated Loaded events after an
            // Unloaded never leave two subscriptions that would reload twice.
            Loaded += (_, __) => {
                FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
                FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
                // After the first load, rows are refreshed only through selection, data or overlay
                // events, not by reloading the view.
                if (_initialLoadDone) return;
                _initialLoadDone = true;
                ReloadRecords();
            };
        }

        private void OnOverlaySettingsChanged() {
            // If the store has no settings for this view, or they are null, the current overlay is
            // kept and no reload happens.
            if (!IsLoaded) return;
            if (!FastToolbarOverlayStore.TryLoad(_host.ViewUserName, "ResultResponseGridView",
                    out GridToolBarOverlaySettings settings)
                || settings == null) return;
            ApplyToolBarOverlay(settings);
            ReloadRecords();
        }

        public override void LoadViewSettings(string settingsPrefix) {
            // A blank prefix falls back to the view name, so settings are always stored under a
            // non-empty key.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? "ResultResponseGridView" : settingsPrefix);
            _host.LoadLayout();
            GridToolBarOverlaySettings overlay = null;
            if (FastToolbarOverlayStore.TryLoad(_host.ViewUserName, "ResultResponseGridView", out GridToolBarOverlaySettings persisted))
                overlay = persisted;
            // With nothing persisted, the view starts showing only calibration rows used in the
            // curve.
            overlay ??= new GridToolBarOverlaySettings { FilterIncludedInCurve = true };
            ApplyToolBarOverlay(overlay);
        }

        public override void RenameViewSettings(string oldTitle, string newTitle) {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? "ResultResponseGridView" : newTitle);
        }

        public override void SaveViewSettings() {
            // The layout and the overlay are saved under the same view user name that
            // LoadViewSettings or RenameViewSettings set.
            _host.SaveLayout(null);
            FastToolbarOverlayStore.Save(_host.ViewUserName, "ResultResponseGridView",
                CaptureToolBarOverlay());
        }

        /// <summary>
        /// Add and remove must be called in pairs; each add attaches one handler to each source.
        /// </summary>
        public override void SubscribeEvents(bool add) {
            if (add) {
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged += Navigator_Changed;
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            } else {
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= Navigator_Changed;
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
            }
        }

        private void DataChanged(object sender) {
            using (CoordinatorSelfOrigin.TimeChartCommitUi("Result response", sender)) {
                // A commit from the chart domain only refreshes cell values in place; any other
                // data change rebuilds the row set through Navigator_Changed.
                if (CoordinatorSelfOrigin.IsChartDomainCommit(sender))
                    _host.RefreshValues(true);
                else
                    Navigator_Changed(sender, System.EventArgs.Empty);
            }
        }

        private void Navigator_Changed(object? sender, System.EventArgs e) {
            // Reloading is skipped when the gate refuses to follow the sender or the view is not
            // loaded.
            if (!GridNavigationGate.CanFollowResult(sender, this, GridControl)) return;
            if (!IsLoaded) return;
            ReloadRecords();
        }

        private void ReloadRecords() {
            var selected = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
            // A set is used so that a row collected more than once appears once in the grid.
            var all = new HashSet<ResultBracketGridRow>();
            CompoundBatchLookup lookup = new(ApplicationContext.Batch.Compounds);
            // Both parts of the selected name must be non-blank; otherwise the grid is cleared
            // with an empty list.
            if (selected.HasValue
                && !string.IsNullOrWhiteSpace(selected.Value.Item1)
                && !string.IsNullOrWhiteSpace(selected.Value.Item2)) {
                Compound c = lookup.Find(selected.Value.Item1, selected.Value.Item2);
                if (c != null)
                    ResultCalibrationRows.CollectGridRows(all, c);
            }
            var list = all.ToList();
            // Sorting happens before filtering, and ApplyFilter keeps this order.
            list.Sort(ResultCalibrationRows.CompareGridRows);
            SetItems(ApplyFilter(list));
        }

        /// <summary>
        /// Returns the items selected by any enabled overlay option, in their original order.
        /// If no option is enabled, all items are returned unchanged.
        /// </summary>
        private IEnumerable<ResultBracketGridRow> ApplyFilter(IEnumerable<ResultBracketGridRow> items) {
            bool anyFilterActive = _overlay.FilterCal || _overlay.FilterIncludedInCurve
                || _overlay.FilterPrevQc || _overlay.FilterNextQc || _overlay.FilterQc;
            // With no option enabled, the sorted list is returned unfiltered.
            if (!anyFilterActive) return items;

            // Worked case: reference 10:00, QC rows at 09:00, 10:00 and 11:00; FilterPrevQc keeps
            // 09:00 and 10:00, FilterNextQc keeps 10:00 and 11:00. With the MinValue fallback,
            // FilterNextQc keeps every QC row and FilterPrevQc keeps only those at MinValue.
            System.DateTime refDateTime = GetReferenceDateTime();

            var list = items.ToList();
            // Options are combined as a union; a row picked by several options is stored once, and
            // FilterCal already includes every row FilterIncludedInCurve would add.
            var keep = new HashSet<ResultBracketGridRow>();
            if (_overlay.FilterCal) {
                foreach (ResultBracketGridRow r in list.Where(r => r.Kind == ResultResponseGridRowKind.Calibration))
                    keep.Add(r);
            }
            if (_overlay.FilterIncludedInCurve) {
                foreach (ResultBracketGridRow r in list.Where(r =>
                        r.Kind == ResultResponseGridRowKind.Calibration && (r.BracketPoint?.Use ?? false)))
                    keep.Add(r);
            }
            if (_overlay.FilterQc) {
                foreach (ResultBracketGridRow r in list.Where(r => r.Kind == ResultResponseGridRowKind.QualityControl))
                    keep.Add(r);
            }
            if (_overlay.FilterPrevQc) {
                foreach (ResultBracketGridRow r in list.Where(r =>
                        r.Kind == ResultResponseGridRowKind.QualityControl && r.AcqDateTime <= refDateTime))
                    keep.Add(r);
            }
            if (_overlay.FilterNextQc) {
                foreach (ResultBracketGridRow r in list.Where(r =>
                        r.Kind == ResultResponseGridRowKind.QualityControl && r.AcqDateTime >= refDateTime))
                    keep.Add(r);
            }

            // The result is a deferred query over the local list, enumerated when the host
            // consumes it.
            return list.Where(keep.Contains);
        }

        /// <summary>
        /// Returns the acquisition date/time of the sample of the first selected compound found in the batch,
        /// or <see cref="System.DateTime.MinValue"/> when none is found.
        /// </summary>
        private System.DateTime GetReferenceDateTime() {
            // This reads the full selected set, not CurrentCompoundName as ReloadRecords does, and
            // the reference is the first compound found in the set's enumeration order.
            IReadOnlySet<(string, string)> selected = AnalyteQuantSelectionCoordinator.Current.SelectedCompoundNames;
            CompoundBatchLookup lookup = new(ApplicationContext.Batch.Compounds);
            foreach ((string analyteId, string libraryId) in selected) {
                Compound? c = lookup.Find(analyteId, libraryId);
                if (c != null)
                    return c.Sample.AcqDateTime;
            }
            return System.DateTime.MinValue;
        }

        private GridToolBarOverlaySettings CaptureToolBarOverlay() => FastOverlayOptionCatalog.Clone(_overlay);
        private void ApplyToolBarOverlay(GridToolBarOverlaySettings settings) => _overlay = FastOverlayOptionCatalog.Clone(settings);

        /// <summary>
        /// Receives either the sorted list or the deferred filter query, depending on whether any
        /// overlay option is active.
        /// </summary>
        private void SetItems(IEnumerable<ResultBracketGridRow> items) => _host.SetRows(items);
    }
}
