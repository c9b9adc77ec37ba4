/*
 * Hosts a compact calibration-curve chart as an in-cell grid editor. Begin builds a new chart,
 * sizes it from the cell context minus a border inset, configures it and subscribes to point
 * toggles and viewport changes. ApplyFinalClientSize, Reload and a successful toggle commit all
 * reconfigure that same chart from the stored layout and padding fields, so Begin must run first.
 * Mouse input arrives from the grid and is injected into the host as chart pointer events.
 * Viewport changes are remembered per result under "Curve", and a right double-click forgets that
 * memory.
 */
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using System;
using System.Windows;
using System.Windows.Input;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>In-cell ChartControl editor for CalibrationCurveCell.</summary>
    public sealed class CalibrationCurveCellEditor : ICellEditor, IFastChartCellEditor
    {
        private readonly ChartControl _host = new ChartControl();
        private CalibrationCurveChart? _chart;
        private CalibrationCurveCell? _cell;

        private double _layoutHeight;
        private double _layoutWidth;
        private double _padX;
        private double _padY;   

        public FrameworkElement Element => _host;

        public void Begin(CellEditContext ctx)
        {
            // Removes handlers from the chart of an earlier Begin on this reused instance, so the
            // old chart stops committing toggles or recording viewports for the new cell.
            DetachChartEvents();
            _cell = ctx.Value as CalibrationCurveCell;
            var chart = CalibrationCurveChartHost.CreateChart();

            // A zoom of zero or below falls back to 1 so the inset division never divides by zero
            // or flips sign.
            double zoom              = ctx.Zoom > 0 ? ctx.Zoom : 1d;
            double borderLogical     = FastCompactChartSupport.EditorCellInset / zoom; // 1 full border in logical units
            // The border is removed from both sides; e.g. an inset of 2 at zoom 2 gives a border
            // of 1, so a cell 40 high leaves 38.
            double layoutHostHeight  = ctx.CellLogicalHeight - 2d * borderLogical;
            if (layoutHostHeight < 10d) layoutHostHeight = ctx.CellLogicalHeight; // safety fallback
            double layoutHostWidth   = ctx.CellLogicalWidth  - 2d * borderLogical;
            if (layoutHostWidth  < 10d) layoutHostWidth  = ctx.CellLogicalWidth;  // safety fallback

            _layoutHeight = FastCompactChartSupport.LayoutHeight(layoutHostHeight);
            _layoutWidth  = FastCompactChartSupport.LayoutHeight(layoutHostWidth);
            // Padding is reduced by the border already removed and clamped at zero, so padding
            // smaller than the border never goes negative.
            _padX         = Math.Max(0, ctx.PaddingX - borderLogical);
            _padY         = Math.Max(0, ctx.PaddingY - borderLogical);

            CalibrationCurveChartHost.ConfigureCompact(
                chart, _cell, _layoutHeight, _padX, _padY,
                cellLogicalWidth: _layoutWidth);

            _chart = chart;

            // DetachChartEvents removes these through _chart at the next Begin, which is why
            // _chart is assigned first.
            chart.CalibrationPointToggled += OnCalibrationPointToggled;
            chart.Viewport.Changed       += OnViewportChanged;

            _host.Chart = chart;
            FastCompactChartSupport.WireEditorHost(_host, zoom);
        }

        /// <summary>
        /// Takes the final measured size; padding is used as given, without subtracting the border
        /// as Begin does.
        /// </summary>
        public void ApplyFinalClientSize(
            double zoom, double logicalWidth, double logicalHeight,
            double padX, double padY)
        {
            _host.RenderScale = zoom > 0 ? zoom : 1d;

            _layoutHeight = FastCompactChartSupport.LayoutHeight(logicalHeight);
            _layoutWidth  = FastCompactChartSupport.LayoutHeight(logicalWidth);
            _padX         = padX;
            _padY         = padY;

            if (_chart is { } live)
            {
                if (live.IsPointerDragging)
                {
                    // Don't recreate the renderer mid-drag — just repaint with saved mapping.
                    _host.InvalidateVisual();
                    // The new layout fields are still stored above, so the next Reload or toggle
                    // uses them.
                    return;
                }

                CalibrationCurveChartHost.ConfigureCompact(
                    live, _cell,
                    _layoutHeight, _padX, _padY,
                    cellLogicalWidth: _layoutWidth);

                _host.InvalidateVisual();
            }
        }

        /// <summary>
        /// Reports the bound cell instance itself and fails when the bound value was not a
        /// CalibrationCurveCell.
        /// </summary>
        public bool TryGetValue(out object? value)
        {
            value = _cell;
            return _cell != null;
        }

        /// <summary>
        /// Returning false leaves every key to the grid.
        /// </summary>
        public bool HandlesKey(Key key) => false;

        public void FocusEditor() => _host.Focus();

        /// <summary>Forwards host pointer input to the chart (cell editors are separate visual trees).</summary>
        public void ForwardMouseDown(MouseButtonEventArgs e)
        {
            // Any button other than Right, including Middle, maps to Left.
            var button = e.ChangedButton == MouseButton.Right
                ? ChartPointerButton.Right
                : ChartPointerButton.Left;

            // On a double-click only the double-click is injected, with no pointer-down; a right
            // double-click first drops the remembered zoom for this result.
            if (e.ClickCount >= 2)
            {
                if (button == ChartPointerButton.Right)
                    FastChartViewportMemory.ForgetChartZoom(FastChartViewportMemory.CompoundKey(_cell?.Result), "Curve");

                _host.InjectPointerDoubleClick(e.GetPosition(_host), button);
                return;
            }

            // The Ctrl state is read from the keyboard at the moment of the event.
            _host.InjectPointerDown(
                e.GetPosition(_host),
                button,
                Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
        }

        public void ForwardMouseMove(Point posOnHost, bool ctrl)
            => _host.InjectPointerMove(posOnHost, ctrl);

        public void ForwardMouseButtonUp(MouseButtonEventArgs e)
        {
            var button = e.ChangedButton == MouseButton.Right
                ? ChartPointerButton.Right
                : ChartPointerButton.Left;

            _host.InjectPointerUp(e.GetPosition(_host), button);
        }

        /// <summary>Reload when the same editor instance rebinds to another cell (reuse path).</summary>
        public void Reload(object? value)
        {
            // A value of another type keeps the previous cell instead of clearing it.
            if (value is CalibrationCurveCell c)
                _cell = c;

            // Before Begin there is no chart, so nothing is reconfigured.
            if (_chart == null)
                return;

            CalibrationCurveChartHost.ConfigureCompact(
                _chart, _cell,
                _layoutHeight, _padX, _padY,
                cellLogicalWidth: _layoutWidth);

            _host.InvalidateVisual();
        }

        private void DetachChartEvents()
        {
            if (_chart == null) return;
            _chart.CalibrationPointToggled -= OnCalibrationPointToggled;
            _chart.Viewport.Changed        -= OnViewportChanged;
        }

        private void OnViewportChanged()
        {
            if (_chart == null) return;
            // Stores the current view under the result's compound key and "Curve"; a right
            // double-click clears this entry.
            FastChartViewportMemory.RememberChart(_chart, FastChartViewportMemory.CompoundKey(_cell?.Result), "Curve");
        }

        /// <summary>
        /// Commits an exclusion flip to the result and, only when the commit succeeds, rebuilds the
        /// chart so the drawn points match; a failed commit leaves the chart as it is.
        /// </summary>
        private void OnCalibrationPointToggled(double concentration, double response, bool excluded)
        {
            var cell = _cell;
            if (cell == null) return;

            if (FastChromIntegrationCommit.CommitCalibrationToggle(
                    cell.Result, concentration, response, excluded))
            {
                // _chart is non-null here because this handler is subscribed only to the chart set
                // in Begin.
                CalibrationCurveChartHost.ConfigureCompact(
                    _chart!, cell,
                    _layoutHeight, _padX, _padY,
                    cellLogicalWidth: _layoutWidth);

                _host.InvalidateVisual();
            }
        }
    }
}
