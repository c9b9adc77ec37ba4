/*
 * Connects a combo box to a font-size command through an attached Command property, storing the
 * connector in the box's Tag. The connector executes the command with the box's raw text on Enter,
 * on closing an opened drop-down, and on losing focus with changed text. To show the current size,
 * it calls CanExecute through CommandHelper with an empty list of doubles and displays the first
 * entry. CanExecuteChanged queues that read at idle priority, and Dispose aborts the queued read
 * and detaches from the command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Fluent;

namespace ReportDesign.Views
{
    internal class FontSizeCommandHelper
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(FontSizeCommandHelper), new PropertyMetadata(CommandPropertyChanged));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Setting a command disposes any earlier connector in Tag before installing a new one;
        /// clearing it disposes the connector found there, if any.
        /// </summary>
        private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = d as ComboBox;
            ICommand command = GetCommand(d);

            if (comboBox != null)
            {
                if (command != null)
                {
                    (comboBox.Tag as FontSizeCommandConnector)?.Dispose();
                    comboBox.Tag = new FontSizeCommandConnector(comboBox, command);
                }
                else
                {
                    FontSizeCommandConnector connector = comboBox.Tag as FontSizeCommandConnector;
                    if (connector == null)
                        return;
                    connector.Dispose();
                }
            }
        }

        internal class FontSizeCommandConnector : System.IDisposable
        {
            private ComboBox _comboBox;
            private ICommand _command;
            private EventHandler _eventHandler;
            private DispatcherOperation _dispatcherOperation;
            /// <summary>
            /// Set only by opening the drop-down and cleared by Escape; it decides whether the next
            /// close executes the command.
            /// </summary>
            private bool _commit;
            /// <summary>
            /// Holds the text as of focus gain or the last drop-down commit; losing focus executes
            /// the command only if the text has changed since then.
            /// </summary>
            private string _oldValue;

            public FontSizeCommandConnector(ComboBox comboBox, ICommand command)
            {
                _comboBox = comboBox;

                _command = command;

                _comboBox.DropDownOpened += (o, e) => { _commit = true; };
                _comboBox.DropDownClosed += comboBox_DropDownClosed;
                _comboBox.LostKeyboardFocus += _comboBox_LostKeyboardFocus;
                _comboBox.GotKeyboardFocus += _comboBox_GotKeyboardFocus;
                // Registered with handledEventsToo set to true, so Enter and Escape arrive even
                // when already handled.
                _comboBox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(comboBox_KeyDown), true);
                _eventHandler = new EventHandler(command_CanExecuteChanged);
                _command.CanExecuteChanged += _eventHandler;
                comboBox.ContextMenuOpening += comboBox_ContextMenuOpening;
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
                _command.Execute(_comboBox.Text);
            }

            private void comboBox_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
            {
                var t = typeof(System.Windows.Controls.ContextMenuEventArgs).GetProperty("TargetElement", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var v = t.GetValue(e, null) as DependencyObject;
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
                    try
                    {
                        // Any exception from the command is swallowed, and the box is then
                        // reloaded from the command so its text shows the size the command
                        // reports.
                        _command.Execute(_comboBox.Text);
                    }
                    catch { }
                    GetParameters();
                    RefreshCombobox();
                }
                if (e.Key == Key.Escape)
                {
                    // Disarms commit so a following close does not execute, and restores the text
                    // from the command.
                    _commit = false;
                    GetParameters();
                }
            }

            private void command_CanExecuteChanged(object sender, EventArgs e)
            {
                // A refresh still pending absorbs further notifications, so a burst of changes
                // yields one idle-priority refresh.
                if (_dispatcherOperation != null && _dispatcherOperation.Status == DispatcherOperationStatus.Pending) return;
                _dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RefreshCombobox), DispatcherPriority.SystemIdle);
            }

            private void RefreshCombobox()
            {
                // Not applied while keyboard focus is inside the box.
                if (_comboBox.IsKeyboardFocusWithin) return;
                GetParameters();
            }

            private void GetParameters()
            {
                List<double> p = new List<double>();
                // The list is filled through the CanExecute path; when that reports executable,
                // p[0] is read, so at least one entry is expected.
                if (CommandHelper.CanExecuteCommand(_command, p, _comboBox))
                {
                    _comboBox.IsEnabled = true;
                    // The invariant culture turns, for example, 10.5 into "10.5" and back into the
                    // boxed double 10.5. SelectedItem therefore gets a double, and the text is the
                    // same under any culture.
                    string txt = p[0].ToString(CultureInfo.InvariantCulture);
                    _comboBox.SelectedItem = double.Parse(txt, CultureInfo.InvariantCulture);
                    _comboBox.Text = txt;
                }
                else
                {
                    _comboBox.IsEnabled = false;
                }
            }

            private void comboBox_DropDownClosed(object sender, EventArgs e)
            {
                if (_commit)
                {
                    // Recording the committed text first means the focus loss caused below sees no
                    // change and does not execute the command a second time.
                    _oldValue = _comboBox.Text;
                    _command.Execute(_comboBox.Text);
                }
                // Focus is cleared on every close, whether or not it committed.
                Keyboard.Focus(null);
            }

            public void Dispose()
            {
                if (_dispatcherOperation != null)
                {
                    _dispatcherOperation.Abort();
                    _dispatcherOperation = null;
                }
                // An equal delegate over the same method and target removes the handler added in
                // the constructor.
                _comboBox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(comboBox_KeyDown));
                _comboBox.DropDownClosed -= comboBox_DropDownClosed;
                _command.CanExecuteChanged -= _eventHandler;
                _eventHandler = null;
            }
        }
    }


}
