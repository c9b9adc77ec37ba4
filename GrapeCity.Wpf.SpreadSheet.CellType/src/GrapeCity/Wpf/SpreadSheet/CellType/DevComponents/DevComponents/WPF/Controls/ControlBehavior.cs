using System;
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a set of attached properties to control.
    /// </summary>
    public static class ControlBehavior
    {
        /// <summary>
        /// Gets or sets the border radius of the control.
        /// </summary>
        public static CornerRadius GetCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(CornerRadiusProperty);
        }
        /// <summary>
        /// Gets or sets the border radius of the control.
        /// </summary>
        public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(CornerRadiusProperty, value);
        }
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlBehavior),
            new PropertyMetadata(new CornerRadius(0)));

        #region Release Mouse Capture on Mouse Up
        /// <summary>
        /// Gets or sets whether the container will automatically release mouse capture if it haz it and when mouse left button is released. Default value is false.
        /// </summary>
        public static bool GetReleaseMouseCaptureOnMouseUp(DependencyObject obj)
        {
            return (bool)obj.GetValue(ReleaseMouseCaptureOnMouseUpProperty);
        }

        /// <summary>
        /// Gets or sets whether the container will automatically release mouse capture if it haz it and when mouse left button is released. Default value is false.
        /// </summary>
        public static void SetReleaseMouseCaptureOnMouseUp(DependencyObject obj, bool value)
        {
            obj.SetValue(ReleaseMouseCaptureOnMouseUpProperty, value);
        }

        /// <summary>
        /// Identifies ReleaseMouseCaptureOnMouseUp attached property.
        /// </summary>
        public static readonly DependencyProperty ReleaseMouseCaptureOnMouseUpProperty =
            DependencyProperty.RegisterAttached("ReleaseMouseCaptureOnMouseUp", typeof(bool), typeof(ControlBehavior),
            new UIPropertyMetadata(false, new PropertyChangedCallback((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                FrameworkElement fe = (FrameworkElement)s;
                if ((bool)e.NewValue)
                {
                    // Passing true for handledEventsToo means the release still runs when a child,
                    // such as a button, has already handled the mouse up.
                    fe.AddHandler(FrameworkElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseUpToReleaseMouseCapture), true);
                }
                else
                {
                    // Removal matches on the same static method, so the handler added above is the
                    // one removed.
                    fe.RemoveHandler(FrameworkElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseUpToReleaseMouseCapture));
                }
            })));

        private static void HandleMouseUpToReleaseMouseCapture(object s, MouseButtonEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)s;
            // Capture is released only if this element or one of its descendants holds it.
            if (fe.IsMouseCaptureWithin)
                Mouse.Capture(null);
        }
        #endregion

        #region Container for Uniform Stretch
        /// <summary>
        /// Gets or sets the container for the child that has Stretch = Uniform property if it has of limited size.
        /// </summary>
        public static FrameworkElement GetContainerForUniformStretch(DependencyObject obj)
        {
            object value = obj.GetValue(ContainerForUniformStretchProperty);
            ContainerForUniformSizeChangedWrapper wrapper = value as ContainerForUniformSizeChangedWrapper;
            return wrapper != null ? wrapper.Container : (FrameworkElement)value;
        }
        /// <summary>
        /// Gets or sets the container for the child that has Stretch = Uniform property if it has of not fixed size.
        /// </summary>
        public static void SetContainerForUniformStretch(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(ContainerForUniformStretchProperty, value);
        }

        /// <summary>
        /// Identifies ContainerForUniformStretch attached property.
        /// ContainerForUniformStretch Container for the child with Stretch="Uniform" name that has infinite size so it can
        /// properly uniform itself.
        /// </summary>
        public static readonly DependencyProperty ContainerForUniformStretchProperty =
            DependencyProperty.RegisterAttached("ContainerForUniformStretch", typeof(object), typeof(ControlBehavior), new UIPropertyMetadata(null,
                (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                {
                    // This runs again when the value below replaces itself with the wrapper, and
                    // returning here stops the recursion.
                    if (e.NewValue is ContainerForUniformSizeChangedWrapper)
                        return;

                    FrameworkElement fe = (FrameworkElement)s;

                    if (e.NewValue != null)
                    {
                        ContainerForUniformSizeChangedWrapper wrapper = new ContainerForUniformSizeChangedWrapper((FrameworkElement)e.NewValue, fe);
                        // After this, the stored value is the wrapper, and the getter returns
                        // its container.
                        fe.SetValue(ContainerForUniformStretchProperty, wrapper);
                    }
                    else
                    {
                        // Only clearing the value to null releases the old wrapper. Setting a new
                        // container over an old one does not release the old subscription.
                        ContainerForUniformSizeChangedWrapper wrapper = e.OldValue as ContainerForUniformSizeChangedWrapper;
                        wrapper?.Release();
                    }
                }));

        class ContainerForUniformSizeChangedWrapper
        {
            public ContainerForUniformSizeChangedWrapper(FrameworkElement container, FrameworkElement child)
            {
                _Child = child;
                _Container = container;
                _Container.SizeChanged += new SizeChangedEventHandler(HandleContainerSizeChanged);
            }

            public void Release()
            {
                _Container.SizeChanged -= new SizeChangedEventHandler(HandleContainerSizeChanged);
            }

            public FrameworkElement Container
            {
                get { return _Container; }
            }

            void HandleContainerSizeChanged(object sender, SizeChangedEventArgs e)
            {
                // The child becomes a square that fits the container. For example, a 40 by 24
                // container gives a 24 by 24 child.
                double size = Math.Min(e.NewSize.Width, e.NewSize.Height);
                _Child.Height = _Child.Width = size;
            }

            FrameworkElement _Container;
            FrameworkElement _Child;
        }
        #endregion
    }
}
