// Stand-in for GrapeCity.Wpf.SpreadSheet.Xaml.IBindingValueAccessor (interface), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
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
