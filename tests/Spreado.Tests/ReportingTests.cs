/*
 * Checks the reporting setup through static members: the report and export flag lists against
 * their column tables, the group and label fallbacks of flag definitions, the run-folder and
 * file-name rules of ReportOutputPaths, and the parallel worker that runs export items. The path
 * tests set and clear the process-wide batch in ApplicationContext. The worker test writes the
 * shared SelectionContext sample path. Both are shared state, and the assembly attribute runs the
 * tests one after another.
 */
using System.Collections.Concurrent;
using Spreado.Reporting.Configuration;
using Spreado.Reporting.Execution;
using Spreado.Reporting.Paths;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spreado.Tests;

/// <summary>The report and export runs: which workbook flags exist, where a run writes and how items run in parallel.</summary>
public class ReportingTests
{
    [Fact]
    public void FlagColumnsListEveryReportAndExportFlagInFlagOrder()
    {
        var reportFlags = ReportConfiguration.ReportFlags().ToList();
        var exportFlags = ReportConfiguration.ExportFlags().ToList();

        // There are sixteen report flags, and the column table must list the same flags in the
        // same order. A new flag therefore needs its column at the matching position.
        Assert.Equal(16, reportFlags.Count);
        Assert.Equal(reportFlags.Select(f => f.Flag), ReportConfiguration.ReportFlagColumns.Select(c => c.Flag));
        // The last column splits its flag into group SmpKey, format PDF and action Print.
        Assert.Equal(new ReportFlagColumn("Q.ReportSmpKeyPdfPrint", "SmpKey", "PDF", "Print"), ReportConfiguration.ReportFlagColumns[^1]);
        // The tuple compares flag, source, format and the boolean. Index 4 is the sample Excel
        // flag, and its boolean is false.
        Assert.Equal(("Q.ReportSampleExcel", ReportSource.Sample, "Excel", false), reportFlags[4]);
        // Every report flag name appears once.
        Assert.Equal(reportFlags.Count, reportFlags.Select(f => f.Flag).Distinct().Count());

        Assert.Equal(exportFlags.Select(f => f.Flag), ReportConfiguration.ExportFlagColumns.Select(c => c.Flag));
        // Export columns run Batch before Sample, and Excel before Tsv within each group.
        Assert.Equal([("Batch", "Excel"), ("Batch", "Tsv"), ("Sample", "Excel"), ("Sample", "Tsv")],
            ReportConfiguration.ExportFlagColumns.Select(c => (c.Group, c.Format)));
    }

    [Fact]
    public void FlagGroupsFallBackToBatchAndOnlyPdfIsRelabelled()
    {
        // A Compound source on an export definition still gives group Batch, and so does the
        // out-of-range source value 42 on a report definition.
        Assert.Equal("Batch", new ExportFlagDefinition("X", ReportSource.Compound, "Tsv").Group);
        Assert.Equal("Batch", new ReportFlagDefinition("X", (ReportSource)42, "pdf", false).Group);
        var lowerCasePdf = new ReportFlagDefinition("X", ReportSource.Batch, "pdf", false);
        // The lower-case spelling is not taken as PDF: the label stays as given and the action is
        // Create.
        Assert.Equal(("pdf", "Create"), (lowerCasePdf.FormatLabel, lowerCasePdf.Action));
    }

    [Fact]
    public void RunFolderIsNamedAfterTheBatchTheSourceAndTheTimestamp()
    {
        var batch = new Batch();
        batch.BatchInfo.FilePath = Path.Combine("/data/run", "Run A.qtb");
        batch.BatchInfo.DataPath = "/data/run";
        ApplicationContext.SetBatch(batch);
        try
        {
            string root = ReportOutputPaths.GetOutputRootFolder();
            string folder = ReportOutputPaths.GetRunFolder(root, ReportSource.Compound, "2024-05-06_09-00-00");

            // The run folder sits in ValrebexReports under DataPath. Its name joins the batch file
            // name without extension (the space in "Run A" kept), the source name and the given
            // timestamp, with underscores between them.
            Assert.Equal(Path.Combine("/data/run", "ValrebexReports", "Run A_Compound_2024-05-06_09-00-00"), folder);
            // The timestamp is a four-digit year and two-digit fields, with hyphens inside the
            // date and time and an underscore between them.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}$", ReportOutputPaths.GetTimestamp());
        }
        finally
        {
            // Clearing the batch in finally keeps the static context from reaching the other tests
            // that read ApplicationContext.
            ApplicationContext.SetBatch(null);
        }
    }

    [Fact]
    public void WithoutABatchTheRunIsNamedBatchAndWritesUnderDocuments()
    {
        // With no batch, the name falls back to Batch and the root to the user's Documents folder.
        ApplicationContext.SetBatch(null);

        Assert.Equal("Batch", ReportOutputPaths.GetBatchName());
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ReportOutputPaths.GetOutputRootFolder());
        Assert.Equal("Batch", ReportOutputPaths.GetSourceFolderName((ReportSource)42));
        // Each slash becomes one underscore, so the doubled slash in a/b//c gives two underscores.
        Assert.Equal("a_b__c", ReportOutputPaths.SanitizeFileName("a/b//c"));
    }

    [Fact]
    public void ParallelExportRunsEveryItemOnceWithItsOwnSelectionAndReportsFailuresWithoutStoppingTheOthers()
    {
        var done = new ConcurrentBag<string>();
        var failed = new ConcurrentBag<(string, string)>();
        string[] names = Enumerable.Range(0, 25).Select(i => "S" + i).ToArray();
        // This is the on-screen selection that the run must leave in place.
        Spreado.Data.SelectionContext.CurrentSampleRelativePath = "on screen.d";

        ReportExportWorkers.RunParallelSta(names,
            name =>
            {
                // Each item writes its own path and yields before reading it back. done only holds
                // the right names if every item sees its own value.
                Spreado.Data.SelectionContext.CurrentSampleRelativePath = name;
                // S3, S13 and S23 throw. The failure callback gets the name and the exception, and
                // the other items still run.
                if (name.EndsWith('3'))
                    throw new InvalidOperationException("locked " + name);
                Thread.Yield();
                done.Add(Spreado.Data.SelectionContext.CurrentSampleRelativePath!);
            },
            (name, ex) => failed.Add((name, ex.Message)));

        Assert.Equal(names.Where(n => !n.EndsWith('3')).Order(), done.Order());
        Assert.Equal([("S13", "locked S13"), ("S23", "locked S23"), ("S3", "locked S3")], failed.Order());
        // After the run, the selection is back to the value set before it.
        Assert.Equal("on screen.d", Spreado.Data.SelectionContext.CurrentSampleRelativePath);
    }
}
