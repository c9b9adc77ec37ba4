/*
 * Shows one checkbox for each analyte group known to CompoundGroupFilterCoordinator and mirrors
 * its checked state in both directions. Checkbox clicks, exclusive picks and all-or-none requests
 * from GroupFlow go to the coordinator. The coordinator's FilterChanged and the batch's
 * DataChanged flow back into GroupFlow. A reload from the method always comes before a rebuild,
 * and the _suspendCheckBoxEvents flag keeps panel-driven updates from looping back into the
 * coordinator.
 */
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Utilities;
using Fast.Flow;

namespace Valrebex.WPF.Views;

public partial class CompoundGroupsSidePanel : BaseView
{
    /// <summary>
    /// Raised around every write this panel makes to GroupFlow, so any CheckedChanged that the
    /// write produces is not taken as a user edit.
    /// </summary>
    private bool _suspendCheckBoxEvents;

    public CompoundGroupsSidePanel(string title)
        : base(title)
    {
        InitializeComponent();
        FastAppServices.Initialize();
        FastAppServices.Attach(GroupFlow);
        GroupFlow.CellSizing = FlowCellSizing.FixedCell;
        GroupFlow.ShowAllCheck = true;
        GroupFlow.EmptyText = "No analyte groups in the method.";

        GroupFlow.CheckedChanged += OnGroupCheckedChanged;
        GroupFlow.ExclusiveRequested += OnExclusiveRequested;
        GroupFlow.AllOrNoneRequested += OnAllOrNoneRequested;

        // SyncPanel runs on each load, so the checkboxes are current even if filter changes
        // arrived before the panel was loaded.
        Loaded += (_, _) => SyncPanel();
    }

    public override void SubscribeEvents(bool add)
    {
        // Without a batch there is no DataChanged to attach to, so subscribing and unsubscribing
        // are both skipped.
        if (ApplicationContext.Batch == null)
            return;

        if (add)
        {
            ApplicationContext.Batch.Data.DataChanged += OnBatchDataChanged;
            CompoundGroupFilterCoordinator.FilterChanged += OnFilterChanged;
        }
        else
        {
            ApplicationContext.Batch.Data.DataChanged -= OnBatchDataChanged;
            CompoundGroupFilterCoordinator.FilterChanged -= OnFilterChanged;
        }
    }

    public void SyncPanel()
    {
        // Reloading must come before RebuildCheckBoxes, which builds items from KnownGroupItems
        // and reads their IsChecked values.
        CompoundGroupFilterCoordinator.ReloadFromMethod();
        RebuildCheckBoxes();
    }

    private void OnBatchDataChanged(object? sender) => SyncPanel();

    private void OnFilterChanged(object? sender, EventArgs e)
    {
        // Before load, Loaded's SyncPanel rebuilds everything anyway. While the flag is set, the
        // change came from this panel.
        if (!IsLoaded || _suspendCheckBoxEvents)
            return;
        _suspendCheckBoxEvents = true;
        try
        {
            GroupFlow.SetCheckedStates(CompoundGroupFilterCoordinator.IsChecked);
        }
        finally { _suspendCheckBoxEvents = false; }
    }

    private void RebuildCheckBoxes()
    {
        _suspendCheckBoxEvents = true;
        try
        {
            // The group name serves as both Id and Label, so the Id passed back to SetChecked or
            // SetExclusive is exactly the group name.
            var items = CompoundGroupFilterCoordinator.KnownGroupItems.Select(g => new CheckboxFlowItem
            {
                Id = g.Name,
                Label = g.Name,
                IsChecked = CompoundGroupFilterCoordinator.IsChecked(g.Name),
                IsEmphasis = g.IsTypeCategory,
                CheckHaloColor = NavigatorCheckboxColors.ForAnalyteGroup(g),
            }).ToList();
            GroupFlow.SetItems(items);
        }
        finally { _suspendCheckBoxEvents = false; }
    }

    private void OnGroupCheckedChanged(CheckboxFlowItem item)
    {
        if (_suspendCheckBoxEvents)
            return;
        // Writes to the coordinator only for user-driven changes. This may raise FilterChanged,
        // which then reaches OnFilterChanged.
        CompoundGroupFilterCoordinator.SetChecked(item.Id, item.IsChecked);
    }

    private void OnExclusiveRequested(CheckboxFlowItem item) =>
        CompoundGroupFilterCoordinator.SetExclusive(item.Id);

    private void OnAllOrNoneRequested(bool checkAll) =>
        CompoundGroupFilterCoordinator.SetAllChecked(checkAll);
}
