using Fast.Grid;

using Valrebex.Core.Models.Run;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.ViewModels.Suite;

/// <summary>
/// The flag is static, so it is shared by every sample grid in the process.
/// </summary>
internal static class SampleGridFieldCatalog
{
    /// <summary>
    /// Session-scoped flag: when true, the TIC column rasterizes the sample chromatogram.
    /// When false, the column only indicates whether a chromatogram is available.
    /// </summary>
    public static bool TicShowSignal { get; set; } = true;
}
