/*
 * Ribbon tab for formula tools. At construction it fills in the tab's localized headers and
 * tooltips, then sends button clicks to the spreadsheet of the MainWindow that hosts it.
 * Calculation mode, the dynamic-array feature flag, workbook and active-sheet recalculation, and
 * the Define Name and Name Manager dialogs all go through the Spread property, which looks up the
 * host window every time it is read. Settings changes mark the main window dirty at once. The two
 * dialogs report back through one shared Closed handler, which decides whether anything changed.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using ReportDesign.Common;
using Fluent;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for FormulasRibbonTabItem.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    internal partial class FormulasRibbonTabItem : RibbonTabItem
    {
        public FormulasRibbonTabItem()
        {
            // InitializeComponent must run first, because the resource step writes to the named
            // controls that it creates.
            InitializeComponent();
            InitializeResource();
        }

        /// <summary>
        /// Resolved on every access rather than cached, so it works only once the tab sits inside a
        /// MainWindow. If there is no window, the null cast leads to a NullReferenceException; any
        /// other window type throws InvalidCastException.
        /// </summary>
        private BelnoRex Spread => ((MainWindow)Window.GetWindow(this)).MainSpread;

        /// <summary>
        /// Uses the same lookup pattern for every control: group headers get an EnhancedToolTip
        /// built here, while buttons reuse the ScreenTip declared on them.
        /// </summary>
        private void InitializeResource()
        {
            this.grpDefinedNames.Header = ResourceHelper.GetString("Ribbon_Formulas_DefinedNames");
            this.grpDefinedNames.ToolTip = new EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_Formulas_DefinedNames") };

            this.btnFormulasNameMgr.Header = ResourceHelper.GetString("Ribbon_Formulas_NameManager");
            // The title and text are updated only when the button already carries a ScreenTip; any
            // other tooltip is left untouched.
            if (this.btnFormulasNameMgr.ToolTip is ScreenTip tip)
            {
                tip.Title = ResourceHelper.GetString("Ribbon_Formulas_NameManagerTooltipTitle");
                tip.Text = ResourceHelper.GetString("Ribbon_Formulas_NameManagerTooltipText");
            }

            this.btnFormulasDefineName.Header = ResourceHelper.GetString("Ribbon_Formulas_DefineName");
            if (this.btnFormulasDefineName.ToolTip is ScreenTip defineNameTip)
            {
                defineNameTip.Title = ResourceHelper.GetString("Ribbon_Formulas_DefineName");
                defineNameTip.Text = ResourceHelper.GetString("Ribbon_Formulas_DefineNameTooltipText");
            }



            this.grpFormulaCalculation.Header = ResourceHelper.GetString("Ribbon_Formulas_Calculation");
            this.grpFormulaCalculation.ToolTip = new EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_Formulas_Calculation") };

            this.btnCalculationOptions.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationOptions");
            if (this.btnCalculationOptions.ToolTip is ScreenTip calculationOptionsTip)
            {
                calculationOptionsTip.Title = ResourceHelper.GetString("Ribbon_Formulas_CalculationOptions");
                calculationOptionsTip.Text = ResourceHelper.GetString("Ribbon_Formulas_CalculationOptionsTooltipText");
            }
            this.btnbtnCalculationAuto.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationAuto");
            this.btnCalculationManual.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationManual");

            this.btnCalculationNow.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationNow");
            if (this.btnCalculationNow.ToolTip is ScreenTip calculationNowTip)
            {
                calculationNowTip.Title = ResourceHelper.GetString("Ribbon_Formulas_CalculationNowTooltipTitle");
                calculationNowTip.Text = ResourceHelper.GetString("Ribbon_Formulas_CalculationNowTooltipText");
            }
            this.btnCalculationSheet.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationSheet");
            if (this.btnCalculationSheet.ToolTip is ScreenTip calculationSheetTip)
            {
                calculationSheetTip.Title = ResourceHelper.GetString("Ribbon_Formulas_CalculationSheetTooltipTitle");
                calculationSheetTip.Text = ResourceHelper.GetString("Ribbon_Formulas_CalculationSheetTooltipText");
            }

            this.grpFormulaCalculationEngine.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationEngine");
            this.grpFormulaCalculationEngine.ToolTip = new EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_Formulas_CalculationEngine") };
            this.btnDynamicArray.Header = ResourceHelper.GetString("Ribbon_Formulas_CalculationDynamicArray");
            if (this.btnDynamicArray.ToolTip is ScreenTip dynamicArrayTip)
            {
                dynamicArrayTip.Title = ResourceHelper.GetString("Ribbon_Formulas_CalculationDynamicArray");
                dynamicArrayTip.Text = ResourceHelper.GetString("Ribbon_Formulas_CalculationDynamicArrayTooltipText");
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnbtnCalculation_Click(object sender, RoutedEventArgs e)
        {
            // Both calculation buttons can land here: a checked Auto button selects automatic
            // mode, and anything else selects manual.
            Spread.Workbook.WorkbookSet.CalculationEngine.Calculation = this.btnbtnCalculationAuto.IsChecked ? Calculation.Auto : Calculation.Manual;

            ((MainWindow)Window.GetWindow(Spread)).IsDirtied = true;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnCalculationNow_Click(object sender, RoutedEventArgs e)
        {
            // Recalculates the whole workbook, whatever the current calculation mode.
            Spread.Workbook.Calculate();
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnCalculationSheet_Click(object sender, RoutedEventArgs e)
        {
            // Recalculates only the active sheet, leaving other sheets as they are.
            Spread.Workbook.ActiveSheet.Calculate();
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnDynamicArray_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked, so the feature is switched off.
            if (this.btnDynamicArray.IsChecked.GetValueOrDefault())
            {
                // Sets or clears only the dynamic-array bit, leaving every other calculation
                // feature flag as it was.
                Spread.Workbook.WorkbookSet.CalculationEngine.CalcFeatures |= CalcFeatures.DynamicArrayFormula;
            }
            else
            {
                Spread.Workbook.WorkbookSet.CalculationEngine.CalcFeatures &= ~CalcFeatures.DynamicArrayFormula;
            }
            ((MainWindow)Window.GetWindow(Spread)).IsDirtied = true;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnFormulasDefineName_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dialog with the active sheet's current selection as its starting
            // reference. A null dialog means there is nothing to show, so the click is ignored.
            var dlg = BuiltInDialogs.DefinedName(Spread, null, CellReference.Empty, Spread.Workbook.ActiveSheet.Selection);
            if (dlg == null) return;
            ((Window)dlg).Closed += FormulasRibbonTabItem_Closed;
            dlg.Show();
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnFormulasNameMgr_Click(object sender, RoutedEventArgs e)
        {
            var dlg = BuiltInDialogs.NameManager(Spread);
            if (dlg == null) return;
            // Unlike the Define Name dialog, this one is given the tab's window as its owner
            // before it is shown.
            dlg.Owner = Window.GetWindow(this);
            ((Window)dlg).Closed += FormulasRibbonTabItem_Closed;
            dlg.Show();
        }

        private void FormulasRibbonTabItem_Closed(object sender, EventArgs e)
        {
            // For example, a Value of false gives false, a non-bool object gives true, and null
            // gives false.
            var result = (((IDialog)sender).Value as bool?) ?? (((IDialog)sender).Value != null);

            var parent = (MainWindow)Window.GetWindow(Spread);
            // A dialog can only set the dirty flag, never clear a change recorded earlier.
            if (result) parent.IsDirtied |= result;

            // Brings the main window back to the front once the dialog is gone.
            parent.Activate();

            ((Window)sender).Closed -= FormulasRibbonTabItem_Closed;
        }
    }
}
