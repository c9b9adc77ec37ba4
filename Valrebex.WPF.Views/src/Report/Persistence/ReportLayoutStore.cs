/*
 * Maps the current batch file and a workbook context to an .xlsx cache path, then saves or loads
 * the report spread there. Save creates the target directory, unprotects the workbook and writes
 * it. It then registers the workbook name in the method catalog and reprotects in a finally block.
 * TryLoad returns false instead of throwing when there is no batch path, the file is missing or
 * loading fails.
 */
using System;
using System.IO;
using Spreado.Workbooks;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Configuration;
using Valrebex.Core.CrashRecovery;

namespace Valrebex.WPF.Views.Report.Persistence;

/// <summary>
/// Saves and loads report spreadsheet content as an <c>.xlsx</c> workbook for the current batch.
/// </summary>
internal static class ReportLayoutStore
{
    public const string ViewClassName = "ReportSpreadView";
    public const string FileExtension = ".xlsx";

    /// <summary>
    /// Yields empty text and false when no batch or batch file path is set.
    /// </summary>
    public static bool TryGetBatchFilePath(out string batchFilePath)
    {
        batchFilePath = ApplicationContext.Batch?.BatchInfo?.FilePath ?? string.Empty;
        return !string.IsNullOrWhiteSpace(batchFilePath);
    }

    public static string TryGetDocumentPath(ReportPersistenceContext context)
    {
        if (!TryGetBatchFilePath(out string batchFilePath))
        {
            return null;
        }

        return BatchReportPaths.GetWorkbookCachePath(batchFilePath, context.NormalizedWorkbookName);
    }

    /// <summary>
    /// Throwing counterpart of TryGetDocumentPath, used by Save where a path is required.
    /// </summary>
    public static string GetDocumentPath(ReportPersistenceContext context)
    {
        string documentPath = TryGetDocumentPath(context);
        if (documentPath == null)
        {
            throw new InvalidOperationException("Report document path could not be resolved.");
        }

        return documentPath;
    }

    public static void Save(BelnoRex spread, ReportPersistenceContext context)
    {
        if (!context.CanPersist)
            return;

        string documentPath = GetDocumentPath(context);
        string directory = Path.GetDirectoryName(documentPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        ReportWorkbookProtection.Unprotect(spread);
        try
        {
            WorkbookIO.SaveSafe(spread, documentPath);
            // Registration happens only after SaveSafe returns without throwing.
            MethodWorkbookCatalog.EnsureRegistered(ApplicationContext.Batch.BatchInfo.FilePath, context.NormalizedWorkbookName);
        }
        finally
        {
            // Runs whether or not the save or registration threw.
            ReportWorkbookProtection.ProtectAfterSaveIfViewMode(spread);
        }
    }

    public static bool TryLoad(BelnoRex spread, ReportPersistenceContext context)
    {
        if (!context.CanPersist)
            return false;

        string documentPath = TryGetDocumentPath(context);
        if (documentPath != null && File.Exists(documentPath))
        {
            // The crash context scope covers the whole load attempt for this path.
            using (CrashContext.Begin(CrashOperationKind.ReportWorkbookLoad, documentPath))
            {
                if (WorkbookIO.TryLoadSafe(spread, documentPath))
                {
                    // Protection is applied only after a successful load; on failure the spread is
                    // left as is and false is returned.
                    ReportWorkbookProtection.Protect(spread);
                    return true;
                }
            }
        }

        return false;
    }
}
