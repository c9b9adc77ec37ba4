using System;
using System.Windows;
using System.Windows.Input;
using Fast;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Grid;
using Fast.Wpf;
using SkiaSharp;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>Routes the Fast.Grid body-cell cursor hook to a chart's own
    /// <see cref="ChartCursors"/> hint for chart cells.</summary>
    internal static class FastChartHoverCursor
    {
        // Single-chart probe for hover hints only; it is rebound when the hovered
        // cell or its size changes.
        private static ChartBase? _probe;
        private static object? _boundKey;
        /// <summary>
        /// These hold the last bound key and logical size; the probe is reused while both still
        /// match.
        /// </summary>
        private static double _boundW, _boundH;

        public static void Attach(GridControl grid) =>
            grid.ResolveBodyCellCursor = (viewRow, col, viewportPos) => Resolve(grid, viewRow, col, viewportPos);

        private static Cursor? Resolve(GridControl grid, int viewRow, int col, Point viewportPos)
        {
            // While the hovered cell is being edited and the editor element is
            // under the pointer, the grid leaves the cursor to the editor.
            if (grid.IsEditing && grid.EditingCell.Row == viewRow && grid.EditingCell.Column == col
                && grid.ActiveEditor?.Element is { } editorEl && editorEl.IsMouseOver)
                return null;

            var modelRow = grid.Model.ViewToModelRow(viewRow);
            // The row index is mapped from the view to the model because sorting or filtering can
            // reorder rows. Out-of-range rows or columns get the default cursor.
            if (modelRow < 0 || col < 0 || col >= grid.Model.ColumnCount) return null;
            var value = grid.Model.GetCellValue(modelRow, col);
            if (value == null || !IsChartCell(value)) return null;
            // Only cells whose chart edits immediately get the chart's cursor.
            if (!FastLayoutLive.ImmediateEdit(value)) return null;

            // Map the viewport position into the chart's logical coordinates.
            if (!TryMapToEditorClient(grid, viewRow, col, viewportPos, out var localPos, out var logicalW, out var logicalH))
                return null;
            var host = EnsureBound(value, logicalW, logicalH);
            if (host == null) return null;
            // The probe sees a synthetic move, with no button pressed, at the mapped point, so its
            // cursor hint reflects that position.
            host.OnPointerMove(new SKPoint((float)localPos.X, (float)localPos.Y), false);
            return ChartCursors.FromHint(host.CursorHint);
        }

        /// <summary>Rebinds the probe (creating it on first use, rebinding when the
        /// cell identity or size changed) and draws it once onto a 1×1 surface at
        /// this exact size so that hit-testing is laid out.</summary>
        private static ChartBase? EnsureBound(object value, double logicalW, double logicalH)
        {
            // Identity key of the cell value; a different cell value rebinds the probe.
            var key = value switch
            {
                AnalyteChromCell ac => ac.Result,
                IstdChromCell ic => (ic.Result, "I"),
                QualifierChromCell qc => (qc.Result, qc.QualifierSlot),
                CalibrationCurveCell cc => cc.Result,
                SampleTicCell tc => tc.Sample,
                _ => value,
            };
            // Size changes below half a logical unit keep the probe bound, which avoids rebuilding
            // it when rounding moves the size slightly.
            if (_probe != null && Equals(_boundKey, key)
                && Math.Abs(_boundW - logicalW) < 0.5 && Math.Abs(_boundH - logicalH) < 0.5)
                return _probe;

            _probe = CreateAndConfigure(value, logicalH);
            if (_probe == null) return null;
            _boundKey = key;
            _boundW = logicalW;
            _boundH = logicalH;
            // The draw is needed only for layout, so a 1×1 surface is enough and nothing is ever
            // shown.
            using var surface = SKSurface.Create(new SKImageInfo(1, 1));
            _probe.Draw(surface.Canvas, new SKRect(0f, 0f, (float)logicalW, (float)logicalH));
            return _probe;
        }

        /// <summary>Creates and populates the Fast chart for the supplied type. Mirrors
        /// the compact setup in <see cref="SampleTicChartHost"/>, <see cref="AnalyteChromChartHost"/>, etc.</summary>
        private static ChartBase? CreateAndConfigure(object value, double layoutHeight)
        {
            switch (value)
            {
                case AnalyteChromCell acc:
                    {
                        var popup = AnalyteChromChartHost.CreateChart();
                        AnalyteChromChartHost.ConfigureCompact(popup, acc, layoutHeight, 0d, 0d, null, 0d, true);
                        return popup;
                    }
                case IstdChromCell iscc:
                    {
                        var popup = IstdChromChartHost.CreateChart();
                        IstdChromChartHost.ConfigureCompact(popup, iscc, layoutHeight, 0d, 0d, null, 0d);
                        return popup;
                    }
                case QualifierChromCell qcc:
                    {
                        var popup = QualifierChromChartHost.CreateChart();
                        QualifierChromChartHost.ConfigureCompact(popup, qcc, layoutHeight, 0d, 0d, null, 0d);
                        return popup;
                    }
                case CalibrationCurveCell ccc:
                    {
                        var popup = CalibrationCurveChartHost.CreateChart();
                        CalibrationCurveChartHost.ConfigureCompact(popup, ccc, layoutHeight, 0d, 0d, null, 0d, true);
                        return popup;
                    }
                case SampleTicCell stc:
                    {
                        var popup = SampleTicChartHost.CreateChart(true);
                        SampleTicChartHost.ConfigureCompact(popup, stc, layoutHeight, 0d, 0d, 0d);
                        return popup;
                    }
            }
            return null;
        }

        /// <summary>Maps a viewport position to the chart's logical client coordinates.
        /// The cell rect is scaled by the grid zoom, offset by the headers and the
        /// scroll position (fixed rows/columns do not scroll), and shrunk by a small
        /// inset. Points outside that rect return <c>false</c>; the position and size
        /// are then divided by the UI zoom times the grid zoom.</summary>
        private static bool TryMapToEditorClient(GridControl grid, int viewRow, int col, Point viewportPos,
            out Point chartPos, out double logicalW, out double logicalH)
        {
            chartPos = default;
            logicalW = logicalH = 0;

            var cell = grid.Engine.GetEffectiveCellRect(viewRow, col).Item1;
            // A zoom of zero or less is treated as 1.
            var zoom = grid.Zoom > 0 ? grid.Zoom : 1d;
            // Fixed columns/rows stay anchored, so only the scrolled area is offset.
            var scrollX = col < grid.Model.EffectiveFixedColumns ? 0d : grid.ScrollX;
            var scrollY = viewRow < grid.Model.EffectiveFixedRows ? 0d : grid.ScrollY;
            // The cell position is in unzoomed grid units. Headers and the scroll offset are
            // added, then the sum is scaled, for example header 40, cell.X 300, scroll 100, zoom
            // 1.5 gives 360.
            var cellInViewport = grid.Engine.RowHeaderTotalWidth * zoom + (cell.X - scrollX) * zoom;
            var rowInViewport = grid.Engine.HeaderHeight * zoom + (cell.Y - scrollY) * zoom;
            const double inset = 2;
            var left = Math.Round(cellInViewport + inset);
            var top = Math.Round(rowInViewport + inset);
            // Sizes never fall below 8 pixels, so a tiny cell still gets a small hit area.
            var unclampedW = Math.Max(8, cell.Width * zoom - 2 * inset);
            var unclampedH = Math.Max(8, cell.Height * zoom - 2 * inset);

            const double cellMin = 4;
            if (unclampedW < cellMin || unclampedH < cellMin) return false;

            if (viewportPos.X < left || viewportPos.Y < top
                || viewportPos.X > left + unclampedW || viewportPos.Y > top + unclampedH)
                return false;

            // The scale is clamped to 1e-6 so the divisions below never divide by zero. With UI
            // zoom 1.25 and grid zoom 2, a width of 200 becomes 80 logical units.
            var scale = Math.Max(1e-6, UiZoom.Current.Value) * zoom;
            chartPos = new Point((viewportPos.X - left) / scale, (viewportPos.Y - top) / scale);
            logicalW = unclampedW / scale;
            logicalH = unclampedH / scale;
            return true;
        }

        private static bool IsChartCell(object value) => value is SampleTicCell or AnalyteChromCell or IstdChromCell
            or QualifierChromCell or CalibrationCurveCell;
    }
}
