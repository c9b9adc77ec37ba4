/*
 * Shows and edits where the active sheet's outline summary rows and columns sit. The constructor
 * loads the current SummaryRow and SummaryColumn into two check boxes. ValidateValue writes the
 * check boxes straight back to the sheet's Outline.
 */
using System.Windows.Controls;
using ReportDesign.Common;
using ReportDesign.Dialogs;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Controls
{
    internal partial class OutlineSettingControl : UserControl, IDesignerDialogControl,IValidateSupportControl
    {
        /// <summary>
        /// Read in both the constructor and ValidateValue, and assigned only by the one-argument
        /// constructor.
        /// </summary>
        private readonly BelnoRex _spread;

        public OutlineSettingControl()
        {
            InitializeComponent();
        }

        public OutlineSettingControl(BelnoRex spread):this()
        {
            _spread = spread;
            grbDirection.Header = ResourceHelper.GetString("OutlineSettingControl_Direction", false);
            cbRowBelow.Content = ResourceHelper.GetString("OutlineSettingControl_CheckBoxRowBelow", false);
            cbColRight.Content = ResourceHelper.GetString("OutlineSettingControl_CheckBoxColRight", false);
            // A check box is checked only when the sheet uses Below or Right, so any other current
            // value shows as unchecked.
            cbRowBelow.IsChecked = _spread.Workbook.ActiveSheet.Outline.SummaryRow == SummaryRow.Below;
            cbColRight.IsChecked = _spread.Workbook.ActiveSheet.Outline.SummaryColumn == SummaryColumn.Right;
        }

        #region Implementation of ControlContent

        public ICommand Command { get; set; }

        public object Value { get; set; }

        #endregion

        #region Implementation of IDesignerControlContent

        public bool ValidateValue()
        {
            // Writes directly to the active sheet at validation time, not through a command. A
            // null or false check box maps to Left or Above.
            _spread.Workbook.ActiveSheet.Outline.SummaryColumn = cbColRight.IsChecked == true ? SummaryColumn.Right : SummaryColumn.Left;
            _spread.Workbook.ActiveSheet.Outline.SummaryRow = cbRowBelow.IsChecked == true ? SummaryRow.Below : SummaryRow.Above;
            // Always accepts the dialog; no input here can be invalid.
            return true;
        }

        #endregion
    }
}
