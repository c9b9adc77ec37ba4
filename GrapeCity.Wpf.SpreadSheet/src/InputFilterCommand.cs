/*
 * Captures a column filter made of one or two criteria joined by an operator, and applies it to an
 * AutoFilter by delegating to RangeFilterCommand when executed. The defaults give an And filter
 * with null criteria. CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class InputFilterCommand : ICommand
    {
        private Worksheet _worksheet;
        private AutoFilter _autoFilter;
        private int _columnIndex;
        private object _criteria1;
        private object _criteria2;

        private AutoFilterOperator _filterOperator;
        public InputFilterCommand(Worksheet worksheet, AutoFilter autoFilter, 
            int columnIndex,
            object criteria1 = null,
            AutoFilterOperator filterOperator = AutoFilterOperator.And,
            object criteria2 = null)
        {
            this._worksheet = worksheet;
            this._autoFilter = autoFilter;
            _columnIndex = columnIndex;

            _criteria1 = criteria1;
            _criteria2 = criteria2;
            _filterOperator = filterOperator;
        }
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The captured values go to RangeFilterCommand's value-filter constructor, which
            // stores them as ValueFilterCreteria, ValueFilterCreteria2 and AutoFilterOperator; the
            // execute parameter is ignored and null is passed on.
            RangeFilterCommand command = new RangeFilterCommand(this._autoFilter, this._columnIndex, this._criteria1, this._filterOperator, this._criteria2);
            command.Execute(null);
        }
    }
}
