using System;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents an ICommand object that performs the action using a delegate that is 
    /// passed in through the constructor.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="execute">The delegate to execute when the command is executed.</param>
        /// <param name="parameter">The parameter to pass to the delegate.</param>
        public RelayCommand(Action<object> execute, object parameter = null) : this(execute, null, parameter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="execute">The delegate to execute when the command is executed.</param>
        /// <param name="canExecute">The delegate to determine if the command can execute.</param>
        /// <param name="parameter">The parameter to pass to the delegates.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute, object parameter = null)
        {
            this.Parameter = parameter;
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Gets or sets the parameter to pass to the command delegates.
        /// </summary>
        public object Parameter { get; set; }

        /// <summary>
        /// Forces the commanding system to refresh itself and check the 
        /// <see cref="CanExecute"/> methods again.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            // This requeries every command in the application, not only this one.
            CommandManager.InvalidateRequerySuggested();
        }

        #region ICommand Members

        /// <summary>
        /// Determines if the command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter to pass to the delegate.</param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // With no execute delegate the command is always disabled.
            if (_execute == null) return false;
            if (_canExecute == null) return true;
            // A non-null stored Parameter always replaces the argument supplied by the command
            // source.
            return _canExecute(this.Parameter != null ? this.Parameter : parameter);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">The parameter to pass to the delegate.</param>
        public void Execute(object parameter)
        {
            if (_execute != null)
                _execute(this.Parameter != null ? this.Parameter : parameter);
        }

        /// <summary>
        /// Occurs when the <see cref="CanExecute"/> state may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager, so they fire on every global requery, such
            // as focus or input changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion
    }
}
