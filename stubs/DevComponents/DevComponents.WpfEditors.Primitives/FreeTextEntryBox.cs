// Stand-in for DevComponents.WpfEditors.Primitives.FreeTextEntryBox (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors.Primitives
{
    public class FreeTextEntryBox : global::System.Windows.Controls.TextBox
    {
        public event global::System.EventHandler ApplyValue;
        public event global::System.EventHandler RevertValue;
    }
}
