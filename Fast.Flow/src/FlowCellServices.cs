using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Fast.Chart.Core;

namespace Fast.Flow
{
    /// <summary>
    /// Service interface for Flow cell operations including rendering, state management, and lifecycle.
    /// </summary>
    public interface IFlowCellServices
    {
        /// <summary>
        /// Gets the theme provider for current Flow view.
        /// </summary>
        IThemeProvider Themes { get; }

        /// <summary>
        /// Gets the language provider for current Flow view.
        /// </summary>
        ILanguageProvider Languages { get; }

        /// <summary>
        /// Event raised when cell bitmaps have been updated and cells should re-render.
        /// </summary>
        event Action BitmapsUpdated;

        /// <summary>
        /// Ensures theme and language change hooks are registered.
        /// </summary>
        void EnsureHooks();

        /// <summary>
        /// Invalidates all cached cell bitmaps and cancels pending renders.
        /// </summary>
        void InvalidateCache();

        /// <summary>
        /// Invalidates cache for a specific item.
        /// </summary>
        /// <param name="item">The item whose cache should be invalidated.</param>
        void InvalidateItem(object item);

        /// <summary>
        /// Cancels pending renders for tasks not in the retain list.
        /// </summary>
        /// <param name="retain">Tasks whose renders should be kept.</param>
        void CancelPendingExcept(IEnumerable<object> retain);

        /// <summary>
        /// Retrieves cached bitmap or schedules asynchronous render for a cell.
        /// </summary>
        /// <param name="item">The item containing chart view model.</param>
        /// <param name="options">Cell options containing view model factory and state.</param>
        /// <param name="width">Cell width in logical pixels.</param>
        /// <param name="height">Cell height in logical pixels.</param>
        /// <param name="padX">Horizontal padding in logical pixels.</param>
        /// <param name="padY">Vertical padding in logical pixels.</param>
        /// <param name="rasterScale">Raster scale for DPI-aware rendering.</param>
        /// <returns>Cached bitmap if available; null if render is pending.</returns>
        WriteableBitmap GetOrScheduleCellBitmap(object item, FlowCellOptions options, double width, double height, double padX, double padY, double rasterScale);
        
        /// <summary>
        /// Creates a new editor chart for an item.
        /// </summary>
        /// <param name="item">The item containing chart view model.</param>
        /// <returns>New editor chart instance, or null if chart cannot be created.</returns>
        IChart CreateEditorChart(object item);
        
        /// <summary>
        /// Configures an editor chart with Flow-specific settings.
        /// </summary>
        /// <param name="chart">The chart to configure.</param>
        /// <param name="item">Item containing chart view model.</param>
        /// <param name="options">Cell options containing editor dependency object.</param>
        /// <param name="cellLogicalHeight">Cell height in logical pixels.</param>
        /// <param name="padX">Horizontal padding in logical pixels.</param>
        /// <param name="padY">Vertical padding in logical pixels.</param>
        void ConfigureEditor(IChart chart, object item, FlowCellOptions options, double cellLogicalHeight, double padX, double padY);
        
        /// <summary>
        /// Commits chart view model back to item.
        /// </summary>
        /// <param name="chart">The chart whose state should be committed.</param>
        /// <param name="item">Item to commit chart state to.</param>
        void CommitEditor(IChart chart, object item);
    }

    /// <summary>
    /// Defines how Flow cells calculate their dimensions.
    /// </summary>
    public enum FlowCellSizing
    {
        /// <summary>
        /// Cells use fixed viewport dimensions.
        /// </summary>
        FixedViewport,
        
        /// <summary>
        /// Cells automatically size to content.
        /// </summary>
        AutoSize,

        /// <summary>The name check-box flows use for <see cref="FixedViewport"/>: every cell as wide as the widest.</summary>
        FixedCell = FixedViewport,

        /// <summary>The name check-box flows use for <see cref="AutoSize"/>: each cell as wide as its label.</summary>
        AdaptiveToContent = AutoSize,
    }
}
