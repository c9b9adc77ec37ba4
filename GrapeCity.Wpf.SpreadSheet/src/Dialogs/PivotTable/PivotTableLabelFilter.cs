/*
 * Runs the dialog that sets a label or date filter on a pivot field. The constructor picks date or
 * text mode from the requested filter type, fills the operator combo box, and pre-fills the value
 * boxes from an existing filter of the same type. Changing the operator shows or hides the second
 * value box for the between operators. When the host dialog calls Execute, ValidateValue first
 * turns date text into spreadsheet serials stored in DateValue1 and DateValue2. Execute then reads
 * those fields, or the raw text in text mode, to build a filter command that the workbook's
 * command manager runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Spreadsheet.Dialogs;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// PivotTableLabelFilter.xaml 的交互逻辑
    /// </summary>
    public partial class PivotTableLabelFilter : UserControl, IDialogControl
    {
        /// <summary>
        /// Host spreadsheet control, used for workbook formatters, format options and the command
        /// manager.
        /// </summary>
        private BelnoRex _spread;
        private IPivotTable _pivotTable;
        private IPivotField _pivotField;
        /// <summary>
        /// True for every filter type outside the fourteen text operators in the constructor's
        /// switch. It decides the operator list, which controls are visible, how values are parsed
        /// and stored, the description header and the dialog height and title.
        /// </summary>
        private bool _isDate;
        /// <summary>
        /// Formatter for built-in format 14, used to show date values in the value boxes. Time-only
        /// values instead use the format 21 formatter built in the constructor.
        /// </summary>
        private IFormatter _formatter;
        /// <summary>
        /// True only for a group field that is not a calculated group. Such a field gets the
        /// shorter operator list without the begins, ends and contains operators.
        /// </summary>
        private bool _isGroupField = false;
        /// <summary>
        /// Spreadsheet serials written by ValidateValue and read by Execute. Execute always
        /// validates first, so these fields match the current text whenever they are used.
        /// </summary>
        private double DateValue1;
        private double DateValue2;
        private DesignerDialog _designerDialog;
               
        public PivotTableLabelFilter()
        {
            InitializeComponent();
        }

        public PivotTableLabelFilter(BelnoRex spread, IPivotTable pivotTable, IPivotField pivotField, PivotFilterType type,IPivotFilter pivotFilter) :this()
        {
            _pivotTable = pivotTable;
            _pivotField = pivotField;

            bool isCalculatedGroup;

            // Both conditions must hold: a calculated group counts as a plain field and keeps the
            // full text operator list.
            _isGroupField = UIHelper.IsGroupField(pivotField, out int baseFieldIndex, out isCalculatedGroup) && !isCalculatedGroup;

            cboType.DisplayMemberPath = "Key";
            cboType.SelectedValuePath = "Value";
            _formatter = BuiltInNumberFormats.GetBuiltInFormatter(spread.Workbook, 14);
            var builtInFormatter = BuiltInNumberFormats.GetBuiltInFormatter(spread.Workbook, 21);

            var labelField = _isGroupField ? pivotField.PivotTable.PivotFields[baseFieldIndex] : pivotField;
            var itemfilterType = type;
            // The mode follows the requested type, not the field's data. Any type not listed here,
            // such as DateEquals, puts the dialog in date mode.
            switch (itemfilterType)
            {
                case PivotFilterType.Equals:
                case PivotFilterType.NotEquals:
                case PivotFilterType.BeginsWith:
                case PivotFilterType.DoesNotBeginWith:
                case PivotFilterType.EndsWith:
                case PivotFilterType.DoesNotEndWith:
                case PivotFilterType.Contains:
                case PivotFilterType.DoesNotContain:
                case PivotFilterType.IsAfter:
                case PivotFilterType.IsAfterOrEqualTo:
                case PivotFilterType.IsBefore:
                case PivotFilterType.IsBeforeOrEqualTo:
                case PivotFilterType.Between:
                case PivotFilterType.NotBetween:
                    _isDate = false;
                    break;
                default:
                    _isDate = true;
                    break;
            }
            _spread = spread;
            btnFirstCalendar.Visibility = _isDate ? Visibility.Visible : Visibility.Collapsed;
            // Must run after _isDate is set, because the description header text depends on it.
            LoadResource();
            if (_isDate)
            {
                // A requested type missing from the list is replaced by the list's first operator.
                // That way, setting SelectedValue near the end of the constructor always finds an
                // item.
                var kvList = DateOperator();
                var expressionFind = kvList.Any(kv => kv.Value == type);
                if (!expressionFind)
                    type = PivotFilterType.DateEquals;
                cboType.ItemsSource = kvList;
                chkWholeDays.Visibility = Visibility.Visible;
                lbl1.Visibility = Visibility.Collapsed;
                lbl2.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Group fields get the list without the string-matching operators, so a Contains
                // request on a group field falls back to Equals.
                var kvList = TextOperator(_isGroupField);
                var expressionFind = kvList.Any(kv => kv.Value == type);
                if (!expressionFind)
                    type = PivotFilterType.Equals;
                cboType.ItemsSource = kvList;
                chkWholeDays.Visibility = Visibility.Collapsed;
                lbl1.Visibility = Visibility.Visible;
                lbl2.Visibility = Visibility.Visible;
                btnFirstCalendar.Visibility = _isDate ? Visibility.Visible : Visibility.Collapsed;
                // In text mode the calendar button is hidden, so the second box is widened by the
                // button's width plus margins to take its space.
                txtValue2.Width += btnFirstCalendar.Width + btnFirstCalendar.Margin.Left + btnFirstCalendar.Margin.Right;
            }

            // Pre-filling happens only when the existing filter has the same type as the one
            // finally chosen. If the requested type fell back to the first operator, the old
            // values are not shown.
            if (pivotFilter != null&&pivotFilter.FilterType==type)
            {
                // Adds the date-time flag to the workbook's own format options so date values are
                // rendered as dates.
                var formatOption = _spread.WorkbookInternal.FormatOptions | FormatOptions.FormatDateTime;
                chkWholeDays.IsChecked = pivotFilter.WholeDayFilter;
                //Value 1
                var seObj = GetValue(pivotFilter.Value1);
                if (seObj != null)
                {
                    if (_isDate)
                    {
                        if (seObj is DateTime)
                        {
                            var date = (DateTime)seObj;
                            txtValue1.Text = _formatter.Format(date, formatOption).Text;
                        }
                        else if (seObj is double)
                        {
                            var dValue = (double)seObj;
                            // TryToDate is used only as a range check here. A number that does not
                            // convert to a date leaves the box empty.
                            if (CalcHelper.TryToDate(dValue, false, false, out _))
                            {
                                // Serials in the range 0 up to but not including 1 carry only a
                                // time of day, so they use the format 21 formatter. For example,
                                // 0.5 is shown as a time rather than as a date.
                                if (dValue < 1 && dValue >= 0)
                                    txtValue1.Text = builtInFormatter.Format(dValue, formatOption).Text;
                                else
                                    txtValue1.Text = _formatter.Format(dValue, formatOption).Text;
                            }
                        }
                        else if (seObj is string)
                        {
                            var sValue = (string)seObj;
                            // Text that parses as a number is treated as a date serial.
                            // Non-numeric text leaves the box empty.
                            if (double.TryParse(sValue, out double result))
                            {
                                if (CalcHelper.TryToDate(result, false, false, out var date))
                                {
                                    txtValue1.Text = _formatter.Format(date, formatOption).Text;
                                }
                            }
                        }
                    }
                    else
                    {
                        // In text mode any stored value, whether number, text or logical, is shown
                        // through its ToString.
                        txtValue1.Text = seObj.ToString();
                    }
                }


                //Value 2
                if (type == PivotFilterType.DateBetween || type == PivotFilterType.DateNotBetween || type == PivotFilterType.Between || type == PivotFilterType.NotBetween)
                {
                    // The second value is read only for the between operators, matching when the
                    // second box is visible.
                    var se2Obj = GetValue(pivotFilter.Value2);
                    if (se2Obj != null)
                    {
                        if (_isDate)
                        {
                            if (se2Obj is DateTime)
                            {
                                var date = (DateTime)se2Obj;
                                txtValue2.Text = _formatter.Format(date, formatOption).Text;
                            }
                            else if (se2Obj is double)
                            {
                                var dValue = (double)se2Obj;
                                if (CalcHelper.TryToDate(dValue, false, false, out _))
                                {
                                    if (dValue < 1 && dValue > 0)
                                        txtValue2.Text = builtInFormatter.Format(dValue, formatOption).Text;
                                    else
                                        txtValue2.Text = _formatter.Format(dValue, formatOption).Text;
                                }
                            }
                            else if (se2Obj is string)
                            {
                                var sValue = (string)se2Obj;
                                if (double.TryParse(sValue, out double result))
                                {
                                    if (CalcHelper.TryToDate(result, false, false, out _))
                                    {
                                        txtValue2.Text = _formatter.Format(result, formatOption).Text;
                                    }
                                }
                            }
                        }
                        else
                        {
                            txtValue2.Text = se2Obj.ToString();
                        }
                    }
                }
            }
            // The selection is set before the handler is attached, so setting it does not fire the
            // handler. The direct call that follows then sets the second box's visibility for the
            // starting operator.
            cboType.SelectedValue = type;

            cboType.SelectionChanged += CboType_SelectedIndexChanged;
            CboType_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Parses text with the current culture and returns its spreadsheet serial in dateSerial; shows a
        /// message box and returns false when the text is empty, unparsable, not past the first
        /// serial, or not greater than lowerBound; dateSerial stays double.MinValue on every early failure.
        /// </summary>
        private bool IsDateValid(string text, double lowerBound, out double dateSerial)
        {
            dateSerial = double.MinValue;

            // NoCurrentDateDefault makes a time-only entry such as "6:00" parse with a date part
            // of 0001-01-01, rather than today's date.
            if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowTrailingWhite | System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.NoCurrentDateDefault, out var datetime))
            {
                // 864000000000 ticks is one day, so this branch catches the time-only case. The
                // time is added to 1899-12-30, which is OLE serial 0, giving a fraction: "6:00"
                // becomes 0.25.
                if (datetime.Ticks < 864000000000)
                {
                    var date = new DateTime(1899, 12, 30);
                    date = date.AddTicks(datetime.TimeOfDay.Ticks);
                    dateSerial = date.ToOADate();
                }
                else
                {
                    // ToOADate counts 1899-12-30 as 0, so 1900-01-01 is 2. Below 61 one is
                    // subtracted, so 1900-01-01 becomes 1, while 1900-03-01 stays 61. A serial of
                    // 1 or less (1899-12-31 or earlier) is refused.
                    dateSerial = datetime.ToOADate();
                    if (dateSerial > 1)
                    {
                        //if 1/1/1900 ,return  1 turn into 1/1/1900, return 2.
                        if (dateSerial < 61)
                            dateSerial = dateSerial - 1;
                    }
                    else
                    {
                        MessageBox.Show(resourceManager.GetString(@"Dialog.DateInvalidMessage"), GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle);
                        return false;
                    }
                }
                // The value must be strictly greater than lowerBound, so an end date equal to the start
                // date is refused; the first value passes double.MinValue, which any real date
                // exceeds.
                if (dateSerial > lowerBound)
                    return true;
                else
                {
                    MessageBox.Show(resourceManager.GetString(@"Dialog.Error_EndGreaterThanStart"), GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle);
                    return false;
                }
            }
            // Reached for empty text or text the current culture cannot parse as a date.
            MessageBox.Show(resourceManager.GetString(@"Dialog.DateInvalidMessage"), GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle);
            return false;

        }
        /// <summary>
        /// All labels, operator names, titles and messages in this dialog come from the filter
        /// context menu resources.
        /// </summary>
        private System.Resources.ResourceManager resourceManager
        {
            get { return ResourceManagers.FilterContextMenu; }
        }


        /// <summary>
        /// Date operators in display order. Keys are the localized labels shown by the combo box,
        /// and values are the filter types it returns. The first item, DateEquals, is the fallback
        /// choice in the constructor.
        /// </summary>
        private List<KeyValuePair<string, PivotFilterType>> DateOperator()
        {

            return new List<KeyValuePair<string, PivotFilterType>>
            {
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Equals"),PivotFilterType.DateEquals),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.NotEqual"),PivotFilterType.DateNotEquals),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsBefore"),PivotFilterType.DateIsBefore),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsBeforeOrEqualTo"),PivotFilterType.DateIsBeforeOrEqualTo),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsAfter"),PivotFilterType.DateIsAfter),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsAfterOrEqualTo"),PivotFilterType.DateIsAfterOrEqualTo),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Between"),PivotFilterType.DateBetween),
                new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.NotBetween"),PivotFilterType.DateNotBetween)
            };

        }

        /// <summary>
        /// The group list keeps only the comparison and between operators. The full list adds the
        /// six begins, ends and contains operators. IsAfter and IsBefore are labeled as
        /// greater-than and less-than, and Equals is first in both lists, which makes it the
        /// text-mode fallback.
        /// </summary>
        private List<KeyValuePair<string, PivotFilterType>> TextOperator(bool hasGroup)
        {
            if (hasGroup)
            {
                return new List<KeyValuePair<string, PivotFilterType>>
                {
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Equals"),PivotFilterType.Equals),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.NotEqual"),PivotFilterType.NotEquals),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsGreaterThan"),PivotFilterType.IsAfter),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsGreaterThanOrEqualTo"),PivotFilterType.IsAfterOrEqualTo),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsLessThan"),PivotFilterType.IsBefore),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsLessThanOrEqualTo"),PivotFilterType.IsBeforeOrEqualTo),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Between"),PivotFilterType.Between),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.NotBetween"),PivotFilterType.NotBetween),
                };
            }
            else
            {
                return new List<KeyValuePair<string, PivotFilterType>>
                {
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Equals"),PivotFilterType.Equals),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.NotEqual"),PivotFilterType.NotEquals),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsGreaterThan"),PivotFilterType.IsAfter),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsGreaterThanOrEqualTo"),PivotFilterType.IsAfterOrEqualTo),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsLessThan"),PivotFilterType.IsBefore),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.IsLessThanOrEqualTo"),PivotFilterType.IsBeforeOrEqualTo),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.BeginsWith"),PivotFilterType.BeginsWith),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.DoesNotBeginWith"),PivotFilterType.DoesNotBeginWith),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.EndsWith"),PivotFilterType.EndsWith),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.DoesNotEndWith"),PivotFilterType.DoesNotEndWith),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Contains"),PivotFilterType.Contains),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.DoesNotContain"),PivotFilterType.DoesNotContain),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.Between"),PivotFilterType.Between),
                    new KeyValuePair<string,PivotFilterType>(resourceManager.GetString("DialogOperator.NotBetween"),PivotFilterType.NotBetween),
                };
            }

        }

        /// <summary>
        /// Fills the static texts. The two description labels are set in both modes but shown only
        /// in text mode.
        /// </summary>
        private void LoadResource()
        {
            this.grDescription.Header = _isDate ? resourceManager.GetString("Dialog.DateInfo") : resourceManager.GetString("Dialog.LabelInfo");
            lbl1.Text = resourceManager.GetString("Dialog.labelDes1");
            lbl2.Text = resourceManager.GetString("Dialog.labelDes2");
            lblAnd.Text = resourceManager.GetString(@"Dialog.labelAnd");
            chkWholeDays.Content = resourceManager.GetString("Dialog.WholeDays");
        }

        /// <summary>
        /// Also called directly by the constructor with null arguments, so it must not read sender
        /// or e. The cast relies on an item being selected, since unboxing a null SelectedValue
        /// throws.
        /// </summary>
        private void CboType_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            var type = (PivotFilterType)cboType.SelectedValue;
            if (type == PivotFilterType.DateBetween || type == PivotFilterType.DateNotBetween || type == PivotFilterType.Between || type == PivotFilterType.NotBetween)
            {
                // The second calendar button appears only in date mode. In text mode the widened
                // second box fills its place.
                lblAnd.Visibility = txtValue2.Visibility = Visibility.Visible;
                btnSecondCalendar.Visibility = _isDate ? Visibility.Visible : Visibility.Collapsed;

            }
            else
            {
                btnSecondCalendar.Visibility = Visibility.Collapsed;
                lblAnd.Visibility = txtValue2.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Converts a stored condition value to a plain object according to its value type. It
        /// returns null for a null input or for any type other than the five handled. The
        /// constructor then leaves the matching box empty.
        /// </summary>
        internal static object GetValue(IReadonlyPrimitiveValue conditionValue)
        {
            if (conditionValue == null)
            {
                return null;
            }

            switch (conditionValue.ValueType)
            {
                case PrimitiveValueType.Logical:
                    return conditionValue.GetLogical(null, true);
                case PrimitiveValueType.Number:
                    return conditionValue.GetNumber(null, true);
                case PrimitiveValueType.Text:
                    return conditionValue.GetText(null, true);
                case PrimitiveValueType.Error:
                    return conditionValue.GetError(null);
                case PrimitiveValueType.Date:
                    return conditionValue.GetDate(null, true);
            }

            return null;
        }

        /// <summary>
        /// Before the picker opens, it is seeded from its text box so it starts on the typed date.
        /// The change handler is detached during the assignment so that the programmatic set does
        /// not rewrite the text. Empty or unparsable text leaves the picker as it was.
        /// </summary>
        private void btnDatePicker_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var btn = sender as DatePicker;
            if (btn != null)
            {
                TextBox txt;
                // Any picker other than the first one is treated as belonging to the second box.
                if (btn == btnFirstCalendar)
                    txt = txtValue1;
                else
                    txt = txtValue2;
                if (!string.IsNullOrEmpty(txt.Text) &&DateTime.TryParse(txt.Text, out var date))
                {
                    btn.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(btnDatePicker_SelectedDateChanged);
                    btn.SelectedDate = date;
                    btn.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(btnDatePicker_SelectedDateChanged);
                }
            }
        }

        /// <summary>
        /// Writes a date chosen in the picker into the matching box, using the same built-in format
        /// 14 as _formatter.
        /// </summary>
        private void btnDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var btn = sender as DatePicker;
            if (btn != null)
            {
                TextBox txt;
                if (btn == btnFirstCalendar)
                    txt = txtValue1;
                else
                    txt = txtValue2;
                var formatter = BuiltInNumberFormats.GetBuiltInFormatter(_spread.Workbook, 14);
                txt.Text = formatter.Format(btn.SelectedDate.Value).Text;
            }
        }

        #region IDialogControl Members

        ICommand IDialogControl.Command { get; set; }

        object IDialogControl.Value { get; set; }

        /// <summary>
        /// Text mode always passes, and its values are sent as typed. In date mode the first box is
        /// checked with no lower bound. For between operators the second box must then be strictly
        /// greater: a start of 45000 with an end of 45000 fails. The failing box gets focus.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            var text1 = txtValue1.Text;
            var text2 = txtValue2.Text;
            var type = (PivotFilterType)cboType.SelectedValue;

            if (_isDate)
            {
                if (!IsDateValid(text1, double.MinValue, out DateValue1))
                {
                    this.txtValue1.Focus();
                    return false;
                }
                if (type == PivotFilterType.DateBetween || type == PivotFilterType.DateNotBetween || type == PivotFilterType.Between || type == PivotFilterType.NotBetween)
                {
                    if (!IsDateValid(text2, DateValue1, out DateValue2))
                    {
                        this.txtValue2.Focus();
                        return false;
                    }
                }
            }
            return true;
        }

        bool IDialogControl.Execute()
        {
            if (!(this as IDialogControl).ValidateValue())
                return false;
            var wholeDayFilter = false;
            var type = (PivotFilterType)cboType.SelectedValue;
            // The whole-day flag is honored only when the checkbox is visible, which happens only
            // in date mode.
            if (chkWholeDays.IsVisible)
            {
                if (chkWholeDays.IsChecked.GetValueOrDefault())
                {
                    wholeDayFilter = true;
                }
            }
            var text1 = txtValue1.Text;
            var text2 = txtValue2.Text;
            // Text values are sent as strings, with null turned into an empty string. In date mode
            // this value is replaced by the validated serial.
            object value1 = string.IsNullOrEmpty(text1) ? "" : text1;
            // Stays null for every operator that is not a between operator, so the command gets no
            // second value.
            object value2 = null;
            if (_isDate)
            {
                value1 = DateValue1;
                if (type == PivotFilterType.DateBetween || type == PivotFilterType.DateNotBetween || type == PivotFilterType.Between || type == PivotFilterType.NotBetween)
                {
                    value2 = DateValue2;
                }
            }
            else
            {
                if (type == PivotFilterType.DateBetween || type == PivotFilterType.DateNotBetween || type == PivotFilterType.Between || type == PivotFilterType.NotBetween)
                {
                    value2 = string.IsNullOrEmpty(text2) ? "" : text2;
                }
            }
            // The filter targets the field by its index in the pivot table, with the chosen type,
            // values and whole-day flag.
            var cmd = PivotTableCommand.Filter(this._pivotTable, this._pivotField.Index, type, value1, value2, -1, wholeDayFilter);
            // Runs through the workbook set's command manager. Execute returns the command's
            // Success flag to the dialog host.
            var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook, true);
            return result.Success;
        }

        void IDialogControl.OnClosing()
        {
        }

        /// <summary>
        /// Selecting all of the first box lets typing replace a pre-filled value at once.
        /// </summary>
        void IDialogControl.OnShown()
        {
            txtValue1.Focus();
            txtValue1.SelectAll();
        }

        /// <summary>
        /// Keeps the designer dialog and gives it a fixed, non-resizable size. Text mode is 10
        /// units taller because the two description labels are visible there. The title resource is
        /// formatted with the pivot field's name.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                _designerDialog = (DesignerDialog)dialog;
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.ResizeMode = ResizeMode.NoResize;
                dialog.Width = 491;
                dialog.Height = _isDate ? 158 : 168;
                dialog.MinWidth = 491;
                dialog.MinHeight = _isDate ? 158 : 168;

                dialog.Title = string.Format(_isDate ? resourceManager.GetString(@"Dialog.DateTitle") : resourceManager.GetString(@"Dialog.LabelTitle"), _pivotField.Name);
            }
        }
        #endregion
    }
}
