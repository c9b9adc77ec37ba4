/*
 * Which window a workspace navigator is scoped to: the main window or the method editor.
 */
namespace Valrebex.WPF.Views.Utilities
{
    public enum WorkspaceNavigatorScope
    {
        MainWindow,
        MethodEditor
    }
}
