/*
 * A combo box for field editors that turns mouse presses inside its drop-down popup into an
 * ItemMouseDown routed event, blocks right-button presses and context menus, and tracks whether
 * the user committed a choice. SelectionSubmitted is cleared each time the drop-down opens. It is
 * set by a left-button release over a ComboBoxItem or by Enter while the drop-down is open.
 * Callers route keys through HandleKeyDown, which applies its own rules first and passes the key
 * to the normal ComboBox handling only when those rules do not consume it. The popup is found from
 * the template, so item-press detection works only after the template is applied.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using GrapeCity.Windows;
using GrapeCity.Windows.Views;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class FieldDropDownCombo : ComboBox
{
    private Popup _popup;

    public static readonly RoutedEvent ItemMouseDownEvent;

    static FieldDropDownCombo()
    {
        ItemMouseDownEvent = EventManager.RegisterRoutedEvent("ItemMouseDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FieldDropDownCombo));
        Type typeFromHandle = typeof(FieldDropDownCombo);
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
        EventManager.RegisterClassHandler(typeFromHandle, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp));
        // The MouseDown and right-button handlers pass handledEventsToo, so they still run after
        // inner elements such as ComboBoxItem have marked the event handled.
        EventManager.RegisterClassHandler(typeFromHandle, UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseRightButtonDown), handledEventsToo: true);
        EventManager.RegisterClassHandler(typeFromHandle, UIElement.MouseDownEvent, new MouseButtonEventHandler(OnMouseDownEvent), handledEventsToo: true);
    }

    private static void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
    {
        // This raises only when the press started inside the popup's child visual, so presses on
        // the text or toggle area pass through. Setting Handled stops the bubbling MouseDown from
        // reaching ancestors.
        if (sender is FieldDropDownCombo fieldDropDownCombo && fieldDropDownCombo._popup != null && fieldDropDownCombo._popup.Child != null && ((e.OriginalSource as Visual)?.IsDescendantOf(fieldDropDownCombo._popup.Child)).GetValueOrDefault())
        {
            fieldDropDownCombo.RaiseEvent(new RoutedEventArgs(ItemMouseDownEvent, fieldDropDownCombo));
            e.Handled = true;
        }
    }

    private static void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is FieldDropDownCombo fieldDropDownCombo)
        {
            fieldDropDownCombo.OnPreviewMouseLeftButtonUpInternal(e);
        }
    }

    private void OnPreviewMouseLeftButtonUpInternal(MouseButtonEventArgs e)
    {
        // Only a release on or inside a ComboBoxItem counts as a commit; a release elsewhere in
        // the popup leaves the flag unchanged.
        if (VisualTreeUtilities.FindAncestor<ComboBoxItem>(e.OriginalSource as DependencyObject) != null)
        {
            SelectionSubmitted = true;
        }
    }

    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
        e.Handled = true;
        base.OnContextMenuOpening(e);
    }

    protected override void OnDropDownOpened(EventArgs e)
    {
        base.OnDropDownOpened(e);
        // This is reset after the base opens the list, so a flag left over from an earlier opening
        // cannot leak into this one.
        SelectionSubmitted = false;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // If the template has no PART_Popup this is null, and OnMouseDownEvent then never raises
        // ItemMouseDown.
        _popup = GetTemplateChild("PART_Popup") as Popup;
    }

    public bool SelectionSubmitted { get; set; }

    /// <summary>
    /// Returns true when the key is fully dealt with here and OnKeyDown must be skipped. Enter
    /// while open sets the flag but returns false, so the base still closes the list. Home, End and
    /// modified Up or Down return true without setting Handled, so they skip ComboBox handling but
    /// keep routing.
    /// </summary>
    private bool KeyDownHandler(KeyEventArgs e)
    {
        if (e.Key == Key.Enter && base.IsDropDownOpen)
        {
            SelectionSubmitted = true;
            return false;
        }
        if (e.Key == Key.Home || e.Key == Key.End)
        {
            return true;
        }
        if ((e.Key == Key.Up || e.Key == Key.Down) && Keyboard.Modifiers != ModifierKeys.None)
        {
            return true;
        }
        // With no selection and at least one item, Up or PageUp picks the last item and Down or
        // PageDown the first; for 5 items, Up gives index 4.
        if (base.SelectedIndex == -1 && base.Items.Count > 0)
        {
            switch (e.Key)
            {
            case Key.PageUp:
            case Key.Up:
                base.SelectedIndex = base.Items.Count - 1;
                e.Handled = true;
                return true;
            case Key.PageDown:
            case Key.Down:
                base.SelectedIndex = 0;
                e.Handled = true;
                return true;
            }
        }
        return false;
    }

    public void HandleKeyDown(KeyEventArgs e)
    {
        if (!KeyDownHandler(e))
        {
            OnKeyDown(e);
        }
    }

    public event RoutedEventHandler ItemMouseDown
    {
        add
        {
            AddHandler(ItemMouseDownEvent, value);
        }
        remove
        {
            RemoveHandler(ItemMouseDownEvent, value);
        }
    }
}
