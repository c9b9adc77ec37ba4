/*
 * Items control that PageSlider generates as the container for each item; it only ties its default
 * style key to its own type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class PageSliderPage : ItemsControl
    {
        static PageSliderPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageSliderPage), new FrameworkPropertyMetadata(typeof(PageSliderPage)));
        }
    }
}
