// Stand-in for DevComponents.WPF.Controls.BooleanEditorDescriptor (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class BooleanEditorDescriptor : global::DevComponents.WPF.Controls.ValueTypeEditorDescriptor
    {
        public string DisplayNameFalse { get; set; }
        public string DisplayNameTrue { get; set; }
    }
}
