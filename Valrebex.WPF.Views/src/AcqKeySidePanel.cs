/*
 * Shows one checkbox for each AcqKey item known to AcqKeyFilterCoordinator and keeps GroupFlow and
 * the coordinator's checked state in step in both directions. User clicks in GroupFlow go to the
 * coordinator's SetChecked, SetExclusive and SetAllChecked. The coordinator's FilterChanged and
 * the batch's DataChanged come back through OnFilterChanged and SyncPanel. The shared
 * _suspendCheckBoxEvents flag stops updates the panel makes to GroupFlow from being sent back to
 * the coordinator as if the user had made them.
 */
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Utilities;
using Fast.Flow;

namespace Valrebex.WPF.Views;

public partial class AcqKeySidePanel : BaseView
{
    /// <summary>
    /// True only while this panel writes to GroupFlow itself. Checkbox changes raised during that
    /// window are ignored, and OnFilterChanged does not re-enter.
    /// </summary>
    private bool _suspendCheckBoxEvents;

    public AcqKeySidePanel(string title)
        : base(title)
    {
        InitializeComponent();
        FastAppServices.Initialize();
        FastAppServices.Attach(GroupFlow);
        GroupFlow.CellSizing = FlowCellSizing.FixedCell;
        GroupFlow.ShowAllCheck = true;
        GroupFlow.EmptyText = "No AcqKey names in the method.";

        GroupFlow.CheckedChanged += OnGroupCheckedChanged;
        GroupFlow.ExclusiveRequested += OnExclusiveRequested;
        GroupFlow.AllOrNoneRequested += OnAllOrNoneRequested;

        // The panel rebuilds on every load, which also picks up filter changes that
        // OnFilterChanged skipped while the panel was not loaded.
        Loaded += (_, _) => SyncPanel();
    }

    public override void SubscribeEvents(bool add)
    {
        // With no batch open, both the add and the remove path are skipped.
        if (ApplicationContext.Batch == null)
            return;

        if (add)
        {
            ApplicationContext.Batch.Data.DataChanged += OnBatchDataChanged;
            AcqKeyFilterCoordinator.FilterChanged += OnFilterChanged;
        }
        else
        {
            ApplicationContext.Batch.Data.DataChanged -= OnBatchDataChanged;
            AcqKeyFilterCoordinator.FilterChanged -= OnFilterChanged;
        }
    }

    public void SyncPanel()
    {
        // The coordinator is reloaded first because RebuildCheckBoxes reads its KnownItems and
        // IsChecked.
        AcqKeyFilterCoordinator.ReloadFromMethod();
        RebuildCheckBoxes();
    }

    private void OnBatchDataChanged(object? sender) => SyncPanel();

    private void OnFilterChanged(object? sender, EventArgs e)
    {
        if (!IsLoaded || _suspendCheckBoxEvents)
            return;
        _suspendCheckBoxEvents = true;
        try
        {
            // Only the check marks change: the coordinator's IsChecked is passed as the lookup for
            // each item, and the item list stays as built.
            GroupFlow.SetCheckedStates(AcqKeyFilterCoordinator.IsChecked);
        }
        finally { _suspendCheckBoxEvents = false; }
    }

    private void RebuildCheckBoxes()
    {
        _suspendCheckBoxEvents = true;
        try
        {
            // Id keeps the raw name, which SetChecked and SetExclusive receive back. Only Label
            // goes through FormatLabel.
            var items = AcqKeyFilterCoordinator.KnownItems.Select(g => new CheckboxFlowItem
            {
                Id = g.Name,
                Label = AcqKeyFilterCoordinator.FormatLabel(g.Name),
                IsChecked = AcqKeyFilterCoordinator.IsChecked(g.Name),
                IsEmphasis = g.IsTypeCategory,
                CheckHaloColor = NavigatorCheckboxColors.ForAcqKey(g),
            }).ToList();
            GroupFlow.SetItems(items);
        }
        finally { _suspendCheckBoxEvents = false; }
    }

    private void OnGroupCheckedChanged(CheckboxFlowItem item)
    {
        if (_suspendCheckBoxEvents)
            return;
        AcqKeyFilterCoordinator.SetChecked(item.Id, item.IsChecked);
    }

    private void OnExclusiveRequested(CheckboxFlowItem item) =>
        AcqKeyFilterCoordinator.SetExclusive(item.Id);

    private void OnAllOrNoneRequested(bool checkAll) =>
        AcqKeyFilterCoordinator.SetAllChecked(checkAll);
}
