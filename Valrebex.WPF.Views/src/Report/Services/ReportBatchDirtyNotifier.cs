using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views.Report.Services;

/// <summary>
/// Marks the open <see cref="Valrebex.Core.Models.Batch"/> as changed when report-level metadata is updated
/// (method report pane or designer book).
/// </summary>
internal static class ReportBatchDirtyNotifier
{
    /// <summary>
    /// The sender defaults to this type so the change is always attributed to a source; with no
    /// open batch or batch data, nothing is marked.
    /// </summary>
    internal static void NotifyBatchModified(object? sender = null)
    {
        ApplicationContext.Batch?.Data?.SetDataChanged(sender ?? typeof(ReportBatchDirtyNotifier));
    }
}
