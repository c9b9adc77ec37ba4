// Stand-in for the dependency-property helpers of the private copy of a third-party control set (GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls):
// whether a property holds no value of its own on an element, and one-line bindings between two elements' properties.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public static class DependencyPropertyExtensions
    {
        /// <summary>True when the element has no local value (or binding) for the property; with ignoreDefaultStyle set, a value coming only from a default style counts as unset too.</summary>
        public static bool IsUnsetValue(this global::System.Windows.DependencyProperty property, global::System.Windows.DependencyObject element, bool ignoreDefaultStyle = false)
        {
            if (element.ReadLocalValue(property) != global::System.Windows.DependencyProperty.UnsetValue) return false;
            if (!ignoreDefaultStyle) return true;
            var source = global::System.Windows.DependencyPropertyHelper.GetValueSource(element, property).BaseValueSource;
            return source is global::System.Windows.BaseValueSource.Default or global::System.Windows.BaseValueSource.DefaultStyle or global::System.Windows.BaseValueSource.DefaultStyleTrigger;
        }

        public static bool IsUnsetValue(this global::System.Windows.DependencyObject element, global::System.Windows.DependencyProperty property)
            => property.IsUnsetValue(element);

        /// <summary>Binds the target property to a property of the source object.</summary>
        public static void Bind(this global::System.Windows.DependencyObject target, global::System.Windows.DependencyProperty targetProperty, object source, global::System.Windows.DependencyProperty sourceProperty, global::System.Windows.Data.BindingMode mode = global::System.Windows.Data.BindingMode.OneWay)
            => global::System.Windows.Data.BindingOperations.SetBinding(target, targetProperty, new global::System.Windows.Data.Binding { Source = source, Path = new global::System.Windows.PropertyPath(sourceProperty), Mode = mode });

        public static void Bind(this global::System.Windows.DependencyObject target, global::System.Windows.DependencyProperty targetProperty, object source, string sourcePath, global::System.Windows.Data.BindingMode mode = global::System.Windows.Data.BindingMode.OneWay)
            => global::System.Windows.Data.BindingOperations.SetBinding(target, targetProperty, new global::System.Windows.Data.Binding(sourcePath) { Source = source, Mode = mode });
    }
}
