/*
 * Lists one row per SMP key found on the batch's non-deleted samples and keeps the grid's
 * selection in step with SmpKeySelectionCoordinator in both directions. Mouse and key releases
 * publish the selected keys through PublishSelection, and coordinator changes are written back by
 * ApplyCoordinatorSelectionToGrid under _suspendPublish and GridNavigationGate.SuppressPublish.
 * When the sample selection changes, FollowCurrentSampleKey moves the key selection to the key
 * resolved for the current sample. ReloadRecords rebuilds the rows on data changes and repairs the
 * key selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// View with overview of SMP keys in the current batch.
    /// </summary>
    public partial class SmpKeyGridView : BaseView
    {
        private readonly FastGridHost _host;
        /// <summary>
        /// True only while ApplyCoordinatorSelectionToGrid writes the grid selection;
        /// PublishSelection returns early then, so that write is not sent back to the coordinator.
        /// </summary>
        private bool _suspendPublish;

        public SmpKeyGridView() : this("") { }

        public SmpKeyGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            _host = new FastGridHost(GridControl, "SmpKeyGridView", FastSmpKeyCatalog.Create(), () => Window.GetWindow(this), title);
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.SmpKeys";
            ToolBarHost.Strip.HeaderFallback = "Sample keys";

            GridControl.PreviewMouseUp += (_, __) => PublishSelection();
            GridControl.PreviewKeyUp += (_, __) => PublishSelection();

            // Rows are rebuilt on load only when the grid is empty; following the current sample
            // is checked on every load.
            Loaded += (_, __) =>
            {
                if (_host.Rows.Count == 0)
                    ReloadRecords();

                if (GridNavigationGate.CanFollowSample(null, this, GridControl))
                    FollowCurrentSampleKey();
            };
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // Unlike the sample group view, loading settings does not rebuild the rows; that
            // happens on Loaded or DataChanged.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "SmpKeyGridView" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "SmpKeyGridView");
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "SmpKeyGridView" : newTitle);
            ToolBarHost.Initialize(_host.ViewUserName, "SmpKeyGridView");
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
                SmpKeySelectionCoordinator.Current.SelectionChanged += OnCoordinatorSelectionChanged;
                SampleSelectionCoordinator.Current.SelectionChanged += OnSampleSelectionChanged;
            }
            else
            {
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
                SmpKeySelectionCoordinator.Current.SelectionChanged -= OnCoordinatorSelectionChanged;
                SampleSelectionCoordinator.Current.SelectionChanged -= OnSampleSelectionChanged;
            }
        }

        /// <summary>
        /// A Sample sender is passed on as the edited sample; any other sender becomes null through
        /// as, which leaves the key selection alone unless its current key vanished.
        /// </summary>
        private void DataChanged(dynamic sender) => ReloadRecords(sender as Sample);

        private void OnCoordinatorSelectionChanged(object sender, EventArgs e)
        {
            if (CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl) || !IsLoaded)
                return;

            ApplyCoordinatorSelectionToGrid();
        }

        private void OnSampleSelectionChanged(object sender, EventArgs e)
        {
            if (!IsLoaded || !GridNavigationGate.CanFollowSample(sender, this, GridControl))
                return;

            FollowCurrentSampleKey();
        }

        /// <summary>
        /// Returns without touching the grid when there is no batch or no key resolves for the
        /// current sample. The coordinator is called only when it does not already hold exactly the
        /// follow key as its single selected and current key; the grid is synced either way.
        /// </summary>
        private void FollowCurrentSampleKey()
        {
            var batch = ApplicationContext.Batch;
            if (batch is null)
                return;

            var availableKeys = CollectAvailableKeys();
            var followKey = SmpKeySampleFollow.ResolveKey(
                batch.Samples,
                SampleSelectionCoordinator.Current.CurrentRelativePath,
                availableKeys);

            if (string.IsNullOrWhiteSpace(followKey))
                return;

            var current = SmpKeySelectionCoordinator.Current.CurrentKey;
            var selectedKeys = SmpKeySelectionCoordinator.Current.SelectedKeys;
            var alreadyFollows =
                string.Equals(current, followKey, StringComparison.Ordinal)
                && selectedKeys.Count == 1
                && selectedKeys.Contains(followKey);

            if (!alreadyFollows)
                SmpKeySelectionCoordinator.Current.SetSelection(this, [followKey], followKey);

            ApplyCoordinatorSelectionToGrid();
        }

        private HashSet<string> CollectAvailableKeys()
            => _host.Rows.OfType<SmpKeyView>()
                .Select(v => v.SmpKey)
                .Where(k => !string.IsNullOrWhiteSpace(k))
                .ToHashSet(StringComparer.Ordinal);

        /// <summary>
        /// Samples are grouped by key with an ordinal comparer, so K1 and k1 give two rows, while
        /// rows are sorted ignoring case; each row holds its samples in acquisition order.
        /// </summary>
        private void ReloadRecords(Sample editedSample = null)
        {
            var batch = ApplicationContext.Batch;
            if (batch is null)
            {
                _host.SetRows(Array.Empty<SmpKeyView>());
                SmpKeySelectionCoordinator.Current.SetSelection(this, Array.Empty<string>());
                return;
            }

            var rows = batch.Samples
                .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.EffectiveSmpKey))
                .GroupBy(s => s.EffectiveSmpKey, StringComparer.Ordinal)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => new SmpKeyView(g.Key, g.OrderBy(s => s.AcqDateTime).ToList()))
                .ToList();

            _host.SetRows(rows);

            var availableKeys = CollectAvailableKeys();
            var currentKey = SmpKeySelectionCoordinator.Current.CurrentKey;

            // Selection repair runs in priority order. An edited, non-deleted sample whose key has
            // a row and differs from the current key takes the selection alone. Otherwise, a blank
            // or vanished current key is replaced by the key resolved for the current sample, then
            // by the first row's key, or cleared when neither exists. Otherwise the selection
            // stays. Example: rows K1 and K2, current K2 removed and nothing resolved gives K1.
            var editedKey =
                editedSample is not null && !editedSample.IsDeleted
                    ? editedSample.EffectiveSmpKey
                    : null;

            if (!string.IsNullOrWhiteSpace(editedKey)
                && availableKeys.Contains(editedKey)
                && !string.Equals(currentKey, editedKey, StringComparison.Ordinal))
            {
                SmpKeySelectionCoordinator.Current.SetSelection(this, [editedKey], editedKey);
            }
            else if (string.IsNullOrWhiteSpace(currentKey) || !availableKeys.Contains(currentKey))
            {
                var followKey = SmpKeySampleFollow.ResolveKey(
                    batch.Samples,
                    SampleSelectionCoordinator.Current.CurrentRelativePath,
                    availableKeys)
                    ?? rows.FirstOrDefault()?.SmpKey;

                if (!string.IsNullOrWhiteSpace(followKey))
                    SmpKeySelectionCoordinator.Current.SetSelection(this, [followKey], followKey);
                else
                    SmpKeySelectionCoordinator.Current.SetSelection(this, Array.Empty<string>());
            }

            ApplyCoordinatorSelectionToGrid();
        }

        private void PublishSelection()
        {
            if (_suspendPublish)
                return;

            // Blank keys are skipped, and the grid's current row key goes along as the preferred
            // current key, which the coordinator replaces when it is not among the selected ones.
            var keys = FastGridRowMap.EnumerateSelectedRecords<SmpKeyView>(GridControl)
                .Select(v => v.SmpKey)
                .Where(k => !string.IsNullOrWhiteSpace(k))
                .ToList();

            var current = FastGridRowMap.GetCurrentRecord<SmpKeyView>(GridControl)?.SmpKey;
            SmpKeySelectionCoordinator.Current.SetSelection(this, keys, current);
        }

        private void ApplyCoordinatorSelectionToGrid()
        {
            var selectedKeys = SmpKeySelectionCoordinator.Current.SelectedKeys;
            var current = SmpKeySelectionCoordinator.Current.CurrentKey;

            // Collects the model row indexes of selected keys and the current key's row. Example:
            // rows K1, K2, K3 with K1 and K3 selected and K3 current give indexes 0 and 2 and a
            // current position of 2.
            var modelRows = new List<int>();
            int currentPos = -1;
            for (var i = 0; i < _host.Rows.Count; i++)
            {
                if (_host.Rows[i] is not SmpKeyView view || string.IsNullOrWhiteSpace(view.SmpKey))
                    continue;

                if (!selectedKeys.Contains(view.SmpKey))
                    continue;

                modelRows.Add(i);
                if (string.Equals(view.SmpKey, current, StringComparison.Ordinal))
                    currentPos = i;
            }

            _suspendPublish = true;
            try
            {
                using (GridNavigationGate.SuppressPublish(GridControl))
                {
                    // With no matching rows the method returns inside the using and try blocks, so
                    // the suppression is disposed and the finally block still clears
                    // _suspendPublish.
                    if (modelRows.Count == 0)
                        return;

                    FastGridRowMap.SelectModelRows(GridControl, modelRows);
                    if (currentPos is >= 0)
                    {
                        // Keeps the current column within range; Math.Max keeps the upper bound
                        // from dropping below zero when the grid has no columns, which Math.Clamp
                        // would reject.
                        var col = Math.Clamp(GridControl.Selection.Current.Column, 0, Math.Max(0, GridControl.Model.ColumnCount - 1));
                        FastGridRowMap.SetCurrentModelRow(GridControl, currentPos, col);
                    }
                }
            }
            finally
            {
                _suspendPublish = false;
            }
        }
    }
}
