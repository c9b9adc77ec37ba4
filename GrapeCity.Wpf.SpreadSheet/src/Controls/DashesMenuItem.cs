/*
 * Extends the line-weight menu item with a dash pattern, held as a DoubleCollection in a WPF
 * dependency property. The pattern can be read as an instance property or through static helpers
 * on any DependencyObject.
 */
using System.Windows;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class DashesMenuItem : LineWeightMenuItem
    {
        /// <summary>
        /// An item that never sets its own pattern reports the default collection {0, 100}.
        /// </summary>
        public static readonly DependencyProperty DashesArrayProperty =
            DependencyProperty.Register("DashesArray", typeof(DoubleCollection), typeof(DashesMenuItem), new UIPropertyMetadata(new DoubleCollection() { 0, 100 }));

        public DoubleCollection DashesArray
        {
            get { return (DoubleCollection)GetValue(DashesArrayProperty); }
            set { SetValue(DashesArrayProperty, value); }
        }

        /// <summary>
        /// The static Get/Set pair uses the same property on any DependencyObject, not only on
        /// DashesMenuItem instances.
        /// </summary>
        public static void SetDashesArray(DependencyObject element, DoubleCollection value)
        {
            element.SetValue(DashesArrayProperty, value);
        }

        public static DoubleCollection GetDashesArray(DependencyObject element)
        {
            return (DoubleCollection)element.GetValue(DashesArrayProperty);
        }
    }
}
