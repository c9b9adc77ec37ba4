/*
 * Builds the names for report output: a root folder taken from the loaded batch's data path or
 * else the user's Documents folder, a ValrebexReports subfolder, and a run folder named from the
 * batch, the report source and a local timestamp.
 */
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Spreado.Reporting.Configuration;

namespace Spreado.Reporting.Paths;

public static class ReportOutputPaths
{
    public static string GetOutputRootFolder()
    {
        // Because of the null-conditional steps, a missing batch, missing batch info or blank path
        // all fall back to Documents.
        var dataPath = ApplicationContext.Batch?.BatchInfo?.DataPath;
        return !string.IsNullOrWhiteSpace(dataPath)
            ? dataPath!
            : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    internal static string GetReportsRootFolder(string outputRootFolder)
    {
        return Path.Combine(outputRootFolder, "ValrebexReports");
    }

    internal static string GetTimestamp()
    {
        // Precision is one second, so two runs of the same batch and source within one second get
        // the same folder name.
        return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
    }

    internal static string GetBatchName()
    {
        Batch? batch = ApplicationContext.Batch;
        var batchName = batch?.BatchInfo?.Name;
        if (!string.IsNullOrWhiteSpace(batchName))
        {
            return SanitizeFileName(batchName);
        }

        // Used only when the batch name is blank; the extension is dropped, so a file run7.xyz
        // gives run7.
        var batchFile = batch?.BatchInfo?.FilePath;
        if (!string.IsNullOrWhiteSpace(batchFile))
        {
            return SanitizeFileName(Path.GetFileNameWithoutExtension(batchFile));
        }

        return "Batch";
    }

    internal static string GetSourceFolderName(ReportSource source) => source switch
    {
        ReportSource.Sample => "Sample",
        ReportSource.Compound => "Compound",
        ReportSource.SmpKey => "SmpKey",
        _ => "Batch"
    };

    internal static string GetRunFolder(string outputRootFolder, ReportSource source, string? timestamp = null)
    {
        var reportsRoot = GetReportsRootFolder(outputRootFolder);
        // Example: batch "Run A" with source Compound gives "ValrebexReports/Run
        // A_Compound_<timestamp>" under the output root.
        return Path.Combine(reportsRoot, $"{GetBatchName()}_{GetSourceFolderName(source)}_{timestamp ?? GetTimestamp()}");
    }

    internal static string SanitizeFileName(string name)
    {
        // Each invalid character splits the name and comes back as an underscore, so a:b becomes
        // a_b.
        return string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
    }
}
