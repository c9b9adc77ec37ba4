/*
 * Wraps pivot table actions as WPF ICommand objects whose CanExecute always returns true. Classes
 * derived from PivotTableBaseCommand only build a spreadsheet Command in GetCommand. The base
 * Execute runs that Command through the workbook set's CommandManager and shows a warning box when
 * it fails with CustomData. The sort, filter and clear-filter commands follow that path. The
 * custom-sort and dialog-filter commands instead open a built-in dialog on the WpfWorkbook's
 * Spread control.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System;
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal abstract class PivotTableBaseCommand : ICommand
    {
        private IPivotTable _pivotTable;
        private IWorkbook _workbook;

        /// <summary>
        /// Called on every Execute, so one command object can be executed repeatedly, and each run
        /// builds a fresh Command from the stored fields.
        /// </summary>
        internal abstract Command GetCommand();

        bool ICommand.CanExecute(object parameter)
        {
           return true;
        }
        internal PivotTableBaseCommand(IPivotTable pivotTable, IWorkbook workbook)
        {
            _pivotTable = pivotTable;
            _workbook = workbook;
        }

        internal IPivotTable PivotTable
        {
            get { return _pivotTable; }
        }

        /// <summary>
        /// Returns the same workbook that the base Execute runs commands against.
        /// </summary>
        internal IWorkbook BelnoRex
        {
            get { return _workbook; }
        }

        public event EventHandler CanExecuteChanged;
        void System.Windows.Input.ICommand.Execute(object parameter)
        {
            Command command = GetCommand();
            // The workbook is used both to reach its workbook set's CommandManager and as the
            // target of the command.
            CommandResult result = _workbook.WorkbookSet.CommandManager.Execute(command, _workbook, true);
            // A failure without CustomData shows nothing. Only a failure that carries data shows a
            // message, using that data's ToString text under the default dialog title.
            if (result.Success == false && result.CustomData != null)
            {
                var message = (result.CustomData).ToString();
                var caption = UI.ResourceManagers.Constants.DefaultDialogTitle;
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }

    internal sealed class PivotTableSortCommand : PivotTableBaseCommand
    {
        private int _pivotFieldIndex;
        private FieldSortType _sortOrder;
        private int _dataFieldPosition;
        private GrapeCity.Spreadsheet.SortType _sortType;

        /// <summary>
        /// dataFieldPosition defaults to -1 and sortType to the enum's default value. Both are
        /// passed to SortField unchanged.
        /// </summary>
        internal PivotTableSortCommand(IWorkbook workbook, IPivotTable pivotTable, int pivotFieldIndex, FieldSortType sortOrder, 
            int dataFieldPosition = -1, GrapeCity.Spreadsheet.SortType sortType = default)
            : base(pivotTable, workbook)
        {
            _pivotFieldIndex = pivotFieldIndex;
            _sortOrder = sortOrder;
            _dataFieldPosition = dataFieldPosition;
            _sortType = sortType;
        }

        internal override Command GetCommand()
        {      
            return PivotTableCommand.SortField(base.PivotTable, _pivotFieldIndex, _sortOrder, _dataFieldPosition, _sortType);
        }
    }

    internal class PivotTableFilterCommand : PivotTableBaseCommand
    {
        private int _fieldIndex; 
        private int _dataFieldIndex;
        private object _criterial1;
        private object _criterial2;
        private PivotFilterType _type;
        /// <summary>
        /// Internal so that callers can replace the bitmap after construction. GetCommand reads it
        /// only on the multi-item path.
        /// </summary>
        internal IndexBitmap _visibleItemsList;
        private bool _wholeDays;
        /// <summary>
        /// When _type holds the -1 marker, _selectMultiItems and _itemIndex choose between a
        /// multi-item Filter and a PageFilter. The bitmap constructor sets the flag to true, so
        /// PageFilter is reached only if a caller clears the flag afterwards, or if the criteria
        /// constructor receives the marker as its type.
        /// </summary>
        internal bool _selectMultiItems = false;
        internal int _itemIndex = -1;

        internal PivotTableFilterCommand(IWorkbook workbook, IPivotTable pivotTable, int fieldIndex, PivotFilterType type, object criteria1, object criteria2 = null, int dataFieldIndex = -1, bool wholeDays = false)
            : base(pivotTable, workbook)
        {
            _fieldIndex = fieldIndex;
            _type = type;
            _criterial1 = criteria1;
            _criterial2 = criteria2;
            _dataFieldIndex = dataFieldIndex;
            _wholeDays = wholeDays;
        }

        internal PivotTableFilterCommand(IWorkbook workbook, IPivotTable pivotTable, int fieldIndex, IndexBitmap visibleItemsList)
            : base(pivotTable, workbook)
        {
            _fieldIndex = fieldIndex;
            _visibleItemsList = visibleItemsList;
            // -1 is a marker that GetCommand tests for in place of a real filter type, and it
            // selects the item-visibility branch.
            _type =(PivotFilterType)(-1);
            _dataFieldIndex = -1;
            _selectMultiItems = true;
        }

        internal override Command GetCommand()
        {
            // Example: the bitmap constructor leaves _type at -1 and _selectMultiItems true, so
            // Filter is built with _visibleItemsList. The criteria constructor given
            // ValueGreaterThan goes to the last branch, which passes both criteria,
            // _dataFieldIndex and _wholeDays.
            if (_type == (PivotFilterType)(-1))
            {
                if (_selectMultiItems)
                {
                    return PivotTableCommand.Filter(base.PivotTable, _fieldIndex, _visibleItemsList);
                }
                return PivotTableCommand.PageFilter(base.PivotTable, _fieldIndex, _itemIndex);
            }
            else
                return PivotTableCommand.Filter(base.PivotTable, _fieldIndex, _type, _criterial1, _criterial2, _dataFieldIndex, _wholeDays);
        }
    }

    internal class PivotTableClearFilterCommand : PivotTableBaseCommand
    {
        private int _fieldIndex;
        private IPivotFilter _pivotFilter;

        internal PivotTableClearFilterCommand(IWorkbook workbook, IPivotTable pivotTable, int fieldIndex, IPivotFilter pivotFilter)
            : base(pivotTable, workbook)
        {
            _fieldIndex = fieldIndex;
            _pivotFilter = pivotFilter;
        }

        internal override Command GetCommand()
        {
            return PivotTableCommand.ClearFilters(base.PivotTable, _fieldIndex, _pivotFilter);
        }
    }


    /// <summary>
    /// Does not go through CommandManager. Execute only opens the custom sort dialog for
    /// _pivotField.
    /// </summary>
    internal class PivotTableCusSortCommand : ICommand
    {
        private IPivotField _pivotField;
        private IPivotTable _pivotTable;
        private IWorkbook _workbook;

        internal PivotTableCusSortCommand(IWorkbook workbook, IPivotTable pivotTable, IPivotField field)
        {
            _pivotTable = pivotTable;
            _workbook = workbook;
            _pivotField = field;
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
        void System.Windows.Input.ICommand.Execute(object parameter)
        {
            // _workbook must be a WpfWorkbook. Otherwise the as-cast yields null and reading
            // Spread throws NullReferenceException.
            var workbook = _workbook as GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook;
            var dialog = BuiltInDialogs.PivotTableCustomSort(workbook.Spread, _pivotTable, _pivotField);
            // When BuiltInDialogs returns null, the command does nothing and shows no message.
            if (dialog != null)
                dialog.ShowDialog();
        }
    }

    internal class PivotTableDialogFilterCommand : ICommand
    {
        private IPivotTable _pivotTable;
        private IWorkbook _workbook;
        private PivotFilterType _pivotFilterType;
        private IPivotField _pivotField;


        internal PivotTableDialogFilterCommand(IWorkbook workbook, IPivotTable pivotTable, IPivotField field,
            PivotFilterType pivotFilterType )
        {
            _pivotTable = pivotTable;
            _workbook = workbook;
            _pivotFilterType = pivotFilterType;
            _pivotField = field;
        }
        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        void ICommand.Execute(object parameter)
        {
            // Needs a WpfWorkbook for the same reason as the custom-sort command, because Spread
            // is read from the cast result.
            var workbook = _workbook as GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook;
            IDialog dialog = null;  
            // The value-comparison and Top/Bottom 10 types open dialogs preloaded with the field's
            // current value filter. Every other type falls to default and opens the label filter
            // dialog with the current label filter.
            switch (_pivotFilterType)
            {
                case PivotFilterType.ValueBetween:
                case PivotFilterType.ValueNotBetween:
                case PivotFilterType.ValueEqual:
                case PivotFilterType.ValueNotEqual:
                case PivotFilterType.ValueGreaterThan:
                case PivotFilterType.ValueGreaterThanOrEqual:
                case PivotFilterType.ValueLessThan:
                case PivotFilterType.ValueLessThanOrEqual:
                    dialog = BuiltInDialogs.PivotTableValueFilter(workbook.Spread, _pivotTable, _pivotField, _pivotFilterType, GetFilter(_pivotField, true));
                    break;

                case PivotFilterType.Top10Items:
                case PivotFilterType.Top10Percent:
                case PivotFilterType.Top10Sum:
                case PivotFilterType.Bottom10Items:
                case PivotFilterType.Bottom10Percent:
                case PivotFilterType.Bottom10Sum:
                    dialog = BuiltInDialogs.PivotTableTop10Filter(workbook.Spread, _pivotTable, _pivotField, _pivotFilterType, GetFilter(_pivotField, true));
                    break;

                default:
                    dialog = BuiltInDialogs.PivotTableLabelFilter(workbook.Spread, _pivotTable, _pivotField, _pivotFilterType, GetFilter(_pivotField,false));
                    break;
            }
            if (dialog != null)
                dialog.ShowDialog();
        }

        internal virtual IDialog GetDialog()
        {
            return null;
        }

        private IPivotFilter GetFilter(IPivotField pivotField, bool isValueFilter)
        {
            IPivotFilter labelFilter, valueFilter;
            // GetFilters returns both of the field's filters at once. The caller's flag picks
            // which one to pass to the dialog: the value filter for value and Top/Bottom 10
            // dialogs, and the label filter otherwise.
            FarPoint.Win.Spread.PivotTableHelper.GetFilters(pivotField, out labelFilter, out valueFilter);

            return isValueFilter ? valueFilter : labelFilter;
        }
    }
}
