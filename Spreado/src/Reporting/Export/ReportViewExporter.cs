using System.Diagnostics;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Data;
using Spreado.Navigation;
using Spreado.Reporting.Configuration;
using Spreado.Reporting.Import;
using Spreado.Reporting.Paths;
using Spreado.Reporting.Preparation;
using Spreado.Workbooks;
using Valrebex.Core.Infrastructure;

namespace Spreado.Reporting.Export;

/// <summary>
/// The report view's Report commands: the sheets the view shows, calculated for one sample after
/// another and written as one PDF per sample into a new sample run folder.
/// </summary>
public static class ReportViewExporter
{
    public static bool TryExportFromView(BelnoRex spread, string outputRootFolder, string? samplePath, string? compoundName, bool openFolder)
    {
        string? path = string.IsNullOrWhiteSpace(samplePath)
            ? BatchAccess.GetOrderedSamples().FirstOrDefault()?.RelativeFilePath
            : samplePath;
        return !string.IsNullOrWhiteSpace(path)
               && TryExportSamplesFromView(spread, outputRootFolder, [path], compoundName, openFolder);
    }

    /// <summary>
    /// False when there is nothing to export or the run failed; a sample whose export fails is
    /// logged and the others are still written.
    /// </summary>
    public static bool TryExportSamplesFromView(BelnoRex spread, string outputRootFolder, IReadOnlyList<string> samplePaths, string? compoundName, bool openFolder)
    {
        var workbook = spread?.Workbook;
        if (workbook is null || samplePaths.Count == 0)
            return false;

        string[] sheetNames = WorkbookSheetImporter.ListVisibleSheetNames(workbook).ToArray();
        if (sheetNames.Length == 0)
            return false;

        string runFolder = ReportOutputPaths.GetRunFolder(outputRootFolder, ReportSource.Sample);
        string tempFile = Path.GetTempFileName();
        // Each sample is selected for its own calculation only; the selection on screen is kept.
        using var selection = SelectionContext.BeginThreadOverride();
        try
        {
            WorkbookIO.SaveSafe(spread!, tempFile);
            Directory.CreateDirectory(runFolder);
            foreach (string samplePath in samplePaths)
            {
                try
                {
                    ExportSample(tempFile, runFolder, sheetNames, samplePath, compoundName);
                }
                catch (Exception ex)
                {
                    Logging.Exception(ex, "Report of " + samplePath);
                }
            }

            if (openFolder)
                Process.Start(new ProcessStartInfo(runFolder) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
            return false;
        }
        finally
        {
            try { File.Delete(tempFile); } catch { }
        }
    }

    private static void ExportSample(string tempFile, string runFolder, string[] sheetNames, string samplePath, string? compoundName)
    {
        var duplicate = ReportSpreadPreparer.CreateDuplicateFromTemp(tempFile);
        if (duplicate is null)
            return;

        WorkbookNames.Apply(duplicate, samplePath, compoundName, BatchAccess.FindSample(samplePath)?.EffectiveSmpKey);
        ReportSpreadPreparer.EnsureCalculated(duplicate);
        RowColumnVisibility.Apply(duplicate.Workbook, false);
        var exporter = new ReportPdfExporter(duplicate, SelectionContext.TemplateFileName ?? string.Empty, runFolder)
        {
            OpenFolder = false,
        };
        exporter.Export(ReportOutputPaths.SanitizeFileName(samplePath), sheetNames, null, null);
    }
}
