/*
 * Attaches toggle-button and close-on-click behaviour to a WPF Popup through two attached
 * properties. Setting either property finds or creates one private helper per popup, tracked by
 * weak reference in a static list. The helper keeps the popup's open state and a ToggleButton's
 * IsChecked in step in both directions. It can also close the popup when an item or button inside
 * it is clicked, or when Escape is pressed. A helper is disposed and dropped only when both
 * properties are cleared, so the two properties share one helper per popup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public static class PopupBehavior
    {
        /// <summary>
        /// Specifies whether user click on any item iside the popub should close the popup.
        /// </summary>
        public static readonly DependencyProperty CloseOnInternalClickProperty=
             DependencyProperty.RegisterAttached("CloseOnInternalClick", typeof(bool), typeof(PopupBehavior),
                new UIPropertyMetadata(false, new PropertyChangedCallback(
                    (s, e) =>
                    {
                        // The cast assumes the property is only set on a Popup; any other owner
                        // throws here.
                        Popup popup = (Popup)s;
                        PopupToggleButtonHelper existingHelper = FindExistingHelper(popup);
                        if (!(bool)e.NewValue)
                        {
                            if (existingHelper != null)
                            {
                                // The helper may still serve the ToggleButton property, so it is
                                // kept alive unless no toggle button is attached.
                                existingHelper.CloseOnClick = false;
                                if (existingHelper.ToggleButton == null)
                                {
                                    existingHelper.Dispose();
                                    RemoveHelper(existingHelper);
                                }
                            }
                        }
                        else
                        {
                            if (existingHelper == null)
                            {
                                // A new helper subscribes to the popup's Opened and Closed events
                                // in its constructor, so it starts working from the popup's next
                                // open or close.
                                existingHelper = new PopupToggleButtonHelper(popup);
                                _Helpers.Add(new WeakReference(existingHelper));
                            }

                            existingHelper.CloseOnClick = (bool)e.NewValue;
                        }
                    })));

        public static bool GetCloseOnInternalClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(CloseOnInternalClickProperty);
        }

        public static void SetCloseOnInternalClick(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseOnInternalClickProperty, value);
        }

        /// <summary>
        /// Gets or sets the toggle button that closes the popup when unchecked, toggle button open the popup when checked.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonProperty =
            DependencyProperty.RegisterAttached("ToggleButton", typeof(ToggleButton), typeof(PopupBehavior),
                new UIPropertyMetadata(null, new PropertyChangedCallback(
                    (s, e) =>
                    {
                        var popup = (Popup)s;
                        var toggleButton = e.NewValue as ToggleButton;
                        var existingHelper = FindExistingHelper(popup);
                        if (toggleButton == null)
                        {
                            if (existingHelper != null)
                            {
                                // Clearing the button through the helper's setter also detaches
                                // its Checked and Unchecked handlers. The helper is then disposed
                                // only when CloseOnInternalClick is also off.
                                existingHelper.ToggleButton = null;
                                if (!existingHelper.CloseOnClick)
                                {
                                    existingHelper.Dispose();
                                    RemoveHelper(existingHelper);
                                }
                            }
                        }
                        else
                        {
                            if (existingHelper == null)
                            {
                                existingHelper = new PopupToggleButtonHelper(popup);
                                _Helpers.Add(new WeakReference(existingHelper));
                            }

                            // If the button is already checked, the setter opens the popup at
                            // once.
                            existingHelper.ToggleButton = toggleButton;
                        }
                    })));

        public static ToggleButton GetToggleButton(DependencyObject obj)
        {
            return (ToggleButton)obj.GetValue(ToggleButtonProperty);
        }

        public static void SetToggleButton(DependencyObject obj, ToggleButton value)
        {
            obj.SetValue(ToggleButtonProperty, value);
        }

        /// <summary>
        /// Owns the event wiring between one popup, an optional toggle button and the popup's
        /// child. The popup is fixed at construction, while the toggle button and CloseOnClick can
        /// change later through the owning attached properties.
        /// </summary>
        private class PopupToggleButtonHelper : IDisposable
        {
            public PopupToggleButtonHelper(Popup popup)
            {
                _Popup = popup;
                _Popup.Closed += Popup_Closed;
                _Popup.Opened += Popup_Opened;
            }

            public void Dispose()
            {
                _Popup.Closed -= Popup_Closed;
                _Popup.Opened -= Popup_Opened;
                if (_ToggleButton != null)
                {
                    _ToggleButton.Checked -= ToggleButton_Checked;
                    _ToggleButton.Unchecked -= ToggleButton_Unchecked;
                }
            }

            public Popup Popup
            {
                get { return _Popup; }
            }

            public ToggleButton ToggleButton
            {
                get { return _ToggleButton; }
                set
                {
                    // Assigning the same button again is a no-op, so its handlers are never
                    // subscribed twice.
                    if (value == _ToggleButton)
                        return;

                    if (_ToggleButton != null)
                    {
                        _ToggleButton.Checked -= ToggleButton_Checked;
                        _ToggleButton.Unchecked -= ToggleButton_Unchecked;
                        // The window-level mouse-down hook is only installed for
                        // ClickMode.Release, and removing a handler that was never added has no
                        // effect.
                        Window.GetWindow(_ToggleButton)?.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleMouseDownWhenCheckedAndClickModeIsRelease));
                    }

                    _ToggleButton = value;

                    if (_ToggleButton != null)
                    {
                        _ToggleButton.Checked += ToggleButton_Checked;
                        _ToggleButton.Unchecked += ToggleButton_Unchecked;

                        // Syncs an already-checked button with the popup, since no Checked event
                        // will fire for it.
                        if (_ToggleButton.IsChecked.GetValueOrDefault())
                            OpenPopup();
                    }
                }
            }

            public bool CloseOnClick { get; set; }

            void Popup_Closed(object sender, EventArgs e)
            {
                if (_ToggleButton != null)
                {
                    // Mirrors the close on the button. When the button was checked, this raises
                    // Unchecked, which calls ClosePopup on an already-closed popup.
                    _ToggleButton.IsChecked = false;
                    if (_ToggleButton.ClickMode == ClickMode.Release)
                    {
                        // Resets StaysOpen in case a mouse-down on the button set it to true, so
                        // later outside clicks close the popup again.
                        _Popup.StaysOpen = false;
                        var window = Window.GetWindow(_ToggleButton);
                        window.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleMouseDownWhenCheckedAndClickModeIsRelease));
                    }
                }

                if (CloseOnClick)
                {
                    FrameworkElement popupChild = _Popup.Child as FrameworkElement;
                    if (popupChild != null)
                    {
                        popupChild.KeyDown -= PopupChild_KeyDown;
                        // The handlers are removed on every close and added on every open. This
                        // keeps them only while the popup is shown, which matches the CloseOnClick
                        // value at the time of each open or close.
                        popupChild.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(PopupChild_MouseLeftButtonUp));
                        popupChild.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(PopupChild_Click));
                    }
                }
            }

            void Popup_Opened(object sender, EventArgs e)
            {
                if (_ToggleButton != null)
                {
                    // Checking the button raises Checked, which calls OpenPopup. That only sets
                    // IsOpen true again on a popup that is already open.
                    if (!_ToggleButton.IsChecked.GetValueOrDefault())
                        _ToggleButton.IsChecked = true;
                }

                if (CloseOnClick)
                {
                    FrameworkElement popupChild = _Popup.Child as FrameworkElement;
                    if (popupChild != null)
                    {
                        popupChild.KeyDown += PopupChild_KeyDown;
                        // Passing handledEventsToo as true lets the helper see mouse-ups and
                        // clicks that child controls have already marked handled.
                        popupChild.AddHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(PopupChild_MouseLeftButtonUp), true);
                        popupChild.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(PopupChild_Click), true);
                        // Focus is moved inside the popup so that KeyDown, and with it Escape,
                        // reaches the child.
                        EnsurePopupFocused(_Popup);
                    }
                }
            }

            void ToggleButton_Checked(object sender, RoutedEventArgs e)
            {
                OpenPopup();
            }

            void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
            {
                ClosePopup();
            }

            #region ToggleButton Handling

            /// <summary>
            /// Ends press-mode opening on the mouse release that follows. It frees the capture
            /// taken in OpenPopup and unhooks itself, so it runs only once. It also lets the popup
            /// close again on later clicks outside it.
            /// </summary>
            private void ToggleButton_MouseLeftButtonUp(object sender, MouseEventArgs e)
            {
                _ToggleButton.ReleaseMouseCapture();
                _ToggleButton.PreviewMouseLeftButtonUp -= ToggleButton_MouseLeftButtonUp;
                _Popup.StaysOpen = false;
            }

            /// <summary>
            /// Release mode: a mouse-down on the toggle button while the popup is open would
            /// otherwise close the popup before the button's own click. Keeping the popup open lets
            /// that click uncheck the button, which then closes the popup through Unchecked. The
            /// sender is the window the hook was added to.
            /// </summary>
            private void HandleMouseDownWhenCheckedAndClickModeIsRelease(object sender, MouseButtonEventArgs e)
            {
                if (_Popup.IsOpen)
                {
                    Point cursorPosition = MousePositionExtension.TrueCursorPosition(_ToggleButton);
                    if (_ToggleButton.IsPointWithin(cursorPosition))
                    {
                        // The mouse-up hook goes on the same window and restores StaysOpen after
                        // the release.
                        _Popup.StaysOpen = true;
                        ((FrameworkElement)sender).AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseUpWhenOpenAndClickModeIsRelease), true);
                    }
                }
            }

            private void HandleMouseUpWhenOpenAndClickModeIsRelease(object sender, MouseButtonEventArgs e)
            {
                ((FrameworkElement)sender).RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseUpWhenOpenAndClickModeIsRelease));
                _Popup.StaysOpen = false;
            }

            #endregion

            #region Popup Child Handling

            /// <summary>
            /// Closes the popup only when the released element has a MenuItem or ListBoxItem found
            /// by GetVisualParent. Clicks on other content leave the popup open.
            /// </summary>
            private void PopupChild_MouseLeftButtonUp(object sender, RoutedEventArgs e)
            {
                //check if click was inside a MenuItem
                if (((UIElement)e.OriginalSource).GetVisualParent<MenuItem>() != null)
                {
                    _Popup.IsOpen = false;
                }
                else if (((UIElement)e.OriginalSource).GetVisualParent<ListBoxItem>() != null)
                {
                    _Popup.IsOpen = false;
                }
            }

            /// <summary>
            /// Lets PopupChild_Click ignore Click events raised by the parts of a ScrollBar, so
            /// scrolling a list inside the popup does not close it.
            /// </summary>
            private bool DoesEventOriginateFromScrollBar(RoutedEventArgs e)
            {
                FrameworkElement element = e.OriginalSource as FrameworkElement;
                if ((element != null) && (element.GetVisualParent<ScrollBar>() != null))
                    return true;

                return false;
            }

            /// <summary>
            /// Any other button click inside the popup, whether handled or not, closes it.
            /// </summary>
            private void PopupChild_Click(object sender, RoutedEventArgs e)
            {
                if (!DoesEventOriginateFromScrollBar(e))
                    _Popup.IsOpen = false;
            }

            private void PopupChild_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Escape)
                    _Popup.IsOpen = false;
            }

            #endregion

            /// <summary>
            /// Called only with a non-null toggle button, from the Checked handler or the setter.
            /// In press mode with the left button still down, the button captures the mouse and the
            /// popup is kept open until that button is released. Without the capture, that same
            /// press could close the popup as soon as it opens.
            /// </summary>
            private void OpenPopup()
            {
                if ((_ToggleButton.ClickMode == ClickMode.Press) && (Mouse.LeftButton == MouseButtonState.Pressed))
                {
                    if (_ToggleButton.CaptureMouse())
                    {
                        _ToggleButton.PreviewMouseLeftButtonUp += ToggleButton_MouseLeftButtonUp;
                        _Popup.StaysOpen = true;
                    }
                }
                else if (_ToggleButton.ClickMode == ClickMode.Release)
                {
                    var window = Window.GetWindow(_ToggleButton);
                    // Hooks PreviewMouseLeftButtonDown on the whole window, including
                    // already-handled events, so that presses on the toggle button are seen before
                    // the popup reacts to them.
                    window.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleMouseDownWhenCheckedAndClickModeIsRelease), true);
                }

                // Opening last lets the StaysOpen and handler setup above take effect first.
                _Popup.IsOpen = true;
            }

            private void ClosePopup()
            {
                _Popup.IsOpen = false;

                // Undoes the window hook that OpenPopup added in release mode.
                if (_ToggleButton.ClickMode == ClickMode.Release)
                {
                    var window = Window.GetWindow(_ToggleButton);
                    window.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleMouseDownWhenCheckedAndClickModeIsRelease));
                }
            }

            /// <summary>
            /// Callers pass only a popup whose child is a FrameworkElement. Focus goes to the child
            /// if it is focusable. Otherwise it goes to the element PredictFocus finds below it. As
            /// a last resort, the child is made focusable so that keyboard input still reaches the
            /// popup.
            /// </summary>
            private static void EnsurePopupFocused(Popup popup)
            {
                FrameworkElement popupChild = popup.Child as FrameworkElement;
                if (!popupChild.IsKeyboardFocusWithin)
                {
                    UIElement elementToFocus;
                    if (popupChild.Focusable)
                        elementToFocus = popupChild;
                    else
                        elementToFocus = popupChild.PredictFocus(FocusNavigationDirection.Down) as UIElement;

                    if (elementToFocus == null)
                    {
                        popupChild.Focusable = true;
                        elementToFocus = popupChild;
                    }

                    elementToFocus.Focus();
                }
            }

            private ToggleButton _ToggleButton;
            private Popup _Popup;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries that are still unvisited. It also
        /// drops any references whose helpers have been collected.
        /// </summary>
        private static void RemoveHelper(PopupToggleButtonHelper helper)
        {
            for (int i = _Helpers.Count - 1; i >= 0; i--)
            {
                WeakReference weakRef = _Helpers[i];
                if ((weakRef.Target == helper) || !weakRef.IsAlive)
                    _Helpers.RemoveAt(i);
            }
        }

        /// <summary>
        /// Prunes collected entries while searching. Because it scans from the end and keeps
        /// overwriting on each match, it returns the lowest-index match if a popup ever had more
        /// than one.
        /// </summary>
        private static PopupToggleButtonHelper FindExistingHelper(Popup popup)
        {
            PopupToggleButtonHelper existingHelper = null;
            for (int i = _Helpers.Count - 1; i >= 0; i--)
            {
                WeakReference weakRef = _Helpers[i];
                if (!weakRef.IsAlive)
                    _Helpers.Remove(weakRef);
                else
                {
                    PopupToggleButtonHelper helper = (PopupToggleButtonHelper)weakRef.Target;
                    if (helper.Popup == popup)
                    {
                        existingHelper = helper;
                    }
                }
            }
            return existingHelper;
        }

        /// <summary>
        /// Shared by every popup in the process and holds only weak references, so this list alone
        /// does not keep a helper alive.
        /// </summary>
        private static List<WeakReference> _Helpers = new List<WeakReference>();    
    }
}
