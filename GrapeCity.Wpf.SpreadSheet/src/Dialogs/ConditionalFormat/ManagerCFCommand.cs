/*
 * A command tied to one row of the rule manager. Executing it passes the row's Index and the
 * parameter to the parent control's UpdateItem. The parameter is cast with as, so it arrives as
 * null when it is not ICfRuleData.
 */
using System;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.ConditionalFormat
{
    class ManagerCFCommand : ICommand
    {
        internal int Index;
        ConditionalFormatingRuleManagerControl _parentControl;
        public ManagerCFCommand(ConditionalFormatingRuleManagerControl parentControl, int index)
        {
            Index = index;
            _parentControl = parentControl;
        }
        /// <summary>
        /// The accessors are empty because CanExecute always returns true and never changes.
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
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            _parentControl.UpdateItem(Index, parameter as ICfRuleData);
        }
    }


}
