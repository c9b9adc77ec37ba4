// Stand-in for GrapeCity.Wpf.SpreadSheet.Xaml.IBindingValueAccessor (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Xaml
{
    public interface IBindingValueAccessor
    {
        event global::System.EventHandler<global::System.Windows.Controls.ValidationErrorEventArgs> BindingValidationError;
        object GetValue(object dataItem);
        void SetValue(object dataItem, object value);
    }
}
