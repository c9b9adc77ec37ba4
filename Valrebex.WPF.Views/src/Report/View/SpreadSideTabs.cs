/*
 * Builds a new tab control for the report spread view's side area, holding three reference panels
 * made by SpreadDesignerReferencePanel, each wrapped in a titled TabItem. Every call makes fresh
 * panels and a fresh control, so nothing is shared between the controls it returns.
 */
namespace Valrebex.WPF.Views.Report.View;

using System.Windows;
using System.Windows.Controls;

using GrapeCity.Wpf.SpreadSheet;

using Valrebex.WPF.Views.Report.Designer;

internal static class SpreadSideTabs {
    private const string _genFuncTabHeader = "Gen Func";
    private const string _functionsTabHeader = "Functions";
    private const string _namesTabHeader = "Names";

    /// <summary>
    /// Tabs are created in a fixed order: built-in functions, Valrebex functions, then names. Both
    /// the spread-based panels use the owner's reference spread.
    /// </summary>
    internal static System.Windows.Controls.TabControl Create(ReportSpreadView ownerView) {
        BelnoRex spread = ownerView.GetReferenceSpread();

        // The system control brush gives the tab area the standard window background instead of a
        // transparent one.
        TabControl tabControl = new() {
            Background = SystemColors.ControlBrush
        };

        tabControl.Items.Add(CreateReferenceTab(
            _genFuncTabHeader,
            SpreadDesignerReferencePanel.CreateBuiltInFunctionsPanel(spread)));
        tabControl.Items.Add(CreateReferenceTab(
            _functionsTabHeader,
            SpreadDesignerReferencePanel.CreateValrebexFunctionsPanel()));
        tabControl.Items.Add(CreateReferenceTab(
            _namesTabHeader,
            SpreadDesignerReferencePanel.CreateNamesPanel(spread)));

        // No tab is selected here, and any later placement or selection is up to the caller.
        return tabControl;
    }

    private static TabItem CreateReferenceTab(string header, UIElement content) {
        return new TabItem {
            Header = header,
            Content = content
        };
    }
}
