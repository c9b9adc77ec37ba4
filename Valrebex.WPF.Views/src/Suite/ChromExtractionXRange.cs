/*
 * Computes a fixed chromatogram X range around a compound's retention time. Apply always clears
 * the chart's range first and sets it only when TryResolveWindow succeeds, so a null, deleted or
 * unresolvable compound leaves the axis free.
 */
using Valrebex.Core.Models.Run;
using System;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Fixed chromatogram X window from the method retention time and |Begin|/|End| offsets.
    /// </summary>
    internal static class ChromExtractionXRange
    {
        public static void Apply(Fast.Chart.ChartBase chart, Compound? compound)
        {
            chart.FixedXRange = null;
            if (compound == null || compound.IsDeleted)
                return;

            if (!TryResolveWindow(compound, out var xMin, out var xMax))
                return;

            chart.FixedXRange = (xMin, xMax);
        }

        public static void Apply(Fast.Chart.ChartBase chart, Result? result) =>
            Apply(chart, result?.Compound);

        public static bool TryResolveWindow(Compound compound, out double xMin, out double xMax)
        {
            xMin = xMax = 0;

            var analyte = compound.Analyte;
            if (analyte == null) return false;

            // The compound's own time is preferred and the analyte's time is the fallback.
            double rt = compound.Time;
            if (!Valrebex.Shared.Core.Types.SignalExtractionWindows.HasMethodRetentionTime(rt))
                rt = analyte.Time;
            if (!Valrebex.Shared.Core.Types.SignalExtractionWindows.HasMethodRetentionTime(rt))
                return false;

            // Offsets are taken by magnitude, so their sign does not matter.
            double bAbs = Math.Abs(analyte.BeginOffset);
            double eAbs = Math.Abs(analyte.EndOffset);
            // With both offsets zero, half the analyte's time window is used on each side,
            // otherwise 0.3; e.g. rt 5 and window 1 give 4.5 to 5.5.
            if (bAbs <= 0 && eAbs <= 0)
            {
                double d = analyte.TimeWindow is { } timeWindow && timeWindow > 0 && double.IsFinite(timeWindow)
                    ? timeWindow * 0.5
                    : 0.3;
                eAbs = bAbs = d;
            }

            xMin = rt - bAbs;
            xMax = rt + eAbs;
            return xMax > xMin && double.IsFinite(xMin) && double.IsFinite(xMax);
        }
    }
}
