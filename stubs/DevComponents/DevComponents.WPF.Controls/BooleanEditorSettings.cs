// Stand-in for DevComponents.WPF.Controls.BooleanEditorSettings (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class BooleanEditorSettings : global::DevComponents.WPF.Controls.EditorSettings
    {
    }
}
