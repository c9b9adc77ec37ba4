/*
 * Adapts a wrapped ICommand so UI elements can run it against the BelnoRex instance given at
 * construction. A SpreadCommand receives the parameter, with any leading command stripped off,
 * plus the BelnoRex. Any other wrapped command receives only the BelnoRex and ignores the
 * parameter. InvalidateState raises CanExecuteChanged so bound controls requery.
 */
using System;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class BuiltInUICommand : ICommand, IInvokableCanExecuteChanged
    {
        BelnoRex _spread;
        private ICommand _command;

        public event EventHandler CanExecuteChanged;

        internal BuiltInUICommand(BelnoRex belnoRex, ICommand builtinCommand)
        {
            this._spread = belnoRex;
            this._command = builtinCommand;
        }

        /// <summary>
        /// A bare ICommand yields null and a Tuple&lt;ICommand, object&gt; yields its Item2;
        /// anything else passes through unchanged.
        /// </summary>
        private object GetActualParameter(object parameter)
        {
            if (parameter is ICommand)
                return null;
            else if (parameter is Tuple<ICommand, object> tuple)
                return tuple.Item2;
            return parameter;
        }

        private ICommand GetCommand(object parameter)
        {
            if (parameter is ICommand command)
                return command;
            else if (parameter is Tuple<ICommand, object> tuple)
                return tuple.Item1;
            return null;
        }

        public bool CanExecute(object parameter)
        {
            if(this._command is SpreadCommand builtinCommand)
                return builtinCommand.CanExecute(GetActualParameter(parameter), _spread);
            else
                return this._command.CanExecute(_spread);
        }

        public void Execute(object parameter)
        {
            if(this._command is SpreadCommand builtinCommand)
            {
                var actualParameter = GetActualParameter(parameter);
                builtinCommand.Execute(actualParameter, _spread);
                // For a Tuple(cmd, 5), the SpreadCommand runs with 5 first, then cmd.Execute(5)
                // runs as a follow-up. A parameter that is not a command leaves no follow-up.
                var command = GetCommand(parameter);
                command?.Execute(actualParameter);
            }
            else
                this._command.Execute(_spread);
        }

        public void InvalidateState()
        {
            CanExecuteChanged?.Invoke(null, null);
        }
    }
}
