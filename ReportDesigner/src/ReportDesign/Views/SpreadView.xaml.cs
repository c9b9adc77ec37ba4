/*
 * Hosts the designer's main spreadsheet control. On construction it attaches a context menu,
 * publishes the spreadsheet to the shared EditingContext as both the main and the current spread,
 * and binds the formatting, validation and page-print commands to it. Selection changes and
 * activation force WPF to re-query the CanExecute state of those commands.
 */
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using ReportDesign.Items;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for SpreadView.xaml
    /// </summary>
    internal partial class SpreadView : UserControl
    {
        public SpreadView()
        {
            // Must run first, because the XAML-named spread field is only assigned here and every
            // later step dereferences it.
            InitializeComponent();

            InitializeResource();


            // The context menu's commands go through an ExecuteDirtyCommand built on this view,
            // with null passed as the second argument.
            spread.ContextMenu = BuiltInDialogs.ContextMenu(spread, null, new ExecuteDirtyCommand(this));

            // Add reference in EditingContext
            EditingContext.Instance.Items.SetValue(new MainSpread(this.spread));
            // Both items wrap the same spread instance, so a lookup of either the main or the
            // current spread resolves to this control.
            EditingContext.Instance.Items.SetValue(new CurrentSpread(this.spread));

            InitilizeCommandBindings();
        }

        private void spread_SelectionChanged(object sender, EventArgs e)
        {
            // Forces WPF to re-evaluate CanExecute for all commands, so controls bound to the
            // bindings below reflect the new selection.
            CommandManager.InvalidateRequerySuggested();
        }

        private void InitilizeCommandBindings()
        {
            // Each binding gets the same spread as its target. Because they sit in this control's
            // CommandBindings, they only handle commands routed to this view or to an element
            // inside it.
            CommandBindings.Add(new AddDataBarRuleCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new AddIconSetRuleCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new AddThreeColorRuleCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new AddTwoColorRuleCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new SetValidationCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new CircleInvalidCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new ClearCirclesCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPagePrintMarginsCommandBinding { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPagePrintOrientationCommandBinding { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPagePrintSizeCommandBinding { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPagePrintRowHeaderOptionsCommandBinding { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPagePrintColumnHeaderOptionsCommandBinding { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPageAreaCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new PrintGridLineCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new ShowPrintDialogCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new PrintWidthAndHeightCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPrintScaleCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new SetPageBreakCommandBinding() { SpreadWrapper = spread, });
            CommandBindings.Add(new SetSheetOptionsCommandBinding { SpreadWrapper = spread, });
        }

        private void InitializeResource()
        {
        }

        internal void OnActivate()
        {
            // Focus is taken only when it is not already inside the spread, so a focused child
            // element or cell editor keeps keyboard focus.
            if (!spread.IsKeyboardFocusWithin)
            {
                spread.Focus();
            }

            // Re-queries command state even when focus did not move, so enablement matches this
            // spread after activation.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
