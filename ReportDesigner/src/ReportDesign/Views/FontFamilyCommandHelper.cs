/*
 * Connects a combo box to a font-family command through an attached Command property, keeping a
 * connector object in the box's Tag. The connector turns user edits into command executions and
 * turns command state into the box's contents. An edit commits on Enter, on closing a drop-down
 * that was opened, or on losing focus with changed text. Each commit passes one cached parameter
 * object whose NewValue carries the typed text. CanExecuteChanged queues an idle-priority refresh
 * that asks the command for the current value and whether the box is enabled, and Dispose detaches
 * the connector from the command.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Fluent;

namespace ReportDesign.Views
{
    internal class FontFamilyCommandHelper
    {
        /// <summary>
        /// Only ComboBox targets react to this property; the change callback ignores any other
        /// element.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(FontFamilyCommandHelper), new PropertyMetadata(CommandPropertyChanged));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Setting a command disposes the previous connector in Tag and replaces it with a new one;
        /// clearing the command disposes the one found in Tag, if any.
        /// </summary>
        private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = d as ComboBox;
            // Reading the property back gives the value just set, and null means the command was
            // cleared.
            ICommand command = GetCommand(d);

            if (comboBox != null)
            {
                if (command != null)
                {
                    (comboBox.Tag as FontFamilyCommandConnector)?.Dispose();
                    comboBox.Tag = new FontFamilyCommandConnector(comboBox, command);
                }
                else
                {
                    FontFamilyCommandConnector connector = comboBox.Tag as FontFamilyCommandConnector;
                    if (connector == null) return;
                    connector.Dispose();
                }
            }
        }

        /// <summary>
        /// Stays in the combo box's Tag while a command is attached, holding both the box and the
        /// command and subscribing to events on each.
        /// </summary>
        internal class FontFamilyCommandConnector : IDisposable
        {
            private ComboBox _comboBox;
            private ICommand _command;
            private EventHandler _eventHandler;
            /// <summary>
            /// Holds the queued idle refresh, so repeated CanExecuteChanged events queue at most
            /// one and Dispose can abort it.
            /// </summary>
            private DispatcherOperation _dispatcherOperation;

            public FontFamilyCommandConnector(ComboBox comboBox, ICommand command)
            {
                _comboBox = comboBox;
                comboBox.ContextMenuOpening += comboBox_ContextMenuOpening;
                _command = command;
                _comboBox.DropDownClosed += comboBox_DropDownClosed;
                _comboBox.LostKeyboardFocus += _comboBox_LostKeyboardFocus;
                _comboBox.GotKeyboardFocus += _comboBox_GotKeyboardFocus;

                // Only opening the drop-down arms the commit flag. A close that follows a real
                // open therefore commits, and Escape disarms it.
                _comboBox.DropDownOpened += (o, e) => { commit = true; };
                // Registered with handledEventsToo set to true, so Enter and Escape still arrive
                // after the box or its text field has handled them.
                _comboBox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(comboBox_KeyDown), true);
                _eventHandler = new EventHandler(command_CanExecuteChanged);
                _command.CanExecuteChanged += _eventHandler;
            }

            private ComboxCommandParament _comboxCommandParament;
            /// <summary>
            /// Holds the text captured on gaining focus; losing focus executes the command only
            /// when the text differs from it.
            /// </summary>
            private object _oldValue;
            private bool commit;

            /// <summary>
            /// Created on first use and reused for every execution and refresh. CanExecute is
            /// called with the new object once, and Value is only read here, never assigned, so its
            /// content comes from the command.
            /// </summary>
            private ComboxCommandParament ComboxCommandParament
            {
                get
                {
                    if(_comboxCommandParament == null)
                    {
                        _comboxCommandParament = new ComboxCommandParament();
                        _command.CanExecute(_comboxCommandParament);
                    }

                    return _comboxCommandParament;
                }
            }

            void _comboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
                _oldValue = _comboBox.Text;
            }

            void _comboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
                if (Equals(_comboBox.Text, _oldValue))
                {
                    return;
                }
                ComboxCommandParament.NewValue = _comboBox.Text;
                _command.Execute(ComboxCommandParament);
                RefreshCombobox();
            }

            private void comboBox_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
            {
                // TargetElement is a non-public property of the event args, read by reflection to
                // find the element that was right-clicked.
                var t = typeof(System.Windows.Controls.ContextMenuEventArgs).GetProperty("TargetElement", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var v = t.GetValue(e, null) as DependencyObject;
                // A menu for an element other than the box itself, with a ComboBox found for it by
                // GetParentOrSelf, is allowed to open; a menu on the box itself is suppressed by
                // marking the event handled.
                if (v != _comboBox && ElementTreeHelper.GetParentOrSelf<System.Windows.Controls.ComboBox>(v) != null)
                {
                    return;
                }
                e.Handled = true;
            }

            private void comboBox_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter)
                {
                    ComboxCommandParament.NewValue = _comboBox.Text;
                    _command.Execute(ComboxCommandParament);
                    RefreshCombobox();
                }

                if (e.Key == Key.Escape)
                {
                    // Disarms commit so the drop-down close after Escape does not execute, then
                    // puts back the value last reported by the command.
                    commit = false;
                    if (ComboxCommandParament == null) return;
                    _comboBox.Text = ComboxCommandParament.Value;
                }
            }

            private void command_CanExecuteChanged(object sender, EventArgs e)
            {
                // While a refresh is still pending, further notifications are absorbed, so a burst
                // of changes produces one refresh at SystemIdle priority.
                if (_dispatcherOperation != null && _dispatcherOperation.Status == DispatcherOperationStatus.Pending) return;
                _dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RefreshCombobox), DispatcherPriority.SystemIdle);
            }

            private void RefreshCombobox()
            {
                // The font list is assigned on the first refresh rather than in the constructor.
                if ((_comboBox).ItemsSource == null)
                {
                    (_comboBox).ItemsSource = FontHelper.FontFamilyList;
                }
                // Skipped while keyboard focus is inside the box, so a queued refresh does not
                // overwrite text being typed.
                if (_comboBox.IsKeyboardFocusWithin) return;
                if (CommandHelper.CanExecuteCommand(_command, ComboxCommandParament, _comboBox))
                {
                    _comboBox.IsEnabled = true;
                    // A blank value leaves the current text in place, though the box is still
                    // enabled.
                    if (string.IsNullOrWhiteSpace(ComboxCommandParament.Value)) return;
                    _comboBox.Text = ComboxCommandParament.Value;
                }
                else
                {
                    _comboBox.IsEnabled = false;
                }
            }

            private void comboBox_DropDownClosed(object sender, EventArgs e)
            {
                // Without a preceding drop-down open, or after Escape, closing does nothing.
                if (!commit) return;
                if (ComboxCommandParament == null) return;
                ComboxCommandParament.NewValue = _comboBox.Text;
                _command.Execute(ComboxCommandParament);
                // Moves keyboard focus off the box after committing.
                Keyboard.Focus(null);
            }

            public void Dispose()
            {
                // Aborts the queued refresh so it does not run after disposal.
                if (_dispatcherOperation != null)
                {
                    _dispatcherOperation.Abort();
                    _dispatcherOperation = null;
                }
                // A new delegate over the same method and target compares equal, so this removes
                // the handler added in the constructor.
                _comboBox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(comboBox_KeyDown));
                _comboBox.DropDownClosed -= comboBox_DropDownClosed;
                _command.CanExecuteChanged -= _eventHandler;
                _eventHandler = null;
            }
        }
    }
}
