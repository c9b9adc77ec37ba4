namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Layout operations the suite shell forwards to the hosted method editor.
    /// </summary>
    public interface IMethodEditorLayoutHost
    {
        /// <summary>
        /// Called before a method editor layout is captured into a preset.
        /// </summary>
        void PrepareLayoutPresetCapture();
        void ReloadResetLayout();
        /// <summary>
        /// Takes either a preset file path or a marker string in the same parameter.
        /// </summary>
        void LoadLayoutPreset( string presetFilePathOrMarker, bool useAutoSnapshotIfExists );
    }
}
