using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// One cell in the Analyte Chromatogram panel — holds a result and the
/// view metadata that goes with it.
/// </summary>
public sealed class AnalyteChromCell
{
    public AnalyteChromCell(Result result)
    {
        // Result is set only here; the other properties are init-only and stay null unless given
        // in an object initializer.
        Result    = result;
    }
    public Result Result { get; }
    public string? ViewUserName         { get; init; }
    public string? ViewClassName        { get; init; }
    public string? ShowcaseTitle        { get; init; }
}
