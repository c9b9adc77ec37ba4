/*
 * Runs the import, report and export jobs that a workbook defines through named values, or exports
 * a single sheet on request. The import runs an optional external command and then imports sheets
 * from the configured file. Each report or export job goes through RunExport, which saves the
 * spread to a temp file and uses a first duplicate to set up the run folder and clear old outputs.
 * It then exports one item per source name: a single name runs on the calling thread, and several
 * names run through ReportExportWorkers. Each item loads its own duplicate from the shared temp
 * file, applies that item's names, recalculates and exports. The temp file is deleted at the end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Design;
using Spreado.Navigation;
using Spreado.Reporting.Configuration;
using Spreado.Reporting.Export;
using Spreado.Reporting.Import;
using Spreado.Reporting.Paths;
using Spreado.Reporting.Preparation;
using Spreado.Workbooks;

namespace Spreado.Reporting.Execution
{
    public static class ReportRunner
    {
        /// <summary>
        /// Serializes CreateDuplicateFromTemp calls, so parallel item workers load their duplicates
        /// from the one shared temp file one at a time.
        /// </summary>
        private static readonly object TempLoadGate = new object();

        /// <summary>
        /// Mirrors the early check in DefinedImport: true only when the ImportFile text names a
        /// file that currently exists.
        /// </summary>
        public static bool AnyDefinedImport(IWorkbook workbook) => System.IO.File.Exists(NamedRanges.GetWorkbookText(workbook, "ImportFile"));

        public static bool AnyDefinedReport(IWorkbook workbook)
        {
            if (workbook == null)
            {
                return false;
            }

            // True when at least one report flag has one or more configured sheet names, which are
            // the flags DefinedReport would act on.
            return ReportConfiguration.ReportFlags().Any(flag => NamedRanges.GetConfiguredSheetNames(workbook, flag.Flag).Length > 0);
        }

        public static bool AnyDefinedExport(IWorkbook workbook)
        {
            if (workbook == null)
            {
                return false;
            }

            return ReportConfiguration.ExportFlags().Any(flag => NamedRanges.GetConfiguredSheetNames(workbook, flag.Flag).Length > 0);
        }

        public static void DefinedImport(BelnoRex spread, string batchFilePath, Action afterImport = null)
        {
            var workbook = spread.Workbook;
            if (workbook == null)
            {
                return;
            }

            // Nothing happens unless this file exists, including the external command below.
            var importFile = NamedRanges.GetWorkbookText(workbook, "ImportFile");
            if (!System.IO.File.Exists(importFile))
            {
                return;
            }

            var importCommand = NamedRanges.GetWorkbookText(workbook, "ImportCommand");
            // The command runs only when it and batchFilePath are both non-blank, and it receives
            // the batch path and the import file as two quoted arguments.
            if (!string.IsNullOrWhiteSpace(importCommand) && !string.IsNullOrWhiteSpace(batchFilePath))
            {
                try
                {
                    var external = new ProcessStartInfo(importCommand, $"\"{batchFilePath}\" \"{importFile}\"")
                    {
                        UseShellExecute = true
                    };
                    using var process = Process.Start(external);
                    // Blocks until the command ends, so the import below reads the file after the
                    // command is done; Process.Start can return null with shell execute, hence the
                    // null check.
                    process?.WaitForExit();
                }
                catch (Exception exception)
                {
                    // A failing command is only logged, and the sheet import still runs on
                    // whatever the file holds.
                    Logging.Exception(exception);
                }
            }

            try
            {
                // Passes the Overwrite policy and the caller's afterImport callback; errors are
                // logged and not rethrown.
                WorkbookSheetImporter.ImportFromFile(spread, importFile, SheetImportConflictPolicy.Overwrite, afterImport, null);
            }
            catch (Exception exception)
            {
                Logging.Exception(exception);
            }
        }

        public static void DefinedReport(BelnoRex spread, string templateName, string outputRootFolder, string currentSamplePath, string currentCompoundName, bool openFolder = true)
        {
            var workbook = spread.Workbook;
            if (workbook == null)
            {
                return;
            }

            // The command and folder are read once and shared by every report flag in the loop
            // below.
            var command = NamedRanges.GetWorkbookText(workbook, "ReportCommand");
            var folder = NamedRanges.GetWorkbookText(workbook, "ReportFolder");

            foreach (var flag in ReportConfiguration.ReportFlags())
            {
                // Flags with no configured sheets are skipped, so one call runs one RunExport per
                // flag that has sheets, each with its own source.
                var names = NamedRanges.GetConfiguredSheetNames(workbook, flag.Flag);
                if (names.Length == 0)
                {
                    continue;
                }

                // The factory is called once in RunExport and again for every item, so each
                // exporter built for this flag gets the same format and print setting.
                var source = flag.Source;
                var format = flag.Format;
                var print = flag.Print;
                RunExport(spread, templateName, outputRootFolder, source,
                    (duplicate, bakeSource, outputFolder) =>
                    {
                        var exporter = CreateReportExporter(format, duplicate, templateName, outputFolder, bakeSource);
                        exporter.PrintFile = print;
                        // This only matters for the setup exporter in RunExport, because
                        // ExportItem forces OpenFolder off; the run folder is therefore opened at
                        // most once per RunExport.
                        exporter.OpenFolder = openFolder;
                        return exporter;
                    }, names, folder, command, currentSamplePath, currentCompoundName);
            }
        }

        public static void DefinedExport(BelnoRex spread, string templateName, string outputRootFolder, string currentSamplePath, string currentCompoundName, bool openFolder = true)
        {
            var workbook = spread.Workbook;
            if (workbook == null)
            {
                return;
            }

            // Same flow as DefinedReport, but it uses the export flags, the export command and
            // folder, and data exporters, and sets no print flag.
            var command = NamedRanges.GetWorkbookText(workbook, "ExportCommand");
            var folder = NamedRanges.GetWorkbookText(workbook, "ExportFolder");

            foreach (var flag in ReportConfiguration.ExportFlags())
            {
                var names = NamedRanges.GetConfiguredSheetNames(workbook, flag.Flag);
                if (names.Length == 0)
                {
                    continue;
                }

                var source = flag.Source;
                var format = flag.Format;
                RunExport(spread, templateName, outputRootFolder, source,
                    (duplicate, bakeSource, outputFolder) =>
                    {
                        var exporter = CreateDataExporter(format, duplicate, templateName, outputFolder, bakeSource);
                        exporter.OpenFolder = openFolder;
                        return exporter;
                    }, names, folder, command, currentSamplePath, currentCompoundName);
            }
        }

        public static void ReportCurrentSheet(BelnoRex spread, string templateName, string outputRootFolder, string sheetName, string currentSamplePath, string currentCompoundName, bool pdf, bool openFile = true)
        {
            // The Batch source always yields exactly one name, so this takes the single-item path
            // with the live workbook as bake source, exports only sheetName, and passes no extra
            // folder or command.
            RunExport(spread, templateName, outputRootFolder, ReportSource.Batch,
                (duplicate, bakeSource, outputFolder) =>
                {
                    ExporterBase exporter = pdf
                        ? CreateReportExporter("Pdf", duplicate, templateName, outputFolder, bakeSource)
                        : new ReportExcelExporter(duplicate, templateName, outputFolder, bakeSource);
                    exporter.OpenFile = openFile;
                    // Keeps RunExport from opening the run folder; only the file itself may be
                    // opened.
                    exporter.OpenFolder = false;
                    return exporter;
                }, new[] { sheetName }, null, null, currentSamplePath, currentCompoundName);
        }

        private static void RunExport(BelnoRex spread, string templateName, string outputRootFolder, ReportSource source,
            Func<BelnoRex, IWorkbook, string, ExporterBase> createExporter, string[] sheetNames,
            string additionalFolder, string command, string currentSamplePath, string currentCompoundName)
        {
            // An empty list, such as the Sample source in a batch with no sample paths, ends the
            // call before any file or folder is created.
            var names = GetSourceNames(source);
            if (names.Length == 0)
            {
                return;
            }

            var tempFile = System.IO.Path.GetTempFileName();
            var timestamp = ReportOutputPaths.GetTimestamp();
            var runFolder = ReportOutputPaths.GetRunFolder(outputRootFolder, source, timestamp);
            // Only a single-item run passes the live workbook as bake source; parallel items
            // always get null.
            var bakeSourceWorkbook = names.Length == 1 ? spread.Workbook : null;

            try
            {
                // The spread is saved to the temp file and a duplicate is loaded from it; that
                // duplicate only builds the setup exporter, and every item later loads a fresh
                // one.
                WorkbookIO.SaveSafe(spread, tempFile);
                var duplicate = ReportSpreadPreparer.CreateDuplicateFromTemp(tempFile);
                if (duplicate == null)
                {
                    return;
                }

                var exporter = createExporter(duplicate, bakeSourceWorkbook, runFolder);
                // Created before the shell is asked to open it, and before any item writes into
                // it.
                System.IO.Directory.CreateDirectory(runFolder);
                if (exporter.OpenFolder)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(runFolder) { UseShellExecute = true });
                    }
                    catch (Exception exception)
                    {
                        Logging.Exception(exception);
                    }
                }
                // A false result aborts the whole run before any item is exported; the finally
                // block still removes the temp file.
                if (!exporter.DeleteIfExist(names))
                {
                    return;
                }

                // Used as the fallback sample path in ApplyNavigator when no current sample path
                // is given.
                var firstSample = BatchAccess.GetOrderedSamples().FirstOrDefault()?.RelativeFilePath;
                // Captures the setup exporter's flags so that each per-item exporter gets the same
                // PrintFile and OpenFile values.
                var settings = new ReportExportSettings(exporter.PrintFile, exporter.OpenFile, exporter.OpenFolder);
                if (names.Length == 1)
                {
                    ExportItem(tempFile, names[0], source, firstSample, currentSamplePath, currentCompoundName, createExporter, bakeSourceWorkbook, runFolder, sheetNames, additionalFolder, command, settings);
                }
                else
                {
                    ExportItemsParallel(tempFile, names, source, firstSample, currentSamplePath, currentCompoundName, createExporter, runFolder, sheetNames, additionalFolder, command, settings);
                }
            }
            finally
            {
                // Best-effort cleanup after the item exports return; a failed delete is ignored.
                try { System.IO.File.Delete(tempFile); } catch { }
            }
        }

        private static void ExportItemsParallel(string tempFile, string[] names, ReportSource source, string firstSample,
            string currentSamplePath, string currentCompoundName, Func<BelnoRex, IWorkbook, string, ExporterBase> createExporter,
            string runFolder, string[] sheetNames, string additionalFolder, string command, ReportExportSettings settings)
        {
            // Each name is exported by ExportItem through RunParallelSta with a null bake source,
            // and exceptions passed to the second callback are logged.
            ReportExportWorkers.RunParallelSta(names, name => ExportItem(tempFile, name, source, firstSample, currentSamplePath, currentCompoundName, createExporter, null, runFolder, sheetNames, additionalFolder, command, settings), (_, ex) => Logging.Exception(ex));
        }

        private static void ExportItem(string tempFile, string name, ReportSource source, string firstSample,
            string currentSamplePath, string currentCompoundName, Func<BelnoRex, IWorkbook, string, ExporterBase> createExporter,
            IWorkbook bakeSourceWorkbook, string runFolder, string[] sheetNames, string additionalFolder, string command,
            ReportExportSettings settings)
        {
            // Every item works on its own duplicate, so the names applied for one item do not leak
            // into another.
            var duplicate = LoadDuplicateFromTemp(tempFile);
            if (duplicate == null)
            {
                return;
            }

            // Names are applied and the sheet recalculated before visibility is set and the
            // exporter is built, so the export sees the values for this item.
            ApplyNavigator(duplicate, source, firstSample, name, currentSamplePath, currentCompoundName);
            RowColumnVisibility.Apply(duplicate.Workbook, false);
            var exporter = createExporter(duplicate, bakeSourceWorkbook, runFolder);
            exporter.PrintFile = settings.PrintFile;
            exporter.OpenFile = settings.OpenFile;
            // Forced off because RunExport already opened the run folder once when asked to.
            exporter.OpenFolder = false;
            // The output file name comes from the sanitized source name, for example the sample's
            // relative path for Sample runs.
            exporter.Export(ReportOutputPaths.SanitizeFileName(name), sheetNames, additionalFolder, command);
        }

        private static BelnoRex LoadDuplicateFromTemp(string tempFile)
        {
            lock (TempLoadGate)
            {
                return ReportSpreadPreparer.CreateDuplicateFromTemp(tempFile);
            }
        }

        private static void ApplyNavigator(BelnoRex spread, ReportSource source, string firstSample, string name, string currentSamplePath, string currentCompoundName)
        {
            switch (source)
            {
                // For a Sample run, name is the sample path; its SmpKey is looked up and the
                // current compound is kept.
                case ReportSource.Sample:
                    WorkbookNames.Apply(spread, name, currentCompoundName, SmpKeyForSample(name));
                    break;
                case ReportSource.Compound:
                    // For a Compound run, the current sample stays in place and only the compound
                    // changes to name.
                    WorkbookNames.Apply(spread, currentSamplePath, name, SmpKeyForSample(currentSamplePath));
                    break;
                case ReportSource.SmpKey:
                    // For an SmpKey run, the sample is the first one whose key matches name; if
                    // none matches, it falls back to the current sample and then to the first
                    // sample of the batch.
                    WorkbookNames.Apply(spread, FirstSamplePathForSmpKey(name) ?? currentSamplePath ?? firstSample, currentCompoundName, name);
                    break;
                default:
                    // Batch and any other source use the current sample, or else the first sample,
                    // together with that sample's SmpKey.
                    WorkbookNames.Apply(spread, currentSamplePath ?? firstSample, currentCompoundName, SmpKeyForSample(currentSamplePath ?? firstSample));
                    break;
            }
            // Recalculates after the names are set, so formulas that depend on them are up to date
            // before the export.
            ReportSpreadPreparer.EnsureCalculated(spread);
        }

        /// <summary>
        /// Sample runs use ordered relative paths with blank ones dropped, Compound runs use unique
        /// analyte names, SmpKey runs use the batch keys, and anything else yields the one batch
        /// report name.
        /// </summary>
        private static string[] GetSourceNames(ReportSource source) => source switch
        {
            ReportSource.Sample => BatchAccess.GetOrderedSamples().Select(s => s.RelativeFilePath).Where(path => !string.IsNullOrWhiteSpace(path)).Cast<string>().ToArray(),
            ReportSource.Compound => BatchAccess.GetUniqueAnalyteNames().ToArray(),
            ReportSource.SmpKey => BatchAccess.GetSmpKeys().ToArray(),
            _ => new[] { GetBatchReportName() }
        };

        /// <summary>
        /// Only the sample's key is trimmed, and the comparison ignores case; null means no sample
        /// matched, which triggers the fallback chain in ApplyNavigator.
        /// </summary>
        private static string FirstSamplePathForSmpKey(string smpKey) => BatchAccess.GetOrderedSamples().FirstOrDefault(s => string.Equals(s.EffectiveSmpKey?.Trim(), smpKey, StringComparison.OrdinalIgnoreCase))?.RelativeFilePath;

        /// <summary>
        /// Returns null when FindSample returns none, and also when the sample has no key.
        /// </summary>
        private static string SmpKeyForSample(string samplePath) => BatchAccess.FindSample(samplePath)?.EffectiveSmpKey;

        /// <summary>
        /// Resolves the batch report name: the batch's name if set, then the file name of its path
        /// without the extension, then "Batch", which also covers a missing batch.
        /// </summary>
        private static string GetBatchReportName()
        {
            var batch = ApplicationContext.Batch;
            var name = batch?.BatchInfo?.Name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            var filePath = batch?.BatchInfo?.FilePath;
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                return System.IO.Path.GetFileNameWithoutExtension(filePath);
            }

            return "Batch";
        }

        private static ExporterBase CreateReportExporter(string format, BelnoRex duplicate, string templateName, string outputFolder, IWorkbook bakeSource)
        {
            // Only the exact, case-sensitive "Excel" gives an Excel exporter; every other format
            // value, including null, gives a PDF exporter.
            return format switch
            {
                "Excel" => new ReportExcelExporter(duplicate, templateName, outputFolder, bakeSource),
                _ => new ReportPdfExporter(duplicate, templateName, outputFolder, bakeSource)
            };
        }

        private static ExporterBase CreateDataExporter(string format, BelnoRex duplicate, string templateName, string outputFolder, IWorkbook bakeSource)
        {
            // Like CreateReportExporter, but the non-Excel fallback writes TSV instead of PDF.
            return format switch
            {
                "Excel" => new ReportExcelExporter(duplicate, templateName, outputFolder, bakeSource),
                _ => new ReportTsvExporter(duplicate, templateName, outputFolder, bakeSource)
            };
        }

        /// <summary>
        /// Holds the setup exporter's flags so RunExport can hand them to each per-item exporter.
        /// </summary>
        private readonly record struct ReportExportSettings(bool PrintFile, bool OpenFile, bool OpenFolder);
    }
}
