// Stand-in for DevComponents.WPF.Controls.DependencyExtensions (class) of the DevComponents WPF controls: binding helpers written from their callers in the report designer's copy of the controls.
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public static class DependencyExtensions
    {
        /// <summary>Binds the target's property to a property of the source.</summary>
        public static BindingExpressionBase Bind(this DependencyObject target, DependencyProperty targetProperty, object source, DependencyProperty sourceProperty,
            BindingMode mode = BindingMode.OneWay, IValueConverter converter = null, object converterParameter = null,
            UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default, bool notifyOnSourceUpdated = false, bool notifyOnTargetUpdated = false,
            bool validatesOnExceptions = false, object fallbackValue = null)
        {
            var binding = new Binding { Source = source, Path = new PropertyPath(sourceProperty), Mode = mode, Converter = converter, ConverterParameter = converterParameter,
                UpdateSourceTrigger = updateSourceTrigger, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated, ValidatesOnExceptions = validatesOnExceptions };
            if (fallbackValue != null) binding.FallbackValue = fallbackValue;
            return BindingOperations.SetBinding(target, targetProperty, binding);
        }

        /// <summary>Binds the target's property to the source's property of the given path.</summary>
        public static BindingExpressionBase Bind(this DependencyObject target, DependencyProperty targetProperty, object source, string path, BindingMode mode = BindingMode.OneWay)
        {
            return BindingOperations.SetBinding(target, targetProperty, new Binding(path) { Source = source, Mode = mode });
        }

        /// <summary>True when the property has no local value on the object (a binding counts as a value unless ignoreBindings is false).</summary>
        public static bool IsUnsetValue(this DependencyProperty property, DependencyObject obj, bool includeBindings = true)
        {
            var local = obj.ReadLocalValue(property);
            if (local == DependencyProperty.UnsetValue) return true;
            return !includeBindings && local is BindingExpressionBase;
        }
    }
}
