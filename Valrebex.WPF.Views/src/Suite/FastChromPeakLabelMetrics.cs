/*
 * Builds peak label text for compact chromatogram cells. It measures area, height and center
 * retention time from the series points between the integration bounds and baselines, then passes
 * these with the label segments to FastPlotSegmentComposer. ResolveFromPeak takes its geometry
 * from a PeakIntegration and its points from the series at that peak's index. When measuring
 * fails, fallbacks keep the label usable.
 */
using Fast.Chart;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.PeakCalculations;
using PeakMetrics = Valrebex.Shared.Core.PeakCalculations.PeakMetrics;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Peak label metric resolution for fast-grid chrom cells.</summary>
internal static class FastChromPeakLabelMetrics
{
	public static PeakMetrics? Measure(
		double[] xs,
		double[] ys,
		double begX,
		double endX,
		double begB,
		double endB)
	{
		// The end must exceed the start by more than 1e-12, so zero-width or reversed ranges give
		// no metrics.
		if (xs.Length < 2 || ys.Length < 2 || endX <= begX + 1e-12)
			return null;
		if (!double.IsFinite(begX) || !double.IsFinite(endX) || !double.IsFinite(begB) || !double.IsFinite(endB))
			return null;
		return PeakMetricsCalculator.Instance.Calculate(xs, ys, begX, endX, begB, endB);
	}

	public static string? Compose(
		IReadOnlyList<FastPlotSegment> segments,
		Result? result,
		double[] xs,
		double[] ys,
		double begX,
		double endX,
		double begB,
		double endB,
		Signal? chartSignal,
		double? fallbackRt = null,
		double? fallbackHeight = null,
		int? qualifierSlot = null)
	{
		// With no enabled segment there is nothing to show, so nothing is measured.
		if (segments.Count == 0 || !segments.Any(static s => s.Enabled))
			return null;

		PeakMetrics? metrics = Measure(xs, ys, begX, endX, begB, endB);
		// With no metrics and no fallbacks, begX 2.0 and endX 3.0 give a retention time of 2.5,
		// while area and height become 0.
		double peakRt = metrics?.CenterX ?? fallbackRt ?? 0.5 * (begX + endX);
		double area = metrics?.Area ?? 0;
		double height = metrics?.Height ?? fallbackHeight ?? 0;

		return FastPlotSegmentComposer.ComposePeakLabel(
			segments,
			result,
			peakRt,
			area,
			height,
			chartSignal,
			qualifierSlot);
	}

	/// <summary>Compose using geometry from <see cref="PeakIntegration"/>.</summary>
	public static string? ResolveFromPeak(
		PeakIntegration peak,
		IReadOnlyList<ChartSeries> seriesList,
		IReadOnlyList<FastPlotSegment> segments,
		Result? result,
		Signal? chartSignal,
		bool labelSelectedOnly,
		int? qualifierSlot = null)
	{
		if (segments.Count == 0 || !segments.Any(static s => s.Enabled))
			return null;
		// With labelSelectedOnly, only SelectedRt peaks and original-auto overlays get labels.
		if (labelSelectedOnly && peak.Fill != PeakFillKind.SelectedRt && !peak.IsOriginalAutoOverlay)
			return null;
		if (peak.SeriesIndex < 0 || peak.SeriesIndex >= seriesList.Count)
			return null;

		ChartSeries series = seriesList[peak.SeriesIndex];
		if (series.Count < 2)
			return null;

		// No RT or height fallback is passed here, so a failed measurement labels the range
		// midpoint with zero area and height.
		return Compose(
			segments,
			result,
			series.X,
			series.Y,
			peak.BegX,
			peak.EndX,
			peak.BegBaseline,
			peak.EndBaseline,
			chartSignal,
			qualifierSlot: qualifierSlot);
	}
}
