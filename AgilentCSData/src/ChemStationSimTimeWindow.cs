namespace AgilentCSData;

/// <summary>
/// Represents a time window for Selected Ion Monitoring (SIM).
/// </summary>
public sealed record ChemStationSimTimeWindow(
    double StartMinutes,
    double EndMinutes
)
{
    /// <summary>
    /// Returns true if the given time lies in the half-open window [StartMinutes, EndMinutes).
    /// </summary>
    public bool Contains(double timeMinutes)
    {
        // Excluding EndMinutes lets abutting windows share a boundary without both claiming it.
        return timeMinutes >= StartMinutes && timeMinutes < EndMinutes;
    }
}
