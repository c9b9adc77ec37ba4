// Stand-in for DevComponents.WPF.Controls.DispatcherHelper (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public static class DispatcherHelper
    {
        public static void WaitForPriority(global::System.Windows.Threading.DispatcherPriority loaded) { }
    }
}
