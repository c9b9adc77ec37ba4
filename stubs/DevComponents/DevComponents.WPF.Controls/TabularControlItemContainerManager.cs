// Stand-in for DevComponents.WPF.Controls.TabularControlItemContainerManager (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Exposes pinned and hidden row containers and the separators as stored properties.
    /// UpdateLayout does nothing here, so this stub never raises LayoutUpdated.
    /// </summary>
    public class TabularControlItemContainerManager : global::DevComponents.WPF.Controls.ItemContainerManager
    {
        public global::System.Collections.Generic.IEnumerable<global::DevComponents.WPF.Controls.AdvRowControl> BottomPinnedContainers { get; set; }
        public global::System.Windows.FrameworkElement BottomPinnedRowsSeparator { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::System.Windows.FrameworkElement> HiddenContainers { get; set; }
        public event global::System.EventHandler<global::DevComponents.WPF.Controls.TabularControlItemContainerManager.LayoutUpdatedEventArgs> LayoutUpdated;
        public class LayoutUpdatedEventArgs : global::System.EventArgs
        {
            public double ViewportHeight { get; set; }
            public double ExtentHeight { get; set; }
            public double LayoutVerticalOffset { get; set; }
        }
        public global::System.Collections.Generic.IEnumerable<global::DevComponents.WPF.Controls.AdvRowControl> TopPinnedContainers { get; set; }
        public global::System.Windows.FrameworkElement TopPinnedRowsSeparator { get; set; }
        public void UpdateLayout(int arg0) { }
    }
}
