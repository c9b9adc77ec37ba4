/*
 * Declares the routed commands used for template editing, plus an attached Command property that
 * links a ToggleButton to an ICommand. Setting the property creates a connector and stores it in
 * the button's Tag, disposing any connector already there. Clearing the property disposes the
 * stored connector. The connector forwards clicks to CommandHelper.ExecuteCommand with a
 * ButtonCommandParameter that carries the button's CommandParameter and checked state. On
 * CanExecuteChanged it queues one idle-priority refresh that updates IsEnabled and IsChecked.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace ReportDesign.Views
{
    internal class TemplateEditCommands
    {
        public static RoutedCommand Merge = new RoutedCommand();
        public static RoutedCommand Unmerge = new RoutedCommand();
        public static RoutedCommand InsertColumns = new RoutedCommand();
        public static RoutedCommand InsertRows = new RoutedCommand();
        public static RoutedCommand AddColumns = new RoutedCommand();
        public static RoutedCommand AddRows = new RoutedCommand();
        public static RoutedCommand DeleteColumns = new RoutedCommand();
        public static RoutedCommand DeleteRows = new RoutedCommand();
        public static RoutedCommand Clear = new RoutedCommand();
        public static RoutedCommand SyncHeader = new RoutedCommand();
    }
    internal class ToggleButtonCommandHelper
    {
        #region Command
        /// <summary>
        /// The change callback rewires the button whenever the command is attached, replaced or
        /// cleared.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ToggleButtonCommandHelper), new PropertyMetadata(CommandPropertyChanged));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }

        private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as ToggleButton;
            var command = GetCommand(d);


            // Targets that are not a ToggleButton are ignored, so the property has no effect on
            // them.
            if (button == null)
            {
                return;
            }

            if (command != null)
            {
                // Disposing the earlier connector first stops the old command's click and
                // CanExecuteChanged handlers from firing alongside the new ones.
                if (button.Tag is ToggleButtonCommandConnector previousConnector)
                {
                    previousConnector.Dispose();
                }
                button.Tag = new ToggleButtonCommandConnector(button, command);
            }
            else
            {
                if (!(button.Tag is ToggleButtonCommandConnector commandConnector))
                {
                    return;
                }

                commandConnector.Dispose();
            }
        }

        class ToggleButtonCommandConnector : IDisposable
        {
            private ToggleButton _button;
            private ICommand _command;
            /// <summary>
            /// The delegate is kept in a field so that Dispose unsubscribes the same instance that
            /// was added.
            /// </summary>
            private EventHandler _eventHandler;
            private DispatcherOperation _dispatcherOperation;
            public ToggleButtonCommandConnector(ToggleButton button, ICommand command)
            {
                _button = button;
                _command = command;
                _button.Click += ButtonClick;
                _eventHandler = CommandCanExecuteChanged;
                _command.CanExecuteChanged += _eventHandler;
            }

            private void ButtonClick(object sender, RoutedEventArgs e)
            {
                var button = _button;
                var command = _command;
                // A three-state button in the indeterminate state has IsChecked null, which is
                // sent to the command as false.
                var info = new ButtonCommandParameter()
                {
                    InternalParameter = button.CommandParameter,
                    IsChecked = button.IsChecked ?? false,
                };
                CommandHelper.ExecuteCommand(command, info, button);
            }

            private void CommandCanExecuteChanged(object sender, EventArgs e)
            {
                // While a refresh is still pending, further notifications are dropped, so a burst
                // of CanExecuteChanged events produces a single refresh.
                if (_dispatcherOperation != null && _dispatcherOperation.Status == DispatcherOperationStatus.Pending)
                {
                    return;
                }
                // SystemIdle priority lets this refresh run after the dispatcher's other queued
                // work.
                _dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RefreshStatus), DispatcherPriority.SystemIdle);
            }
            private void RefreshStatus()
            {
                // IsChecked is read back from this parameter after CanExecuteCommand returns, so
                // whatever the command writes there becomes the button's checked state.
                var parameter = new ButtonCommandParameter();
                parameter.InternalParameter = _button.CommandParameter;
                _button.IsEnabled = CommandHelper.CanExecuteCommand(_command, parameter, _button);
                _button.IsChecked = parameter.IsChecked;
            }
            public void Dispose()
            {
                // Aborting a pending refresh keeps it from updating the button after the connector
                // has been detached.
                if (_dispatcherOperation != null)
                {
                    _dispatcherOperation.Abort();
                    _dispatcherOperation = null;
                }
                _button.Click -= ButtonClick;
                _command.CanExecuteChanged -= _eventHandler;
                _eventHandler = null;
            }
        }
        #endregion
    }
}
