using System.Linq;
using Fast.Chart;
using Fast.Chart.Charts;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Utilities;
using SkiaSharp;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Binds one chromatogram signal of a result onto a compact <see cref="AnalyteChromatogramChart"/>:
/// the trace, its peaks with fills and labels, the expected RT and window, the quality badges,
/// the chart options, the extraction window and the remembered zoom.
/// </summary>
internal static class FastChromChartBinding
{
	/// <summary>
	/// Clears the chart and draws <paramref name="signal"/>; returns the trace's series index, or -1
	/// when the signal has fewer than two points. <paramref name="fillFor"/>, when given, decides the
	/// fill of each peak in place of the selection rules of <see cref="FastChromPeakFill"/>; the zoom
	/// is restored under <paramref name="zoomOwner"/>'s compound when given, else under the result's.
	/// </summary>
	public static int Bind(
		AnalyteChromatogramChart chart,
		Signal? signal,
		Result? result,
		FastFieldChartOptions opts,
		string plotKey,
		int? qualifierSlot = null,
		SignalRole role = SignalRole.Quant,
		System.Func<Peak, (PeakFillKind Fill, SKColor? Color)>? fillFor = null,
		Result? zoomOwner = null)
	{
		chart.Series.Clear();
		chart.Peaks.Clear();
		chart.Indicators.Clear();
		chart.PeakLabelResolver = null;

		Compound? compound = result?.Compound ?? signal?.Compound;
		int seriesIndex = -1;
		if (signal?.SignalPoints is { PointCount: > 1 } pts)
		{
			var (xs, ys) = FastCompactChartSupport.ToArrays(pts);
			seriesIndex = chart.Series.Count;
			chart.Series.Add(new ChartSeries
			{
				Name = signal.SigName,
				X = xs,
				Y = ys,
				Role = role,
				VisibleInLegend = false,
			});
			AddPeaks(chart, signal, pts, compound, result, opts, seriesIndex, fillFor);
		}

		// Labels are resolved per peak from the bound trace, so an edited peak can be relabelled
		// by the chart itself.
		chart.PeakLabelResolver = peak => FastChromPeakLabelMetrics.ResolveFromPeak(
			peak, chart.Series, opts.MarkerLabelSegments, result, signal, opts.LabelSelectedPeakOnly, qualifierSlot)!;
		foreach (PeakIntegration peak in chart.Peaks)
			chart.RefreshPeakLabel(peak);

		ApplyRetention(chart, compound);
		chart.PeakLabelRotation = opts.PeakLabelRotation;
		chart.AvoidPeakLabelOverlap = opts.AvoidPeakLabelOverlap;

		FastChartQualityIndicators.BindChrom(chart, result, opts, qualifierSlot);
		if (result is not null)
		{
			FastChromChartOptionsApplier.Apply(chart, opts, result,
				chart.CorrectedExpectedRt.HasValue, chart.RtRecognitionWindow.HasValue, signal!, qualifierSlot);
		}
		else
		{
			FastChromChartOptionsApplier.ApplyAxes(chart, opts);
		}

		ChromExtractionXRange.Apply(chart, compound);
		// The zoom is restored without being stored again under the same key.
		using (FastChartViewportMemory.SuppressRemember())
		{
			FastChartViewportMemory.RestoreChart(chart, FastChartViewportMemory.CompoundKey(zoomOwner ?? result), plotKey);
		}

		return seriesIndex;
	}

	private static void AddPeaks(AnalyteChromatogramChart chart, Signal signal, SignalPoints pts, Compound? compound,
		Result? result, FastFieldChartOptions opts, int seriesIndex,
		System.Func<Peak, (PeakFillKind Fill, SKColor? Color)>? fillFor)
	{
		foreach (Peak peak in signal.PeakList.Where(QualifierPeakHighlight.HasUsableIntegration))
		{
			Integration ii = peak.CurrentIntegration!;
			var (fill, color) = fillFor is not null
				? fillFor(peak)
				: (FastChromPeakFill.ApplyOptions(FastChromPeakFill.Resolve(peak, compound!, result), opts), null);
			if (fill == PeakFillKind.Alternate && !opts.ShowAlternatePeakFills)
				fill = PeakFillKind.None;

			chart.Peaks.Add(new PeakIntegration
			{
				BegX = ii.BegX,
				EndX = ii.EndX,
				BegBaseline = double.IsNaN(ii.BegB) ? pts.InterpolateY(ii.BegX) : ii.BegB,
				EndBaseline = double.IsNaN(ii.EndB) ? pts.InterpolateY(ii.EndX) : ii.EndB,
				Kind = ii.IsManualIntegration ? IntegrationKind.Manual : IntegrationKind.Auto,
				Fill = fill,
				FillColor = color,
				SeriesIndex = seriesIndex,
				Tag = peak,
			});

			PeakIntegration? originalAuto = FastChromPeakOverlay.TryCreateOriginalAutoOverlay(peak, pts, seriesIndex);
			if (originalAuto is not null)
				chart.Peaks.Add(originalAuto);
		}
	}

	/// <summary>The compound's corrected RT, else the method RT, and the analyte's recognition window.</summary>
	private static void ApplyRetention(AnalyteChromatogramChart chart, Compound? compound)
	{
		double rt = compound?.Time ?? double.NaN;
		if (!SignalExtractionWindows.HasMethodRetentionTime(rt))
			rt = compound?.Analyte?.Time ?? double.NaN;
		chart.CorrectedExpectedRt = SignalExtractionWindows.HasMethodRetentionTime(rt) ? rt : null;
		chart.RtRecognitionWindow = compound?.Analyte?.TimeWindow is { } w && w > 0 && double.IsFinite(w) ? w : null;
	}
}

internal static partial class AnalyteChromChartHost
{
	private static void BindResult(AnalyteChromatogramChart chart, AnalyteChromCell? cell, FastFieldChartOptions opts)
	{
		Result? result = cell?.Result;
		Signal? signal = result is null ? null : ResultGridRecordCompounds.TryGetQuantChromatogramSignal(result);
		FastChromChartBinding.Bind(chart, signal, result, opts, FastChartViewportMemory.PlotKeyQuant);
	}
}

internal static partial class IstdChromChartHost
{
	/// <summary>The internal standard's trace; badges and labels follow the ISTD result when one is linked.</summary>
	private static void BindResult(AnalyteChromatogramChart chart, IstdChromCell? cell, FastFieldChartOptions opts)
	{
		Result? result = cell?.Result;
		Signal? signal = result is null ? null : ResultGridRecordCompounds.TryGetIstdChromatogramSignal(result);
		Result? istd = result is null ? null : ResultGridRecordCompounds.TryGetIstdResult(result) ?? result;
		// The zoom lives under the cell's own result, where the editor remembers it.
		FastChromChartBinding.Bind(chart, signal, istd, opts, FastChartViewportMemory.PlotKeyIstd, zoomOwner: result);
	}
}

internal static partial class QualifierChromChartHost
{
	/// <summary>
	/// The qualifier trace with its matched peak highlighted; with the T overlay on, the quant trace
	/// is drawn scaled over it, and its selected peak shaded when asked.
	/// </summary>
	private static void BindResult(AnalyteChromatogramChart chart, QualifierChromCell? cell, FastFieldChartOptions opts)
	{
		Result? result = cell?.Result;
		int slot = cell?.QualifierSlot ?? 0;
		Signal? qualifierSignal = result is null ? null : ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(result, slot);
		if (result is null || qualifierSignal?.SignalPoints is not { PointCount: > 1 })
		{
			FastChromChartBinding.Bind(chart, null, result, opts, FastChartViewportMemory.PlotKeyQualifier(slot), slot, SignalRole.Qualifier);
			ApplyBlankQualifierCell(chart);
			return;
		}

		Compound? compound = result.Compound;
		Signal? quantSignal = compound is null ? null : ResolveTargetOverlaySignal(compound, result);
		Peak? correlated = compound is null || quantSignal is null
			? null
			: QualifierPeakHighlight.ResolveBestCorrelated(qualifierSignal, compound, quantSignal);
		Peak? selected = compound is null ? null : QualifierPeakHighlight.ResolveSelected(correlated!, compound, qualifierSignal);

		int qIndex = FastChromChartBinding.Bind(chart, qualifierSignal, result, opts,
			FastChartViewportMemory.PlotKeyQualifier(slot), slot, SignalRole.Qualifier,
			peak => ReferenceEquals(peak, selected)
				? (PeakFillKind.SelectedRt, QualifierPeakFill)
				: (PeakFillKind.Alternate, null));

		if (!opts.ShowTOverlay || quantSignal?.SignalPoints is not { PointCount: > 1 } tPts || compound is null)
			return;

		double[] qualifierY = chart.Series[qIndex].Y;
		int tIndex = EnsureTOverlaySeries(chart, tPts, qualifierY, drawTrace: true, opts.TOverlayScale,
			ResolveQualifierPercent(result, slot), out double yScale);
		double yOffset = TryAlignTOverlayBaselineToQn(chart, tIndex, yScale, quantSignal, compound, qualifierSignal, correlated!);
		if (opts.ShowTSelectedPeakFill || opts.LabelTOverlay)
		{
			AddTSelectedPeakFill(chart, quantSignal, compound, result, opts, tIndex, yScale, yOffset,
				opts.ShowTSelectedPeakFill, slot);
		}
	}
}
