// Stand-in for DevComponents.WPF.Controls.AdvGridPanel (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvGridPanel : global::System.Windows.Controls.Panel
    {
        public void InvalidateHorizontalScrollData(bool arg0) { }
    }
}
