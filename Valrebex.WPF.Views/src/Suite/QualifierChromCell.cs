/*
 * Renders and edits chromatogram charts for one qualifier of a result inside grid cells. A
 * QualifierChromCell pairs a Result with a qualifier slot index and optional view user and class
 * names. The viewer builds a new chart on every paint with QualifierChromChartHost.CreateChart and
 * ConfigureCompact, then draws it as a bitmap clipped to the cell. The editor keeps one live chart
 * in a ChartControl, forwards mouse input to it, and after each committed integration edit calls
 * ConfigureCompact again with the layout size and padding it stored. The host helpers scale and
 * shift the T overlay trace so it lines up with the qualifier trace.
 */
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.WPF.Views.Grids;
using Valrebex.Core;
using static Valrebex.Core.Infrastructure.Logging;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Utilities;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Identifies what a cell shows: the result, plus the slot that indexes the result's qualifier
/// list. The init-only view names, when set, override the global surface selection in
/// ResolveOptions.
/// </summary>
public sealed class QualifierChromCell
{
   public QualifierChromCell(Result result, int qualifierSlot)
   {
      Result = result;
      QualifierSlot = qualifierSlot;
   }

   public Result Result { get; }
   public int QualifierSlot { get; }
   public string? ViewUserName { get; init; }
   public string? ViewClassName { get; init; }
}

internal static partial class QualifierChromChartHost
{
   private static readonly SKColor QualifierPeakFill = new(220, 0, 160, 120);

   /// <summary>
   /// Creates a fresh compact chart for a qualifier cell.
   /// </summary>
   public static AnalyteChromatogramChart CreateChart()
   {
      // Services are initialized before the chart is constructed, and the chart returned by
      // WireChart is the one the caller receives.
      FastAppServices.Initialize();
      var chart = new AnalyteChromatogramChart();
      chart.ShowLegend = false;
      chart.ShowTitle = false;
      chart.AllowManualIntegration = true;
      chart.ShowPeakFills = true;
      chart.ShowIntegration = true;
      chart.ShowPeakLabels = false;
      chart.DrawChartBackground = true;
      // Axes and axis titles start on; ConfigureCompact and ApplyBlankQualifierCell may turn them
      // off later.
      chart.AsCompactCell(c => { c.ShowAxes = true; c.ShowAxisTitles = true; });
      return FastAppServices.WireChart(chart);
   }

   /// <summary>
   /// Callers use this both for first setup and for every rebind, so each call reapplies layout and
   /// options before BindResult fills the data.
   /// </summary>
   public static void ConfigureCompact(
      AnalyteChromatogramChart chart, QualifierChromCell cell,
      double cellLogicalHeight, double padX, double padY,
      FastFieldChartOptions? options = null, double cellLogicalWidth = 0)
   {
      var fontSize = FastChartFont.ResolveOptional();
      // A font size set explicitly wins; otherwise it is derived from the cell height. The layout
      // call still receives the raw, possibly null, value, while option sizing and the tiny-cell
      // test use the resolved one.
      var effFontSize = fontSize
         ?? SampleTicChartHost.ResolveFontSize(cellLogicalHeight);
      // Options passed in take priority over those resolved from the cell; either way they are
      // then fitted to the cell's width, height and font size.
      var opts = FastCompactChartSupport.ResolveOptionsForSize(options ?? ResolveOptions(cell),
         cellLogicalWidth, cellLogicalHeight, effFontSize);
      FastCompactChartSupport.ApplyCompactLayout(chart, cellLogicalHeight, padX, padY,
         fontSize, cellLogicalWidth);
      var tiny = FastCompactChartSupport.IsTinyCell(cellLogicalWidth, cellLogicalHeight, effFontSize);
      // ApplyBlankQualifierCell turns manual integration off, so every configure turns it back on
      // before binding. Endpoint markers are hidden only in tiny cells.
      chart.AllowManualIntegration = true;
      chart.ShowIntegrationEndpointMarkers = !tiny;
      BindResult(chart, cell, opts);
   }

   /// <summary>
   /// Hides axes, indicators, peak labels and integration when the qualifier stream is missing
   /// for the cell, and resets the zoom.
   /// </summary>
   private static void ApplyBlankQualifierCell(AnalyteChromatogramChart chart)
   {
      chart.Compact.ShowAxes = false;
      chart.Compact.ShowAxisTitles = false;
      chart.Compact.XAxisHeight = 0;
      chart.Compact.YAxisWidth = 0;
      chart.XAxis.Visible = false;
      chart.YAxis.Visible = false;
      chart.ShowIndicators = false;
      chart.ShowPeakLabels = false;
      chart.ShowIntegration = false;
      chart.AllowManualIntegration = false;
      chart.CorrectedExpectedRt = null;
      chart.RtRecognitionWindow = null;
      chart.FixedXRange = null;
      // Clearing the edit session and zoom keeps any in-progress integration edit or zoom from an
      // earlier binding from carrying into a blank cell.
      chart.ResetIntegrationEditSession();
      chart.ResetZoom();
   }

   /// <summary>
   /// Each cell name falls back to the global selection when it is null, and a null cell uses both
   /// global names. A blank class name yields the type defaults; otherwise live layout defaults for
   /// that user and class apply, and the user may still be null.
   /// </summary>
   private static FastFieldChartOptions ResolveOptions(QualifierChromCell cell)
   {
      var viewClass = cell?.ViewClassName ?? FastSurfaceSelection.ViewClassName;
      var viewUser = cell?.ViewUserName ?? FastSurfaceSelection.ViewUserName;
      return string.IsNullOrWhiteSpace(viewClass)
         ? FastFieldChartOptions.DefaultsFor(typeof(QualifierChromCell))
         : FastLayoutLive.ResolveQualifierDefaults(viewUser, viewClass);
   }

   /// <summary>
   /// Adds the T overlay series, scaled in place by <paramref name="yScale"/>, and returns its index.
   /// </summary>
   private static int EnsureTOverlaySeries(
      AnalyteChromatogramChart chart,
      SignalPoints tPts,
      double[] qualifierY,
      bool drawTrace,
      TOverlayScaleMode scale,
      double? expectedPercent,
      out double yScale)
   {
      var (xs, traceYsRaw) = FastCompactChartSupport.ToArrays(tPts);
      var traceYs = traceYsRaw;
      yScale = ResolveTOverlayYScale(scale, traceYs, qualifierY, expectedPercent);
      // The 1e-12 tolerance skips the pass when the scale is effectively 1, as in SameScale mode or
      // when a fallback returned 1. The multiply works in place on the array from ToArrays, so the
      // stored series holds scaled values.
      if (Math.Abs(yScale - 1.0) > 1e-12)
      {
         for (var i = 0; i < traceYs.Length; i++)
            traceYs[i] *= yScale;
      }

      // The series is always added, even when the trace is hidden: a hidden trace gets zero stroke
      // width and zero alpha, so it stays usable as the index that peak bands attach to. In
      // Expected mode it is named "T expected".
      chart.Series.Add(new ChartSeries
      {
         Name = scale == TOverlayScaleMode.Expected ? "T expected" : "T",
         X = xs,
         Y = traceYs,
         Role = SignalRole.Overlay,
         StrokeWidth = drawTrace ? 1.0f : 0f,
         Dashed = true,
         Color = chart.Theme.QuantTrace.WithAlpha(drawTrace ? (byte)110 : (byte)0),
         VisibleInLegend = false,
      });
      // The index is the series just appended, and it stays valid only while no earlier series is
      // removed.
      return chart.Series.Count - 1;
   }

   /// <summary>
   /// Returns null when the result, quant or list is missing, when the slot is outside the list, or
   /// when the stored percent is NaN or infinite.
   /// </summary>
   private static double? ResolveQualifierPercent(Result result, int qualifierSlot)
   {
      var list = result?.Quant?.QualifierList;
      if (list is null || qualifierSlot < 0 || qualifierSlot >= list.Count)
         return null;
      var p = list[qualifierSlot].Percent;
      if (!double.IsFinite(p))
         return null;
      return p;
   }

   /// <summary>
   /// Normalized mode matches peak magnitudes, so a T maximum of 2000 and a qualifier maximum of
   /// 500 give 0.25. Expected mode uses the percent as a fraction, so 35 gives 0.35. Any near-zero
   /// maximum, or a missing, non-positive or non-finite percent, falls back to 1, as do SameScale
   /// and unknown modes.
   /// </summary>
   private static double ResolveTOverlayYScale(TOverlayScaleMode scale, double[] tY, double[] qualifierY, double? expectedPercent)
   {
      switch (scale)
      {
         case TOverlayScaleMode.Normalized:
         {
            var maxT = MaxAbs(tY);
            var maxQ = MaxAbs(qualifierY);
            if (maxT >= 1e-12 && maxQ >= 1e-12)
               return maxQ / maxT;
            return 1.0;
         }
         case TOverlayScaleMode.Expected:
         {
            if (expectedPercent is { } pct && pct > 0 && double.IsFinite(pct))
               return pct / 100.0;
            return 1.0;
         }
         case TOverlayScaleMode.SameScale:
         default:
            return 1.0;
      }
   }

   /// <summary>
   /// Shifts the scaled T trace so the baseline center of its quant peak lands on the baseline
   /// center of the qualifier peak. With a quant center of 100, a scale of 0.25 and a qualifier
   /// center of 40, the offset is 40 − 25 = 15. The method returns the offset it applied, or 0 when
   /// the index is invalid, either peak lacks a usable baseline, or the offset is non-finite or
   /// negligible.
   /// </summary>
   private static double TryAlignTOverlayBaselineToQn(
      AnalyteChromatogramChart chart,
      int tSeriesIndex,
      double yScale,
      Signal quantSignal,
      Compound compound,
      Signal qualifierSignal,
      Peak correlatedQualifierPeak)
   {
      if (tSeriesIndex < 0 || tSeriesIndex >= chart.Series.Count)
         return 0.0;

      var quantPeak = QualifierPeakHighlight.ResolveOverlayQuantPeak(compound, quantSignal);
      if (!TryGetPeakBaselineCenter(quantPeak, quantSignal, out var quantCenter))
         return 0.0;

      var qualPeak = ResolveQnBaselineReference(correlatedQualifierPeak, qualifierSignal);
      if (!TryGetPeakBaselineCenter(qualPeak, qualifierSignal, out var qualCenter))
         return 0.0;

      var d = qualCenter - quantCenter * yScale;
      if (!double.IsFinite(d) || Math.Abs(d) < 1e-12)
         return 0.0;

      // This is the same Y array that EnsureTOverlaySeries scaled, so after this loop it holds the
      // scaled values plus the offset.
      var ys = chart.Series[tSeriesIndex].Y;
      for (var i = 0; i < ys.Length; i++)
         ys[i] += d;
      return d;
   }

   /// <summary>
   /// The correlated peak is used when its integration is usable. Otherwise the first peak on the
   /// qualifier signal that is not deleted, is selected and has a usable integration is used, or
   /// null when there is none.
   /// </summary>
   private static Peak? ResolveQnBaselineReference(Peak correlated, Signal qualifierSignal)
   {
      if (QualifierPeakHighlight.HasUsableIntegration(correlated))
         return correlated;

      if (qualifierSignal is null)
         return null;

      return qualifierSignal.PeakList.FirstOrDefault(
         p => p is { IsDeleted: false, IsSelected: true } && QualifierPeakHighlight.HasUsableIntegration(p));
   }

   /// <summary>
   /// Fails when the peak has no current integration, the signal has no points, either bound is
   /// NaN, or the end is not past the start by more than 1e-12. A NaN baseline endpoint is replaced
   /// by the trace value interpolated at that x. Baselines of 10 and 30 give a center of 20.
   /// </summary>
   private static bool TryGetPeakBaselineCenter(Peak? peak, Signal? signal, out double center)
   {
      center = 0.0;
      if (peak?.CurrentIntegration is not { } integration || signal?.SignalPoints is not { } pts)
         return false;
      if (double.IsNaN(integration.BegX) || double.IsNaN(integration.EndX) ||
          integration.EndX <= integration.BegX + 1e-12)
         return false;

      var begB = double.IsNaN(integration.BegB) ? pts.InterpolateY(integration.BegX) : integration.BegB;
      var endB = double.IsNaN(integration.EndB) ? pts.InterpolateY(integration.EndX) : integration.EndB;
      if (!double.IsFinite(begB) || !double.IsFinite(endB))
         return false;

      center = (begB + endB) / 2.0;
      return true;
   }

   /// <summary>
   /// Shades the selected quant peak on the T overlay, with its baselines scaled and offset
   /// like the trace, and an optional metric label composed by
   /// <see cref="FastChromPeakLabelMetrics.Compose"/>.
   /// </summary>
   private static void AddTSelectedPeakFill(AnalyteChromatogramChart chart, Signal targetSignal,
      Compound? compound, Result? targetResult, FastFieldChartOptions opts,
      int tSeriesIndex, double yScale, double yOffset, bool fillVisible, int qualifierSlot)
   {
      var peak = QualifierPeakHighlight.ResolveOverlayQuantPeak(compound, targetSignal);
      if (peak?.CurrentIntegration is not { } ii)
         return;
      // The same width and NaN checks as TryGetPeakBaselineCenter apply, so a degenerate
      // integration adds no band.
      if (double.IsNaN(ii.BegX) || double.IsNaN(ii.EndX) || ii.EndX <= ii.BegX + 1e-12)
         return;
      if (targetSignal.SignalPoints is not { } pts)
         return;

      var begB = double.IsNaN(ii.BegB) ? pts.InterpolateY(ii.BegX) : ii.BegB;
      var endB = double.IsNaN(ii.EndB) ? pts.InterpolateY(ii.EndX) : ii.EndB;
      // The label is built from the unscaled trace, so its metrics are in the signal's own units
      // and not in overlay units.
      var (peakXs, peakYs) = FastCompactChartSupport.ToArrays(pts);

      string? bandLabel = null;
      // A label is composed only when T overlay labels are on and at least one marker segment is
      // enabled.
      if (opts.LabelTOverlay && opts.MarkerLabelSegments.Exists(s => s.Enabled) && opts.MarkerLabelSegments.Count > 0)
      {
         bandLabel = FastChromPeakLabelMetrics.Compose(opts.MarkerLabelSegments, targetResult, peakXs, peakYs,
            ii.BegX, ii.EndX, begB, endB, targetSignal, double.IsNaN(peak.Time) ? null : peak.Time, peak.Height,
            qualifierSlot);
      }

      // The baselines are mapped the same way as the trace, y × scale + offset, so a raw baseline
      // of 100 with scale 0.25 and offset 15 is drawn at 40. When fill is off, the band is still
      // added with no fill, so its bounds and label remain.
      chart.Peaks.Add(new PeakIntegration
      {
         BegX = ii.BegX,
         EndX = ii.EndX,
         BegBaseline = begB * yScale + yOffset,
         EndBaseline = endB * yScale + yOffset,
         Kind = ii.IsManualIntegration ? IntegrationKind.Manual : IntegrationKind.Auto,
         Fill = fillVisible ? PeakFillKind.Alternate : PeakFillKind.None,
         SeriesIndex = tSeriesIndex,
         Label = bandLabel,
      });

      // When one is available, an overlay of the original automatic integration is attached to the
      // same series, and its baselines get the same scale and offset.
      var originalAuto = FastChromPeakOverlay.TryCreateOriginalAutoOverlay(
         peak, pts, tSeriesIndex);
      if (originalAuto is not null)
      {
         originalAuto.BegBaseline = originalAuto.BegBaseline * yScale + yOffset;
         originalAuto.EndBaseline = originalAuto.EndBaseline * yScale + yOffset;
         chart.Peaks.Add(originalAuto);
      }
   }

   /// <summary>
   /// The result's quant chromatogram is preferred when it has more than one point. Next comes the
   /// compound's signal on the primary quant channel. Last comes the first non-deleted signal with
   /// more than one point whose channel is equivalent to that channel. A null compound without a
   /// usable result signal gives null.
   /// </summary>
   private static Signal? ResolveTargetOverlaySignal(Compound compound, Result? targetResult)
   {
      if (targetResult is not null)
      {
         var fromResult = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(targetResult);
         if (fromResult?.SignalPoints is { PointCount: > 1 })
            return fromResult;
      }

      if (compound is null)
         return null;

      var primaryQuant = SiblingQuantResolver.ResolvePrimaryQuant(compound.Analyte);
      return compound.FindSignal(primaryQuant?.Channel)
         ?? compound.SignalList.FirstOrDefault(s =>
            s is { IsDeleted: false } && s.SignalPoints is { PointCount: > 1 } &&
            primaryQuant?.Channel is not null && s.Channel is not null &&
            SiblingQuantResolver.ChannelsEquivalent(s.Channel, primaryQuant.Channel));
   }

   /// <summary>
   /// An empty array gives 0, which makes Normalized scaling fall back to 1. NaN values never
   /// compare greater, so they are ignored.
   /// </summary>
   private static double MaxAbs(double[] values)
   {
      var max = 0.0;
      foreach (var v in values)
      {
         var a = Math.Abs(v);
         if (a > max) max = a;
      }

      return max;
   }
}

/// <summary>
/// Cell viewer that renders qualifier chromatogram cells in the grid as a chart bitmap.
/// </summary>
public sealed class QualifierChromCellViewer : ICellViewer
{
   public bool CanRender(Type valueType, object? value) =>
      value is QualifierChromCell || valueType == typeof(QualifierChromCell);

   /// <summary>
   /// No chart is cached between paints. The client rect comes back in device pixels, so width and
   /// height are divided by zoom to give logical sizes; for example, 300 at zoom 1.5 becomes 200.
   /// When no bitmap is produced, nothing is drawn.
   /// </summary>
   public void Render(System.Windows.Media.DrawingContext dc, System.Windows.Rect bounds, CellRenderContext ctx)
   {
      if (ctx.Value is not QualifierChromCell cell)
         return;

      if (!FastCompactChartSupport.TryGetEditorClientRect(
         bounds, ctx,
         out var clip, out var ww, out var hh, out var padX, out var padY, out var renderScale, out var zoom))
      return;

      var chart = QualifierChromChartHost.CreateChart();
      QualifierChromChartHost.ConfigureCompact(chart, cell, hh / zoom, padX, padY, cellLogicalWidth: ww / zoom);
      var bmp = FastCompactChartSupport.RenderBitmap(chart, ww, hh, renderScale, zoom);

      if (bmp is not null)
         dc.DrawImage(bmp, clip);
   }

   /// <summary>
   /// The desired size is a fixed 200 × 120 whatever the cell contains.
   /// </summary>
   public Size MeasureContent(CellRenderContext ctx) => new(200, 120);
}

/// <summary>
/// Editor factory for qualifier chromatogram cells.
/// </summary>
public sealed class QualifierChromCellEditorFactory : ICellEditorFactory
{
   /// <summary>
   /// Holds only the most recent editor, because each Create replaces it.
   /// </summary>
   public QualifierChromCellEditor? LastCreated { get; private set; }

   public bool CanEdit(Type valueType, object? value, System.Collections.Generic.IReadOnlyList<object>? sourceList) =>
      value is QualifierChromCell || valueType == typeof(QualifierChromCell);

   public ICellEditor Create() => LastCreated = new QualifierChromCellEditor();
}

/// <summary>
/// Inline editor that hosts a real <see cref="AnalyteChromatogramChart"/> for qualifier chromatogram cells.
/// </summary>
public sealed class QualifierChromCellEditor : ICellEditor, IFastChartCellEditor
{
   private readonly ChartControl _host = new();
   private AnalyteChromatogramChart? _chart;
   private QualifierChromCell? _cell;
   /// <summary>
   /// Layout size and padding are kept so that later rebinds from commits or Reload reuse the
   /// current geometry.
   /// </summary>
   private double _layoutHeight;
   private double _layoutWidth;
   private double _padX;
   private double _padY;

   public FrameworkElement Element => _host;

   public void Begin(CellEditContext ctx)
   {
      // The handlers are unhooked from the previous chart before it is replaced, so that chart's
      // events cannot commit edits against the new cell.
      DetachChartEvents();

      _cell = ctx.Value as QualifierChromCell;

      var chart = QualifierChromChartHost.CreateChart();
      // A zoom of 0 or less is treated as 1. The inset is converted to logical units, so an inset
      // of 2 at zoom 2 removes 1 on each side. If the inner size drops below 10, the full cell
      // size is used.
      var zoom = ctx.Zoom > 0 ? ctx.Zoom : 1.0;
      var border = FastCompactChartSupport.EditorCellInset / zoom;
      var innerH = ctx.CellLogicalHeight - 2 * border;
      if (innerH < 10) innerH = ctx.CellLogicalHeight;
      var innerW = ctx.CellLogicalWidth - 2 * border;
      if (innerW < 10) innerW = ctx.CellLogicalWidth;

      _layoutHeight = FastCompactChartSupport.LayoutHeight(innerH);
      _layoutWidth = FastCompactChartSupport.LayoutHeight(innerW);
      // Padding is reduced by the border and clamped at 0, so the chart is not inset twice.
      _padX = Math.Max(0.0, ctx.PaddingX - border);
      _padY = Math.Max(0.0, ctx.PaddingY - border);
      QualifierChromChartHost.ConfigureCompact(chart, _cell!, _layoutHeight, _padX, _padY, cellLogicalWidth: _layoutWidth);

      _chart = chart;
      AttachChartEvents(chart);

      _host.Chart = chart;
      FastCompactChartSupport.WireEditorHost(_host, zoom);
   }

   public void ApplyFinalClientSize(double zoom, double logicalWidth, double logicalHeight, double padX, double padY)
   {
      // The new values are stored before the null check, so a later rebind still picks them up
      // even if this call cannot rebind.
      _host.RenderScale = zoom > 0 ? zoom : 1.0;
      _layoutHeight = FastCompactChartSupport.LayoutHeight(logicalHeight);
      _layoutWidth = FastCompactChartSupport.LayoutHeight(logicalWidth);
      _padX = padX;
      _padY = padY;

      var chart = _chart;
      var cell = _cell;
      if (chart is null || cell is null) return;

      // Skip rebinding while a drag is in progress; a full bind would reset the series mid-gesture.
      if (chart.IsPointerDragging) { _host.InvalidateVisual(); return; }

      QualifierChromChartHost.ConfigureCompact(chart, cell, _layoutHeight, _padX, _padY,
         cellLogicalWidth: _layoutWidth);
      _host.InvalidateVisual();
   }

   /// <summary>
   /// The cell object is returned as it is; edits are written into its Result by the commit
   /// handlers and not through this value.
   /// </summary>
   public bool TryGetValue(out object? value)
   {
      value = _cell;
      return _cell is not null;
   }

   public bool HandlesKey(Key key) => false;

   public void FocusEditor() => _host.Focus();

   /// <summary>
   /// Buttons other than Right, the middle button included, map to Left. A right double-click first
   /// forgets the saved zoom for this compound and slot, then forwards the double-click. A single
   /// press forwards the current Ctrl state.
   /// </summary>
   public void ForwardMouseDown(MouseButtonEventArgs e)
   {
      var button = e.ChangedButton == MouseButton.Right
         ? ChartPointerButton.Right
         : ChartPointerButton.Left;
      if (e.ClickCount >= 2)
      {
         if (button == ChartPointerButton.Right && _cell is { } dblCell)
         {
            FastChartViewportMemory.ForgetChartZoom(
               FastChartViewportMemory.CompoundKey(dblCell.Result),
               FastChartViewportMemory.PlotKeyQualifier(dblCell.QualifierSlot));
         }
         _host.InjectPointerDoubleClick(e.GetPosition(_host), button);
         return;
      }

      _host.InjectPointerDown(e.GetPosition(_host), button, Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
   }

   public void ForwardMouseMove(System.Windows.Point posOnHost, bool ctrl) => _host.InjectPointerMove(posOnHost, ctrl);

   public void ForwardMouseButtonUp(MouseButtonEventArgs e)
   {
      var button = e.ChangedButton == MouseButton.Right
         ? ChartPointerButton.Right
         : ChartPointerButton.Left;
      _host.InjectPointerUp(e.GetPosition(_host), button);
   }

   /// <summary>
   /// A value that is not a qualifier cell keeps the current cell but still triggers a rebind.
   /// </summary>
   public void Reload(object? value)
   {
      if (value is QualifierChromCell qc)
         _cell = qc;
      RebindEditorChart();
   }

   private void AttachChartEvents(AnalyteChromatogramChart chart)
   {
      chart.ManualIntegrationCommitted += OnManualCommitted;
      chart.PeakSplitCommitted += OnSplitCommitted;
      chart.IntegrationResetCommitted += OnResetCommitted;
      chart.PeakSelectCommitted += OnPeakSelectCommitted;
      chart.Viewport.Changed += OnViewportChanged;
   }

   private void DetachChartEvents()
   {
      if (_chart is null) return;
      _chart.ManualIntegrationCommitted -= OnManualCommitted;
      _chart.PeakSplitCommitted -= OnSplitCommitted;
      _chart.IntegrationResetCommitted -= OnResetCommitted;
      _chart.PeakSelectCommitted -= OnPeakSelectCommitted;
      _chart.Viewport.Changed -= OnViewportChanged;
   }

   /// <summary>
   /// Saves the viewport under the same compound and qualifier keys that a right double-click
   /// clears, so zoom persists per qualifier slot.
   /// </summary>
   private void OnViewportChanged()
   {
      if (_chart is null || _cell is null) return;
      FastChartViewportMemory.RememberChart(
         _chart,
         FastChartViewportMemory.CompoundKey(_cell.Result),
         FastChartViewportMemory.PlotKeyQualifier(_cell.QualifierSlot));
   }

   /// <summary>
   /// Each commit handler looks up the qualifier signal for the cell and rebinds only when the
   /// commit reports a change. The signal lookup may return null and is passed on as it is.
   /// </summary>
   private void OnManualCommitted(Fast.Chart.PeakIntegration region)
   {
      var c = _cell;
      if (c is null) return;
      var signal = ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(c.Result, c.QualifierSlot);
      if (FastChromIntegrationCommit.CommitManual(c.Result, signal, region))
         RebindEditorChart();
   }

   private void OnSplitCommitted(double splitX)
   {
      var c = _cell;
      if (c is null) return;
      var signal = ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(c.Result, c.QualifierSlot);
      if (FastChromIntegrationCommit.CommitSplit(c.Result, signal, splitX))
         RebindEditorChart();
   }

   private void OnResetCommitted()
   {
      var c = _cell;
      if (c is null) return;
      var signal = ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(c.Result, c.QualifierSlot);
      if (FastChromIntegrationCommit.CommitReset(c.Result, signal))
         RebindEditorChart();
   }

   private void OnPeakSelectCommitted(double x)
   {
      var c = _cell;
      if (c is null) return;
      var signal = ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(c.Result, c.QualifierSlot);
      if (FastChromIntegrationCommit.CommitSelectPeak(c.Result, signal, x))
         RebindEditorChart();
   }

   /// <summary>
   /// The performance scope covers the whole rebind and ends when the method returns. A missing
   /// chart or cell makes this a no-op.
   /// </summary>
   private void RebindEditorChart()
   {
      using var _ = Performance("Rebind chart editor");
      var chart = _chart;
      var cell = _cell;
      if (chart is null || cell is null)
         return;

      // The stored width is passed so the rebind matches the current layout.
      QualifierChromChartHost.ConfigureCompact(chart, cell, _layoutHeight, _padX, _padY,
         cellLogicalWidth: _layoutWidth);
      _host.InvalidateVisual();
   }
}
