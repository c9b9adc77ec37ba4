/*
 * Lets the user build a top or bottom filter on one pivot field: keep the top or bottom N items,
 * percent or sum, ranked by one of the table's data fields. The constructor fills the three combo
 * boxes from localized strings and from the table's data fields. When an existing filter is given,
 * it then presets the combos and the count from that filter. The hosting dialog calls
 * AttachToDialogWindow to size itself and to widen the data-field combo to its longest name, then
 * OnShown to focus the OK button. Execute turns the two combo indexes into a filter type and runs
 * a filter command through the workbook set's command manager.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// Interaction logic for PivotTableTop10Filter.xaml
    /// </summary>
    public partial class PivotTableTop10Filter : UserControl, IDialogControl
    {
        private BelnoRex _spread;

        private IPivotTable _pivotTable;

        /// <summary>
        /// The field being filtered: its Index goes to the filter command and its Name into the
        /// dialog title. The data field that ranks the items is chosen separately in cboDataField.
        /// </summary>
        private IPivotField _pivotField;

        /// <summary>
        /// Set only in AttachToDialogWindow and read by OnShown, so it stays null until a dialog
        /// has been attached.
        /// </summary>
        private DesignerDialog _designerDialog = null;

        public PivotTableTop10Filter()
        {
            this.InitializeComponent();
        }

        public PivotTableTop10Filter(BelnoRex spread, IPivotTable pivotTable, IPivotField pivotField, PivotFilterType type, IPivotFilter pivotFilter) : this()
        {
            this._spread = spread;
            this._pivotTable = pivotTable;
            this._pivotField = pivotField;
            // The count is bounded to 1 through int.MaxValue. The spinner is set to 10 further
            // down unless an existing filter supplies a count.
            numericUd.Minimum = 1;
            numericUd.Maximum = int.MaxValue;
            lblBy.Text = resourceManager.GetString("Dialog.labelBy");
            // Index order matters: for cboPosition 0 is top and 1 is bottom, and for cboType 0 is
            // items, 1 percent and 2 sum. The switch below and GetPivotFilterTypeFromSelection
            // both depend on this order.
            this.cboPosition.ItemsSource = new string[] { resourceManager.GetString("Dialog.Top"), resourceManager.GetString("Dialog.Bottom") };
            this.cboType.ItemsSource = new string[] { resourceManager.GetString("Dialog.Items"), resourceManager.GetString("Dialog.Percent"), resourceManager.GetString("Dialog.Sum") };
            LoadResource();
            int count = pivotTable.DataFields.Count;
            // With no data fields there is nothing to rank by, so all selection setup is skipped
            // and the combos, spinner and data-field list are left unset.
            if (count > 0)
            {
                // No existing filter means the defaults top and items, as for Top10Item; for
                // example Bottom10Percent selects position 1 and type 1.
                PivotFilterType filterType = pivotFilter?.FilterType ?? PivotFilterType.Top10Item;
                switch (filterType)
                {
                    case PivotFilterType.Bottom10Item:
                        this.cboType.SelectedIndex = 0;
                        this.cboPosition.SelectedIndex = 1;
                        break;

                    case PivotFilterType.Top10Percent:
                        this.cboPosition.SelectedIndex = 0;
                        this.cboType.SelectedIndex = 1;
                        break;

                    case PivotFilterType.Bottom10Percent:
                        this.cboPosition.SelectedIndex = 1;
                        this.cboType.SelectedIndex = 1;
                        break;

                    case PivotFilterType.Top10Sum:
                        this.cboPosition.SelectedIndex = 0;
                        this.cboType.SelectedIndex = 2;
                        break;

                    case PivotFilterType.Bottom10Sum:
                        this.cboPosition.SelectedIndex = 1;
                        this.cboType.SelectedIndex = 2;
                        break;

                    default:
                        this.cboPosition.SelectedIndex = 0;
                        this.cboType.SelectedIndex = 0;
                            break;
                }

                // Each item pairs the data field with its name, so the combo shows the name while
                // SelectedValue gives back the field that Execute needs.
                List<KeyValuePair<IPivotField, string>> comboSource = new List<KeyValuePair<IPivotField, string>>();
                cboDataField.DisplayMemberPath = "Value";
                cboDataField.SelectedValuePath = "Key";
                for (int i = 0; i < count; i++)
                {
                    IPivotField pvtf = pivotTable.DataFields[i];
                    comboSource.Add(new KeyValuePair<IPivotField, string>(pvtf, pvtf.Name));
                }
                cboDataField.ItemsSource = comboSource;
                numericUd.Value = 10;
                if (pivotFilter != null)
                {
                    // Restores the data field by matching its displayed name rather than by index.
                    this.cboDataField.Text = pivotFilter.DataField.Name;
                    // Only the first auto filter entry is read; its Criteria1 holds the stored
                    // count, converted to int for the spinner.
                    IFilter filter = pivotFilter.AutoFilter[0];
                    if (filter != null)
                    {
                        switch (pivotFilter.FilterType)
                        {
                            case PivotFilterType.Bottom10Item:
                            case PivotFilterType.Bottom10Percent:
                            case PivotFilterType.Bottom10Sum:
                                this.cboPosition.SelectedIndex = 1;
                                if (filter.Criteria1 != null)
                                {
                                    numericUd.Value = Convert.ToInt32(filter.Criteria1);
                                }
                                break;
                            case PivotFilterType.Top10Percent:
                            case PivotFilterType.Top10Sum:
                            case PivotFilterType.Top10Item:
                                this.cboPosition.SelectedIndex = 0;
                                if (filter.Criteria1 != null)
                                {
                                    numericUd.Value = Convert.ToInt32(filter.Criteria1);
                                }
                                break;
                        }
                    }
                    // Returning here keeps the restored data field from being replaced by the
                    // default first-field selection below.
                    return;
                }
                cboDataField.SelectedIndex = 0;
            }
        }

        #region Localization

        private void LoadResource()
        {
            grDescription.Header = resourceManager.GetString("Dialog.Top10Info");
        }

        private ResourceManager resourceManager { get => ResourceManagers.FilterContextMenu; }
        #endregion

        #region IDialogControl

        ICommand IDialogControl.Command { get; set; }

        object IDialogControl.Value { get; set; }

        /// <summary>
        /// Always accepts; the count is bounded only by the spinner's range.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        bool IDialogControl.Execute()
        {
            // The ranking is read from the two combos when OK is pressed; for example bottom (1)
            // with sum (2) gives Bottom10Sum.
            PivotFilterType filterType = GetPivotFilterTypeFromSelection(this.cboPosition.SelectedIndex, this.cboType.SelectedIndex);
            IPivotField field = ((KeyValuePair<IPivotField, string>)this.cboDataField.SelectedItem).Key;
            int itemCount = (int)numericUd.Value;
            // The spinner count goes in as the first criteria, with null for the second. The
            // field's Index names the field being filtered and the selected data field's Position
            // names the field it is ranked by.
            Command cmd = PivotTableCommand.Filter(_pivotTable, this._pivotField.Index, filterType, itemCount, null, ((IPivotField)this.cboDataField.SelectedValue).Position);
            var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook);
            return result.Success;
        }


        /// <summary>
        /// Maps a (position index, type index) pair to a filter type. Any pair not listed,
        /// including (0, 0) or an unselected -1, falls back to Top10Item.
        /// </summary>
        private PivotFilterType GetPivotFilterTypeFromSelection(int positionIndex, int typeIndex)
        {
            var filterMap = new Dictionary<(int, int), PivotFilterType>
            {
                { (1, 0), PivotFilterType.Bottom10Item },
                { (0, 1), PivotFilterType.Top10Percent },
                { (1, 1), PivotFilterType.Bottom10Percent },
                { (0, 2), PivotFilterType.Top10Sum },
                { (1, 2), PivotFilterType.Bottom10Sum }
            };

            return filterMap.TryGetValue((positionIndex, typeIndex), out var filterType) ? filterType : PivotFilterType.Top10Item;
        }

        void IDialogControl.OnClosing()
        {
        }
        void IDialogControl.OnShown()
        {
            // Requires AttachToDialogWindow to have run with a dialog first, since _designerDialog
            // is only set there.
            _designerDialog.buttonOk.Focus();
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                _designerDialog = (DesignerDialog)dialog;
                // The window sizes to its content, so widening the combo below is enough to grow
                // it.
                dialog.SizeToContent = SizeToContent.WidthAndHeight;
                dialog.ResizeMode = ResizeMode.NoResize;
                dialog.MinWidth = 488;
                dialog.MinHeight = 110;
                dialog.Title = string.Format(resourceManager.GetString("Dialog.TopTitle"), _pivotField.Name);
                double horizontalExpandWidth = PivotTableValueFilter.MeasureMaxWidthOfItem(cboDataField, this.cboDataField.ItemsSource as List<KeyValuePair<IPivotField, string>> ?? new List<KeyValuePair<IPivotField, string>>());
                // Adds 30 to the ceiling of the widest name: a name 187.3 wide gives 218, which
                // replaces a combo 150 wide but leaves one 250 wide alone. A combo with no fixed
                // width (NaN) fails the comparison and is left unchanged.
                int cboBoxWidth = (int)Math.Ceiling(horizontalExpandWidth) + 30;
                if (cboBoxWidth > cboDataField.Width)
                {
                    cboDataField.Width = cboBoxWidth;
                }
            }
        }
        #endregion
    }
}
