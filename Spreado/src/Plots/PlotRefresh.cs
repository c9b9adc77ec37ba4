/*
 * Static entry points that pass plot invalidation requests on to PlotCache, PlotRegistry and
 * PlotSignalRevision. Compound-scoped requests are reduced to a sample relative path and a
 * compound name before they are queued, and queued work runs when ProcessPendingPlotInvalidations
 * is called.
 */
using Valrebex.Core.Events;
using Valrebex.Core.Models.Run;

namespace Spreado.Plots
{
    /// <summary>
    /// Entry points for invalidating cached plots and queueing compound-scoped plot refreshes.
    /// </summary>
    public static class PlotRefresh
    {
        public static void InvalidateCache()
        {
            PlotCache.Invalidate();
        }

        public static void QueueCompoundScope(string? sampleRelativePath, string? compoundName)
        {
            PlotRegistry.QueueCompoundScope(sampleRelativePath, compoundName);
        }

        public static void QueueCompoundScope(Compound? compound)
        {
            // A null compound queues nothing; a compound whose Sample or Analyte is null passes a
            // null path or name through.
            if (compound is null)
            {
                return;
            }

            QueueCompoundScope(compound.Sample?.RelativeFilePath, compound.Analyte?.Name);
        }

        /// <summary>
        /// Accepts <see cref="PlotDataChangeNotification"/> or a raw <see cref="Compound"/>.
        /// </summary>
        public static void QueueFromDataChange(object? sender)
        {
            // Senders of any other type, including null, are ignored without error.
            switch (sender)
            {
                case PlotDataChangeNotification notification:
                    QueueCompoundScope(notification.SampleRelativePath, notification.CompoundName);
                    break;
                case Compound compound:
                    QueueCompoundScope(compound);
                    break;
            }
        }

        internal static void NotifyIntegrationChanged(Integration integration)
        {
            Signal? signal = integration.Signal;
            // Integrations without a signal are ignored, so neither the revision nor the registry
            // is touched.
            if (signal is null)
            {
                return;
            }

            // The signal's revision is updated with the integration's modified ticks before the
            // registry is notified about that signal.
            PlotSignalRevision.Touch(signal, integration.ModifiedUtcTicks);
            PlotRegistry.NotifyIntegrationChanged(signal);
        }

        /// <summary>
        /// Processes queued plot invalidations.
        /// </summary>
        public static bool ProcessPendingPlotInvalidations()
        {
            // Returns the registry's result unchanged.
            return PlotRegistry.TryProcessPendingInvalidations();
        }
    }
}
