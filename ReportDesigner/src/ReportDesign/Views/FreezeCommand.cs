using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using System;
using System.Windows.Input;

namespace ReportDesign.Views
{
    /// <summary>
    /// Binds a spreadsheet command to one fixed BelnoRex so it can be used as a plain WPF
    /// ICommand.
    /// </summary>
    internal class FreezeCommand : ICommand
    {
        private readonly SpreadCommand _spreadCommand;
        private BelnoRex _spread;

        public FreezeCommand(SpreadCommand spreadCommand, BelnoRex spread)
        {
            this._spreadCommand = spreadCommand;
            this._spread = spread;
        }

        public bool CanExecute(object parameter)
        {
            return _spreadCommand.CanExecute(parameter, _spread);
        }

        public void Execute(object parameter)
        {
            _spreadCommand.Execute(parameter, _spread);
        }

        /// <summary>
        /// Never raised, so bound controls only query CanExecute when WPF re-queries on its own.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
