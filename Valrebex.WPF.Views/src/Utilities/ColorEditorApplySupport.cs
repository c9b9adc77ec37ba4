using Valrebex.Core.Configuration;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Commits a color-editing pass: apply callbacks first, then persist and repaint.
/// </summary>
internal static class ColorEditorApplySupport
{
    internal static void ApplyAndRefresh(Action applyPendingValues)
    {
        // Values are applied before saving so the saved settings hold the edited colours, and the
        // repaint reads from those settings.
        applyPendingValues();
        AppSettings.Save();
        PlotChromeColorSupport.ApplyFromSettings();
    }
}
