using System;
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Shared self-echo and domain-commit gates for batch grid coordinators.</summary>
internal static class CoordinatorSelfOrigin
{
    /// <summary>
    /// Reference equality: true only when the event came from this view or its grid, letting a
    /// coordinator drop its own echoes.
    /// </summary>
    public static bool ShouldSkip(object sender, object view, object grid) =>
        sender == view || sender == grid;

    /// <summary>Selection sync and chart traces originate outside the grid object.</summary>
    public static bool IsChartDomainCommit(object sender) =>
        sender is Compound or Result or Peak ||
        sender == typeof(GridChartSelectionActions) ||
        sender == ChartEditNavigation.Sender;

    /// <summary>
    /// Returns null for non-chart senders; a using statement accepts null, so callers need no
    /// check.
    /// </summary>
    public static IDisposable TimeChartCommitUi(string view, object sender)
    {
        if (!IsChartDomainCommit(sender))
        {
            return null;
        }

        return Logging.Performance(
            $"UI {view}",
            nameof(TimeChartCommitUi),
            forceLog: true);
    }
}
