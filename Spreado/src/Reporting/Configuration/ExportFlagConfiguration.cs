/*
 * Converts an internal flag definition into a public column carrying flag, group name and format.
 */
namespace Spreado.Reporting.Configuration;

internal readonly record struct ExportFlagDefinition(
    string Flag,
    ReportSource Source,
    string Format)
{
    /// <summary>
    /// Every non-Sample source maps to Batch.
    /// </summary>
    internal string Group => Source == ReportSource.Sample ? "Sample" : "Batch";

    internal string FormatLabel => Format;

    internal ExportFlagColumn ToColumn() => new(Flag, Group, FormatLabel);
}

public readonly record struct ExportFlagColumn(string Flag, string Group, string Format);
