using System.Text.Json.Serialization;
using Valrebex.Core.Models.Method;

namespace Valrebex.Core.Models.Run;

/// <summary>A calibration bracket of a quant, as kept: the responses it holds and which of them are used.</summary>
public sealed class Bracket : Item
{
    [JsonConstructor]
    private Bracket()
    {
    }

    public Bracket(ItemList<Bracket> list) : base(list)
    {
    }

    public Quant? Quant { get; set; }

    /// <summary>0-based position of the bracket in acquisition order.</summary>
    public int Index { get; set; }

    [JsonInclude]
    public List<BracketEntry> BracketEntryList { get; private set; } = [];

    [JsonInclude]
    public List<CalibrationSample> CalibrationSampleList { get; private set; } = [];
}

public sealed class BracketEntry : Item
{
    [JsonConstructor]
    private BracketEntry()
    {
    }

    public BracketEntry(ItemList<BracketEntry> list) : base(list)
    {
    }

    public Response? SourceResponse { get; set; }

    public bool Use { get; set; } = true;
}
