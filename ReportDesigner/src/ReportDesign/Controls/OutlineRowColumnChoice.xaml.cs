/*
 * Lets the user pick rows or columns and then groups or ungroups the active sheet's current
 * selection along that axis. The constructor fixes the mode and localizes the labels.
 * ValidateValue reads the selection, builds one RowColumnActionsCommand and runs it through the
 * workbook set's command manager.
 */
using System.Windows.Controls;
using ReportDesign.Common;
using ReportDesign.Dialogs;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Controls
{
    internal partial class OutlineRowColumnChoice : UserControl, IDesignerDialogControl,IValidateSupportControl
    {
        /// <summary>
        /// Assigned only by the two-argument constructor, so ValidateValue needs an instance built
        /// that way.
        /// </summary>
        private readonly BelnoRex _spread;
        /// <summary>
        /// Chooses both the header text and the final boolean passed to every command: true when
        /// grouping, false when ungrouping.
        /// </summary>
        private bool _ungroup;

        public OutlineRowColumnChoice()
        {
            InitializeComponent();
        }

        public OutlineRowColumnChoice(BelnoRex spread,bool ungroup):this()
        {
            _spread = spread;
            _ungroup = ungroup;
            grbGroup.Header = ResourceHelper.GetString(ungroup ? "OutlineRowColumnChoice.TitleUnGroup" : "OutlineRowColumnChoice.Title", false);
            rbRows.Content = ResourceHelper.GetString("OutlineRowColumnChoice.Rows", false);
            rbColumns.Content = ResourceHelper.GetString("OutlineRowColumnChoice.Columns", false);
        }

        #region Implementation of ControlContent

        public IDesignerDialogControl DialogControl { get; set; }

        public ICommand Command { get; set; }

        public object Value { get; set; }

        #endregion

        public bool ValidateValue()
        {
            // The cast to Workbook gives access to WorkbookSet and its CommandManager at the
            // execute step.
            var workbook = (Workbook)_spread.Workbook;
            var sheet = workbook.ActiveSheet;
            var selection = sheet.Selection;
            RowColumnActionsCommand command;
            if (_ungroup)
            {
                // IsChecked is a nullable bool, so a null or false Rows button falls to the column
                // branch. The first argument is false for rows with Row..Row2 and true for columns
                // with Column..Column2.
                command = rbRows.IsChecked == true ? new RowColumnActionsCommand(false, sheet, selection.Row, selection.Row2,false) : 
                    new RowColumnActionsCommand(true, sheet, selection.Column, selection.Column2,false);
            }
            else
            {
                command = rbRows.IsChecked ==true ? new RowColumnActionsCommand(false, sheet, selection.Row, selection.Row2,true) :
                    new RowColumnActionsCommand(true, sheet, selection.Column, selection.Column2,true);
            }
            // The command runs through the command manager rather than editing the sheet directly.
            workbook.WorkbookSet.CommandManager.Execute(command, null, true);
            // Always reports success, whichever option is chosen.
            return true;
        }
    }
}
