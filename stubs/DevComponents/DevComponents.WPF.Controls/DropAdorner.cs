// Stand-in for DevComponents.WPF.Controls.DropAdorner (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's (020) copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class DropAdorner : global::System.Windows.Documents.Adorner
    {
        public DropAdorner(global::System.Windows.UIElement adornedElement) : base(adornedElement) { }
    }
}
