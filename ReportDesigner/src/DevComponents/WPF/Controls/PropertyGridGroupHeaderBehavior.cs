/*
 * An attached property lets a control name a ToggleButton as the expander of a property grid group
 * header. Assigning a ToggleButton swaps the stored value for a private manager object. The
 * manager ties the header's mouse clicks and the button's arrow keys to the button's checked
 * state. Assigning any other value disposes the previous manager, which unhooks its handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    public static class PropertyGridGroupHeaderBehavior
    {
        public static readonly DependencyProperty ExpanderProperty =
            DependencyProperty.RegisterAttached("Expander", typeof(object), typeof(PropertyGridGroupHeaderBehavior), new PropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                // Storing the manager raises this callback again with the manager as the new
                // value; this check skips that pass so the manager is neither disposed nor wrapped
                // again.
                if (!(e.NewValue is GroupHeaderManager))
                {
                    GroupHeaderManager groupHeaderManager = e.OldValue as GroupHeaderManager;
                    if (groupHeaderManager != null)
                    {
                        groupHeaderManager.Dispose();
                    }
                    // The target must be a Control, or this cast throws.
                    Control control = (Control)s;
                    ToggleButton toggleButton = e.NewValue as ToggleButton;
                    if (toggleButton != null)
                    {
                        GroupHeaderManager value = new GroupHeaderManager(control, toggleButton);
                        // The ToggleButton is overwritten by its manager, so a later change can
                        // find and dispose it; a null or non-ToggleButton value simply stays
                        // stored.
                        control.SetValue(ExpanderProperty, value);
                    }
                }
            }));

        public static void SetExpander(Control obj, ToggleButton value)
        {
            obj.SetValue(ExpanderProperty, value);
        }

        private class GroupHeaderManager : IDisposable
        {
            public GroupHeaderManager(Control owner, ToggleButton expander)
            {
                _Owner = owner;
                _Expander = expander;
                _Owner.MouseLeftButtonDown += HandleOwnerMouseDown;
                _Owner.MouseDoubleClick += HandleOwnerDoubleClick;
                _Expander.KeyDown += HandleToggleButtonKeyDown;
            }

            public void Dispose()
            {
                _Owner.MouseLeftButtonDown -= HandleOwnerMouseDown;
                _Owner.MouseDoubleClick -= HandleOwnerDoubleClick;
                _Expander.KeyDown -= HandleToggleButtonKeyDown;
            }

            private void HandleOwnerDoubleClick(object sender, MouseButtonEventArgs e)
            {
                // IsChecked is a nullable bool, so negating null gives null and a three-state
                // button left unset stays unset.
                _Expander.IsChecked = !_Expander.IsChecked;
            }

            private void HandleOwnerMouseDown(object sender, MouseButtonEventArgs e)
            {
                // Moving focus to the expander lets its KeyDown handler receive the arrow keys.
                _Expander.Focus();
            }

            private void HandleToggleButtonKeyDown(object sender, KeyEventArgs e)
            {
                // Right arrow checks and Left arrow unchecks, each marked handled; any other key
                // passes through untouched.
                if (e.Key == Key.Right)
                {
                    _Expander.IsChecked = true;
                    e.Handled = true;
                    return;
                }
                if (e.Key != Key.Left)
                {
                    return;
                }
                _Expander.IsChecked = false;
                e.Handled = true;
            }

            private Control _Owner;
            private ToggleButton _Expander;
        }
    }
}
