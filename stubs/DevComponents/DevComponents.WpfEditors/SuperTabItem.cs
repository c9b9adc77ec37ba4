// Stand-in for DevComponents.WpfEditors.SuperTabItem (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class SuperTabItem : global::System.Windows.Controls.TabItem
    {
        public static readonly global::System.Windows.RoutedEvent HeaderChangedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("HeaderChanged", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(SuperTabItem));
    }
}
