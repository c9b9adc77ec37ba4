using Fast.Dock;
using Fast.Flow;
using Valrebex.WPF.Views.Utilities.Configuration;
using System.Windows;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    /// <summary>
    /// Which kind of showcase data is built: signal or calibration.
    /// </summary>
    public enum ShowcaseKind
    {
        Signal,
        Calibration
    }

    /// <summary>
    /// Which items a showcase covers: the current one, the selected ones, or all.
    /// </summary>
    public enum ShowcaseSelection
    {
        Current,
        Selected,
        All
    }

    /// <summary>
    /// Opens the showcase galleries from the workspace: analyte chromatograms or calibration curves,
    /// as a matrix or as a flow, each in its own window owned by the workspace window.
    /// </summary>
    public static class WorkspaceShowcaseHarness
    {
        public static Window Open(ShowcaseKind kind, bool flow, Window? owner)
        {
            Window window = (kind, flow) switch
            {
                (ShowcaseKind.Signal, false) => new AnalyteIntegrationMatrixWindow(),
                (ShowcaseKind.Signal, true) => new AnalyteFlowCellsWindow(),
                (_, false) => new CalibrationShowcaseWindow("Calibration curves (matrix)", new ShowcaseMatrixView(ShowcaseKind.Calibration)),
                _ => new CalibrationShowcaseWindow("Calibration curves (flow)", new ShowcaseFlowView(ShowcaseKind.Calibration)),
            };
            window.Owner = owner;
            window.Show();
            return window;
        }

        private sealed class CalibrationShowcaseWindow(string title, FrameworkElement content) : ShowcaseWindowBase(title, content);
    }
}
