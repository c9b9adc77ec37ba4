/*
 * A MenuItem subtype that looks up its default style by its own type and adds one bool dependency
 * property, IsCfIcon, for a style or template to bind to; OnApplyTemplate only defers to the base.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  class ColorMenuItem : MenuItem
  {
    public static readonly DependencyProperty IsCfIconProperty =
    DependencyProperty.Register("IsCfIcon", typeof(bool), typeof(ColorMenuItem));

    static ColorMenuItem()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorMenuItem),
      new FrameworkPropertyMetadata(typeof(ColorMenuItem)));
    }
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }
    public bool IsCfIcon
    {
      get { return (bool)GetValue(IsCfIconProperty); }
      set { SetValue(IsCfIconProperty, value); }
    }
  }
}
