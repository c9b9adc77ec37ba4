/*
 * Opens the MoreColors dialog for choosing a value of type T from a supplied array, with one entry
 * preselected and an optional special item at a given index. Before showing it, the command builds
 * the filter or sort command the dialog is handed. When filtering, that is a RangeFilterCommand
 * for the filter column; otherwise it is an ascending RangeSortCommand built from the AutoFilter's
 * sort object. The dialog is shown modally each time Execute runs.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class MoreColorsCommand<T> : ICommand
    {
        private AutoFilter _autoFilter;
        private BelnoRex _spread;
        private int _filterColumnIndex;
        private bool _isFilter;
        private int _specialItemIndex;
        private string _specialText;
        private T _preSelectedColor;
        private T[] _colors;
        public MoreColorsCommand(BelnoRex spread, AutoFilter autoFilter, int filterColumnIndex, T[] data, bool isFilter, T preSelectedColor, int specialItemIndex, string specialText = "")
        {
            this._spread = spread;
            this._autoFilter = autoFilter;
            this._filterColumnIndex = filterColumnIndex;
            this._isFilter = isFilter;
            _preSelectedColor = preSelectedColor;
            this._colors = data;
            this._specialItemIndex = specialItemIndex;
            this._specialText = specialText;
        }
        public event System.EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            FilterSortBaseCommand _filterSortCommand = null;
            if (this._isFilter)
                _filterSortCommand = new RangeFilterCommand(_autoFilter, _filterColumnIndex, false);
            else
            {
                //command need sort of properties and sort's values
                var sorter = AutoFilterHelper.GetSortObject(_autoFilter);
                _filterSortCommand = new RangeSortCommand(sorter, this._filterColumnIndex, SortOrder.Ascending);  //set sort order here,dialog cannot set the sort order.
            }
            DesignerDialog moreColorsDialog = BuiltInDialogs.MoreColors(_spread, _colors, _isFilter, _preSelectedColor, _specialItemIndex, _filterSortCommand, _specialText);
            moreColorsDialog.ShowDialog();
        }
    }
}
