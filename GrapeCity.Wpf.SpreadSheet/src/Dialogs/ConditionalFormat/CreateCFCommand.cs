/*
 * Adapts conditional-format rule creation to ICommand. The worksheet and target references fixed
 * at construction are passed to the ICfRuleData given as the command parameter. The Command that
 * the rule data builds is then executed against the worksheet's workbook.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using System;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.ConditionalFormat
{
    class CreateCFCommand : ICommand
    {
        Worksheet _worksheet;
        Reference[] _references;
        public CreateCFCommand(Worksheet worksheet, params Reference[] references)
        {
            _worksheet = worksheet;
            _references = references;
        }

        /// <summary>
        /// The accessors are empty because CanExecute depends only on its parameter, so there is no
        /// state change to announce.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add
            {
            }

            remove
            {
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            // Null or any other parameter type returns false.
            if (parameter is ICfRuleData)
            {
                return true;
            }
            return false;
        }

        void ICommand.Execute(object parameter)
        {
            // Relies on CanExecute having passed; any other parameter type fails at the cast.
            Command command = ((ICfRuleData)parameter).Create(_worksheet, _references);
            command.Execute(_worksheet.Workbook);
        }
    }
}
