/*
 * Runs or queries any ICommand with one call shape. Routed commands are given the target element,
 * so routing starts there. Other commands get only the parameter, and the target is ignored.
 */
using System.Windows.Input;
using System.Windows;

namespace ReportDesign.Views
{
    internal static class CommandHelper
    {
        internal static bool CanExecuteCommand(ICommand command, object parameter, IInputElement target)
        {
            var routedCommand = command as RoutedCommand;
            if (routedCommand == null)
            {
                return command.CanExecute(parameter);
            }

            return routedCommand.CanExecute(parameter, target);
        }

        internal static void ExecuteCommand(ICommand command, object parameter, IInputElement target)
        {
            var routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                routedCommand.Execute(parameter, target); ;
            }
            else
            {
                command.Execute(parameter);
            }
        }
    }
}
