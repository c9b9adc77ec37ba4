// Stand-in for DevComponents.WPF.Controls.ItemsChangedRoutedEventArgs (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class ItemsChangedRoutedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public ItemsChangedRoutedEventArgs(global::System.Windows.RoutedEvent routedEvent, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs change, object source) : base(routedEvent, source)
        {
            Change = change;
        }
        public global::System.Collections.Specialized.NotifyCollectionChangedEventArgs Change { get; }
    }
}
