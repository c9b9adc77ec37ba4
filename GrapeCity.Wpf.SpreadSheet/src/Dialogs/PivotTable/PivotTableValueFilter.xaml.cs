/*
 * Lets the user filter a pivot field by comparing one data field's values against one or two
 * numbers, with operators from equals to not between. The constructor loads the operator list and
 * the data fields, and falls back to Equals when given a filter type outside that list. It also
 * restores the values of an existing filter of the same type. Choosing an operator shows the
 * second value box only for the two between operators. On OK, Execute runs ValidateValue, which
 * parses the texts into numbers or OLE dates held in _criteria1 and _criteria2, then runs a filter
 * command through the workbook set's command manager; MeasureMaxWidthOfItem is shared with the
 * top-ten dialog.
 */
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.Filters;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// Interaction logic for PivotTableValueFilter.xaml
    /// </summary>
    public partial class PivotTableValueFilter : UserControl, IDialogControl
    {
        private BelnoRex _spread;

        private IPivotTable _pivotTable;

        private IPivotField _pivotField;

        /// <summary>
        /// Filled with doubles by ValidateValue and read by Execute. _criteria2 stays null unless
        /// the operator is between or not between.
        /// </summary>
        private object _criteria1;

        private object _criteria2;

        private DesignerDialog _designerDialog = null;


        public PivotTableValueFilter()
        {
            this.InitializeComponent();
        }

        public PivotTableValueFilter(BelnoRex spread, IPivotTable pivotTable, IPivotField pivotField, PivotFilterType type, IPivotFilter pivotFilter) : this()
        {
            this._spread = spread;
            this._pivotTable = pivotTable;
            this._pivotField = pivotField;

            // Operators are pairs of a localized label and a filter type: the combo shows the Key,
            // and SelectedValue returns the filter type.
            this.cboType.DisplayMemberPath = "Key";
            this.cboType.SelectedValuePath = "Value";
            var operators = ValueOperator();
            // A type the list does not offer, such as a top-ten type, is replaced by Equals, so
            // the final SelectedValue assignment finds a matching item.
            if (!operators.Any(kv => kv.Value == type))
            {
                type = PivotFilterType.Equals;
            }
            this.cboType.ItemsSource = operators;
            // Selection is cleared and the handler attached before the type is assigned at the end
            // of the constructor. That final assignment therefore raises SelectionChanged, which
            // sets the second box's visibility.
            this.cboType.SelectedIndex = -1;
            this.cboType.SelectionChanged += CboType_SelectionChanged; ;
            LoadResource();
            int count = pivotTable.DataFields.Count;
            if (count > 0)
            {
                List<KeyValuePair<IPivotField, string>> comboSource = new List<KeyValuePair<IPivotField, string>>();
                cboDataField.DisplayMemberPath = "Value";
                cboDataField.SelectedValuePath = "Key";
                for (int i = 0; i < count; i++)
                {
                    IPivotField treeviewItem = pivotTable.DataFields[i];
                    comboSource.Add(new KeyValuePair<IPivotField, string>(treeviewItem, treeviewItem.Name));
                }
                cboDataField.ItemsSource = comboSource;
                // Stored values are restored only when the existing filter has the same type the
                // dialog opens with. Otherwise the first data field is chosen and the value boxes
                // stay empty.
                if (pivotFilter != null && pivotFilter.FilterType == type)
                {
                    cboDataField.Text = pivotFilter.DataField.Name;
                    object value = PivotTableLabelFilter.GetValue(pivotFilter.Value1);
                    if (value != null)
                    {
                        if (value != null)
                        {
                            this.txtValue1.Text = value.ToString();
                        }
                    }

                    // Only the between operators carry a second value.
                    if (type == PivotFilterType.Between || type == PivotFilterType.NotBetween)
                    {
                        value = PivotTableLabelFilter.GetValue(pivotFilter.Value2);
                        if (value != null)
                        {
                            if (value != null)
                            {
                                this.txtValue2.Text = value.ToString();
                            }
                        }
                    }
                }
                else
                {
                    cboDataField.SelectedIndex = 0;
                }
            }
            this.cboType.SelectedValue = type;
        }

        /// <summary>
        /// Accepts a number, a date or a time of day and returns it as a double. Null or empty text
        /// fails at once, and the out value should be ignored whenever the result is false.
        /// </summary>
        internal static bool IsValid(string text, out double value)
        {
            value = double.NaN;
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }

            // Numbers are tried first, under the current culture with NumberStyles.Any, so text
            // such as 1,000 under an English culture yields 1000 and never reaches the date path.
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
            {
                DateTime dt;
                // Dates are parsed with the invariant culture; NoCurrentDateDefault makes a
                // time-only text land on the first day of year 1 rather than today.
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowTrailingWhite
                  | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault, out dt))
                {
                    // Text with no date part falls below this tick threshold. Its time of day is
                    // added to the OLE base date, so 18:00 becomes 0.75.
                    if (dt.Ticks < 864000000000)  // time value
                    {
                        // time value isn't stored as double like date time
                        DateTime oleDate = new DateTime(1899, 12, 30);
                        DateTime currDate = oleDate.AddTicks(dt.TimeOfDay.Ticks);
                        value = currDate.ToOADate();
                    }
                    else
                    {
                        value = dt.ToOADate();
                        // OLE values of 1 or less, that is 1899-12-31 and earlier, are rejected.
                        if (value <= 1)
                        {
                            return false;
                        }
                        // Values below 61 are moved down by one: 1900-01-15 has OLE value 16 and
                        // is stored as 15, while 1900-03-01 (value 61) is kept as is.
                        if (value < 61)
                        {
                            value--;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the "and" label and the second box only for between and not between. A selection
        /// that is not an operator pair leaves the visibility unchanged.
        /// </summary>
        private void CboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.cboType.SelectedItem;
            if (item is KeyValuePair<string, PivotFilterType> kv)
            {
                var filterType = kv.Value;
                if (filterType == PivotFilterType.Between || filterType == PivotFilterType.NotBetween)
                {
                    this.lblAnd.Visibility = this.txtValue2.Visibility = Visibility.Visible;
                }
                else
                {
                    this.lblAnd.Visibility = this.txtValue2.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Measures each name in the combo's font family, style, weight, stretch and size at the
        /// control's DPI, and returns the widest. A null name is measured as empty, and an empty
        /// list gives 0.
        /// </summary>
        internal static double MeasureMaxWidthOfItem(ComboBox comboBox, List<KeyValuePair<IPivotField, string>> dataFieldList)
        {
            double maxWidth = 0;
            Typeface typeface = new Typeface(comboBox.FontFamily, comboBox.FontStyle, comboBox.FontWeight, comboBox.FontStretch);
            double pixelsPerDip = VisualTreeHelper.GetDpi(comboBox).PixelsPerDip;
            foreach (KeyValuePair<IPivotField, string> item in dataFieldList)
            {
                FormattedText formattedText = new FormattedText(item.Value??String.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, comboBox.FontSize, Brushes.Black, pixelsPerDip);
                if (formattedText.Width > maxWidth)
                {
                    maxWidth = formattedText.Width;
                }
                if (formattedText.Width > maxWidth)
                {
                    maxWidth = formattedText.Width;
                }
            }
            return maxWidth;

        }

        #region Localization

        private void LoadResource()
        {
            lblAnd.Text = resourceManager.GetString("Dialog.labelAnd");
            grDescription.Header = resourceManager.GetString("Dialog.ValueInfo");
        }


        /// <summary>
        /// List order is the order shown in the combo; the constructor also checks the requested
        /// type against these values.
        /// </summary>
        private List<KeyValuePair<string, PivotFilterType>> ValueOperator()
        {
            return new List<KeyValuePair<string, PivotFilterType>>()
                {
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.Equals"), PivotFilterType.Equals),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.NotEqual"), PivotFilterType.NotEquals),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.IsGreaterThan"), PivotFilterType.GreaterThan),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.IsGreaterThanOrEqualTo"), PivotFilterType.GreaterThanOrEqual),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.IsLessThan"), PivotFilterType.LessThan),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.IsLessThanOrEqualTo"), PivotFilterType.LessThanOrEqual),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.Between"), PivotFilterType.Between),
                    new KeyValuePair<string, PivotFilterType>(resourceManager.GetString("DialogOperator.NotBetween"), PivotFilterType.NotBetween)
                };
        }

        private ResourceManager resourceManager { get => ResourceManagers.FilterContextMenu; }
        #endregion


        #region IDialogControl

        ICommand IDialogControl.Command { get; set; }

        object IDialogControl.Value { get; set; }

        /// <summary>
        /// Parses txtValue1, and txtValue2 for the between operators, into _criteria1 and
        /// _criteria2. Both are cleared first, so a failed run leaves no earlier value behind for
        /// Execute.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            var query = this.txtValue1.Text?.Trim();
            _criteria1 = null;
            _criteria2 = null;
            PivotFilterType operatorType;
            object criteriaType = this.cboType.SelectedItem;
            KeyValuePair<string, PivotFilterType> kv;
            if (criteriaType is KeyValuePair<string, PivotFilterType>)
            {
                kv = (KeyValuePair<string, PivotFilterType>)criteriaType;
                operatorType = kv.Value;
            }
            else
            {
                // When no operator is selected it is treated as Equals, so only the first value is
                // checked.
                operatorType = PivotFilterType.Equals;
            }
            double criteria1;
            if (!IsValid(query, out criteria1))
            {
                // On bad input it shows the message, focuses the box that failed and returns
                // false.
                MessageBox.Show(resourceManager.GetString("Dialog.NumberInvalidMessage"), ResourceManagers.Constants.DefaultDialogTitle);
                txtValue1.Focus();
                return false;
            }
            _criteria1 = criteria1;
            if (operatorType == PivotFilterType.Between || operatorType == PivotFilterType.NotBetween)
            {
                var query2 = this.txtValue2.Text?.Trim();
                double criteria2;
                if (IsValid(query2, out criteria2))
                {
                    _criteria2 = criteria2;
                }
                else
                {
                    MessageBox.Show(resourceManager.GetString("Dialog.NumberInvalidMessage"), ResourceManagers.Constants.DefaultDialogTitle);
                    txtValue2.Focus();
                    return false;
                }
            }

            return true;
        }

        bool IDialogControl.Execute()
        {
            // Validation runs again here, so the criteria match the current text even when the
            // host never called ValidateValue.
            if (!((IDialogControl)this).ValidateValue())
            {
                return false;
            }

            PivotFilterType filterType = (PivotFilterType)this.cboType.SelectedValue;
            // The filtered field is passed by its Index and the compared data field by its
            // Position. _criteria2 is null for single-value operators.
            Command cmd = PivotTableCommand.Filter(_pivotTable, this._pivotField.Index, filterType, _criteria1, _criteria2, ((IPivotField)this.cboDataField.SelectedValue).Position);
            var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook);
            return result.Success;
        }

        void IDialogControl.OnClosing()
        {
        }
        void IDialogControl.OnShown()
        {
            txtValue1.Focus();
            // Selecting all lets typing replace a restored value.
            txtValue1.SelectAll();
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                _designerDialog = (DesignerDialog)dialog;
                // Unlike the top-ten dialog, this window has a fixed size, so any growth of the
                // combo must be added to the window width by hand.
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.ResizeMode = ResizeMode.NoResize;
                dialog.Width = 576;
                dialog.Height = 140;
                dialog.MinWidth = 576;
                dialog.MinHeight = 140;
                dialog.Title = string.Format(resourceManager.GetString("Dialog.ValueTitle"), _pivotField.Name);
                double horizontalExpandWidth = MeasureMaxWidthOfItem(cboDataField, this.cboDataField.ItemsSource as List<KeyValuePair<IPivotField, string>> ?? new List<KeyValuePair<IPivotField, string>>());
                int cboBoxWidth = (int)Math.Ceiling(horizontalExpandWidth) + 30;
                // For example, a combo 150 wide and a widest name needing 218 adds 68, taking the
                // window from 576 to 644. A combo with no fixed width (NaN) fails the comparison
                // and nothing changes.
                if (cboBoxWidth > cboDataField.Width)
                {
                    dialog.Width += cboBoxWidth - (double)cboDataField.Width;
                    cboDataField.Width = cboBoxWidth;
                }
            }
        }
        #endregion
    }
}
