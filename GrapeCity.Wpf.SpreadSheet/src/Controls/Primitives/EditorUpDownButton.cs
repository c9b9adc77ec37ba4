/*
 * A spin-button control that, on an unhandled up or down click, raises or lowers the value of a
 * numeric editor input. GetAutoChangeItem picks the target: the explicit AutoChangeItem if set;
 * otherwise, from the parent EditorGroup, either the focused item (following nested input groups
 * down) or the nearest visible input at or before this button. Around each step, an enclosing
 * EditorInputGroup is marked as under user input and the numeric input's completion notification
 * is turned off, then both are restored. Both the control and, through ButtonsFocusable, its
 * buttons default to not focusable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    #region UpDownButton

    [DesignTimeVisible(false)]
    internal class EditorUpDownButton : UpDownButton
    {
        #region ctor

        static EditorUpDownButton()
        {
            // With the None default, clicks change nothing unless AutoChangeItem is set.
            AutoChangeProperty = DependencyProperty.Register("AutoChange", typeof(eUpDownButtonAutoChange), typeof(EditorUpDownButton),
                new UIPropertyMetadata(eUpDownButtonAutoChange.None));

            AutoChangeItemProperty = DependencyProperty.Register("AutoChangeItem", typeof(EditorInputBase), typeof(EditorUpDownButton),
                new UIPropertyMetadata(null));

             // These overrides change defaults only for this type, not for other UpDownButton
             // subclasses.
             UIElement.FocusableProperty.OverrideMetadata(typeof(EditorUpDownButton), new FrameworkPropertyMetadata(false));

            UpDownButton.ButtonsFocusableProperty.OverrideMetadata(typeof(EditorUpDownButton), new FrameworkPropertyMetadata(false));

        }
         
        #endregion

        public static readonly DependencyProperty AutoChangeProperty;
        public eUpDownButtonAutoChange AutoChange
        {
            get { return (eUpDownButtonAutoChange)GetValue(AutoChangeProperty); }
            set { SetValue(AutoChangeProperty, value); }
        }

        public static readonly DependencyProperty AutoChangeItemProperty;
        /// <summary>
        /// When non-null, this target wins over any search that AutoChange would do.
        /// </summary>
        public EditorInputBase AutoChangeItem
        {
            get { return (EditorInputBase)GetValue(AutoChangeItemProperty); }
            set { SetValue(AutoChangeItemProperty, value); }
        }
        
        #region UpDownButton Events

        protected override void OnUpButtonClick(RoutedEventArgs eventArgs)
        {
            base.OnUpButtonClick(eventArgs);
            // If the base click handling marked the event handled, no value is stepped.
            if (!eventArgs.Handled)
            {
                if (AutoChange != eUpDownButtonAutoChange.None || AutoChangeItem != null)
                {
                    AutoUpClick();
                }
            }
        }

        /// <summary>
        /// Up path; AutoDownClick mirrors it step for step, except that it calls DecreaseValue.
        /// </summary>
        private void AutoUpClick()
        {
            EditorElement autoChangeItem = GetAutoChangeItem();
            if (autoChangeItem == null)
            {
                return;
            }

            EditorInputGroup inputGroup = null;
            // The group is taken over only if it is not already in user input. A read-only group
            // then stops the step, while one already in user input is not checked for read-only.
            if ((autoChangeItem.Parent is EditorInputGroup) && !((EditorInputGroup)autoChangeItem.Parent).IsUserInput)
            {
                inputGroup = (EditorInputGroup)autoChangeItem.Parent;
                if (inputGroup.IsReadOnly)
                {
                    return;
                }

                // Set here and cleared below only for a group this method took over, so a flag set
                // by an outer caller is left alone.
                inputGroup.IsUserInput = true;
            }

            // Other EditorElement targets are resolved but left unchanged.
            if (autoChangeItem is EditorNumericInput)
            {
                EditorNumericInput numericBox = (EditorNumericInput)autoChangeItem;
                // Notifications are off only while the value changes, then turned back on.
                numericBox.SendInputCompleteNotification = false;
                numericBox.IncreaseValue();
                numericBox.SendInputCompleteNotification = true;
            }

            if (inputGroup != null)
            {
                inputGroup.IsUserInput = false;
            }
        }

        private EditorElement GetAutoChangeItem()
        {
            if (AutoChangeItem != null)
            {
                return AutoChangeItem;
            }

            // Without an explicit item, a target is searched for only when AutoChange is not None
            // and the parent is an EditorGroup.
            if ((AutoChange == eUpDownButtonAutoChange.None) || Parent == null || !(Parent is EditorGroup))
            {
                return null;
            }

            EditorGroup targetGroup = Parent as EditorGroup;
            if (AutoChange == eUpDownButtonAutoChange.FocusedItem)
            {
                // When nothing is focused and focus is not inside the group, the first visible
                // EditorInputBase in item order is used. If none exists, control falls through and
                // returns the null FocusedItem.
                if (targetGroup.FocusedItem == null && !targetGroup.IsKeyboardFocusWithin)
                {
                    for (int i = 0; i < targetGroup.Items.Count; i++)
                    {
                        UIElement item = targetGroup.Items[i];
                        if ((item is EditorInputBase) && item.Visibility == Visibility.Visible)
                        {
                            return item as EditorInputBase;
                        }
                    }
                }

                if (targetGroup.FocusedItem is EditorInputGroup)
                {
                    EditorInputGroup inputGroup = targetGroup.FocusedItem as EditorInputGroup;
                    // Walks to the innermost focused item, e.g. focused group A, whose focused
                    // item is group B, whose focused item is numeric C, gives C.
                    while (inputGroup.FocusedItem is EditorInputGroup)
                    {
                        inputGroup = inputGroup.FocusedItem as EditorInputGroup;
                    }
                    return inputGroup.FocusedItem;
                }
                return targetGroup.FocusedItem;
            }

            // Any other AutoChange value scans backwards from this button's own index. For items
            // [numA, numB, button] it checks index 2, then 1, and returns numB. If the button is
            // not in Items, IndexOf gives -1, the loop is skipped and null is returned.
            int i0 = targetGroup.Items.IndexOf(this);
            for (int i = i0; i >= 0; i--)
            {
                UIElement item = targetGroup.Items[i];

                if ((item is EditorInputBase) && item.Visibility == Visibility.Visible)
                {
                    return item as EditorInputBase;
                }
            }

            return null;
        }

        protected override void OnDownButtonClick(RoutedEventArgs eventArgs)
        {
            base.OnDownButtonClick(eventArgs);
            if (!eventArgs.Handled)
            {
                if (AutoChange != eUpDownButtonAutoChange.None || AutoChangeItem != null)
                {
                    AutoDownClick();
                }
            }
        }

        private void AutoDownClick()
        {
            EditorElement autoChangeItem = GetAutoChangeItem();
            if (autoChangeItem == null)
            {
                return;
            }

            EditorInputGroup inputGroup = null;
            if ((autoChangeItem.Parent is EditorInputGroup) && !((EditorInputGroup)autoChangeItem.Parent).IsUserInput)
            {
                inputGroup = (EditorInputGroup)autoChangeItem.Parent;
                if (inputGroup.IsReadOnly)
                {
                    return;
                }

                inputGroup.IsUserInput = true;
            }

            if (autoChangeItem is EditorNumericInput)
            {
                EditorNumericInput numericBox = (EditorNumericInput)autoChangeItem;
                numericBox.SendInputCompleteNotification = false;
                numericBox.DecreaseValue();
                numericBox.SendInputCompleteNotification = true;
            }

            if (inputGroup != null)
            {
                inputGroup.IsUserInput = false;
            }
        }

        /// <summary>
        /// Adds nothing to the base focus handling.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
        }
        #endregion
    }

    #endregion
}
