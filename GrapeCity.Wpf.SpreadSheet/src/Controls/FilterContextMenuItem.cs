/*
 * A MenuItem subtype whose only behaviour is looking up its default style by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  class FilterContextMenuItem : MenuItem
  {
    static FilterContextMenuItem()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterContextMenuItem),
      new FrameworkPropertyMetadata(typeof(FilterContextMenuItem)));
    }
  }
}
