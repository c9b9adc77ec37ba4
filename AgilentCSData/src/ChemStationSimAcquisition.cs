using Valrebex.Shared.Core.Types;

namespace AgilentCSData;

/// <summary>
/// Tells acquired SIM responses from unacquired ones, which carry a zero response.
/// </summary>
public static class ChemStationSimAcquisition
{
    /// <summary>
    /// Zero marks an unacquired SIM point; every other value, including a negative one, counts as
    /// acquired.
    /// </summary>
    public static bool IsAcquiredResponse(double response)
    {
        return response != 0.0D;
    }

    /// <summary>True when there are no windows or <paramref name="timeMinutes"/> falls inside one.</summary>
    public static bool IsInAcquisitionWindow(
        IReadOnlyList<ChemStationSimTimeWindow> windows,
        double timeMinutes)
    {
        // An empty window list places no restriction on time.
        return windows.Count == 0 || ChemStationAcqMeth.ContainsTime(windows, timeMinutes);
    }

    /// <summary>Removes zero-response (unacquired SIM) points from decoded XIC points.</summary>
    public static SignalPoints KeepAcquiredPoints(SignalPoints points)
    {
        if (points.PointCount == 0)
        {
            return points;
        }

        var xs = new List<double>(points.PointCount);
        var ys = new List<double>(points.PointCount);
        for (int i = 0; i < points.PointCount; i++)
        {
            if (!IsAcquiredResponse(points.Ys[i]))
            {
                continue;
            }

            xs.Add(points.Xs[i]);
            ys.Add(points.Ys[i]);
        }

        // The original instance is returned when nothing was removed, which avoids a copy.
        return xs.Count == points.PointCount ? points : new SignalPoints(xs.ToArray(), ys.ToArray());
    }
}
