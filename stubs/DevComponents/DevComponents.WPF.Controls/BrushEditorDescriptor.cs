// Stand-in for DevComponents.WPF.Controls.BrushEditorDescriptor (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class BrushEditorDescriptor : global::DevComponents.WPF.Controls.ValueTypeEditorDescriptor
    {
    }
}
