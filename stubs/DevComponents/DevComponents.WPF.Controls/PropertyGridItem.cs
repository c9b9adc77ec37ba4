// Stand-in for DevComponents.WPF.Controls.PropertyGridItem (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class PropertyGridItem : global::System.Windows.Controls.Control
    {
        public void FocusNext(bool alwaysTabIntoEditor) { }
        public global::System.Windows.Controls.ContentControl InRowEditControlHost { get; set; }
        public bool IsSelected { get; set; }
        public global::DevComponents.WPF.Controls.PropertyGrid ParentPropertyGrid { get; set; }
        public event global::System.Windows.RoutedEventHandler Selected;
        public event global::System.Windows.RoutedEventHandler Unselected;
    }
}
