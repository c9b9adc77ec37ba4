namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Layout and preset operations on the workspace view.
    /// </summary>
    public interface IWorkspaceLayoutReloadHost
    {
        void PrepareWorkspacePresetCapture();
        /// <summary>
        /// preserveFocusOnView is optional; null leaves focus handling to the implementation.
        /// </summary>
        void ReloadMainWorkspaceFromPresetArchive( string zipFilePath, object preserveFocusOnView = null );
        void ReloadFactoryLayout();
        void ReloadDefaultLayout();
        /// <summary>
        /// Takes either a preset file path or a marker; loadAutoSaved chooses the auto-saved copy.
        /// </summary>
        void LoadLayoutVersion( string presetFilePathOrMarker, bool loadAutoSaved );
    }
}
