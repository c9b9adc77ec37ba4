// Stand-in for DevComponents.WPF.Controls.ItemsControlPanel (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public abstract class ItemsControlPanel : global::System.Windows.Controls.Panel
    {
        public global::DevComponents.WPF.Controls.AdvTabularControl Host { get; set; }
        public bool IsVirtualizing { get; set; }
    }
}
