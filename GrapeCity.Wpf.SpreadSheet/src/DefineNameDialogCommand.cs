/*
 * Opens the defined-name dialog for the active sheet's selection, enabled only while BelnoRex
 * reports an active sheet.
 */
using System;
using System.Windows.Input;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class DefineNameDialogCommand : ICommand
    {
        BelnoRex _spread;

        public event EventHandler CanExecuteChanged;

        internal DefineNameDialogCommand(BelnoRex belnoRex)
        {
            this._spread = belnoRex;
        }

        public bool CanExecute(object parameter)
        {
            var sheet = _spread.ActiveSheet;
            if (sheet != null)
                return true;
            return false;
        }

        public void Execute(object parameter)
        {
            // The dialog starts with a null name and an empty cell reference, scoped to the
            // workbook's active selection, and is opened with Show rather than ShowDialog.
            var dlg = Dialogs.BuiltInDialogs.DefinedName(_spread, null,
                CellReference.Empty,
                _spread.Workbook.ActiveSheet.Selection);
            dlg?.Show(double.NaN, double.NaN);
        }
    }
}
