using GrapeCity.Wpf.SpreadSheet;
using Spreado.Design;
using Spreado.Functions.Registration;
using Spreado.Navigation;
using Spreado.Workbooks;
using ReportCellNavigation = Spreado.Navigation.CellNavigation;

namespace Spreado.Reporting.Preparation;

/// <summary>
/// Prepares report workbooks on Spread instances.
///
/// - <see cref="PrepareAfterWorkbookLoad"/> unprotects a loaded workbook and
///   registers and rebuilds its custom functions and formulas.
/// - <see cref="CreateDuplicateFromTemp"/> loads a separate calculation sheet
///   from a temp file and prepares it the same way.
/// </summary>
internal static class ReportSpreadPreparer
{
    internal static void PrepareAfterWorkbookLoad(BelnoRex spread)
    {
        // Custom functions are registered before the lambdas are created and the formulas rebuilt.
        ReportWorkbookProtection.Unprotect(spread);
        FunctionRegistration.RegisterValrebexFunctions(spread);
        FormulaRebuild.CreateLambdasForCustomFunctions(spread);
        FormulaRebuild.RebuildValrebexFormulas(spread);
        FormulaRebuild.ResetVisualFormulas(spread, true);
    }

    internal static BelnoRex? CreateDuplicateFromTemp(string tempFile)
    {
        BelnoRex calculationSheet = new();
        // Functions are registered before the load and again in PrepareAfterWorkbookLoad, so the
        // sheet has them during loading as well.
        FunctionRegistration.RegisterValrebexFunctions(calculationSheet);
        if (!WorkbookIO.TryLoadSafe(calculationSheet, tempFile))
        {
            // If the load fails, null is returned and the new sheet is dropped.
            return null;
        }

        PrepareAfterWorkbookLoad(calculationSheet);
        return calculationSheet;
    }

    internal static void EnsureCalculated(BelnoRex spread)
    {
        var workbook = spread.Workbook;
        if (workbook == null)
        {
            // Without a workbook there is nothing to set up or calculate.
            return;
        }

        VSampleWorkbookSettings.Load(workbook);
        RowColumnVisibility.Apply(workbook, true);
        ReportCellNavigation.BindSpread(spread, CellNavigationScope.View);
        ReportCellNavigation.Clear(CellNavigationScope.View, workbook);
        ReportCellNavigation.BeginCalculation(CellNavigationScope.View);
        try
        {
            workbook.Calculate();
        }
        finally
        {
            // EndCalculation runs even when Calculate throws, so BeginCalculation is always paired
            // with it.
            ReportCellNavigation.EndCalculation();
        }
    }
}
