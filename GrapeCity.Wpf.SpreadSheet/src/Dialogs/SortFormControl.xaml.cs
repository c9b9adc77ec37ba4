/*
 * Hosts the sort-order and summary options inside a DesignerDialog. Its IDialogControl members do
 * no work: Value is null, and ValidateValue and Execute return true. AttachToDialogWindow stores
 * the host dialog and fixes its size. When the control loads, it builds a "more options" button,
 * places it in the host's optional-button area and fills in localized texts. Clicking that button
 * hides the host and shows sort options in a separate modeless window; the host reappears when
 * that window closes.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// SortFormControl.xaml 的交互逻辑
    /// </summary>

    internal partial class SortFormControl : UserControl, IDialogControl
    {
        public SortFormControl(BelnoRex spread)
        {
            this.InitializeComponent();
            this._spread = spread;
        }

        private DesignerDialog _designerDialog;
        private BelnoRex _spread;
        private Button btnMoreOptions;

        #region IDialogControl 成员

        ICommand IDialogControl.Command
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        object IDialogControl.Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        bool IDialogControl.Execute()
        {
            return true;
        }

        void IDialogControl.OnClosing()
        {
        }

        void IDialogControl.OnShown()
        {
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {

            if (dialog != null)
            {
                // The host must be a DesignerDialog. UserControl_Loaded uses this field to add its
                // button, so the attach call has to run before the control loads.
                this._designerDialog = (DesignerDialog)dialog;
                        // Size equals minimum size, 305 by 326, so the dialog cannot be made
                        // smaller than it opens.
                        dialog.SizeToContent = SizeToContent.Manual;
                        dialog.Width = 305;
                        dialog.Height = 326;
                        dialog.MinWidth = 305;
                        dialog.MinHeight = 326;
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The button is built before LoadResource runs, because LoadResource sets its Content;
            // reversing the order would dereference a null field.
            this.btnMoreOptions = new Button();
            this.btnMoreOptions.Name = "btnMoreOptions";
            this.btnMoreOptions.MinWidth = 75;
            this.btnMoreOptions.MinHeight = 23;
            this.btnMoreOptions.VerticalAlignment = VerticalAlignment.Top;
            this.btnMoreOptions.Margin = new Thickness(0, 0, 5, 0);
            this.btnMoreOptions.Padding = new Thickness(3);
            this.btnMoreOptions.Click += new RoutedEventHandler(this.btnMoreOptions_click);
            // The button goes into the host dialog's optional-button area rather than into this
            // control's own layout.
            _designerDialog.AddOptionalButton(this.btnMoreOptions);
            LoadResource();
        }

        private void btnMoreOptions_click(object sender, RoutedEventArgs e)
        {
            SortOptionsControl control = new SortOptionsControl();
            ModelessWindow window = new ModelessWindow(_spread, false, true, true, false);
            window.DialogControl = control;
            window.Owner = Window.GetWindow(this);
            // Closing the options window shows the hidden sort dialog again, so only one of the
            // two is visible at a time.
            window.Closed += (s, args) =>
            {
                _designerDialog.Show();
            };
            _designerDialog.Hide();
            window.Show();
        }

        private void LoadResource()
        {
            // Every header, label and radio-button text comes from the SortFormControl resources,
            // including the dynamically created button's caption.
            System.Resources.ResourceManager res = UI.ResourceManagers.SortFormControl;

            this.grSortOption.Header = res.GetString("groupSortOption.Text");
            this.grSummary.Header = res.GetString("groupSummary.Text");
            this.rdDescending.Content = res.GetString("radioDescending.Text");
            this.rdAscending.Content = res.GetString("radioAscending.Text");
            this.rdManual.Content = res.GetString("radioManual.Text");
            this.lblSummary.Text = res.GetString("labelSummary.Text");
            this.btnMoreOptions.Content = res.GetString("buttonMoreOptions.Text");
        }
    }
}
