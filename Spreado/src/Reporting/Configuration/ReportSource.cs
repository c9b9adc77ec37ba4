/*
 * Lists four report sources; Batch is zero, so default(ReportSource) is Batch.
 */
namespace Spreado.Reporting.Configuration;

internal enum ReportSource
{
    Batch,
    Sample,
    Compound,
    SmpKey,
}
