// Stand-in for DevComponents.WpfEditors.ColorItem (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class ColorItem : global::System.Windows.Controls.Control
    {
        public global::System.Windows.Media.Color Color { get; set; }
    }
}
