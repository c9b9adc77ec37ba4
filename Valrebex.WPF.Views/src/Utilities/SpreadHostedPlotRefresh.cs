using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Spreado.Plots;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Coalesces hosted plot refresh for Spread documents (Key Review, Sample TIC).
/// Replaces duplicate dispatcher pumps with one lazy refresh at background priority.
/// </summary>
public static class SpreadHostedPlotRefresh
{
    /// <summary>
    /// Set to 1 while a dispatcher refresh is pending, and used as an atomic flag.
    /// </summary>
    private static int _refreshScheduled;

    public static void ScheduleAfterDataChanged(object? sender = null)
    {
        // The data change is queued on every call, even when a refresh is already scheduled.
        PlotRefresh.QueueFromDataChange(sender);

        Dispatcher? dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return;
        }

        // Only the first caller schedules. Later calls ride on the pending refresh.
        if (Interlocked.Exchange(ref _refreshScheduled, 1) == 1)
        {
            return;
        }

        // Settled dataset swap only — one lazy refresh at background priority.
        _ = dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new Action(() =>
            {
                // Cleared before processing, so changes that arrive during processing schedule a
                // new refresh.
                Interlocked.Exchange(ref _refreshScheduled, 0);
                PlotRefresh.ProcessPendingPlotInvalidations();
            }));
    }
}
