/*
 * Attached property that ties an element inside a ComboBox to a ToggleButton, so the element
 * drives the toggle's visual state and, for a non-editable combo box, its checked state. All
 * wiring happens in the change callback: it finds the enclosing ComboBox, then subscribes handlers
 * that put the toggle into MouseOver while keyboard focus is within the element and, for
 * non-editable combo boxes, while the pointer is over it, and that flip IsChecked on click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Combo box class
    /// </summary>
    public static class ComboBoxBehavior
    {
        /// <summary>
        /// Gets or sets toggle button to set IsCheck to true, when combo box is clicked.
        /// </summary>
        internal static ToggleButton GetToggleIsCheckedOnClickButton(FrameworkElement obj)
        {
            return (ToggleButton)obj.GetValue(ToggleIsCheckedOnClickButtonProperty);
        }

        internal static void SetToggleIsCheckedOnClickButton(FrameworkElement obj, ToggleButton value)
        {
            // SetCurrentValue changes the effective value without replacing a binding or style
            // setter that supplies it.
            obj.SetCurrentValue(ToggleIsCheckedOnClickButtonProperty, value);
        }

        /// <summary>
        /// Identifies ToggleIsCheckedOnClickButton attached property.
        /// </summary>
        internal static readonly DependencyProperty ToggleIsCheckedOnClickButtonProperty =
            DependencyProperty.RegisterAttached("ToggleIsCheckedOnClickButton", typeof(ToggleButton), typeof(ComboBoxBehavior),
            new PropertyMetadata(null, (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                FrameworkElement fe = (FrameworkElement)s;
                ComboBox cbo = fe.GetVisualParent<ComboBox>();

                // With no ComboBox found when the value is set, no handlers are attached and later
                // events have no effect.
                if (cbo == null)
                    return;

                ToggleButton toggle = (ToggleButton)e.NewValue;
                // Clearing the value to null subscribes nothing.
                if (toggle != null)
                {
                    fe.IsKeyboardFocusWithinChanged += (object sender, DependencyPropertyChangedEventArgs args) =>
                    {
                        if (fe.IsKeyboardFocusWithin)
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        else
                            VisualStateManager.GoToState(toggle, "Normal", true);
                    };
                    // Moving off the toggle itself keeps MouseOver while focus is still within the
                    // element.
                    toggle.MouseLeave += (object sender, MouseEventArgs args) =>
                    {
                        if (fe.IsKeyboardFocusWithin)
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                    };

                    // Editable combo boxes get only the focus-based handlers above.
                    if (!cbo.IsEditable)
                    {
                        fe.MouseEnter += (object sender, MouseEventArgs args) =>
                        {
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        };
                        // MouseMove re-applies MouseOver on each move while the pointer stays over
                        // the element.
                        fe.MouseMove += (object sender, MouseEventArgs args) =>
                        {
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        };
                        fe.MouseLeave += (object sender, MouseEventArgs args) =>
                        {
                            // Leaving keeps MouseOver if focus is within, matching the focus
                            // handler.
                            if (!fe.IsKeyboardFocusWithin)
                                VisualStateManager.GoToState(toggle, "Normal", true);
                        };

                        // Set the IsChecked on ToggleButton directly to have same behavior as ComboBox dropdown button
                        if (toggle.ClickMode == ClickMode.Press)
                        {
                            // The click edge follows the toggle's ClickMode: Press flips on button
                            // down, Release on button up, and Hover gets no click handler.
                            // IsChecked is a nullable bool, so false becomes true and true becomes
                            // false, while null stays null.
                            fe.MouseLeftButtonDown += (object sender, MouseButtonEventArgs args) =>
                            {
                                toggle.IsChecked = !toggle.IsChecked;
                                VisualStateManager.GoToState(toggle, "MouseOver", true);
                            };
                        }
                        else if (toggle.ClickMode == ClickMode.Release)
                        {
                            fe.MouseLeftButtonUp += (object sender, MouseButtonEventArgs args) =>
                            {
                                toggle.IsChecked = !toggle.IsChecked;
                                VisualStateManager.GoToState(toggle, "MouseOver", true);
                            };
                        }
                    }
                }
            }));
    }
}
