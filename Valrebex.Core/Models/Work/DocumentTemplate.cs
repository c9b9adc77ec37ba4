namespace Valrebex.Core.Models.Work;

/// <summary>A report document template kept with a batch; its edit time tells stale copies apart.</summary>
public sealed class DocumentTemplate
{
    /// <summary>UTC ticks of the last edit.</summary>
    public long ModifiedUtcTicks { get; set; }
}
