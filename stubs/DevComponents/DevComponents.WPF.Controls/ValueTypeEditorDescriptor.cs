// Stand-in for DevComponents.WPF.Controls.ValueTypeEditorDescriptor (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public abstract class ValueTypeEditorDescriptor : global::DevComponents.WPF.Controls.EditorDescriptor
    {
        protected ValueTypeEditorDescriptor() { }
        protected ValueTypeEditorDescriptor(bool enableInCellEditing) : base(enableInCellEditing) { }
        public string NullValueDisplayString { get; set; }
    }
}
