/*
 * Opens the built-in sort dialog modally for a BelnoRex, forwarding the container name and the
 * worksheet and filter-context-menu flags captured at construction; CanExecute always returns
 * true.
 */
using System;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class CustomSortCommand : ICommand
    {
        private BelnoRex _spread;
        private string _containerName;
        private bool _isWorksheetCommand;
        private bool _fromFilterContextMenu;
        public CustomSortCommand(BelnoRex spread, string containerName, bool isWorksheet, bool fromFilterContextMenu)
        {
            _spread = spread;
            _containerName = containerName;
            _isWorksheetCommand = isWorksheet;
            _fromFilterContextMenu = fromFilterContextMenu;
        }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var dialog = Dialogs.BuiltInDialogs.Sort(_spread, _containerName, _isWorksheetCommand, _fromFilterContextMenu);
            // If BuiltInDialogs.Sort returns null nothing is shown; both position arguments are
            // passed as NaN rather than concrete coordinates.
            dialog?.ShowDialog(double.NaN, double.NaN);
        }
    }
}
