namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Close-time hook for field-setting editor dialogs.
/// </summary>
internal static class FieldEditorCloseSupport {
    /// <summary>
    /// Flushes pending field-editor edits; currently does nothing.
    /// </summary>
    internal static void FlushPendingEditsIfRegistered() {
    }
}
