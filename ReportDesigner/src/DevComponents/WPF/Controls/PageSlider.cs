/*
 * Items control with an Orientation dependency property, Horizontal by default, styled through its
 * own default style key. Items that are already PageSliderPage instances serve as their own
 * containers, and any other item is wrapped in a new PageSliderPage.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class PageSlider : ItemsControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(PageSlider), new UIPropertyMetadata(Orientation.Horizontal));

        static PageSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageSlider), new FrameworkPropertyMetadata(typeof(PageSlider)));
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            // SetCurrentValue changes the value without replacing a binding or style setter on the
            // property.
            set { SetCurrentValue(OrientationProperty, value); }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is PageSliderPage;
        }
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new PageSliderPage();
        }
    }
}
