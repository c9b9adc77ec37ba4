/*
 * Attached properties that bind a Popup to a ToggleButton and can make clicks or Escape inside the
 * popup close it. Setting either property finds or creates that popup's helper in a static list of
 * weak references; the helper is disposed only once the toggle button is cleared and
 * close-on-click is off. The helper keeps button and popup in step both ways: Checked opens,
 * Unchecked closes, Opened checks and Closed unchecks. Depending on ClickMode it also adjusts
 * StaysOpen around presses on the button, so pressing it while open leaves the toggle to the
 * button itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    public static class PopupBehavior
    {
        /// <summary>
        /// Owns every event subscription for one Popup. The Popup's Opened and Closed handlers
        /// point at it, which keeps it reachable while the Popup is, even though the static list
        /// holds it only weakly.
        /// </summary>
        private class PopupToggleButtonHelper : IDisposable
        {
            private ToggleButton _ToggleButton;
            private Popup _Popup;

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
                if (_ToggleButton == null)
                    return;

                this._ToggleButton.Checked -= new RoutedEventHandler(this.ToggleButton_Checked);
                this._ToggleButton.Unchecked -= new RoutedEventHandler(this.ToggleButton_Unchecked);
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
                    // Reassigning the same button is ignored, so its handlers are not added twice.
                    if (value == _ToggleButton)
                        return;

                    if (_ToggleButton != null)
                    {
                        this._ToggleButton.Checked -= new RoutedEventHandler(this.ToggleButton_Checked);
                        this._ToggleButton.Unchecked -= new RoutedEventHandler(this.ToggleButton_Unchecked);
                        // The null-conditional call covers a button that is no longer inside a
                        // window.
                        Window.GetWindow(_ToggleButton)?
                              .RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent,
                                             new MouseButtonEventHandler(this.HandleMouseDownWhenCheckedAndClickModeIsRelease));
                    }

                    _ToggleButton = value;

                    if (_ToggleButton == null)
                        return;

                    this._ToggleButton.Checked += new RoutedEventHandler(this.ToggleButton_Checked);
                    this._ToggleButton.Unchecked += new RoutedEventHandler(this.ToggleButton_Unchecked);

                    // A button that is already checked when attached opens the popup at once, so
                    // both start in the same state.
                    if (this._ToggleButton.IsChecked == true)
                        this.OpenPopup();
                }
            }

            public bool CloseOnClick { get; set; }

            private void Popup_Closed(object sender, EventArgs e)
            {
                // Runs however the popup closed, including outside clicks. Clearing IsChecked
                // raises Unchecked, whose ClosePopup then finds the popup already closed.
                if (_ToggleButton != null)
                {
                    _ToggleButton.IsChecked = false;
                    if (_ToggleButton.ClickMode == ClickMode.Release)
                    {
                        // In Release mode, StaysOpen goes back to false and the window-wide press
                        // handler is dropped until the next open.
                        _Popup.StaysOpen = false;
                        Window.GetWindow(_ToggleButton)
                              .RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent,
                                             new MouseButtonEventHandler(this.HandleMouseDownWhenCheckedAndClickModeIsRelease));
                    }
                }

                // Only undoes what Popup_Opened hooked up, which happens just when CloseOnClick is
                // on and the child is a FrameworkElement.
                if (!CloseOnClick || !(_Popup.Child is FrameworkElement popupChild))
                    return;

                popupChild.KeyDown -= this.PopupChild_KeyDown;
                popupChild.RemoveHandler(UIElement.MouseLeftButtonUpEvent,
                                         new RoutedEventHandler(this.PopupChild_MouseLeftButtonUp));
                popupChild.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.PopupChild_Click));
            }

            private void Popup_Opened(object sender, EventArgs e)
            {
                // Covers opening by setting IsOpen directly; the check skips raising Checked when
                // the button is already checked.
                if (_ToggleButton != null && !_ToggleButton.IsChecked.GetValueOrDefault())
                    _ToggleButton.IsChecked = true;

                if (!CloseOnClick || !(_Popup.Child is FrameworkElement popupChild))
                    return;

                popupChild.KeyDown += PopupChild_KeyDown;
                // handledEventsToo is true, so mouse-ups and clicks that child controls already
                // handled still reach these handlers.
                popupChild.AddHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(this.PopupChild_MouseLeftButtonUp), true);
                popupChild.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.PopupChild_Click), true);
                // Focus is moved inside the popup so that KeyDown, and with it the Escape handler,
                // fires on the child.
                EnsurePopupFocused(_Popup);
            }

            private void ToggleButton_Checked(object sender, RoutedEventArgs e)
            {
                OpenPopup();
            }
            private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
            {
                ClosePopup();
            }

            /// <summary>
            /// Ends a Press-mode hold: the capture is released, the handler removes itself so it
            /// runs once, and StaysOpen goes back to false so outside clicks close the popup again.
            /// </summary>
            private void ToggleButton_MouseLeftButtonUp(object sender, MouseEventArgs e)
            {
                _ToggleButton.ReleaseMouseCapture();
                _ToggleButton.PreviewMouseLeftButtonUp -= ToggleButton_MouseLeftButtonUp;
                _Popup.StaysOpen = false;
            }

            private void HandleMouseDownWhenCheckedAndClickModeIsRelease(object sender, MouseButtonEventArgs e)
            {
                // Acts only while the popup is open and the cursor lies within the toggle button;
                // presses elsewhere in the window keep the popup's normal outside-click closing.
                if (!_Popup.IsOpen || !_ToggleButton.IsPointWithin(_ToggleButton.TrueCursorPosition()))
                    return;

                // StaysOpen true keeps this press from closing the popup, leaving the button's own
                // release click to uncheck and close it. A one-shot mouse-up handler on the same
                // element then restores StaysOpen.
                _Popup.StaysOpen = true;
                ((UIElement)sender).AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.HandleMouseUpWhenOpenAndClickModeIsRelease), true);
            }

            private void HandleMouseUpWhenOpenAndClickModeIsRelease(object sender, MouseButtonEventArgs e)
            {
                ((UIElement)sender).RemoveHandler(UIElement.MouseLeftButtonUpEvent,
                                                  new MouseButtonEventHandler(this.HandleMouseUpWhenOpenAndClickModeIsRelease));
                _Popup.StaysOpen = false;
            }

            /// <summary>
            /// A mouse-up inside a MenuItem or ListBoxItem closes the popup; one on any other part
            /// of the child, such as empty space, leaves it open.
            /// </summary>
            private void PopupChild_MouseLeftButtonUp(object sender, RoutedEventArgs e)
            {
                if (((DependencyObject)e.OriginalSource).GetVisualParent<MenuItem>(null) != null)
                {
                    _Popup.IsOpen = false;
                    return;
                }

                if (((DependencyObject)e.OriginalSource).GetVisualParent<ListBoxItem>(null) == null)
                    return;

                _Popup.IsOpen = false;
            }

            /// <summary>
            /// ScrollBar parts raise ButtonBase.Click, so clicks inside a scroll bar are told apart
            /// here and do not close the popup.
            /// </summary>
            private bool DoesEventOriginateFromScrollBar(RoutedEventArgs e)
            {
                return e.OriginalSource is FrameworkElement eventSource &&
                       eventSource.GetVisualParent<System.Windows.Controls.Primitives.ScrollBar>(null) != null;
            }

            private void PopupChild_Click(object sender, RoutedEventArgs e)
            {
                if (DoesEventOriginateFromScrollBar(e))
                    return;

                _Popup.IsOpen = false;
            }

            /// <summary>
            /// Only Escape closes the popup; every other key is left alone.
            /// </summary>
            private void PopupChild_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key != Key.Escape)
                    return;

                _Popup.IsOpen = false;
            }

            private void OpenPopup()
            {
                // In Press mode with the left button held, the button captures the mouse so the
                // release reaches it, and StaysOpen stays true until that release. If capture
                // fails, the popup opens with StaysOpen unchanged.
                if (_ToggleButton.ClickMode == ClickMode.Press && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    if (_ToggleButton.CaptureMouse())
                    {
                        _ToggleButton.PreviewMouseLeftButtonUp += ToggleButton_MouseLeftButtonUp;
                        _Popup.StaysOpen = true;
                    }
                }
                else if (_ToggleButton.ClickMode == ClickMode.Release)
                {
                    // In Release mode, a window-wide preview handler that also receives handled
                    // events watches every press while the popup is open.
                    Window.GetWindow(_ToggleButton)
                          .AddHandler(UIElement.PreviewMouseLeftButtonDownEvent,
                                      new MouseButtonEventHandler(this.HandleMouseDownWhenCheckedAndClickModeIsRelease),
                                      true);
                }

                _Popup.IsOpen = true;
            }

            private void ClosePopup()
            {
                _Popup.IsOpen = false;
                // Only Release mode hooked the window in OpenPopup, so only it has a handler to
                // remove here.
                if (_ToggleButton.ClickMode != ClickMode.Release)
                    return;

                Window.GetWindow(_ToggleButton)
                      .RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent,
                                     new MouseButtonEventHandler(this.HandleMouseDownWhenCheckedAndClickModeIsRelease));
            }

            /// <summary>
            /// Focus stays where it is if already inside the child. Otherwise the child gets it
            /// when focusable, else the element PredictFocus finds downward; if there is none, the
            /// child is made focusable and focused.
            /// </summary>
            private static void EnsurePopupFocused(Popup popup)
            {
                var popupChild = popup.Child as FrameworkElement;
                if (popupChild.IsKeyboardFocusWithin)
                    return;

                UIElement elementToFocus = popupChild.Focusable
                    ? popupChild
                    : popupChild.PredictFocus(FocusNavigationDirection.Down) as UIElement;
                if (elementToFocus == null)
                {
                    popupChild.Focusable = true;
                    elementToFocus = popupChild;
                }

                elementToFocus.Focus();
            }
        }

        /// <summary>
        /// Turning the property on creates the popup's helper if needed and sets CloseOnClick.
        /// Turning it off clears CloseOnClick and disposes the helper only if no toggle button
        /// still uses it. Child handlers are attached in Popup_Opened, so a change while the popup
        /// is open shows only from its next opening.
        /// </summary>
        public static readonly DependencyProperty CloseOnInternalClickProperty = DependencyProperty.RegisterAttached("CloseOnInternalClick", typeof(bool), typeof(PopupBehavior), new UIPropertyMetadata(false, (s, e) =>
        {
            // The cast throws for any owner that is not a Popup.
            Popup popup = (Popup)s;
            PopupToggleButtonHelper helper = FindExistingHelper(popup);
            if ((bool)e.NewValue)
            {
                if (helper == null)
                {
                    helper = new PopupToggleButtonHelper(popup);
                    _Helpers.Add(new WeakReference(helper));
                }

                helper.CloseOnClick = (bool)e.NewValue;
            }
            else
            {
                if (helper == null)
                    return;

                helper.CloseOnClick = false;
                if (helper.ToggleButton != null)
                    return;

                helper.Dispose();
                RemoveHelper(helper);
            }
        }));

        public static bool GetCloseOnInternalClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(CloseOnInternalClickProperty);
        }

        public static void SetCloseOnInternalClick(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseOnInternalClickProperty, value);
        }

        public static readonly DependencyProperty ToggleButtonProperty = DependencyProperty.RegisterAttached("ToggleButton", typeof(ToggleButton), typeof(PopupBehavior), new UIPropertyMetadata(null, (s, e) =>
        {
            Popup popup = (Popup)s;
            ToggleButton button = e.NewValue as ToggleButton;
            PopupToggleButtonHelper helper = FindExistingHelper(popup);

            if (button == null)
            {
                if (helper == null)
                    return;

                // The setter unhooks the old button's handlers; the helper survives if
                // CloseOnClick still needs it.
                helper.ToggleButton = null;
                if (helper.CloseOnClick)
                    return;

                helper.Dispose();
                RemoveHelper(helper);
            }
            else
            {
                if (helper == null)
                {
                    helper = new PopupToggleButtonHelper(popup);
                    _Helpers.Add(new WeakReference(helper));
                }

                helper.ToggleButton = button;
            }
        }));

        public static ToggleButton GetToggleButton(DependencyObject obj)
        {
            return (ToggleButton)obj.GetValue(ToggleButtonProperty);
        }

        public static void SetToggleButton(DependencyObject obj, ToggleButton value)
        {
            obj.SetValue(ToggleButtonProperty, value);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited, and prunes
        /// entries whose helper was collected along the way.
        /// </summary>
        private static void RemoveHelper(PopupToggleButtonHelper helper)
        {
            for (int i = _Helpers.Count - 1; i >= 0; i--)
            {
                WeakReference weakHelper = _Helpers[i];
                if (weakHelper.Target == helper || !weakHelper.IsAlive)
                    _Helpers.RemoveAt(i);
            }
        }

        /// <summary>
        /// Scans backwards, dropping dead entries as it goes. If several live entries share the
        /// popup, the one with the lowest index is returned, because each match overwrites the
        /// last.
        /// </summary>
        private static PopupToggleButtonHelper FindExistingHelper(Popup popup)
        {
            PopupToggleButtonHelper retval = null;
            for (int i = _Helpers.Count - 1; i >= 0; i--)
            {
                WeakReference weakHelper = _Helpers[i];
                if (weakHelper.IsAlive)
                {
                    PopupToggleButtonHelper helper = (PopupToggleButtonHelper)weakHelper.Target;
                    if (helper.Popup == popup)
                        retval = helper;
                }
                else
                    _Helpers.Remove(weakHelper);
            }
            return retval;
        }

        /// <summary>
        /// Shared by every popup in the process; entries are weak, so the list alone does not keep
        /// a helper alive.
        /// </summary>
        private static List<WeakReference> _Helpers = new List<WeakReference>();
    }
}
