/*
 * Supplies the path that the grid's explore context menu works with, taken from the sample in the
 * current row. The sample's file path is resolved against the current batch's data path, and then
 * passed to the shared existing-path check.
 */
using System;
using Fast.Grid;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite
{
    internal static class SampleExploreContextMenu
    {
        public static void Attach(Fast.Grid.GridControl grid, Func<Sample> currentSample)
        {
            // The lambda is evaluated each time the menu asks, so it always reads the sample that
            // is current at that moment rather than the one present at attach time.
            ExploreContextMenu.Attach(grid, () => ResolveExplorerPath(currentSample()));
        }

        internal static string ResolveExplorerPath(Sample sample)
        {
            if (sample == null) return null;

            // When there is no batch or batch info, a null data path is passed on to GetFilePath.
            return ResolveExistingPath(sample.GetFilePath(ApplicationContext.Batch?.BatchInfo?.DataPath));
        }

        internal static string ResolveExistingPath(string path)
        {
            return ExploreContextMenu.ResolveExistingPath(path);
        }
    }
}
