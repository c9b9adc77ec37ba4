namespace Valrebex.WPF.Views.Suite.Showcase;

/// <summary>
/// Showcase window hosting the analyte flow view.
/// </summary>
public sealed class AnalyteFlowCellsWindow : ShowcaseWindowBase
{
    /// <summary>
    /// Flow view shown in signal mode.
    /// </summary>
    public AnalyteFlowCellsWindow()
        : base("Analyte flow cells", new ShowcaseFlowView(ShowcaseKind.Signal))
    {
    }
}
