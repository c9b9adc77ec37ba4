/*
 * Turns a report flag definition into a string-only ReportFlagColumn, deriving a group name, a
 * display format and an action label from its source, format and print switch.
 */
namespace Spreado.Reporting.Configuration;

internal readonly record struct ReportFlagDefinition(
    string Flag,
    ReportSource Source,
    string Format,
    bool Print)
{
    /// <summary>
    /// Any source not matched here, including unlisted enum values, yields "Batch".
    /// </summary>
    internal string Group =>
        Source switch
        {
            ReportSource.Sample => "Sample",
            ReportSource.Compound => "Compound",
            ReportSource.SmpKey => "SmpKey",
            _ => "Batch"
        };

    /// <summary>
    /// Only the exact, case-sensitive string "Pdf" is relabelled; any other format passes through
    /// unchanged.
    /// </summary>
    internal string FormatLabel =>
        Format == "Pdf" ? "PDF" : Format;

    internal string Action =>
        Print ? "Print" : "Create";

    internal ReportFlagColumn ToColumn() =>
        new(Flag, Group, FormatLabel, Action);
}

public readonly record struct ReportFlagColumn(
    string Flag,
    string Group,
    string Format,
    string Action);
