using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// One cell in the ISTD Chromatogram column: the result whose internal standard is shown, and the
/// view it is shown in.
/// </summary>
public sealed class IstdChromCell
{
    public IstdChromCell(Result result)
    {
        Result = result;
    }

    public Result Result { get; }
    public string? ViewUserName { get; init; }
    public string? ViewClassName { get; init; }
}
