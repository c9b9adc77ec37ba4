/*
 * Shows a modal, non-resizable Top10AutoFilterDialog centred on its owner for one column of an
 * AutoFilter on a worksheet. The three inputs are fixed at construction and CanExecute always
 * returns true. Each Execute creates a new dialog control and DesignerDialog host.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class Top10AutoFilterDialogCommand : ICommand
    {
        public event System.EventHandler CanExecuteChanged;
        private Worksheet _worksheet;
        private AutoFilter _autoFilter;
        private int _columnIndex;

        public Top10AutoFilterDialogCommand(Worksheet worksheet, AutoFilter autoFilter, int columnIndex)
        {
            this._worksheet = worksheet;
            this._autoFilter = autoFilter;
            _columnIndex = columnIndex;
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Unlike the custom auto-filter dialog command, no initial focus target is set before
            // showing.
            IDialogControl _dialog = new Top10AutoFilterDialog(_worksheet, _autoFilter, _columnIndex);
            var dlg = new DesignerDialog(true);
            dlg.ResizeMode = System.Windows.ResizeMode.NoResize;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.DialogControl = _dialog;
            dlg.ShowDialog();
        }
    }
}
