using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fast.Chart;
using Fast.Chart.Core;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Models.Method;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Session-only viewport memory for ALL Analyte chart kinds:
/// Quant (T + I), Qualifier overlay (one box), TIC, Calibration.
/// </summary>
/// <remarks>
/// <para><b>Hierarchy / inheritance</b></para>
/// <list type="number">
/// <item><description>Compound + plot-kind (T / I / per-qualifier slot) — exact match wins.</description></item>
/// <item><description>Compound shared X/Y — any plot with the same Sample + Analyte + Quant.</description></item>
/// <item><description>Analyte-wide — same Analyte name across all seeds / batches.</description></item>
/// </list>
/// <para><b>Qualifier "Apply to all" semantics</b></para>
/// <para>
/// Qualifier plots live in a single chart (all transitions overlaid). They share one
/// geometry: inherited from Quant on switch, remembered as T|I|Qual_N, and applied as
/// one X+Y box to every qualifier plot in the same compound.
/// </para>
/// <para><b>TIC semantics</b></para>
/// <para>
/// TIC is a full-column chromatogram; there is no inherited default window.
/// - Zoom X → store for the TIC plot.
/// - Link X (default ON): remember X for all TIC plots in session; others inherit X when switching.
/// - Link Y (default OFF): remember Y for all TIC plots; others inherit Y when switching.
/// - Unzoom → forget that plot. When linked, strip that axis from every remembered TIC box;
///   when the last stored box has no X (or no Y), drop that remembered shared axis value.
/// </para>
/// <para><b>Calibration semantics</b></para>
/// <para>
/// X = concentration, Y = response; data are per-analyte and shared across seeds by design.
/// - Zoom → remember on the Curve plot, like any other compound plot.
/// - Unzoom → forget.
/// </para>
/// <para>
/// X and Y are stored independently so Link X/Y toggles mix correctly in the same scope.
/// Suppression during ApplyAxes prevents toggle/restore from writing memory.
/// </para>
/// </remarks>
internal static class FastChartViewportMemory
{
   internal const string PlotKeyQuant = "T";
   internal const string PlotKeyIstd = "I";
   internal const string PlotKeyTic = "TIC";
   internal static string PlotKeyQualifier(int slot) => $"Q{slot + 1}";
   internal const string PlotKeyCalibration = "Curve";

   /// <summary>Link TIC X-axis zoom across remember + switch inherit (default true).</summary>
   internal static bool LinkTicX { get; set; } = true;
   /// <summary>Link TIC Y-axis zoom independently (default false).</summary>
   internal static bool LinkTicY { get; set; } = false;

   /// <summary>Origin box (XMin, XMax, YMin, YMax); nullable axes = auto on that axis.</summary>
   internal readonly record struct ZoomBox(
   double? XMin, double? XMax, double? YMin, double? YMax)
   {
      /// <summary>
      /// The width must be at least 1e-12, so a zero-width or inverted range counts as having no
      /// axis and falls back to auto.
      /// </summary>
      public bool HasX => XMin.HasValue && XMax.HasValue
      && (XMax.Value - XMin.Value) >= 1e-12;

      public bool HasY => YMin.HasValue && YMax.HasValue
      && (YMax.Value - YMin.Value) >= 1e-12;
   }

   /// <summary>Per-compound state: inheritable box(es) + per-plot overrides.</summary>
   private sealed class CompoundZoomState
   {
      public double? SharedXMin, SharedXMax;
      public double? SharedYMin, SharedYMax;
      public ConcurrentDictionary<string, ZoomBox> Plots { get; } =
      new ConcurrentDictionary<string, ZoomBox>(StringComparer.OrdinalIgnoreCase);
   }

   /// <summary>
   /// Per compound (Sample|Analyte|QntKey); plots keyed by kind (T, I, or one per qualifier).
   /// </summary>
   private static readonly ConcurrentDictionary<string, CompoundZoomState> ByCompound =
   new ConcurrentDictionary<string, CompoundZoomState>(StringComparer.OrdinalIgnoreCase);

   /// <summary>Analyte-wide fallback (by analyte name), chronological overwrite.</summary>
   private static readonly ConcurrentDictionary<string, ZoomBox> ByAnalyte =
   new ConcurrentDictionary<string, ZoomBox>(StringComparer.OrdinalIgnoreCase);

   /// <summary>TIC stored per-batch (by sample path + master index).</summary>
   private static readonly ConcurrentDictionary<string, ZoomBox> ByTic =
   new ConcurrentDictionary<string, ZoomBox>(StringComparer.OrdinalIgnoreCase);

   /// <summary>Linked TIC shared axes (per-session, per-batch).</summary>
   private static double? _sharedTicXMin, _sharedTicXMax;
   private static double? _sharedTicYMin, _sharedTicYMax;

   private static int _suppressDepth;

   /// <summary>
   /// This is a counter rather than a flag, so nested suppress scopes only stop suppressing once
   /// the outermost one is disposed.
   /// </summary>
   internal static bool IsRememberSuppressed => Volatile.Read(ref _suppressDepth) > 0;

   // ── Keys ────────────────────────────────────────────────────────

   /// <summary>"Sample|Analyte|QntKey" — shared by T / I / qualifier plot keys.</summary>
   internal static string CompoundKey(Result? result)
   {
      var cmp = result?.Compound;
      if (cmp is null) return null;
      // The result's own Quant wins, then the analyte's selected quant, then the first in the
      // list. An empty QntKey is kept, so the key stays three-part.
      var quant = result.Quant ?? cmp.Analyte?.MSelectedQuant
      ?? cmp.Analyte?.QuantList?.FirstOrDefault();
      // \x1F separates the parts so that '|' or other ordinary characters in a path or name cannot
      // shift them. AnalyteNameFromCompoundKey splits on the same character.
      return $"{cmp.Sample?.RelativeFilePath ?? ""}\x1F" +
      $"{cmp.Analyte?.Name ?? ""}\x1F" +
      $"{quant?.QntKey ?? ""}";
   }

   internal static string AnalyteName(Result? result)
   {
      var n = result?.Compound?.Analyte?.Name;
      return string.IsNullOrWhiteSpace(n) ? null : n;
   }

   /// <summary>Stable per-batch identity for a sample (relative path + master index).</summary>
   internal static string TicKey(Sample sample)
   {
      if (sample is null) return null;
      // MasterIndex is part of the key so two samples sharing a relative path keep separate TIC
      // boxes.
      return $"{sample.RelativeFilePath ?? ""}\x1F{sample.MasterIndex}";
   }

   internal static IDisposable SuppressRemember() => new SuppressScope();

   /// <summary>Full session wipe — seed reopen / switch batch.</summary>
   internal static void ClearAll()
   {
      ByCompound.Clear();
      ByAnalyte.Clear();
      ClearTicZooms();
      // The link toggles return to their defaults along with the stored boxes.
      LinkTicX = true;
      LinkTicY = false;
   }

   internal static void ClearTicZooms()
   {
      ByTic.Clear();
      _sharedTicXMin = _sharedTicXMax = null;
      _sharedTicYMin = _sharedTicYMax = null;
   }

   // ── Remember / Forget ───────────────────────────────────────────

   /// <summary>Remember box for Quant/Istd/Qualifier/Calibration; unzoom = forget.</summary>
   internal static void RememberChart(ChartBase chart, string compoundKey, string plotKey)
   {
      if (IsRememberSuppressed) return;
      if (string.IsNullOrEmpty(compoundKey) || string.IsNullOrEmpty(plotKey)) return;
      // Unzoom takes the forget path. Besides this plot it clears the compound-shared axes and the
      // whole analyte-wide box.
      if (!chart.Viewport.IsZoomed) { ForgetChartZoom(compoundKey, plotKey); return; }
      // EnsureView fills in XMin..YMax so the box holds the current view on both axes, not only
      // the axis that was zoomed.
      chart.Viewport.EnsureView();
      var box = new ZoomBox(chart.Viewport.XMin, chart.Viewport.XMax,
      chart.Viewport.YMin, chart.Viewport.YMax);
      var state = ByCompound.GetOrAdd(compoundKey, _ => new CompoundZoomState());
      state.Plots[plotKey] = box;
   }

   /// <summary>Remember TIC box only (every plot in a TIC chart is TIC itself). With X/Y
   /// linking on, also update the shared axis so the sibling TIC charts can mirror it.</summary>
   internal static void RememberTic(ChartBase chart, string ticKey)
   {
      if (IsRememberSuppressed) return;
      if (string.IsNullOrEmpty(ticKey)) return;
      // A TIC unzoom clears the linked shared axes for every TIC chart, not only for this one.
      if (!chart.Viewport.IsZoomed) { OnTicUnzoomed(ticKey); return; }
      chart.Viewport.EnsureView();
      var box = new ZoomBox(chart.Viewport.XMin, chart.Viewport.XMax,
      chart.Viewport.YMin, chart.Viewport.YMax);
      ByTic[ticKey] = box;

      // Promote the changed axis (X and/or Y) to the shared setting per the active links.
      Fast.Chart.Core.ChartViewAxes changed = chart.Viewport.LastChangedAxes;
      // LastChangedAxes limits the shared TIC update to the axis the user changed, so an X-only
      // zoom never pushes this chart's Y into the shared Y.
      if (changed == Fast.Chart.Core.ChartViewAxes.None) return;
      if (LinkTicX && box.HasX && (changed & Fast.Chart.Core.ChartViewAxes.X) != 0)
         StoreSharedTicAxis(box, x: true, y: false);
      if (LinkTicY && box.HasY && (changed & Fast.Chart.Core.ChartViewAxes.Y) != 0)
         StoreSharedTicAxis(box, x: false, y: true);
   }

   internal static void ForgetChartZoom(string compoundKey, string plotKey)
   {
      if (string.IsNullOrEmpty(compoundKey) || string.IsNullOrEmpty(plotKey)) return;
      if (ByCompound.TryGetValue(compoundKey, out var state))
      {
         state.Plots.TryRemove(plotKey, out _);
         // Forgetting any one plot clears the compound-shared box, so later restores of sibling
         // plots that have no exact box fall through to the analyte box or to auto.
         state.SharedXMin = state.SharedXMax = null;
         state.SharedYMin = state.SharedYMax = null;
         if (state.Plots.IsEmpty) ByCompound.TryRemove(compoundKey, out _);
      }
      // The analyte-wide box is also dropped, because otherwise the next RestoreChart would fall
      // back to it and re-zoom the plot that was just unzoomed.
      var analyte = AnalyteNameFromCompoundKey(compoundKey);
      if (!string.IsNullOrEmpty(analyte))
         ByAnalyte.TryRemove(analyte, out _);
   }

   internal static void ForgetTicZoom(string ticKey) => OnTicUnzoomed(ticKey);

   /// <summary>Copy a TIC chart's current X (or Y) into the shared store. Returns false
   /// when this chart is not zoomed on the requested axes.</summary>
   internal static bool ApplyTicX(ChartBase source)
   {
      if (!source.Viewport.IsZoomed) return false;
      return ApplyTicAxis(source, x: true, y: false);
   }

   internal static bool ApplyTicY(ChartBase source)
   {
      if (!source.Viewport.IsZoomed) return false;
      return ApplyTicAxis(source, x: false, y: true);
   }

   internal static bool ApplyTicXFromKey(string ticKey)
   {
      return ApplyTicAxisFromKey(ticKey, x: true, y: false);
   }

   internal static bool ApplyTicYFromKey(string ticKey)
   {
      return ApplyTicAxisFromKey(ticKey, x: false, y: true);
   }

   // ── Apply ───────────────────────────────────────────────────────

   internal static void RestoreChart(ChartBase chart, string compoundKey, string plotKey)
   {
      if (string.IsNullOrEmpty(compoundKey) || string.IsNullOrEmpty(plotKey))
      { chart.ResetZoom(); return; }

      if (ByCompound.TryGetValue(compoundKey, out var state)
      && state.Plots.TryGetValue(plotKey, out var box))
      {
         ApplyBox(chart, box);
         return;
      }

      // Compound-shared X + Y box (any plot kind, incl. Calibration: X=conc, Y=response).
      if (state?.SharedXMin is double sxMin && state.SharedXMax is double sxMax)
      {
         ApplyBox(chart, new ZoomBox(sxMin, sxMax, state.SharedYMin, state.SharedYMax));
         return;
      }

      // Analyte-wide fallback.
      var analyte = AnalyteNameFromCompoundKey(compoundKey);
      if (!string.IsNullOrEmpty(analyte) && ByAnalyte.TryGetValue(analyte, out var ab))
      {
         ApplyBox(chart, ab);
         return;
      }

      // Nothing is remembered at any level, so the plot returns to auto on both axes.
      chart.ResetZoom();
   }

   internal static void RestoreTic(ChartBase chart, string ticKey)
   {
      // TryGetValue writes default to local when it fails, and the && short-circuit skips it for
      // an empty key. Either way local is the all-null box, which resolves to nothing on either
      // axis.
      ZoomBox local = default;
      bool hasLocal = !string.IsNullOrEmpty(ticKey) && ByTic.TryGetValue(ticKey, out local);
      if (!hasLocal) local = default;

      (double? xMin, double? xMax) = ResolveTicX(local);
      (double? yMin, double? yMax) = ResolveTicY(local);

      // Only the minimums are checked because each Resolve method returns both ends or neither.
      if (!xMin.HasValue && !yMin.HasValue)
      { chart.ResetZoom(); return; }

      ApplyAxes(chart, xMin, xMax, yMin, yMax);
   }

   /// <summary>Copy source plot's X+Y to compound shared + every remembered plot in that
   /// compound (T, I, and ALL qualifier plots).</summary>
   internal static bool ApplyZoomToCompound(string compoundKey, ChartBase source)
   {
      if (string.IsNullOrEmpty(compoundKey) || !source.Viewport.IsZoomed) return false;
      source.Viewport.EnsureView();
      return ApplyZoomToCompound(compoundKey,
      new ZoomBox(source.Viewport.XMin, source.Viewport.XMax,
      source.Viewport.YMin, source.Viewport.YMax));
   }

   /// <summary>Source plot key for FrameworkElement.Tag menu actions.</summary>
   internal static bool ApplyZoomToCompoundFromPlot(string compoundKey, string sourcePlotKey)
   {
      if (string.IsNullOrEmpty(compoundKey) || string.IsNullOrEmpty(sourcePlotKey)) return false;
      if (!ByCompound.TryGetValue(compoundKey, out var state)
      || !state.Plots.TryGetValue(sourcePlotKey, out var box))
         return false;
      return ApplyZoomToCompound(compoundKey, box);
   }

   /// <summary>Copy source plot's X+Y to analyte-wide fallback + every compound seed.</summary>
   internal static bool ApplyZoomToAnalyte(string? analyteName, ChartBase source)
   {
      if (string.IsNullOrWhiteSpace(analyteName) || !source.Viewport.IsZoomed) return false;
      source.Viewport.EnsureView();
      return ApplyZoomToAnalyte(analyteName,
      new ZoomBox(source.Viewport.XMin, source.Viewport.XMax,
      source.Viewport.YMin, source.Viewport.YMax));
   }

   internal static bool ApplyZoomToAnalyteFromPlot(string compoundKey, string sourcePlotKey)
   {
      if (string.IsNullOrEmpty(compoundKey) || string.IsNullOrEmpty(sourcePlotKey)) return false;
      if (!ByCompound.TryGetValue(compoundKey, out var state)
      || !state.Plots.TryGetValue(sourcePlotKey, out var box))
         return false;
      return ApplyZoomToAnalyte(AnalyteNameFromCompoundKey(compoundKey), box);
   }

   private static bool ApplyZoomToCompound(string compoundKey, ZoomBox box)
   {
      // A box missing either axis is refused, so compound-shared and analyte-wide boxes always
      // carry both X and Y.
      if (!box.HasX || !box.HasY) return false;
      var state = ByCompound.GetOrAdd(compoundKey, _ => new CompoundZoomState());
      state.SharedXMin = box.XMin; state.SharedXMax = box.XMax;
      state.SharedYMin = box.YMin; state.SharedYMax = box.YMax;
      foreach (var key in state.Plots.Keys.ToArray())
      state.Plots[key] = box;
      foreach (var key in DefaultCompoundPlotKeys())
      state.Plots[key] = box;
      return true;
   }

   private static bool ApplyZoomToAnalyte(string? analyteName, ZoomBox box)
   {
      if (string.IsNullOrWhiteSpace(analyteName)) return false;
      if (!box.HasX || !box.HasY) return false;
      // Analyte-wide storage is keyed by name only, so it applies to every sample and batch in the
      // session until it is forgotten.
      ByAnalyte[analyteName] = box;

      var batch = ApplicationContext.Batch;
      if (batch is not null)
         foreach (var cmp in batch.Compounds)
            if (!cmp.IsDeleted
            && string.Equals(cmp.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase))
               foreach (var key in EnumerateCompoundKeys(cmp))
                  ApplyZoomToCompound(key, box);
      return true;
   }

   private static IEnumerable<string> EnumerateCompoundKeys(Compound compound)
   {
      var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (var candidate in compound.CandidateList)
         if (!candidate.IsDeleted)
            foreach (var result in candidate.ResultList)
               if (!result.IsDeleted)
               {
                  var key = CompoundKey(result);
                  if (!string.IsNullOrEmpty(key) && seen.Add(key))
                  yield return key;
               }
      // A compound with no live results still receives the box under a key built from the compound
      // itself, with no result-level Quant.
      if (seen.Count == 0)
      {
         var fallback = CompoundKeyFromCompound(compound);
         if (!string.IsNullOrEmpty(fallback)) yield return fallback;
      }
   }

   private static string? CompoundKeyFromCompound(Compound? compound)
   {
      if (compound is null) return null;
      var quant = compound.Analyte?.MSelectedQuant
      ?? compound.Analyte?.QuantList?.FirstOrDefault(q => !q.IsDeleted);
      return $"{compound.Sample?.RelativeFilePath ?? ""}\x1F" +
      $"{compound.Analyte?.Name ?? ""}\x1F" +
      $"{quant?.QntKey ?? ""}";
   }

   private static string? AnalyteNameFromCompoundKey(string compoundKey)
   {
      var parts = compoundKey.Split('\x1F');
      // Returns null when the name part is blank, so keys built from a result without an analyte
      // never touch ByAnalyte.
      if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[1])) return null;
      return parts[1];
   }

   private static IEnumerable<string> DefaultCompoundPlotKeys()
   {
      yield return PlotKeyQuant;
      yield return PlotKeyIstd;
      // Slots start at 0, so this yields Q1 through Q8. Qualifier plots past slot 7 rely on the
      // compound-shared box unless they were already stored.
      for (int i = 0; i < DefaultQualifierSlotCapacity; i++)
      yield return PlotKeyQualifier(i);
   }

   private const int DefaultQualifierSlotCapacity = 8;

   private static void ApplyBox(ChartBase chart, ZoomBox box)
   => ApplyAxes(chart, box.XMin, box.XMax, box.YMin, box.YMax);

   /// <summary>X precedence when LinkTicX: shared → local → auto.</summary>
   private static (double? Min, double? Max) ResolveTicX(ZoomBox local)
   {
      // With linking on, shared X beats this plot's own box. With linking off, the local box wins
      // and shared X is only a fallback.
      if (LinkTicX
      && _sharedTicXMin is double sm && _sharedTicXMax is double sM)
      return (sm, sM);
      if (local.HasX) return (local.XMin, local.XMax);
      if (_sharedTicXMin is double m && _sharedTicXMax is double M)
      return (m, M);
      return (null, null);
   }

   /// <summary>Y precedence when LinkTicY: shared → local → auto.</summary>
   private static (double? Min, double? Max) ResolveTicY(ZoomBox local)
   {
      if (LinkTicY
      && _sharedTicYMin is double sm && _sharedTicYMax is double sM)
      return (sm, sM);
      if (local.HasY) return (local.YMin, local.YMax);
      // Shared Y is only a fallback for a plot that has no local X. A plot with its own X box and
      // no Y stays on auto Y rather than taking on another plot's Y.
      if (!local.HasX
      && _sharedTicYMin is double m && _sharedTicYMax is double M)
      return (m, M);
      return (null, null);
   }

   private static bool ApplyTicAxis(ChartBase source, bool x, bool y)
   {
      source.Viewport.EnsureView();
      return StoreSharedTicAxis(new ZoomBox(source.Viewport.XMin, source.Viewport.XMax,
      source.Viewport.YMin, source.Viewport.YMax), x, y);
   }

   private static bool ApplyTicAxisFromKey(string? ticKey, bool x, bool y)
   {
      if (string.IsNullOrEmpty(ticKey) || !ByTic.TryGetValue(ticKey, out var box))
      return false;
      return StoreSharedTicAxis(box, x, y);
   }

   /// <summary>Store X and/or Y into shared TIC axes; sync every remembered TIC plot.</summary>
   private static bool StoreSharedTicAxis(ZoomBox box, bool x, bool y)
   {
      bool updated = false;
      if (x && box.HasX)
      {
         _sharedTicXMin = box.XMin; _sharedTicXMax = box.XMax;
         updated = true;
      }
      if (y && box.HasY)
      {
         _sharedTicYMin = box.YMin; _sharedTicYMax = box.YMax;
         updated = true;
      }
      if (!updated) return false;

      // Keep every stored TIC plot in sync on the requested axes (per the active toggles).
      foreach (var key in ByTic.Keys.ToArray())
      {
         // Keys come from a snapshot, so a concurrent removal can make this indexer throw
         // KeyNotFoundException. StripTicAxisFromBoxes uses TryGetValue for that reason.
         var existing = ByTic[key];
         // Only the requested axes are overwritten. Each stored box keeps its own range on the
         // other axis.
         var next = new ZoomBox(
         x && box.HasX ? box.XMin : existing.XMin,
         x && box.HasX ? box.XMax : existing.XMax,
         y && box.HasY ? box.YMin : existing.YMin,
         y && box.HasY ? box.YMax : existing.YMax);
         ByTic[key] = next;
      }
      return true;
   }

   private static void OnTicUnzoomed(string ticKey)
   {
      if (!string.IsNullOrEmpty(ticKey))
      ByTic.TryRemove(ticKey, out _);
      // Clearing shared X also removes X from every stored TIC box. Boxes left with neither axis
      // are removed by StripTicAxisFromBoxes.
      if (LinkTicX)
      {
         _sharedTicXMin = _sharedTicXMax = null;
         StripTicAxisFromBoxes(stripX: true, stripY: false);
      }
      if (LinkTicY)
      {
         _sharedTicYMin = _sharedTicYMax = null;
         StripTicAxisFromBoxes(stripX: false, stripY: true);
      }
   }

   private static void StripTicAxisFromBoxes(bool stripX, bool stripY)
   {
      // Snapshot keys — never mutate while enumerating ByTic.
      foreach (var key in ByTic.Keys.ToArray())
      {
         if (!ByTic.TryGetValue(key, out var box)) continue;
         var next = new ZoomBox(
         stripX ? null : box.XMin,
         stripX ? null : box.XMax,
         stripY ? null : box.YMin,
         stripY ? null : box.YMax);
         // A box with no usable axis would only restore to auto, so it is removed rather than
         // kept.
         if (!next.HasX && !next.HasY)
         {
            ByTic.TryRemove(key, out _);
            continue;
         }
         ByTic[key] = next;
      }
   }

	   private static void ApplyAxes(ChartBase chart,
	   double? xMin, double? xMax, double? yMin, double? yMax)
	   {
	      // Every restore runs inside this scope, so Viewport events raised by ResetZoom or
	      // SetView reach RememberChart/RememberTic while suppressed and return early; without it
	      // a restore would write back over what is remembered.
	      using var _ = SuppressRemember();
	      // Same 1e-12 width rule as ZoomBox.HasX/HasY, so a box that reports no X here also has
	      // no X in memory.
	      bool applyX = xMin.HasValue && xMax.HasValue && (xMax.Value - xMin.Value) >= 1e-12;
	      bool applyY = yMin.HasValue && yMax.HasValue && (yMax.Value - yMin.Value) >= 1e-12;
	      if (!applyX && !applyY)
	      {
	         chart.ResetZoom();
	         return;
	      }
	      if (applyX && chart.FixedXRange is { } fixedX)
	      {
	         // Fixed X requests are clamped/rejected by ApplyView before they can
	         // reach SetView. Clamp the remembered X here so both the requested
	         // value and ChartBase's fixed-range guard stay aligned; independent
	         // Y memory can still restore when the clamped X would otherwise be
	         // treated as an invalid empty request.
	         xMin = Math.Max(xMin!.Value, fixedX.Item1);
	         xMax = Math.Min(xMax!.Value, fixedX.Item2);
	         // Clamping can make X empty or inverted. For example, remembered 2..5 with fixed
	         // range 6..10 gives 6..5, so X is dropped and only Y, if it is valid, is restored.
	         applyX = (xMax!.Value - xMin!.Value) >= 1e-12;
	         if (!applyX && !applyY)
	         {
	            chart.ResetZoom();
	            return;
	         }
	      }
	      // SetView with omitted axes merges from the current live viewport via
	      // EnsureView, which can turn a legitimate Y-only restore into an X+Y
	      // request once an earlier zoom exists. Capture the current viewport
	      // when one axis is intentionally kept and the other is remembered.
	      chart.Viewport.EnsureView();
	      // An axis that is not being restored keeps the live viewport's range, so a Y-only
	      // restore sends an explicit X instead of letting SetView merge in an X that came from an
	      // earlier zoom.
	      double left = applyX ? xMin!.Value : chart.Viewport.XMin;
	      double right = applyX ? xMax!.Value : chart.Viewport.XMax;
	      double bottom = applyY ? yMin!.Value : chart.Viewport.YMin;
	      double top = applyY ? yMax!.Value : chart.Viewport.YMax;
	      // The merged view can still be empty on an axis taken from the live viewport; reset
	      // instead of passing a zero-width range to SetView.
	      if ((right - left) < 1e-12 || (top - bottom) < 1e-12)
	      { chart.ResetZoom(); return; }
	      chart.SetView(left, right, bottom, top);
	   }

	   private sealed class SuppressScope : IDisposable
	   {
	      public SuppressScope() => Interlocked.Increment(ref _suppressDepth);
	      public void Dispose() => Interlocked.Decrement(ref _suppressDepth);
	   }
	}
