/*
 * Extends the WPF MenuItem with a boolean active flag, stored as a dependency property so bindings
 * and styles can use it. The flag starts false.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class TempMenuItem: MenuItem
    {
        public static readonly DependencyProperty IsActivedProperty =
            DependencyProperty.Register("IsActived", typeof(bool), typeof(TempMenuItem), new UIPropertyMetadata(false));
        public bool IsActived
        {
            get { return (bool)GetValue(IsActivedProperty); }
            set { SetValue(IsActivedProperty, value); }
        }
    }
}
