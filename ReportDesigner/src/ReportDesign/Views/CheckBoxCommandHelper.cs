/*
 * Lets XAML attach an ICommand to a Fluent CheckBox through the attached Command property. Setting
 * it creates a connector that runs the command on each click, passing the box's parameter and
 * check state. The connector also listens for CanExecuteChanged and refreshes the box's enabled
 * and checked state on the dispatcher. It lives in the box's Tag, which is how a replacement or a
 * null command finds the old connector to dispose. Setting Command on anything other than a
 * CheckBox does nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Fluent;
using CheckBox = Fluent.CheckBox;

namespace ReportDesign.Views
{
    internal class CheckBoxCommandHelper
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
    "Command", typeof(ICommand), typeof(CheckBoxCommandHelper),
    new PropertyMetadata(new PropertyChangedCallback(CommandPropertyChanged)));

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
            var checkBox = d as CheckBox;
            if (checkBox == null)
            {
                return;
            }
            var newCommand = GetCommand(checkBox);

            if (newCommand != null)
            {
                // The connector is kept in Tag so a later null command can find and dispose it; a
                // previous connector in Tag is disposed before being replaced.
                (checkBox.Tag as CheckBoxCommandConnector)?.Dispose();
                checkBox.Tag = new CheckBoxCommandConnector(checkBox, newCommand);
            }
            else if (checkBox.Tag is CheckBoxCommandConnector connector)
            {
                // A null command only disposes the connector, which detaches its click and
                // CanExecuteChanged handlers.
                connector.Dispose();
            }
        }

        /// <summary>
        /// Owns the subscriptions between one check box and one command until it is disposed.
        /// </summary>
        private class CheckBoxCommandConnector : IDisposable
        {
            #region fields

            private CheckBox _checkBox;
            private ICommand _command;
            private EventHandler _eventHandler;

            /// <summary>
            /// The queued idle-priority refresh, kept so repeated CanExecuteChanged events collapse
            /// into one and so Dispose can cancel it.
            /// </summary>
            private DispatcherOperation _dispatcherOperation;
            #endregion


            public CheckBoxCommandConnector(CheckBox checkBox, ICommand command)
            {
                _checkBox = checkBox;
                _command = command;
                _checkBox.Click += checkBoxClick;
                _eventHandler = new EventHandler(CommandCanExecuteChanged);
                _command.CanExecuteChanged += _eventHandler;
            }

            private void checkBoxClick(object sender, RoutedEventArgs e)
            {
                // An indeterminate (null) IsChecked is sent as false.
                var parameter = new ButtonCommandParameter() { InternalParameter = _checkBox.CommandParameter, IsChecked = _checkBox.IsChecked ?? false };
                CommandHelper.ExecuteCommand(_command, parameter, _checkBox);
            }

            private void CommandCanExecuteChanged(object sender, EventArgs e)
            {
                // A refresh that is still queued will read the latest state when it runs, so
                // further notifications are dropped until it starts.
                if (_dispatcherOperation != null && _dispatcherOperation.Status == DispatcherOperationStatus.Pending)
                {
                    return;
                }

                // SystemIdle defers the refresh until the dispatcher has no other work, so a burst
                // of notifications leads to a single CanExecute query.
                _dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RefreshStatus), DispatcherPriority.SystemIdle);
            }

            private void RefreshStatus()
            {
                // IsChecked is left at its default here; whatever the CanExecute handler leaves in
                // parameter.IsChecked becomes the box's checked state.
                var parameter = new ButtonCommandParameter() { InternalParameter = _checkBox.CommandParameter };
                if (CommandHelper.CanExecuteCommand(_command, parameter, _checkBox))
                {
                    _checkBox.IsEnabled = true;
                    _checkBox.IsChecked = parameter.IsChecked;
                }
                else
                {
                    // When the command can't run, the box is only disabled and its checked state
                    // is kept.
                    _checkBox.IsEnabled = false;
                }
            }


            public void Dispose()
            {
                if (_dispatcherOperation != null)
                {
                    // Aborting stops a queued refresh from touching the box after it has been
                    // disconnected.
                    _dispatcherOperation.Abort();
                    _dispatcherOperation = null;
                }
                _checkBox.Click -= checkBoxClick;
                _command.CanExecuteChanged -= _eventHandler;
                _eventHandler = null;
            }
        }
    }
}
