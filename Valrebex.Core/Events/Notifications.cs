namespace Valrebex.Core.Events;

/// <summary>A data change that only concerns the plots of one compound of one sample.</summary>
public sealed class PlotDataChangeNotification(string? sampleRelativePath, string compoundName)
{
    public string? SampleRelativePath { get; } = sampleRelativePath;

    public string CompoundName { get; } = compoundName;
}

/// <summary>The sender views use to ask the others to refresh.</summary>
public static class ViewRefreshNotification
{
    public static object Sender { get; } = new();

    public static bool IsSender(object? sender) => ReferenceEquals(sender, Sender);
}
