using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using static GrapeCity.Wpf.SpreadSheet.Dialogs.ModelessWindow;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    // https://stackoverflow.com/questions/13022891/radiobutton-behavior-in-different-wpf-scenarios/13032150
    // We will choose the radio item we exited and radio item we enter should be in the same container.

    // When we use the Tab key to cycle through controls. We want the Tab key to exit containers, whereas the arrow keys should remain within.
    // When we use the arrow keys to cycle through the radio items. We want them to cycle through in a container.
    // We use the radio controls inside stackPanel.

    internal class RadioButtonGroup : StackPanel
    {

        /// <summary>
        /// Tab stops on the group once, while arrow keys cycle within it, so arrows never leave the
        /// container.
        /// </summary>
        static RadioButtonGroup()
        {
            // So the tab key enters the stackpanel only once.
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(RadioButtonGroup), new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));

            // So that we can use the arrow keys to navigate through controls.
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(RadioButtonGroup), new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // When focus enters from outside onto an unchecked radio, it is redirected to the
            // checked, focusable one. Tab therefore lands on the current choice.
            if (e.OldFocus != null && !IsAncestorOf(e.OldFocus as DependencyObject) && e.NewFocus is RadioButton rd && rd.IsChecked == false)
            {
                var firstCanFocus = FindVisualChildren<RadioButton>(this).FirstOrDefault(r => r.IsChecked == true && r.IsEnabled && r.Focusable && r.IsTabStop);
                if (firstCanFocus is not null)
                {
                    e.Handled = true;
                    firstCanFocus.Focus();
                    return;
                }
            }
            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Arrow keys on a focused radio button are consumed here, so default directional
            // navigation never moves focus out of the group.
            if ((e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down) && Keyboard.FocusedElement is RadioButton rd)
            {
                CycleRadioButtons(rd, e.Key);
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }

        private void CycleRadioButtons(RadioButton rd, Key arrowKey)
        {
            List<RadioButton> rdos = FindVisualChildren<RadioButton>(this).Where(r => r.IsEnabled && r.Focusable && r.IsTabStop).ToList();

            if (rdos.Count <= 1)
                return;

            // Get the next index after cycling.
            int direction = arrowKey == Key.Left || arrowKey == Key.Up ? -1 : 1;
            // Left/Up step back and Right/Down step forward, with wraparound. For example, with 3
            // buttons, index 0 plus -1 gives (0-1+3)%3 = 2.
            int newIndex = (rdos.IndexOf(rd) + direction + rdos.Count) % rdos.Count;

            var item = rdos[newIndex];
            // Moving with an arrow also checks the target, the same as clicking it.
            item.IsChecked = true;
            item.Focus();
        }
    }
}
