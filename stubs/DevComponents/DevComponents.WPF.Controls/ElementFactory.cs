// Stand-in for DevComponents.WPF.Controls.ElementFactory (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class ElementFactory
    {
        public global::System.Windows.FrameworkElement GetRecyclableElement(global::DevComponents.WPF.Controls.ColumnDefinition column) => default!;
    }
}
