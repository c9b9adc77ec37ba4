using System.Collections.Generic;

namespace AgilentCSData;

/// <summary>
/// Represents a Selected Ion Monitoring (SIM) group from an Agilent ChemStation .sim file.
/// Contains a time window and the list of target m/z ions to monitor during that window.
/// </summary>
public sealed record ChemStationSimGroup(
    double StartMinutes,
    double EndMinutes,
    IReadOnlyList<double> Masses
)
{
    /// <summary>
    /// Returns true if any monitored mass lies within the inclusive range [mzLow, mzHigh].
    /// </summary>
    public bool ContainsMz(double mzLow, double mzHigh)
    {
        // An empty mass list, or mzLow above mzHigh, always yields false; NaN masses never match.
        foreach (double mass in Masses)
        {
            if (mass >= mzLow && mass <= mzHigh)
            {
                // The first match ends the scan.
                return true;
            }
        }
        return false;
    }
}
