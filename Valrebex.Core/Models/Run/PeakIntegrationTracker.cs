using Valrebex.Services;

namespace Valrebex.Core.Models.Run;

/// <summary>Keeps track of manual integrations: the manual copy that edits go to, and when it was edited.</summary>
public static class PeakIntegrationTracker
{
    /// <summary>Makes sure the peak has a manual integration, a copy of its automatic one, for edits to go to.</summary>
    public static void BeginManualOverride(Peak peak) => BeginManualOverride(peak, new ModelFactory());

    internal static void BeginManualOverride(Peak peak, ModelFactory factory)
    {
        if (peak.ManualIntegration is { IsDeleted: false } || peak.Signal is null)
            return;
        Integration manual = factory.CreateIntegration(peak.Signal);
        if (peak.AutoIntegration is { IsDeleted: false } auto)
        {
            manual.BegX = auto.BegX;
            manual.BegB = auto.BegB;
            manual.EndX = auto.EndX;
            manual.EndB = auto.EndB;
        }

        manual.IsManualIntegration = true;
        peak.ManualIntegration = manual;
    }

    /// <summary>Marks the peak's current integration as a manual edit made now.</summary>
    public static void RecordManual(Peak peak)
    {
        if (peak.CurrentIntegration is not { } integration)
            return;
        integration.IsManualIntegration = true;
        integration.ModifiedUtcTicks = DateTime.UtcNow.Ticks;
    }

    /// <summary>The integration has finite boundaries, the end after the begin.</summary>
    public static bool HasCoordinates(Integration? integration) =>
        integration is not null && double.IsFinite(integration.BegX) && double.IsFinite(integration.EndX) && integration.EndX > integration.BegX;
}
