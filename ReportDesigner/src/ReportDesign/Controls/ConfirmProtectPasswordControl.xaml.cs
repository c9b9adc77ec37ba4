/*
 * A WPF dialog body asks the user to re-enter a workbook protection password. On validation it
 * compares the entry with the password given to the constructor and writes the result into the
 * first slot of a caller-supplied array. When the two match, it protects the workbook structure
 * with that password.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using ReportDesign.Dialogs;
using System.Text;
using System.Windows;
using System.Windows.Controls;
namespace ReportDesign.Controls
{
    /// <summary>
    /// Interaction logic for ConfirmPasswordControl.xaml
    /// </summary>
    internal partial class ConfirmProtectPasswordControl : UserControl, IDesignerDialogControl, IValidateSupportControl
    {
        string _password;
        /// <summary>
        /// The caller owns this array and reads slot 0 after validation, so it needs at least one
        /// element.
        /// </summary>
        bool?[] _confirmed;
        BelnoRex _spread;
        public ConfirmProtectPasswordControl()
        {
            InitializeComponent();
        }

        public ConfirmProtectPasswordControl(BelnoRex spread,string password, bool?[] Confirmed) : this()
        {
            _password = password;
            _confirmed = Confirmed;
            _spread = spread;
            lblReEnterPassword.Content = ResourceHelper.GetString("ProtectStructureControl.ConfirmPasswordLabel", false);
            // Focus is set on Loaded because the password box must be in the visual tree before it
            // can take focus.
            Loaded += ConfirmPasswordControl_Loaded;
        }
        void ConfirmPasswordControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbReEnterPassword.Focus();
        }
        #region IDesignerDialogControl Members

        public System.Windows.Input.ICommand Command { get; set; }    
        public object Value { get; set; }
        #endregion

        #region IValidateSupportControl
        public bool ValidateValue()
        {
            if (tbReEnterPassword.Password != _password)
            {
                _confirmed[0] = false;
            }
            else
            {
                _confirmed[0] = true;
                // Protection is applied only on a match, using the password passed in rather than
                // the re-typed text.
                _spread.Workbook.Protect(WorkbookLocks.Structure, _password);
            }
            // Returns true even on a mismatch, so the caller must check _confirmed[0] to learn the
            // outcome.
            return true;
        }
        #endregion
    }
}
