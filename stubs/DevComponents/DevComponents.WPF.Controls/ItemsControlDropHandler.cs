// Stand-in for DevComponents.WPF.Controls.ItemsControlDropHandler (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class ItemsControlDropHandler : global::DevComponents.WPF.Controls.DropHandler
    {
        public int GetInsertionIndex(global::System.Windows.Point mousePosition, out global::System.Windows.Point position, out object container) { position = default; container = null; return -1; }
        protected internal override bool CanDrop(global::System.Windows.Point mousePosition) => false;
        protected override void DoDrop(global::System.Windows.Point mousePosition) { }
        protected override void UpdateAdorner(global::System.Windows.Point mousePosition) { }
    }
}
