// Stand-in for DevComponents.WPF.Controls.DragDropRoutedEventArgs (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class DragDropRoutedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public DragDropRoutedEventArgs(global::System.Windows.RoutedEvent routedEvent, object data, global::System.Windows.UIElement dropTarget, global::System.Windows.Point dropPosition) : base(routedEvent)
        {
            Data = data;
            DropTarget = dropTarget;
            DropPosition = dropPosition;
        }
        public object Data { get; }
        public global::System.Windows.UIElement DropTarget { get; }
        public global::System.Windows.Point DropPosition { get; }
    }
}
