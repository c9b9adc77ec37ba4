/*
 * Defines setting key names and two fixed tables of flag definitions. Each report flag pairs a
 * name with a ReportSource, a format and a print switch, and each export flag pairs a name with a
 * source and a format. ReportFlags and ExportFlags project these tables to tuples in table order.
 * ReportFlagColumns and ExportFlagColumns convert each definition once through ToColumn.
 */
namespace Spreado.Reporting.Configuration;

/// <summary>Report and export settings keys and the flag columns they drive.</summary>
public static class ReportConfiguration
{
    public const string ImportFile = "ImportFile";
    public const string ImportCommand = "ImportCommand";
    public const string ReportFolder = "ReportFolder";
    public const string ReportCommand = "ReportCommand";
    public const string ExportFolder = "ExportFolder";
    public const string ExportCommand = "ExportCommand";
    /// <summary>
    /// Every name in ReportFlagList starts with ReportPrefix, and every name in ExportFlagList
    /// starts with ExportPrefix.
    /// </summary>
    public const string ReportPrefix = "Q.Report";
    public const string ExportPrefix = "Q.Export";

    /// <summary>
    /// A lazy Select, so each enumeration re-projects all 16 definitions in table order.
    /// </summary>
    internal static IEnumerable<(string Flag, ReportSource Source, string Format, bool Print)> ReportFlags()
    {
        return ReportFlagList.Select(flag => (flag.Flag, flag.Source, flag.Format, flag.Print));
    }

    internal static IEnumerable<(string Flag, ReportSource Source, string Format)> ExportFlags()
    {
        return ExportFlagList.Select(flag => (flag.Flag, flag.Source, flag.Format));
    }

    /// <summary>
    /// 16 entries: Batch, Sample, Compound and SmpKey, each with Excel and Pdf, each with print off
    /// and on. A name ends in "Print" exactly when Print is true.
    /// </summary>
    private static readonly ReportFlagDefinition[] ReportFlagList =
    {
        new("Q.ReportBatchExcel", ReportSource.Batch, "Excel", false),
        new("Q.ReportBatchExcelPrint", ReportSource.Batch, "Excel", true),
        new("Q.ReportBatchPdf", ReportSource.Batch, "Pdf", false),
        new("Q.ReportBatchPdfPrint", ReportSource.Batch, "Pdf", true),
        new("Q.ReportSampleExcel", ReportSource.Sample, "Excel", false),
        new("Q.ReportSampleExcelPrint", ReportSource.Sample, "Excel", true),
        new("Q.ReportSamplePdf", ReportSource.Sample, "Pdf", false),
        new("Q.ReportSamplePdfPrint", ReportSource.Sample, "Pdf", true),
        new("Q.ReportCompoundExcel", ReportSource.Compound, "Excel", false),
        new("Q.ReportCompoundExcelPrint", ReportSource.Compound, "Excel", true),
        new("Q.ReportCompoundPdf", ReportSource.Compound, "Pdf", false),
        new("Q.ReportCompoundPdfPrint", ReportSource.Compound, "Pdf", true),
        new("Q.ReportSmpKeyExcel", ReportSource.SmpKey, "Excel", false),
        new("Q.ReportSmpKeyExcelPrint", ReportSource.SmpKey, "Excel", true),
        new("Q.ReportSmpKeyPdf", ReportSource.SmpKey, "Pdf", false),
        new("Q.ReportSmpKeyPdfPrint", ReportSource.SmpKey, "Pdf", true)
    };

    /// <summary>
    /// Four entries, for Batch and Sample only, in Excel or Tsv. Export definitions have no print
    /// switch.
    /// </summary>
    private static readonly ExportFlagDefinition[] ExportFlagList =
    {
        new("Q.ExportBatchExcel", ReportSource.Batch, "Excel"),
        new("Q.ExportBatchTsv", ReportSource.Batch, "Tsv"),
        new("Q.ExportSampleExcel", ReportSource.Sample, "Excel"),
        new("Q.ExportSampleTsv", ReportSource.Sample, "Tsv")
    };

    /// <summary>
    /// Static initializers run in textual order, so both arrays must stay declared above these
    /// properties or the Select would see null.
    /// </summary>
    public static IReadOnlyList<ReportFlagColumn> ReportFlagColumns { get; } =
        ReportFlagList.Select(flag => flag.ToColumn()).ToArray();

    public static IReadOnlyList<ExportFlagColumn> ExportFlagColumns { get; } =
        ExportFlagList.Select(flag => flag.ToColumn()).ToArray();
}
