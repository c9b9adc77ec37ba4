/*
 * Locks or unlocks the structure of _spread's workbook, depending on the flag passed at
 * construction, with a password typed into tbPassword. ValidateValue does the work. In lock mode,
 * a non-empty password is first checked through a separate confirmation dialog, while an empty one
 * locks at once. In unlock mode, the typed password goes to Unprotect. ValidateValue returns false
 * after a warning or after refocusing the box, and true otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using ReportDesign.Dialogs;

namespace ReportDesign.Controls
{
    internal partial class ProtectStructureControl: UserControl, IDesignerDialogControl, IValidateSupportControl
    {
        private readonly BelnoRex _spread;
        private readonly bool _isProtected;
        public ProtectStructureControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ValidateValue reads _spread.Workbook, so this overload must be given a non-null spread;
        /// the flag picks unlock mode when true.
        /// </summary>
        public ProtectStructureControl(BelnoRex spread, bool IsProtected)
            : this()
        {
            this._spread = spread;
            this._isProtected = IsProtected;
            lblPassword.Content = ReportDesign.Common.ResourceHelper.GetString("ProtectStructureControl.lblPassword", false);
            // Focus is set on Loaded because the password box cannot take focus before the control
            // is in the visual tree.
            this.Loaded += ProtectStructureControl_Loaded;
        }

        private void ProtectStructureControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbPassword.Focus();
        }

        #region IDesignerDialogControl 成员

        public System.Windows.Input.ICommand Command { get; set; }

        public object Value { get; set; }

        #endregion

        #region IValidateSupportControl 成员

        public bool ValidateValue()
        {
            var workbook = _spread.Workbook;
            if (!_isProtected)
            {
                if (!string.IsNullOrEmpty(tbPassword.Password))
                {
                    bool? result = ShowConfirmPasswordDialog(tbPassword.Password);
                    if (result == true)
                    {
                        // A true result means the confirmation succeeded; Protect is not called on
                        // this path.
                        return true;
                    }
                    if (result == false)
                    {
                        MessageBox.Show(ReportDesign.Common.ResourceHelper.GetString("ProtectStructureControl.ConfirmPasswordNotIdentical", false), ReportDesign.Common.ResourceHelper.GetString("ProtectStructureControl.Title", false), MessageBoxButton.OKCancel);
                        tbPassword.Focus();
                        tbPassword.SelectAll();
                        return false;
                    }
                    else
                    {
                        tbPassword.Focus();
                        tbPassword.SelectAll();
                        return false;
                    }
                }
                else
                {
                    // With no password typed, the structure is locked with a null password and no
                    // confirmation is asked for.
                    _spread.Workbook.Protect(WorkbookLocks.LockStructure, null);
                }
            }
            else
            {
                // In unlock mode an empty password unprotects a structure locked with no password.
                // A wrong one keeps the dialog open with a warning.
                if (!workbook.Unprotect(string.IsNullOrEmpty(tbPassword.Password) ? null : tbPassword.Password))
                {
                    MessageBox.Show(ReportDesign.Common.ResourceHelper.GetString("ProtectStructureControl.passwordWrongMessage", false), ReportDesign.Common.ResourceHelper.GetString("ProtectStructureControl.Title", false), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        private bool? ShowConfirmPasswordDialog(string password)
        {
            // A one-element array lets the confirmation control write back its answer; it stays
            // null if nothing sets it.
            bool?[] result = new bool?[1];
            var dialog = new DialogWindow();
            var conrtol = new ConfirmProtectPasswordControl(_spread, password, result);
            dialog.Title = ReportDesign.Common.ResourceHelper.GetString("ProtectStructureControl.ConfirmPasswordTitle", false);
            dialog.DialogControl = conrtol;
            dialog.ShowDialog();
            return result[0];
        }

        #endregion
    }
}
