// Stand-in for DevComponents.WpfEditors.ColorItemSelector (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class ColorItemSelector : global::System.Windows.Controls.Control
    {
        public static readonly global::System.Windows.DependencyProperty SelectedColorProperty =
            global::System.Windows.DependencyProperty.Register("SelectedColor", typeof(global::System.Windows.Media.Color?), typeof(ColorItemSelector),
                new global::System.Windows.FrameworkPropertyMetadata(null, (d, e) => ((ColorItemSelector)d).OnSelectedColorChanged()));

        public static readonly global::System.Windows.RoutedEvent SelectedColorChangedEvent =
            global::System.Windows.EventManager.RegisterRoutedEvent("SelectedColorChanged", global::System.Windows.RoutingStrategy.Bubble,
                typeof(global::System.Windows.RoutedEventHandler), typeof(ColorItemSelector));

        public global::System.Windows.Media.Color? SelectedColor
        {
            get { return (global::System.Windows.Media.Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorItem SelectedColorItem { get; set; }

        public event global::System.Windows.RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        protected virtual void OnSelectedColorChanged()
        {
            RaiseEvent(new global::System.Windows.RoutedEventArgs(SelectedColorChangedEvent, this));
        }
    }
}
