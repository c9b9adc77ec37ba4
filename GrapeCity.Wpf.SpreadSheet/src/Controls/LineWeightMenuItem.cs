/*
 * Adds a line thickness to the menu item as a dependency property defaulting to 1. DashesMenuItem
 * builds on this class.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class LineWeightMenuItem: TempMenuItem
    {
        public static readonly DependencyProperty WeightProperty =
            DependencyProperty.Register("Weight", typeof(double), typeof(LineWeightMenuItem), new UIPropertyMetadata(1d));
        public double Weight
        {
            get { return (double)GetValue(WeightProperty); }
            set { SetValue(WeightProperty, value); }
        }
    }
}
