// Stand-in for DevComponents.WPF.Controls.DragHandler (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public abstract class DragHandler
    {
        public global::DevComponents.WPF.Controls.DropHandler ActiveDropHandler { get; set; }
        public virtual object Data { get; set; }
        protected virtual void RemoveDataFromSource() { }
        public global::System.Windows.UIElement DragSource { get; set; }
        protected virtual void OnDragComplete() { }
        public global::System.Windows.Controls.ItemsControl OriginalDragSource { get; set; }
    }
}
