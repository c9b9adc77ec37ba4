using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Row pairing a sample with one concentration-axis analyte for <c>Compound × Sample</c>.</summary>
internal sealed class CompoundConcentrationRow
{
    /// <summary>
    /// Both are set through initialisers; null! only hides the warning, so code that builds a row
    /// without setting them leaves them null.
    /// </summary>
    public Sample Sample { get; init; } = null!;
    public Analyte Analyte { get; init; } = null!;
}
