namespace Valrebex.WPF.Views.Suite.Showcase;

/// <summary>
/// Showcase window hosting the analyte integration matrix view.
/// </summary>
public sealed class AnalyteIntegrationMatrixWindow : ShowcaseWindowBase
{
    /// <summary>
    /// Matrix view shown in signal mode, titled for the window caption.
    /// </summary>
    public AnalyteIntegrationMatrixWindow()
        : base("Analyte integration matrix", new ShowcaseMatrixView(ShowcaseKind.Signal))
    {
    }
}
