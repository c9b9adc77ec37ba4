// Stand-in for DevComponents.WpfEditors.Primitives.LockUpdateCheckBox (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors.Primitives
{
    public class LockUpdateCheckBox : global::System.Windows.Controls.CheckBox
    {
    }
}
