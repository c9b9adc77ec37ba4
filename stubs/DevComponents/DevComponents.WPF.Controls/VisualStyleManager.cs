// Stand-in for DevComponents.WPF.Controls.VisualStyleManager (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public static class VisualStyleManager
    {
        public static global::DevComponents.WPF.Controls.VisualStyle GetEffectiveVisualStyle(global::System.Windows.FrameworkElement element, out global::DevComponents.WPF.Controls.VisualStylesDictionary dictionary) { dictionary = null; return default; }
        public static global::DevComponents.WPF.Controls.Office2010SkinColor GetOffice2010SkinColor(global::DevComponents.WPF.Controls.VisualStyle style) => default!;
        public static void SetVisualStyle(global::System.Windows.DependencyObject s, global::DevComponents.WPF.Controls.VisualStyle arg1) { }
        public static readonly global::DevComponents.WPF.Controls.WeakEvent<global::System.EventArgs> VisualStyleChanged = new global::DevComponents.WPF.Controls.WeakEvent<global::System.EventArgs>();
    }
}
