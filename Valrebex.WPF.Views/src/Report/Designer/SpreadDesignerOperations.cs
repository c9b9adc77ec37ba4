/*
 * Runs defined imports, reports, exports, current-sheet output and sheet import from a file by
 * passing the designer context's spread, template name, output folder, current sample and compound
 * to ReportRunner or the sheet importer. The Try methods first ask whether the workbook holds any
 * defined import, report or export. When none exists, they show an information box instead of
 * running. The plain Defined methods skip that check. Only the two operations that bring data into
 * the design spread, defined import and file import, call MarkDocumentChanged. Report, export and
 * sheet output leave the document flag alone.
 */
using System;
using System.Windows;
using Spreado.Reporting.Execution;
using GrapeCity.Spreadsheet;

namespace Valrebex.WPF.Views.Report.Designer;

internal static class SpreadDesignerOperations
{
    /// <summary>
    /// Checks before running, so an empty workbook gives the "No defined import" message rather
    /// than a call into the runner.
    /// </summary>
    internal static void TryDefinedImport(SpreadDesignerContext context)
    {
        if (ReportRunner.AnyDefinedImport(context.Workbook) == false)
        {
            ShowNotDefinedWarning(context.OwnerWindow, "import");
            return;
        }

        DefinedImport(context);
    }

    internal static void TryDefinedReport(SpreadDesignerContext context)
    {
        if (ReportRunner.AnyDefinedReport(context.Workbook) == false)
        {
            ShowNotDefinedWarning(context.OwnerWindow, "report");
            return;
        }

        DefinedReport(context);
    }

    internal static void TryDefinedExport(SpreadDesignerContext context)
    {
        if (ReportRunner.AnyDefinedExport(context.Workbook) == false)
        {
            ShowNotDefinedWarning(context.OwnerWindow, "export");
            return;
        }

        DefinedExport(context);
    }

    internal static void DefinedImport(SpreadDesignerContext context)
    {
        // The context view's RecalculateValrebexFormulas is passed as a callback for the runner to
        // use. The document is flagged only after the import returns, so an import that throws
        // leaves the flag unchanged.
        ReportRunner.DefinedImport(context.DesignSpread, context.BatchFilePath, context.OwnerView.RecalculateValrebexFormulas);
        context.MarkDocumentChanged();
    }

    internal static void DefinedReport(SpreadDesignerContext context)
    {
        // Output goes under OutputRootFolder for the current sample and compound. The document is
        // not marked changed.
        ReportRunner.DefinedReport(context.DesignSpread, context.TemplateName, context.OutputRootFolder, context.CurrentSamplePath, context.CurrentCompoundName);
    }

    internal static void DefinedExport(SpreadDesignerContext context)
    {
        ReportRunner.DefinedExport(context.DesignSpread, context.TemplateName, context.OutputRootFolder, context.CurrentSamplePath, context.CurrentCompoundName);
    }

    /// <summary>
    /// pdf is passed straight through to the runner and picks the output kind.
    /// </summary>
    internal static void ReportCurrentSheet(SpreadDesignerContext context, bool pdf)
    {
        var sheetName = context.ActiveSheet?.Name;
        // Nothing happens when there is no active sheet or its name is blank. For example, a null
        // ActiveSheet gives a null sheetName and an early return.
        if (System.String.IsNullOrWhiteSpace(sheetName))
        {
            return;
        }

        ReportRunner.ReportCurrentSheet(
            context.DesignSpread,
            context.TemplateName,
            context.OutputRootFolder,
            sheetName,
            context.CurrentSamplePath,
            context.CurrentCompoundName,
            pdf);
    }

    internal static void ImportSheetsFromFile(SpreadDesignerContext context)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Select workbook",
            Filter = "Report files|*.xlsx;*.xlsm;*.xml|Excel files|*.xlsx;*.xlsm|All files|*.*",
        };
        // ShowDialog returns bool?, and both false and null (cancelled or closed) return without
        // importing.
        if (dialog.ShowDialog(context.OwnerWindow) != true)
        {
            return;
        }

        // The crash context records this operation kind and the chosen file for the whole import.
        // It is disposed when the method exits, on every path.
        using var crashContext = Valrebex.Core.CrashRecovery.CrashContext.Begin(
            Valrebex.Core.CrashRecovery.CrashOperationKind.SheetImportFromFile,
            dialog.FileName);

        // Sheet names that clash with existing sheets are handled with the Rename policy. A false
        // result skips marking the document changed.
        if (Spreado.Reporting.Import.WorkbookSheetImporter.ImportFromFile(
                context.DesignSpread,
                dialog.FileName,
                Spreado.Reporting.Import.SheetImportConflictPolicy.Rename,
                context.OwnerView.RecalculateValrebexFormulas) == false)
        {
            return;
        }

        context.MarkDocumentChanged();
    }

    private static void ShowNotDefinedWarning(Window owner, string kind)
    {
        // kind is inserted twice, for example "No defined report found. Please define a report in
        // Designer Mode."
        MessageBox.Show(
            owner,
            $"No defined {kind} found. Please define a {kind} in Designer Mode.",
            "Valrebex",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
}
