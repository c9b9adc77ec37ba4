/*
 * Moves keyboard focus between controls through two routed commands, NextControl and
 * PreviousControl. The static constructor binds both at class level to Control, with one
 * CanExecute handler that allows them for any enabled Control and one Executed handler per
 * direction. Each Executed handler first looks for an InputContainer, either the sender or an
 * EditBase's EditInputContainer, and lets it move focus. Otherwise it moves focus from the sender,
 * or from the sender's ancestor Window when the sender is not a UIElement. Forward movement can
 * also start from an inner part of a few standard WPF controls instead of the outer control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Command for control moving.
    /// </summary>
    public static class ControlNavigationCommands
    {
        /// <summary>
        /// Backing field for NextControl; the static constructor reads NextControl, so the command
        /// is requested before any handler can run.
        /// </summary>
        private static RoutedUICommand _nextControl;

        private static RoutedUICommand _previousControl;

        /// <summary>
        /// Runs once, before the first access to any static member of this class, so the class
        /// bindings exist only after code touches ControlNavigationCommands, for example by reading
        /// NextControl.
        /// </summary>
        static ControlNavigationCommands()
        {
            // An empty gesture array is passed, so this registration attaches no key or mouse
            // gesture to either command.
            CommandBindingHelper.RegisterClassCommandBinding(typeof(Control), NextControl,
                new ExecutedRoutedEventHandler(_moveFocusNextElement),
                new CanExecuteRoutedEventHandler(_canMoveFocus),
                Array.Empty<InputGesture>());

            CommandBindingHelper.RegisterClassCommandBinding(typeof(Control), PreviousControl,
                new ExecutedRoutedEventHandler(_moveFocusPreviousElement),
                new CanExecuteRoutedEventHandler(_canMoveFocus),
                Array.Empty<InputGesture>());
        }

        /// <summary>
        /// Move focus to next control.
        /// </summary>
        public static RoutedUICommand NextControl
        {
            get
            {
                if (null == _nextControl)
                {
                    return CommandBindingHelper.Command(ref _nextControl, SR.GetString("ControlNavigationCommands.NextControlText"), "NextControl", typeof(ControlNavigationCommands));
                }
                return _nextControl;
            }
        }

        /// <summary>
        /// Move focus to previous control.
        /// </summary>
        public static RoutedUICommand PreviousControl
        {
            get
            {
                if (null == _previousControl)
                {
                    return CommandBindingHelper.Command(ref _previousControl, SR.GetString("ControlNavigationCommands.PreviousControlText"), "PreviousControl", typeof(ControlNavigationCommands));
                }
                return _previousControl;
            }
        }

        /// <summary>
        /// Allows the commands only for an enabled Control sender; setting Handled stops further
        /// routing of the query, so no outer element can change the answer.
        /// </summary>
        private static void _canMoveFocus(object sender, CanExecuteRoutedEventArgs e)
        {
            var source = sender as Control;
            e.CanExecute = (source != null) && source.IsEnabled;
            e.Handled = true;
        }

        /// <summary>
        /// Executed handler for NextControl. It picks the origin of forward traversal in this
        /// order: an input container, an inner element of a known control, the sender itself, or
        /// the owning Window. The event is marked handled only when a move succeeds.
        /// </summary>
        private static void _moveFocusNextElement(object sender, ExecutedRoutedEventArgs e)
        {
            var source = sender as UIElement;
            var container = source as InputContainer;
            // An EditBase that is not an InputContainer itself delegates to its
            // EditInputContainer, so field-based editors move focus through their container's
            // logic.
            if (null == container && source is EditBase editBase)
            {
                container = editBase.EditInputContainer;
            }
            if (container != null)
            {
                // The container receives the command itself and decides the move; Handled follows
                // its boolean result, so a false result lets the event keep routing.
                e.Handled = container.MoveFocusInternal(e.Command);
            }
            else
            {
                var source2 = source as FrameworkElement;
                if (null != source)
                {
                    var element = null as FrameworkElement;
                    // Matching is on the exact runtime type name, so subclasses of Calendar,
                    // DatePicker, ComboBox or ListBox match no case and traverse from the control
                    // itself.
                    switch (source2.GetType().FullName)
                    {
                        case "System.Windows.Controls.Calendar":
                            {
                                var calendar = source2 as Calendar;
                                // The calendar branch runs only when FeatureGate.IsEnabled()
                                // returns true; otherwise element stays null and traversal starts
                                // at the calendar.
                                if (null != calendar && FeatureGate.IsEnabled())
                                {
                                    // The target date starts as DisplayDate and is replaced by the
                                    // selected date only when that date lies in the month being
                                    // shown.
                                    var value = calendar.DisplayDate;
                                    var type = calendar.GetType();
                                    // DisplayDateInternal is a non-public property found by
                                    // reflection; if it is not found, the selected date is ignored
                                    // and DisplayDate is kept.
                                    var property = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(a => a.Name == "DisplayDateInternal").FirstOrDefault();
                                    if (null != property)
                                    {
                                        var display = (DateTime)property.GetValue(calendar);
                                        if (calendar.SelectedDate != null)
                                        {
                                            // Example: if the internal display date is in month M
                                            // of year Y, a selected date also in M of Y becomes
                                            // the target, while a selected date in the following
                                            // month leaves DisplayDate. Only year and month are
                                            // compared, never the day.
                                            if (calendar.SelectedDate.Value.Year == display.Year
                                                && calendar.SelectedDate.Value.Month == display.Month)
                                            {
                                                value = calendar.SelectedDate.Value;
                                            }
                                        }
                                    }
                                    // Without the PART_CalendarItem template part no button can be
                                    // located, and traversal falls back to the calendar.
                                    var item = VisualTreeUtilities.FindNamedElement(calendar, "PART_CalendarItem") as CalendarItem;
                                    if (null != item)
                                    {
                                        // In Month mode the non-public GetCalendarDayButton is
                                        // invoked with the date alone; in any other mode
                                        // GetCalendarButton also receives the current DisplayMode.
                                        if (calendar.DisplayMode == System.Windows.Controls.CalendarMode.Month)
                                        {
                                            var mi = item.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(a => a.Name == "GetCalendarDayButton").FirstOrDefault();
                                            if (mi != null)
                                            {
                                                // A missing method, or a result that is not a
                                                // FrameworkElement, leaves element null, which sends
                                                // control to the fallback below.
                                                element = mi.Invoke(item, new object[] { value }) as FrameworkElement;
                                            }
                                        }
                                        else
                                        {
                                            var mi = item.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(a => a.Name == "GetCalendarButton").FirstOrDefault();
                                            if (mi != null)
                                            {
                                                element = mi.Invoke(item, new object[] { value, calendar.DisplayMode }) as FrameworkElement;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case "System.Windows.Controls.DatePicker":
                            {
                                // DatePicker traversal starts from its PART_TextBox template part;
                                // if that part is absent, the fallback below uses the DatePicker.
                                element = VisualTreeUtilities.FindNamedElement(source2, "PART_TextBox");
                            }
                            break;

                        case "System.Windows.Controls.ComboBox":
                            {
                                var comboBox = source2 as ComboBox;
                                // Only an editable ComboBox is searched for PART_EditableTextBox;
                                // a non-editable one traverses from the ComboBox itself.
                                if (null != comboBox && comboBox.IsEditable)
                                {
                                    element = VisualTreeUtilities.FindNamedElement(comboBox, "PART_EditableTextBox");
                                }
                            }
                            break;
                        case "System.Windows.Controls.ListBox":
                            {
                                var listBox = source2 as ListBox;
                                // Starts from the selected item's container, or the first item's
                                // when nothing is selected; ContainerFromIndex gives null for an
                                // item with no generated container, and an empty list finds
                                // nothing, so both cases use the fallback.
                                if (listBox.SelectedIndex >= 0)
                                {
                                    element = listBox.ItemContainerGenerator.ContainerFromIndex(listBox.SelectedIndex) as FrameworkElement;
                                }
                                else
                                {
                                    if (listBox.Items.Count > 0)
                                    {
                                        element = listBox.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
                                    }
                                }
                            }
                            break;
                    }

                    // Every case that yields no inner element ends here, so traversal begins at
                    // the sender.
                    if (null == element)
                    {
                        element = source2;
                    }
                    // Handled is true only when MoveFocus actually moved focus; otherwise the
                    // command continues routing.
                    e.Handled = element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    // A sender that is a DependencyObject but not a UIElement moves focus from its
                    // ancestor Window; when no Window is found, the event stays unhandled.
                    if (sender is DependencyObject dpo)
                    {
                        var window = VisualTreeUtilities.FindAncestor<Window>(dpo);
                        if (window != null)
                        {
                            e.Handled = window.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executed handler for PreviousControl. It resolves an input container the same way as the
        /// forward handler but has no control-specific starting element, so backward traversal
        /// always begins at the sender or its Window.
        /// </summary>
        private static void _moveFocusPreviousElement(object sender, ExecutedRoutedEventArgs e)
        {
            var source = sender as UIElement;
            var container = source as InputContainer;
            if (null == container && source is EditBase editBase)
            {
                container = editBase.EditInputContainer;
            }
            if (container != null)
            {
                e.Handled = container.MoveFocusInternal(e.Command);
            }
            else
            {
                var source2 = source as FrameworkElement;
                if (null != source)
                {
                    // Unlike the forward handler, there is no switch over control types here;
                    // Previous traversal runs from the sender itself.
                    e.Handled = source2.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    if (sender is DependencyObject dpo)
                    {
                        var window = VisualTreeUtilities.FindAncestor<Window>(dpo);
                        if (window != null)
                        {
                            e.Handled = window.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        }
                    }
                }
            }
        }
    }
}
