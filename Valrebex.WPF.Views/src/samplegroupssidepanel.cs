/*
 * Shows the method's sample groups as a flow of checkboxes and keeps them in step with
 * SampleGroupFilterCoordinator in both directions. The panel stores no check states of its own.
 * SyncPanel reloads the coordinator from the batch and rebuilds items from KnownGroupItems. User
 * actions go to SetChecked, SetExclusive or SetAllChecked, and FilterChanged writes the
 * coordinator's states back onto the checkboxes. The _suspendCheckBoxEvents flag stops these two
 * directions from feeding each other while the panel is setting check states itself.
 */
using Fast.Flow;
using System;
using System.Linq;
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    public partial class SampleGroupsSidePanel : BaseView
    {
        /// <summary>
        /// True while the panel writes check states. OnGroupCheckedChanged ignores callbacks during
        /// that time, and OnFilterChanged ignores nested notifications.
        /// </summary>
        private bool _suspendCheckBoxEvents;

        public SampleGroupsSidePanel(string title)
            : base(title)
        {
            InitializeComponent();
            Suite.FastAppServices.Initialize();

            Suite.FastAppServices.Attach(GroupFlow);
            // EmptyText is the message for a method that defines no sample groups.
            GroupFlow.CellSizing = FlowCellSizing.AdaptiveToContent;
            GroupFlow.ShowAllCheck = true;
            GroupFlow.EmptyText = "No sample groups in the method.";
            GroupFlow.CheckedChanged += OnGroupCheckedChanged;
            GroupFlow.ExclusiveRequested += OnExclusiveRequested;
            GroupFlow.AllOrNoneRequested += OnAllOrNoneRequested;

            Loaded += (_, _) => SyncPanel();
        }

        public override void SubscribeEvents(bool add)
        {
            // With no batch, neither adding nor removing happens, so the add and the remove must
            // see the same batch state or a handler can stay attached.
            if (ApplicationContext.Batch == null)
                return;
            if (add)
            {
                ApplicationContext.Batch.Data.DataChanged += OnBatchDataChanged;
                SampleGroupFilterCoordinator.FilterChanged += OnFilterChanged;
            }
            else
            {
                ApplicationContext.Batch.Data.DataChanged -= OnBatchDataChanged;
                SampleGroupFilterCoordinator.FilterChanged -= OnFilterChanged;
            }
        }

        /// <summary>Reload batch filter metadata and rebuild group checkboxes.</summary>
        public void SyncPanel()
        {
            // The reload comes first, so KnownGroupItems and IsChecked reflect the current batch
            // before the checkboxes are rebuilt.
            SampleGroupFilterCoordinator.ReloadFromBatch();
            RebuildCheckBoxes();
        }

        private void OnBatchDataChanged(object sender)
        {
            SyncPanel();
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            // An unloaded panel skips updates; SyncPanel runs on the next Loaded.
            if (!IsLoaded || _suspendCheckBoxEvents)
                return;
            _suspendCheckBoxEvents = true;
            try
            {
                // IsChecked is passed as a method group and serves as the per-item lookup for the
                // new states.
                GroupFlow.SetCheckedStates(SampleGroupFilterCoordinator.IsChecked);
            }
            finally
            {
                // Cleared in finally, so an exception cannot leave user clicks ignored from then
                // on.
                _suspendCheckBoxEvents = false;
            }
        }

        private void RebuildCheckBoxes()
        {
            _suspendCheckBoxEvents = true;
            try
            {
                // Id and Label are both the group name, and Id is the value sent back to the
                // coordinator. Type-category groups are drawn with emphasis.
                var items = SampleGroupFilterCoordinator.KnownGroupItems
                    .Select(g => new CheckboxFlowItem
                    {
                        Id = g.Name,
                        Label = g.Name,
                        IsChecked = SampleGroupFilterCoordinator.IsChecked(g.Name),
                        IsEmphasis = g.IsTypeCategory,
                        CheckHaloColor = NavigatorCheckboxColors.ForSampleGroup(g)
                    })
                    .ToList();
                GroupFlow.SetItems(items);
            }
            finally
            {
                _suspendCheckBoxEvents = false;
            }
        }

        private void OnGroupCheckedChanged(CheckboxFlowItem item)
        {
            if (_suspendCheckBoxEvents)
                return;
            // Passes the new state for the group named by Id on to the coordinator.
            SampleGroupFilterCoordinator.SetChecked(item.Id, item.IsChecked);
        }

        private void OnExclusiveRequested(CheckboxFlowItem item)
        {
            // Not guarded by the flag, since this is an explicit request and not a check-state
            // change echoed from the panel.
            SampleGroupFilterCoordinator.SetExclusive(item.Id);
        }

        private void OnAllOrNoneRequested(bool checkAll)
        {
            SampleGroupFilterCoordinator.SetAllChecked(checkAll);
        }
    }
}
