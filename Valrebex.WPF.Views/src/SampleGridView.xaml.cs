/*
 * Shows the batch's non-deleted samples that pass the sample-group and acquisition-key filters,
 * ordered by acquisition time, in a grid run by a FastGridHost, and keeps that grid in step with
 * the shared sample selection coordinator. Batch data and filter events feed DataChanged, which
 * rebuilds rows only when the ordered samples differ by reference from the current rows and
 * otherwise just refreshes values. Mouse-up and key-up on the grid publish the local selection to
 * the coordinator. Coordinator changes are applied back to the grid inside a SuppressPublish
 * scope. While SetItems replaces rows, _suspendGridSelectionNotification holds back the grid
 * handlers, and a toolbar combo box jumps to a sample by name.
 */
using Fast.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

using Valrebex.WPF.Views.Extensions;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;


namespace Valrebex.WPF.Views
{
    public partial class SampleGridView : BaseView
    {
        #region Data

        /// <summary>
        /// Owns the row list, catalog and layout persistence; it is assigned once in the
        /// constructor and dereferenced with ! everywhere after.
        /// </summary>
        readonly FastGridHost? _host;

        /// <summary>
        /// Its item list of distinct non-blank sample names is refilled by DataChanged only when
        /// rows are rebuilt, not when values are merely refreshed.
        /// </summary>
        readonly AutoCompleteComboBox SampleSelectionBox = new AutoCompleteComboBox { Width = 100 };

        /// <summary>
        /// True only while SetItems replaces rows, so the mouse and key handlers do not publish a
        /// selection from a half-built grid.
        /// </summary>
        bool _suspendGridSelectionNotification;

        #endregion

        #region Initialization

        public SampleGridView () : this (string.Empty) { }

        public SampleGridView (
            string title)
            : base (title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            // The host takes GridControl, so it must come after InitializeComponent; the owning
            // window is passed as a delegate and looked up only when the host calls it.
            _host = new FastGridHost(GridControl, "SampleGridView", FastSampleCatalog.Create(), () => Window.GetWindow(this), title);

            // Reads _host.ViewUserName, so it has to run after the host is created.
            ApplyNavigationDefaults();

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey      = "ToolBar.Sample";
            ToolBarHost.Strip.HeaderFallback = "Sample";
            ToolBarHost.Strip.AddControl(SampleSelectionBox);

            // Both mouse-up and key-up publish, because either can move the selection.
            GridControl.PreviewMouseUp += (_, _) =>
            {
                if (!_suspendGridSelectionNotification)
                {
                    NotifySelectionChanged();
                }
            };
            GridControl.PreviewKeyUp += (_, _) =>
            {
                if (!_suspendGridSelectionNotification)
                {
                    NotifySelectionChanged();
                }
            };
            SampleSelectionBox.SelectionChanged += OnSampleSelectionBoxSelectionChanged;
            // The context menu gets GetCurrentItem as a callback, so it reads the current row when
            // the menu is used rather than now.
            SampleExploreContextMenu.Attach(GridControl, GetCurrentItem);

            // The first load fills the grid only if it is still empty and the filters leave at
            // least one sample. Later loads bring the rows up to date with the current filters.
            Loaded += (_, _) =>
            {
                if (_host!.Rows.Count == 0)
                {
                    var samples = GetVisibleSamples();
                    if (samples.Count > 0)
                    {
                        DataChanged(null);
                    }
                }
                else
                {
                    DataChanged(null);
                }
            };
        }

        /// <summary>
        /// A saved layout for the view user name wins and is normalized before its navigation is
        /// applied; without one, the built-in navigation for "SampleGridView" is used.
        /// </summary>
        void ApplyNavigationDefaults ()
        {
            string userName = _host!.ViewUserName;
            if (FastLayoutStore.TryLoad(userName, "SampleGridView", out FastLayoutDocument? documents))
            {
                documents!.Normalize();
                documents.Navigation.ApplyTo(GridControl);
                return;
            }

            FastGridNavigation.FromBuiltIn("SampleGridView", userName).ApplyTo(GridControl);
        }

        void NotifySelectionChanged()
        {
            // PublishSelectionToCoordinator is handed to GridNavigationGate as a callback, and the
            // gate decides whether to call it.
            GridNavigationGate.TryPublishSample(GridControl, PublishSelectionToCoordinator);
        }

        public void PublishSelectionToCoordinator ()
        {
            // The coordinator receives this view as the source, the whole selected set and the
            // current row, which may be null.
            var selection = GetSelectedItems();
            Sample? current = GetCurrentItem();
            SampleSelectionCoordinator.Current.SetSelection(this, selection, current);
        }

        /// <summary>
        /// Builds the union over every loaded SampleGridView; deleted samples are dropped, and the
        /// set keeps a sample selected in two views only once.
        /// </summary>
        public static HashSet<Sample> GetSelectedSamplesFromLoadedViews ()
        {
            var union = new HashSet<Sample>();
            foreach (SampleGridView view in BaseView.AllViews.OfType<SampleGridView>().Where(static v => v.IsLoaded))
            {
                foreach (Sample sample in view.GetSelectedItems())
                {
                    if (!sample.IsDeleted)
                    {
                        union.Add(sample);
                    }
                }
            }

            return union;
        }

        /// <summary>
        /// Each loaded view publishes in turn, in AllViews order.
        /// </summary>
        public static void SyncSelectionFromLoadedViews ()
        {
            foreach (SampleGridView view in BaseView.AllViews.OfType<SampleGridView>().Where(static v => v.IsLoaded))
            {
                view.PublishSelectionToCoordinator();
            }
        }

        /// <summary>
        /// Passing true subscribes and false unsubscribes the same six handlers; calls must be
        /// paired so that no handler is left attached or attached twice.
        /// </summary>
        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                SampleSelectionCoordinator.Current.SelectionChanged += OnSampleSelectionCoordinatorChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnCompoundSelectionChanged;
                SampleGroupFilterCoordinator.FilterChanged += OnSampleGroupFilterChanged;
                CompoundGroupFilterCoordinator.FilterChanged += OnCompoundGroupFilterChanged;
                AcqKeyFilterCoordinator.FilterChanged += OnAcqKeyFilterChanged;
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            }
            else
            {
                SampleSelectionCoordinator.Current.SelectionChanged -= OnSampleSelectionCoordinatorChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnCompoundSelectionChanged;
                SampleGroupFilterCoordinator.FilterChanged -= OnSampleGroupFilterChanged;
                CompoundGroupFilterCoordinator.FilterChanged -= OnCompoundGroupFilterChanged;
                AcqKeyFilterCoordinator.FilterChanged -= OnAcqKeyFilterChanged;
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
            }
        }

        /// <summary>
        /// Filters change which samples are rows, so this rebuilds through DataChanged; an unloaded
        /// view skips the rebuild and catches up through its Loaded handler.
        /// </summary>
        void OnSampleGroupFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            DataChanged(null);
        }

        void OnAcqKeyFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            DataChanged(null);
        }

        /// <summary>
        /// This filter does not change the sample rows, only cell content, so any edit is cancelled
        /// and the grid is redrawn instead of rebuilding rows.
        /// </summary>
        void OnCompoundGroupFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            this.CancelGridEditMode();
            GridControl.Refresh();
        }

        IEnumerable<Sample> GetBaseFilteredSamples()
        {
            // Both coordinators are initialized before their PassesFilter predicates run; the
            // query is lazy, so each enumeration reads the batch again.
            SampleGroupFilterCoordinator.EnsureInitialized();
            AcqKeyFilterCoordinator.EnsureInitialized();
            return ApplicationContext.Batch.Samples
                .Where(static s => !s.IsDeleted)
                .Where(SampleGroupFilterCoordinator.PassesFilter)
                .Where(AcqKeyFilterCoordinator.PassesFilter)
                .OrderBy(static s => s.AcqDateTime);
        }

        HashSet<Sample> GetVisibleSamples()
        {
            return GetBaseFilteredSamples().ToHashSet();
        }

        /// <summary>
        /// Only redraws; rows and selection stay as they are.
        /// </summary>
        void OnCompoundSelectionChanged(object? sender, EventArgs e)
        {
            if (!GridNavigationGate.CanFollowResult(sender, this, GridControl) || !IsLoaded)
            {
                return;
            }

            GridControl.InvalidateVisual();
        }

        void OnSampleSelectionCoordinatorChanged(object? sender, EventArgs e)
        {
            if (!GridNavigationGate.CanFollowSample(sender, this, GridControl))
            {
                return;
            }

            // With no rows there is nothing to select, and an unloaded view is left for its Loaded
            // handler to fill.
            if (!IsLoaded || _host!.Rows.Count == 0)
            {
                return;
            }

            // Selecting rows here would otherwise fire the grid's own publish and echo the
            // coordinator's selection back to it.
            using (GridNavigationGate.SuppressPublish(GridControl))
            {
                ApplyCoordinatorSelectionToGrid();
            }

            GridControl.InvalidateVisual();
        }

        /// <summary>
        /// Rows with a blank path are skipped, and matches are sorted by acquisition time, then by
        /// row index. The coordinator's current path, compared case-insensitively, is moved to the
        /// end. For example, matches 4, 1 and 7 with current row 1 become 4, 7, 1, so row 1 ends up
        /// current.
        /// </summary>
        void ApplyCoordinatorSelectionToGrid()
        {
            IReadOnlySet<string> keys = SampleSelectionCoordinator.Current.SelectedRelativePaths;
            string? currentPath = SampleSelectionCoordinator.Current.CurrentRelativePath;

            var modelRows = new List<int>();
            for (int modelRow = 0; modelRow < _host!.Rows.Count; modelRow++)
            {
                if (_host.Rows[modelRow] is not Sample sample)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(sample.RelativeFilePath))
                {
                    continue;
                }

                if (keys.Contains(sample.RelativeFilePath))
                {
                    modelRows.Add(modelRow);
                }
            }

            // If nothing matches, the grid keeps its existing selection.
            if (modelRows.Count == 0)
            {
                return;
            }

            modelRows = modelRows
                .OrderBy(i => (_host.Rows[i] as Sample)!.AcqDateTime)
                .ThenBy(i => i)
                .ToList();

            if (!string.IsNullOrWhiteSpace(currentPath))
            {
                int focusIndex = modelRows.FindIndex(i =>
                    string.Equals((_host.Rows[i] as Sample)!.RelativeFilePath, currentPath, StringComparison.OrdinalIgnoreCase));
                if (focusIndex >= 0)
                {
                    int focusModelRow = modelRows[focusIndex];
                    modelRows.RemoveAt(focusIndex);
                    modelRows.Add(focusModelRow);
                }
            }

            // Keeps the current column in range: with 5 columns, 9 becomes 4; with 0 columns
            // Math.Max gives 0, so the result is 0.
            int currentColumn = Math.Clamp(
                GridControl.Selection.Current.Column,
                0,
                Math.Max(0, GridControl.Model.ColumnCount - 1));

            // Selection works on view rows, so each model row is mapped through the grid's model
            // first.
            List<int> visibleRows = modelRows
                .Select(GridControl.Model.ModelToViewRow)
                .ToList();

            GridControl.Selection.SelectRow(visibleRows[0], false);
            for (int i = 1; i < visibleRows.Count; i++)
            {
                GridControl.Selection.AddRow(visibleRows[i]);
            }

            // The last entry, which is the coordinator's current row when it was found, becomes
            // the current row at the kept column.
            FastGridRowMap.SetCurrentModelRow(GridControl, modelRows[^1], currentColumn);
        }

        void OnSampleSelectionBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Anything that is not a string name is ignored; otherwise the first row whose name
            // matches case-insensitively becomes current at the clamped column.
            if (SampleSelectionBox.SelectedItem is not string name)
            {
                return;
            }

            for (int modelRow = 0; modelRow < _host!.Rows.Count; modelRow++)
            {
                if (_host.Rows[modelRow] is not Sample sample)
                {
                    continue;
                }

                if (string.Equals(sample.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    int currentColumn = Math.Clamp(
                        GridControl.Selection.Current.Column,
                        0,
                        Math.Max(0, GridControl.Model.ColumnCount - 1));
                    FastGridRowMap.SetCurrentModelRow(GridControl, modelRow, currentColumn);
                    break;
                }
            }
        }

        void DataChanged(object? sender)
        {
            // The whole update runs inside the TimeChartCommitUi scope, tagged "Samples" with the
            // event's sender.
            using (CoordinatorSelfOrigin.TimeChartCommitUi("Samples", sender))
            {
                // While a cell is being edited, the grid is left alone, and this update is not
                // retried here.
                if (GridControl.IsEditing)
                {
                    return;
                }

                // GetVisibleSamples returns an unordered set, so the samples are sorted again
                // before comparing them with the rows.
                var ordered = GetVisibleSamples()
                    .OrderBy(s => s.AcqDateTime)
                    .ToList();

                // Same rows means only the values are refreshed, which keeps the existing
                // selection and the name list.
                if (SameSampleRows(ordered))
                {
                    _host!.RefreshValues(true);
                    return;
                }

                SetItems(ordered.ToHashSet());

                SampleSelectionBox.ItemsSource = ordered
                    .Select(s => s.Name)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Distinct()
                    .ToList();
            }
        }

        /// <summary>
        /// Compares by position and reference. Two empty lists return false, so an empty grid
        /// always goes through SetItems.
        /// </summary>
        bool SameSampleRows (IReadOnlyList<Sample> ordered)
        {
            if (ordered.Count != _host!.Rows.Count)
            {
                return false;
            }

            for (int i = 0; i < ordered.Count; i++)
            {
                if (!ReferenceEquals(_host.Rows[i], ordered[i]))
                {
                    return false;
                }
            }

            return ordered.Count > 0;
        }

        public override void LoadViewSettings (string settingsPrefix)
        {
            // An empty prefix falls back to "SampleGridView"; the name is set before the layout
            // loads, and the toolbar uses the same name.
            _host!.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "SampleGridView" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "SampleGridView", null);
        }

        public override void RenameViewSettings (string oldTitle, string newTitle)
        {
            // The toolbar is re-initialized under the renamed view user name.
            _host!.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "SampleGridView" : newTitle);
            ToolBarHost.Initialize(_host.ViewUserName, "SampleGridView", null);
        }

        /// <summary>
        /// Saves both the grid layout and the toolbar layout.
        /// </summary>
        public override void SaveViewSettings () { _host!.SaveLayout(null); ToolBarHost.SaveLayout(); }

        void SetItems (
            HashSet<Sample> items)
        {
            // The set has no order, so the samples are sorted by acquisition time before they
            // become rows.
            var ordered = items.OrderBy(s => s.AcqDateTime).ToList();

            _suspendGridSelectionNotification = true;
            try
            {
                // Method source lists in the catalog are refreshed before the new rows are set.
                FastSampleDetailsCatalog.RefreshMethodSourceLists(_host!.Catalog);
                _host.SetRows(ordered);
                // An existing coordinator selection is applied to the new rows; otherwise the
                // grid's own selection is published through the gate, since this direct call is
                // not blocked by the flag.
                if (SampleSelectionCoordinator.Current.SelectedRelativePaths.Count > 0 && _host.Rows.Count > 0)
                {
                    using (GridNavigationGate.SuppressPublish(GridControl))
                    {
                        ApplyCoordinatorSelectionToGrid();
                    }
                }
                else
                {
                    NotifySelectionChanged();
                }
            }
            finally
            {
                // Cleared in finally, so an exception while setting rows does not leave the grid
                // handlers muted.
                _suspendGridSelectionNotification = false;
            }
        }

        #endregion

        #region Support functions

        HashSet<Sample> GetSelectedItems ()
        {
            var samples = new HashSet<Sample>();

            foreach (int modelRow in EnumerateSelectedRowIndices())
            {
                // Indices outside the row range and rows that are not Sample are skipped.
                if (modelRow >= 0 && modelRow < _host!.Rows.Count && _host.Rows[modelRow] is Sample sample)
                {
                    samples.Add(sample);
                }
            }

            return samples;
        }

        Sample? GetCurrentItem ()
        {
            // Returns null when the current record is not a Sample.
            return FastGridRowMap.GetCurrentRecord(GridControl) as Sample;
        }

        IEnumerable<int> EnumerateSelectedRowIndices ()
        {
            return FastGridRowMap.EnumerateSelectedModelRows(GridControl);
        }

        #endregion
    }
}
