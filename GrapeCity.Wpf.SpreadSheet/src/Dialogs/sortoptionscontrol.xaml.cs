/*
 * Sort-options dialog content that fills its captions and first-key choices from the
 * SortOptionsControl resource manager when it loads. It also fixes the hosting dialog at a manual
 * 305 by 360 size.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for SortOptionsControl.xaml
    /// </summary>
    internal partial class SortOptionsControl : UserControl, IDialogControl
    {

        public SortOptionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text is applied on Loaded rather than in the constructor, and LoadResource overwrites
        /// every caption each time the event fires.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadResource();
        }

        private void LoadResource()
        {
            var resourceManager = ResourceManagers.SortOptionsControl;

            grFirstKey.Header = resourceManager.GetString("groupFirstKey.Text");
            grAutoSort.Header = resourceManager.GetString("groupAutoSort.Text");
            chkSort.Content = resourceManager.GetString("checkBoxSort.Text");
            grSortBy.Header = resourceManager.GetString("groupSortBy.Text");
            rdGrandTotal.Content = resourceManager.GetString("radioGrandTotal.Text");
            rdValue.Content = resourceManager.GetString("radioValue.Text");
            grSummary.Header = resourceManager.GetString("groupSummary.Text");

            lblSummary.Text = resourceManager.GetString("labelSummary.Text");

            // The combo choices come from one resource string separated by semicolons, so "A;B;C"
            // becomes three items shown in that order.
            var allItems = resourceManager.GetString("coboboxFirstKey.Items");
            var items = allItems.Split(';');

            cboFistKey.ItemsSource = items;
        }

        public ICommand Command { get; set; }
        public object Value { get; set; }


        /// <summary>
        /// Validation and execution both return true unconditionally, so no option combination is
        /// rejected.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        public bool Execute()
        {
            return true;
        }

        public void OnClosing() { }

        public void OnShown() { }

        /// <summary>
        /// A null dialog is ignored. SizeToContent is switched to Manual so the explicit size takes
        /// effect. Assigning each size and its minimum together opens the dialog at 305 by 360 and
        /// keeps it from shrinking below that.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.Width = dialog.MinWidth = 305;
                dialog.Height = dialog.MinHeight = 360;
            }
        }

    }
}
