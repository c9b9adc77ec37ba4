/*
 * Lets the user filter one autofilter column down to its top or bottom N items, or N percent. The
 * constructor fills the two combo boxes with localized items. The Loaded handler, which depends on
 * those items, preselects them from the column's active Top10Filter or falls back to Top, 10,
 * Items. Execute turns the two selections into one of four operators and runs a FilterCommand
 * through the workbook set's command manager, returning its success; validation always passes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;    
using System.Globalization;
using System.Resources;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for Top10AutoFilterDialog.xaml
    /// </summary>
    internal partial class Top10AutoFilterDialog : UserControl, IDialogControl
    {
        Worksheet _worksheet;
        AutoFilter _autoFilter;
        /// <summary>
        /// Column index within the autofilter, used both to read the active filter and as the
        /// target of the command.
        /// </summary>
        int _columnIndex;

        ResourceManager resourceManager => ResourceManagers.FilterContextMenu;

        private FilterData GetFilterColumnData(int index)
        {
            return _autoFilter[index].GetFilterData();
        }

        #region constructor

        public Top10AutoFilterDialog(Worksheet worksheet, AutoFilter autoFilter, int columnIndex)
        {
            InitializeComponent();

            // Yu Gothic UI is used for culture LCID 1041 and Calibri for every other culture.
            this.FontFamily = new FontFamily((CultureInfo.CurrentCulture.LCID == 1041) ? "Yu Gothic UI" : "Calibri");

            _worksheet = worksheet;
            _autoFilter = autoFilter;            
            _columnIndex = columnIndex;

            BelnoRex spread = new BelnoRex();
            // Must come before Loaded: the handler sets SelectedIndex to 0 or 1, which needs the
            // two items added here.
            LocalizeGUIStrings();

            Loaded += Top10AutoFilterDialog_Loaded;
        }

        private void Top10AutoFilterDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Any active filter other than a Top10Filter, including none, gets the defaults in the
            // else branch.
            var filter = _autoFilter[_columnIndex].ActiveFilter;
            if (filter is Top10Filter)
            {
                Top10Filter topFilter = filter as Top10Filter;
                // Index 0 is Top and 1 is Bottom, matching the order in which LocalizeGUIStrings
                // adds the items.
                if (topFilter.TopOrder == true)
                {
                    cboOrder.SelectedIndex = 0;
                }
                else
                {
                    cboOrder.SelectedIndex = 1;
                }

                nudRank.Value = (double)topFilter.Value;

                // Index 1 is Percent and 0 is Items, as added in LocalizeGUIStrings.
                if (topFilter.FilterByPercent == true)
                {
                    cboItemType.SelectedIndex = 1;
                }
                else
                {
                    cboItemType.SelectedIndex = 0;
                }
            }
            else
            {
                cboOrder.SelectedIndex = 0;
                nudRank.Value = 10;
                cboItemType.SelectedIndex = 0;
            }
        }

        #endregion


        #region localization

        private void LocalizeGUIStrings()
        {
            lblTitle.Text = resourceManager.GetString("Dialog.Show");

            cboOrder.Items.Add(new ComboBoxItem() { Content = resourceManager.GetString("Dialog.Top") });
            cboOrder.Items.Add(new ComboBoxItem() { Content = resourceManager.GetString("Dialog.Bottom") });

            cboItemType.Items.Add(new ComboBoxItem() { Content = resourceManager.GetString("Dialog.Items") });
            cboItemType.Items.Add(new ComboBoxItem() { Content = resourceManager.GetString("Dialog.Percent") });
        }

        #endregion

        #region IDialogControl members

        ICommand IDialogControl.Command { get; set; }
        object IDialogControl.Value { get; set; }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // The host window cannot be resized and sizes itself to fit this content.
            Window wnd = (Window)dialog;
            wnd.ResizeMode = ResizeMode.NoResize;
            wnd.Title = resourceManager.GetString("Dialog.Top10Form");
            wnd.SizeToContent = SizeToContent.Width | SizeToContent.Height;
        }

        void IDialogControl.OnClosing()
        {
        }

        public void OnShown()
        {
        }

        bool IDialogControl.Execute()
        {
            // Convert.ToInt32 rounds to the nearest integer with ties going to even, so 10.5
            // becomes 10 and 11.5 becomes 12.
            int rank = Convert.ToInt32(nudRank.Value);

            AutoFilterOperator filterType;

            // Order 0 with type 0 gives Top10, and with any other type Top10Percent; any other
            // order gives Bottom10 or Bottom10Percent in the same way.
            if (cboOrder.SelectedIndex == 0)
            {
                filterType = cboItemType.SelectedIndex == 0 ? AutoFilterOperator.Top10 : AutoFilterOperator.Top10Percent;
            }
            else
            {
                filterType = cboItemType.SelectedIndex == 0 ? AutoFilterOperator.Bottom10 : AutoFilterOperator.Bottom10Percent;
            }

            // The rank and operator go into a FilterCommand with AutoFilterActions.None; running
            // it through the command manager against this worksheet's workbook yields the Success
            // returned to the caller.
            var command = new FilterCommand(_autoFilter, _columnIndex, AutoFilterActions.None, rank, filterType);
            CommandResult result = _worksheet.WorkbookSet.CommandManager.Execute(command, _worksheet.Workbook, true);
            return result.Success;
        }

        /// <summary>
        /// Nothing is checked here; the result of the command in Execute alone decides success.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        #endregion

    }
}
