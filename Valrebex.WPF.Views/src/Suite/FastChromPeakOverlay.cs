/*
 * Builds a drawable PeakIntegration for the automatic integration that a manual integration
 * replaced. It returns null unless the peak is manually integrated and the auto integration is not
 * deleted, has coordinates and has a positive width.
 */
using Fast.Chart;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;
using Valrebex.Core.Services;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Geometry helpers for tracker corner markers on fast-grid chrom cells.</summary>
internal static class FastChromPeakOverlay
{
	/// <summary>Original automatic integration endpoints when a manual integration replaced <see cref="Peak.Integration"/>.</summary>
	public static PeakIntegration? TryCreateOriginalAutoOverlay(Peak peak, SignalPoints pts, int seriesIndex = 0)
	{
		if (!peak.IsManualIntegrated)
			return null;

		Integration? auto = peak.AutoIntegration;
		if (auto is null || auto.IsDeleted || !PeakIntegrationTracker.HasCoordinates(auto))
			return null;
		if (double.IsNaN(auto.BegX) || double.IsNaN(auto.EndX) || auto.EndX <= auto.BegX + 1e-12)
			return null;

		// A NaN baseline endpoint is replaced by the trace's interpolated y at that boundary, so
		// the overlay baseline starts on the signal.
		double begB = double.IsNaN(auto.BegB) ? pts.InterpolateY(auto.BegX) : auto.BegB;
		double endB = double.IsNaN(auto.EndB) ? pts.InterpolateY(auto.EndX) : auto.EndB;

		return new PeakIntegration
		{
			BegX = auto.BegX,
			EndX = auto.EndX,
			BegBaseline = begB,
			EndBaseline = endB,
			Kind = IntegrationKind.Auto,
			Fill = default,
			IsOriginalAutoOverlay = true,
			SeriesIndex = seriesIndex,
		};
	}
}
