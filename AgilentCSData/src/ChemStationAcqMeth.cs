namespace AgilentCSData;

/// <summary>Rules of the SIM acquisition windows of a ChemStation acquisition method.</summary>
public static class ChemStationAcqMeth
{
    /// <summary>True when one of the windows holds the time.</summary>
    public static bool ContainsTime(IReadOnlyList<ChemStationSimTimeWindow> windows, double timeMinutes) =>
        windows.Any(window => window.Contains(timeMinutes));
}
