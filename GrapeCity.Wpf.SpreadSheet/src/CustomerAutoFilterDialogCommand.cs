/*
 * Shows a modal, non-resizable CustomAutoFilterDialog centred on its owner for one column of an
 * AutoFilter. The worksheet, filter, column index, filter type, name and filter-bar flag are fixed
 * at construction. Each Execute builds a fresh dialog control and DesignerDialog host, so nothing
 * carries over between runs.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class CustomerAutoFilterDialogCommand : ICommand
    {
        public event System.EventHandler CanExecuteChanged;
        private Worksheet _worksheet;
        private AutoFilter _autoFilter;
        private int _columnIndex;
        private CustomAutoFilterType _filterType;
        private string _name;
        private bool _isFilterBar;

        public CustomerAutoFilterDialogCommand(Worksheet worksheet, AutoFilter autoFilter, int columnIndex, CustomAutoFilterType filterType, string name, bool isFilterBar)
        {
            this._worksheet = worksheet;
            this._autoFilter = autoFilter;
            this._columnIndex = columnIndex;
            this._filterType = filterType;
            this._name = name;
            this._isFilterBar = isFilterBar;
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            IDialogControl _dialog = new CustomAutoFilterDialog(_worksheet, _autoFilter, _columnIndex, _filterType, _name, this._isFilterBar);
            var dlg = new DesignerDialog(true);
            // Focus is pointed at the dialog's first value combo box before the control is
            // attached and shown. The cast relies on _dialog having just been created as a
            // CustomAutoFilterDialog.
            dlg.FocusTo((_dialog as CustomAutoFilterDialog).cboFirstValue);
            dlg.ResizeMode = System.Windows.ResizeMode.NoResize;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.DialogControl = _dialog;
            dlg.ShowDialog();
        }
    }
}
