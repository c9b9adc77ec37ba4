/*
 * Provides an in-place editor that shows a sample's TIC as a live, interactive compact chart
 * inside a grid cell, along with the factory that creates it. Begin sizes the chart to the cell
 * inset and subscribes to viewport, peak-navigation and analyte-selection events; unloading the
 * host undoes those subscriptions. Mouse input from the grid is injected into the chart host.
 * Viewport changes are remembered per sample and can refresh linked TIC views. Navigating to a
 * peak selects its analyte, and a selection change redraws the markers.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using Fast;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>In-place chart editor for a TIC cell.</summary>
    public sealed class SampleTicCellEditor : ICellEditor, IFastChartCellEditor
    {
        /// <summary>
        /// One host control is kept for the editor's whole life, and Begin swaps a new chart into
        /// it each time.
        /// </summary>
        private readonly ChartControl _host = new ChartControl();
        private SampleChromatogramChart _chart;
        private SampleTicCell _cell;
        /// <summary>
        /// The layout and padding fields hold the last computed geometry so that RebindMarkers can
        /// reconfigure the chart without a fresh edit context.
        /// </summary>
        private double _layoutHeight;
        private double _layoutWidth;
        private double _padX;
        private double _padY;

        public FrameworkElement Element => _host;

        public void Begin(CellEditContext ctx)
        {
            // Handlers from an earlier Begin are detached first, so a reused editor does not keep
            // listening to an old chart or subscribe twice to the coordinator.
            DetachViewport();
            DetachSelectionWatch();

            _cell = ctx.Value as SampleTicCell;
            var chart = SampleTicChartHost.CreateChart(compactCell: true);
            double userZoom = ctx.Zoom > 0 ? ctx.Zoom : 1.0;
            // The inset is divided by the zoom to get cell units. For example, an inset of 4 at
            // zoom 2 gives 2, so a 30-high cell leaves 26. A 12-high cell would leave 8, which is
            // under 10, so the full 12 is used instead.
            double bwDip = SampleTicChartHost.EditorCellInset / userZoom;
            double layoutHeightPx = ctx.CellLogicalHeight - 2.0 * bwDip;
            if (layoutHeightPx < 10) layoutHeightPx = ctx.CellLogicalHeight;

            double layoutWidthPx = ctx.CellLogicalWidth - 2.0 * bwDip;
            if (layoutWidthPx < 10) layoutWidthPx = ctx.CellLogicalWidth;

            // UI zoom is clamped to a tiny positive value so the divisions below can never divide
            // by zero.
            double uiZoom = Math.Max(1e-6, UiZoom.Current.Value);
            _layoutHeight = layoutHeightPx / uiZoom;
            _layoutWidth = layoutWidthPx / uiZoom;
            _padX = Math.Max(0, ctx.PaddingX - bwDip);
            _padY = Math.Max(0, ctx.PaddingY - bwDip);

            SampleTicChartHost.ConfigureCompact(chart, _cell, _layoutHeight, _padX, _padY, _layoutWidth);
            _chart = chart;

            chart.Viewport.Changed += OnViewportChanged;
            chart.PeakNavigated += OnPeakNavigated;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnAnalyteSelectionChanged;
            _host.Unloaded += OnHostUnloaded;

            _host.AllowUiZoom = false;
            // The mouse wheel zooms the grid instead of the chart whenever an enclosing grid
            // exists.
            _host.DelegateZoomWheel = e => DelegateGridZoom(_host, e);
            _host.RenderScale = userZoom;
            _host.Chart = chart;
            FastAppServices.Attach(_host);
            FastCompactChartSupport.WireHostContextMenu(_host);
        }

        private void OnHostUnloaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself first, so a later unload does not run the cleanup again.
            _host.Unloaded -= OnHostUnloaded;
            DetachSelectionWatch();
            DetachViewport();
        }

        private void DetachViewport()
        {
            if (_chart == null)
                return;
            _chart.Viewport.Changed -= OnViewportChanged;
            _chart.PeakNavigated -= OnPeakNavigated;
        }

        private void DetachSelectionWatch()
        {
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnAnalyteSelectionChanged;
        }

        private void OnAnalyteSelectionChanged(object sender, EventArgs e)
        {
            RebindMarkers();
        }

        private void OnPeakNavigated(PeakIntegration peak)
        {
            // Peaks whose tag is not a Compound, or whose Compound is deleted, leave the selection
            // untouched.
            if (peak.Tag is not Compound analyte || analyte.IsDeleted)
                return;

            // The enclosing grid is used as the sender when one is found, and the host otherwise.
            // The selection is then set to that single analyte.
            var gridSender = ResolveGridSender() ?? _host;
            AnalyteQuantSelectionCoordinator.Current.SetSelection(
                gridSender,
                new System.Collections.Generic.HashSet<Compound> { analyte },
                analyte,
                null);
        }

        private object ResolveGridSender()
        {
            // Walks up the visual parents and returns the first GridControl it meets, or null when
            // the editor is not inside a grid.
            for (DependencyObject cursor = _host; cursor != null; cursor = VisualTreeHelper.GetParent(cursor))
            {
                if (cursor is GridControl grid)
                    return grid;
            }

            return null;
        }

        private void RebindMarkers()
        {
            // Before Begin has produced a chart and a cell, there is nothing to rebind.
            if (_chart == null || _cell == null)
                return;
            SampleTicChartHost.ConfigureCompact(_chart, _cell, _layoutHeight, _padX, _padY, _layoutWidth);
            _host.InvalidateVisual();
        }

        private void OnViewportChanged()
        {
            if (_chart == null)
                return;
            if (FastChartViewportMemory.IsRememberSuppressed)
                return;

            // The viewport is stored under a key derived from the sample, and the key is computed
            // with a null sample when there is no cell.
            FastChartViewportMemory.RememberTic(_chart, FastChartViewportMemory.TicKey(_cell?.Sample));

            if (!FastChartViewportMemory.LinkTicX && !FastChartViewportMemory.LinkTicY)
                return;

            var grid = ResolveGridSender() as GridControl;
            // The refresh of linked views is deferred to ApplicationIdle, so it runs after the
            // current viewport change has finished rather than inside it. The grid passed may be
            // null.
            _host.Dispatcher.BeginInvoke(new Action(() =>
            {
                FastChromChartContextMenu.RefreshLinkedTicViews(grid);
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public void ApplyFinalClientSize(double zoom, double logicalWidth, double logicalHeight, double padX, double padY)
        {
            // Unlike Begin, the sizes and padding given here are used as they are, without
            // subtracting the inset; only the UI zoom is divided out.
            _host.RenderScale = zoom > 0 ? zoom : 1.0;
            double uiZoom = Math.Max(1e-6, UiZoom.Current.Value);
            _layoutHeight = logicalHeight / uiZoom;
            _layoutWidth = logicalWidth / uiZoom;
            _padX = padX;
            _padY = padY;
            if (_chart != null)
            {
                SampleTicChartHost.ConfigureCompact(_chart, _cell, _layoutHeight, _padX, _padY, _layoutWidth);
                _host.InvalidateVisual();
            }
        }

        public bool TryGetValue(out object value)
        {
            // The cell object is returned unchanged, since the editor has nothing to write back.
            // The result is false before Begin or when the value was not a SampleTicCell.
            value = _cell;
            return _cell != null;
        }

        public bool HandlesKey(Key key)
        {
            // Every key is left to the grid.
            return false;
        }

        public void FocusEditor()
        {
            _host.Focus();
        }

        public void ForwardMouseDown(MouseButtonEventArgs e)
        {
            // Every button other than Right, including Middle, is treated as Left.
            var button = e.ChangedButton == MouseButton.Right ? ChartPointerButton.Right : ChartPointerButton.Left;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            if (e.ClickCount >= 2)
            {
                // A right double-click first clears the remembered zoom for this sample. A
                // double-click is injected without a matching pointer-down.
                if (button == ChartPointerButton.Right)
                    FastChartViewportMemory.ForgetTicZoom(FastChartViewportMemory.TicKey(_cell?.Sample));
                _host.InjectPointerDoubleClick(e.GetPosition(_host), button);
                return;
            }

            _host.InjectPointerDown(e.GetPosition(_host), button, ctrl);
        }

        public void ForwardMouseMove(Point posOnHost, bool ctrl)
        {
            _host.InjectPointerMove(posOnHost, ctrl);
        }

        public void ForwardMouseButtonUp(MouseButtonEventArgs e)
        {
            var button = e.ChangedButton == MouseButton.Right ? ChartPointerButton.Right : ChartPointerButton.Left;
            _host.InjectPointerUp(e.GetPosition(_host), button);
        }

        public void Reload(object value)
        {
            // A value of another type keeps the current cell, but the markers are still rebuilt.
            if (value is SampleTicCell sample)
                _cell = sample;
            RebindMarkers();
        }

        private static bool DelegateGridZoom(ChartControl host, MouseWheelEventArgs e)
        {
            for (DependencyObject cursor = host; cursor != null; cursor = VisualTreeHelper.GetParent(cursor))
            {
                if (cursor is GridControl grid)
                {
                    // Each wheel event moves the grid zoom one step, in the direction given by the
                    // sign of Delta.
                    grid.StepZoom(e.Delta > 0 ? 1 : -1, true);
                    return true;
                }
            }

            return false;
        }

    }

    public sealed class SampleTicCellEditorFactory : ICellEditorFactory
    {
        /// <summary>
        /// Holds only the most recently created editor.
        /// </summary>
        public SampleTicCellEditor LastCreated { get; private set; }

        public bool CanEdit(Type valueType, object value, System.Collections.Generic.IReadOnlyList<object> sourceList)
        {
            // The match is made by value or by declared type, so a null value in a SampleTicCell
            // column still qualifies.
            return value is SampleTicCell || valueType == typeof(SampleTicCell);
        }

        public ICellEditor Create()
        {
            return LastCreated = new SampleTicCellEditor();
        }
    }
}
