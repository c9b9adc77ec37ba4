/*
 * A dependency object with two bindable slots, Value and Text, so a binding can be set on them and
 * its result read back through plain properties.
 */
namespace GrapeCity.Wpf.SpreadSheet.Xaml
{
    using System.Windows;

    public class BindingValueObject : DependencyObject
    {
        /// <summary>
        /// Binds two-way by default, so a binding without an explicit mode also writes back to its
        /// source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(object), typeof(BindingValueObject),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// Uses the default binding mode.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(BindingValueObject),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None | FrameworkPropertyMetadataOptions.Journal));

        public object Value
        {
            get => GetValue(ValueProperty);

            set => SetValue(ValueProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);

            set => SetValue(TextProperty, value);
        }
    }
}
