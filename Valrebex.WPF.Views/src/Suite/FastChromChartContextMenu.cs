/*
 * Adds chart commands to a grid's context menu, routes the grid's copy-as-image hook, and carries
 * out the zoom commands through the shared state in FastChartViewportMemory. Attach chains onto
 * any existing menu callback, and every menu action is posted to the dispatcher at ApplicationIdle
 * instead of running inline. The type of the current cell decides which items appear and which
 * keys are used: a compound key plus a plot key, or a TIC key for sample cells. A zoom is read
 * from the open chart editor when there is one, otherwise from stored state by key. After a
 * change, the source grid and every other live grid are refreshed, and each open chart editor is
 * first restored from memory.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Fast.Grid;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Context menu on chart cells: copy data, zoom/reset, linked TIC X/Y.
    /// Also routes the grid's Copy as image to FastChromChartClipboard.
    /// </summary>
    internal static class FastChromChartContextMenu
    {
        /// <summary>
        /// Per-grid flag recording that Attach has run, so a second call returns early instead of
        /// wrapping the menu callback again and duplicating items.
        /// </summary>
        private static readonly DependencyProperty AttachedProperty =
            DependencyProperty.RegisterAttached(
                "ChromChartContextMenuAttached",
                typeof(bool),
                typeof(FastChromChartContextMenu),
                new PropertyMetadata(false));

        public static void Attach(GridControl grid)
        {
            // The metadata default is false, so a grid that was never attached fails this check
            // and continues.
            if (Equals(grid.GetValue(AttachedProperty), true))
            {
                return;
            }
            grid.SetValue(AttachedProperty, true);

            // Assigned unconditionally, replacing any earlier override, whereas the menu callback
            // below is chained.
            grid.CopyAsImageOverride = FastChromChartClipboard.TryCopyImageFromGrid;

            // The earlier callback is captured and invoked first, so its items stay in the menu
            // and come before the separator added here.
            var previous = grid.AugmentContextMenu;
            grid.AugmentContextMenu = (builder, g) =>
            {
                previous?.Invoke(builder, g);

                // Chart items appear when the export helper finds a chart cell in the selection,
                // or when the current cell itself is one of the chart cell types.
                if (!FastChromChartDataExport.SelectionHasChartCell(g) &&
                    !SelectionHasCurrentChartCell(g))
                {
                    return;
                }

                builder.AddSeparator();
                // ApplicationIdle defers the copy until the dispatcher has handled higher-priority
                // work, such as closing the menu and rendering.
                builder.Add(
                    "Copy data",
                    () => g.Dispatcher.BeginInvoke(new Action(() =>
                        FastChromChartDataExport.TryCopyFromGrid(g)), DispatcherPriority.ApplicationIdle),
                    "CopyData",
                    glyph: "\uE8C8",
                    iconBackground: System.Windows.Media.Color.FromRgb(0x06, 0xB6, 0xD4));

                // Sample TIC cells get their own item set and return early, so the compound items
                // and "Reset all zooms" are not offered for them.
                if (IsCurrentSampleChart(g))
                {
                    builder.Add(
                        "Apply X zoom",
                        () => g.Dispatcher.BeginInvoke(new Action(() => ApplySampleXZoom(g)), DispatcherPriority.ApplicationIdle),
                        "ApplyTicXZoom",
                        glyph: "\uE8A7",
                        iconBackground: System.Windows.Media.Color.FromRgb(0x0E, 0xA5, 0xE9));
                    builder.Add(
                        "Apply Y zoom",
                        () => g.Dispatcher.BeginInvoke(new Action(() => ApplySampleYZoom(g)), DispatcherPriority.ApplicationIdle),
                        "ApplyTicYZoom",
                        glyph: "\uE8A7",
                        iconBackground: System.Windows.Media.Color.FromRgb(0x63, 0x66, 0xF1));
                    // The initial check state is read when the menu is built; isCheckedLive lets
                    // the builder reread the static flag later. The callback receives the new
                    // state.
                    builder.AddCheck(
                        "Link X zoom",
                        on => g.Dispatcher.BeginInvoke(new Action(() => SetLinkSampleX(g, on)), DispatcherPriority.ApplicationIdle),
                        FastChartViewportMemory.LinkTicX,
                        "LinkTicXZoom",
                        glyph: "\uE71B",
                        isCheckedLive: () => FastChartViewportMemory.LinkTicX);
                    builder.AddCheck(
                        "Link Y zoom",
                        on => g.Dispatcher.BeginInvoke(new Action(() => SetLinkSampleY(g, on)), DispatcherPriority.ApplicationIdle),
                        FastChartViewportMemory.LinkTicY,
                        "LinkTicYZoom",
                        glyph: "\uE71B",
                        isCheckedLive: () => FastChartViewportMemory.LinkTicY);
                    builder.Add(
                        "Reset zoom",
                        () => g.Dispatcher.BeginInvoke(new Action(() => ResetSampleZooms(g)), DispatcherPriority.ApplicationIdle),
                        "ResetTicZooms",
                        glyph: "\uE72C",
                        iconBackground: System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B));
                    return;
                }

                // Only success matters here. The keys are recomputed when the action runs, against
                // whatever cell is current at that time.
                if (TryGetCurrentCompoundChart(g, out var _, out var _))
                {
                    builder.Add(
                        "Apply zoom to all charts of same compound",
                        () => g.Dispatcher.BeginInvoke(new Action(() => ApplyZoomToSameCompound(g)), DispatcherPriority.ApplicationIdle),
                        "ApplyZoomSameCompound",
                        glyph: "\uE8A7",
                        iconBackground: System.Windows.Media.Color.FromRgb(0x0E, 0xA5, 0xE9));
                    builder.Add(
                        "Apply zoom to all charts of same Analyte",
                        () => g.Dispatcher.BeginInvoke(new Action(() => ApplyZoomToSameAnalyte(g)), DispatcherPriority.ApplicationIdle),
                        "ApplyZoomSameAnalyte",
                        glyph: "\uE8A7",
                        iconBackground: System.Windows.Media.Color.FromRgb(0x63, 0x66, 0xF1));
                }

                // Reached for every chart cell except sample TIC cells, including calibration
                // curve cells, which get no compound items.
                builder.Add(
                    "Reset all zooms",
                    () => g.Dispatcher.BeginInvoke(new Action(() => ResetAllZooms(g)), DispatcherPriority.ApplicationIdle),
                    "ResetAllZooms",
                    glyph: "\uE72C",
                    iconBackground: System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B));
            };
        }

        /// <summary>
        /// The source grid is refreshed without restoring its editor, so its open chart keeps its
        /// live viewport. Every other live grid reloads its editor's chart from stored state. With
        /// a null source, all live grids are refreshed with restore.
        /// </summary>
        internal static void RefreshLinkedTicViews(GridControl source)
        {
            if (source != null)
            {
                RefreshSingleGrid(source, restoreEditor: false);
            }

            FastGridHost.ForEachLiveGrid(g =>
            {
                if (ReferenceEquals(g, source))
                {
                    return;
                }
                RefreshSingleGrid(g, restoreEditor: true);
            });
        }

        /// <summary>
        /// Prefers the open editor's live viewport. If no editor is open, or the live apply returns
        /// false, it falls back to the stored zoom for this compound and plot key. Grids are
        /// refreshed only when one of the two paths applied something.
        /// </summary>
        private static void ApplyZoomToSameCompound(GridControl grid)
        {
            if (!TryGetCurrentCompoundChart(grid, out var compoundKey, out var plotKey))
            {
                return;
            }

            var applied = false;
            var liveChart = TryGetLiveChart(grid);
            if (liveChart != null)
            {
                applied = FastChartViewportMemory.ApplyZoomToCompound(compoundKey, liveChart);
            }

            if (!applied)
            {
                applied = FastChartViewportMemory.ApplyZoomToCompoundFromPlot(compoundKey, plotKey);
            }

            if (!applied)
            {
                return;
            }

            RefreshChartViews(grid);
        }

        private static void ApplyZoomToSameAnalyte(GridControl grid)
        {
            if (!TryGetCurrentCompoundChart(grid, out var compoundKey, out var plotKey))
            {
                return;
            }

            // Uses the analyte name of the selected result when available, otherwise the second
            // field of the compound key. A blank result stops the command.
            var analyte = FastChartViewportMemory.AnalyteName(TryGetSelectedResult(grid))
                          ?? AnalyteNameFromCompoundKey(compoundKey);
            if (string.IsNullOrWhiteSpace(analyte))
            {
                return;
            }

            var applied = false;
            var liveChart = TryGetLiveChart(grid);
            if (liveChart != null)
            {
                applied = FastChartViewportMemory.ApplyZoomToAnalyte(analyte, liveChart);
            }

            if (!applied)
            {
                // The stored-state fallback is keyed by compound and plot key, not by the analyte
                // name found above.
                applied = FastChartViewportMemory.ApplyZoomToAnalyteFromPlot(compoundKey, plotKey);
            }

            if (!applied)
            {
                return;
            }

            RefreshChartViews(grid);
        }

        private static string AnalyteNameFromCompoundKey(string compoundKey)
        {
            if (string.IsNullOrEmpty(compoundKey))
            {
                return null;
            }

            // For example, a key whose fields are P, Q and R yields Q. A key with one field, or
            // with a blank second field, yields null.
            var parts = compoundKey.Split('\u001f');
            return parts.Length < 2 || string.IsNullOrWhiteSpace(parts[1]) ? null : parts[1];
        }

        /// <summary>
        /// Only the four listed chart cell types carry a Result here; sample TIC cells and any
        /// other value give null.
        /// </summary>
        private static Result TryGetSelectedResult(GridControl grid)
        {
            var cell = TryGetCurrentCellValue(grid);
            return cell switch
            {
                AnalyteChromCell a => a.Result,
                IstdChromCell i => i.Result,
                QualifierChromCell q => q.Result,
                CalibrationCurveCell c => c.Result,
                _ => null,
            };
        }

        private static void ApplySampleXZoom(GridControl grid)
        {
            if (!TryApplySampleAxis(grid, x: true, y: false))
            {
                return;
            }
            RefreshChartViews(grid);
        }

        private static void ApplySampleYZoom(GridControl grid)
        {
            if (!TryApplySampleAxis(grid, x: false, y: true))
            {
                return;
            }
            RefreshChartViews(grid);
        }

        /// <summary>
        /// The static flag is set first. Turning it on pushes the current X viewport at once, while
        /// turning it off only refreshes. The refresh runs whether or not the apply succeeded.
        /// </summary>
        private static void SetLinkSampleX(GridControl grid, bool on)
        {
            FastChartViewportMemory.LinkTicX = on;
            if (on)
            {
                TryApplySampleAxis(grid, x: true, y: false);
            }
            RefreshChartViews(grid);
        }

        private static void SetLinkSampleY(GridControl grid, bool on)
        {
            FastChartViewportMemory.LinkTicY = on;
            if (on)
            {
                TryApplySampleAxis(grid, x: false, y: true);
            }
            RefreshChartViews(grid);
        }

        /// <summary>
        /// The x flag alone chooses the axis: true applies X, false applies Y. Without a live
        /// chart, the key comes from the current cell and is null unless that cell is a
        /// SampleTicCell.
        /// </summary>
        private static bool TryApplySampleAxis(GridControl grid, bool x, bool y)
        {
            var liveChart = TryGetLiveChart(grid);
            if (liveChart != null)
            {
                return x ? FastChartViewportMemory.ApplyTicX(liveChart) : FastChartViewportMemory.ApplyTicY(liveChart);
            }

            var key = TryGetCurrentTicKey(grid);
            return x
                ? FastChartViewportMemory.ApplyTicXFromKey(key)
                : FastChartViewportMemory.ApplyTicYFromKey(key);
        }

        /// <summary>
        /// Clears only TIC zooms. Compound and plot zooms stay, unlike ResetAllZooms, which calls
        /// ClearAll.
        /// </summary>
        private static void ResetSampleZooms(GridControl grid)
        {
            FastChartViewportMemory.ClearTicZooms();
            RefreshChartViews(grid);
        }

        private static void ResetAllZooms(GridControl grid)
        {
            FastChartViewportMemory.ClearAll();
            RefreshChartViews(grid);
        }

        /// <summary>
        /// The source grid is handled first, then every other live grid. Each restores its open
        /// chart editor before Refresh so the editor matches the stored viewport.
        /// </summary>
        private static void RefreshChartViews(GridControl grid)
        {
            RestoreLiveEditorZoom(grid);

            grid.Refresh();

            FastGridHost.ForEachLiveGrid(other =>
            {
                if (ReferenceEquals(other, grid))
                {
                    return;
                }
                RestoreLiveEditorZoom(other);
                other.Refresh();
            });
        }

        /// <summary>
        /// When restoreEditor is false, the open editor's chart is left exactly as it is and only
        /// the grid redraws.
        /// </summary>
        internal static void RefreshSingleGrid(GridControl grid, bool restoreEditor)
        {
            if (restoreEditor)
            {
                RestoreLiveEditorZoom(grid);
            }

            grid.Refresh();
        }

        /// <summary>
        /// Acts only when the open editor is a chart cell editor hosting a ChartControl with a
        /// ChartBase. It reads the editing cell, not the selection's current cell.
        /// </summary>
        private static void RestoreLiveEditorZoom(GridControl grid)
        {
            if (!(grid.ActiveEditor is IFastChartCellEditor editor)
                || editor.Element is not Fast.Chart.ChartControl chartControl)
            {
                return;
            }

            if (chartControl.Chart is not Fast.Chart.ChartBase liveChart)
            {
                return;
            }

            var cell = grid.EditingCell;
            if (cell.Row < 0 || cell.Column < 0)
            {
                return;
            }

            // A negative model row means the view row has no model row, so there is no value to
            // look up.
            var modelRow = grid.Model.ViewToModelRow(cell.Row);
            if (modelRow < 0)
            {
                return;
            }

            var value = grid.Model.GetCellValue(modelRow, cell.Column);
            switch (value)
            {
                // Plot keys by cell type: "T" for analyte, "I" for ISTD, a slot-derived key for
                // qualifiers and "Curve" for calibration. TIC cells use RestoreTic with a key
                // built from the sample.
                case AnalyteChromCell a:
                    FastChartViewportMemory.RestoreChart(
                        liveChart,
                        FastChartViewportMemory.CompoundKey(a.Result),
                        "T");
                    break;
                case IstdChromCell i:
                    FastChartViewportMemory.RestoreChart(
                        liveChart,
                        FastChartViewportMemory.CompoundKey(i.Result),
                        "I");
                    break;
                case QualifierChromCell q:
                    FastChartViewportMemory.RestoreChart(
                        liveChart,
                        FastChartViewportMemory.CompoundKey(q.Result),
                        FastChartViewportMemory.PlotKeyQualifier(q.QualifierSlot));
                    break;
                case CalibrationCurveCell k:
                    FastChartViewportMemory.RestoreChart(
                        liveChart,
                        FastChartViewportMemory.CompoundKey(k.Result),
                        "Curve");
                    break;
                case SampleTicCell s:
                    FastChartViewportMemory.RestoreTic(liveChart, FastChartViewportMemory.TicKey(s.Sample));
                    break;
                // Other cell types return before InvalidateVisual, so nothing is repainted for
                // them.
                default:
                    return;
            }

            // Forces the chart control to repaint with the viewport restored above.
            chartControl.InvalidateVisual();
        }

        private static Fast.Chart.ChartBase TryGetLiveChart(GridControl grid)
        {
            if (grid.ActiveEditor is IFastChartCellEditor editor
                && editor.Element is Fast.Chart.ChartControl chartControl
                && chartControl.Chart is Fast.Chart.ChartBase liveChart)
            {
                return liveChart;
            }
            return null;
        }

        /// <summary>
        /// The out values start at null and "T". The method returns true only for analyte, ISTD or
        /// qualifier cells whose compound key is non-empty. Calibration and TIC cells fall through
        /// and return false.
        /// </summary>
        private static bool TryGetCurrentCompoundChart(
            GridControl grid,
            out string compoundKey,
            out string plotKey)
        {
            compoundKey = null;
            plotKey = "T";

            var cell = TryGetCurrentCellValue(grid);
            switch (cell)
            {
                case AnalyteChromCell a:
                    compoundKey = FastChartViewportMemory.CompoundKey(a.Result);
                    plotKey = "T";
                    return !string.IsNullOrEmpty(compoundKey);
                case IstdChromCell i:
                    compoundKey = FastChartViewportMemory.CompoundKey(i.Result);
                    plotKey = "I";
                    return !string.IsNullOrEmpty(compoundKey);
                case QualifierChromCell q:
                    compoundKey = FastChartViewportMemory.CompoundKey(q.Result);
                    plotKey = FastChartViewportMemory.PlotKeyQualifier(q.QualifierSlot);
                    return !string.IsNullOrEmpty(compoundKey);
            }

            return false;
        }

        /// <summary>
        /// Uses the selection's current cell. It returns null when there is no current cell
        /// (negative row or column) or when the view row has no model row.
        /// </summary>
        private static object TryGetCurrentCellValue(GridControl grid)
        {
            var current = grid.Selection.Current;
            if (current.Row < 0 || current.Column < 0)
            {
                return null;
            }
            var modelRow = grid.Model.ViewToModelRow(current.Row);
            if (modelRow < 0)
            {
                return null;
            }
            return grid.Model.GetCellValue(modelRow, current.Column);
        }

        private static bool IsCurrentSampleChart(GridControl grid)
        {
            return TryGetCurrentCellValue(grid) is SampleTicCell;
        }

        /// <summary>
        /// Returns null for any cell that is not a SampleTicCell.
        /// </summary>
        private static string TryGetCurrentTicKey(GridControl grid)
        {
            return TryGetCurrentCellValue(grid) is SampleTicCell sample
                ? FastChartViewportMemory.TicKey(sample.Sample)
                : null;
        }

        /// <summary>
        /// Accepts four chart cell types by pattern match on the current cell's value; null and all
        /// other values give false.
        /// </summary>
        private static bool SelectionHasCurrentChartCell(GridControl grid)
        {
            return TryGetCurrentCellValue(grid) is AnalyteChromCell or QualifierChromCell
                or SampleTicCell or CalibrationCurveCell;
        }
    }
}
