// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.Primitives.UpDownButton (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    public class UpDownButton : global::System.Windows.FrameworkElement
    {
        protected virtual void OnUpButtonClick(global::System.Windows.RoutedEventArgs eventArgs) { }
        protected virtual void OnDownButtonClick(global::System.Windows.RoutedEventArgs eventArgs) { }
        public static readonly global::System.Windows.DependencyProperty ButtonsFocusableProperty = global::System.Windows.DependencyProperty.Register("ButtonsFocusable", typeof(bool), typeof(global::GrapeCity.Wpf.SpreadSheet.Controls.Primitives.UpDownButton), new global::System.Windows.FrameworkPropertyMetadata(true));
    }
}
