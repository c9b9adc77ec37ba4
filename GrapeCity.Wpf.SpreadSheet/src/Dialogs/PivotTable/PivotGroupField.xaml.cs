/*
 * Builds and runs a pivot-table "group field" dialog that groups a field either by a numeric
 * interval or by date periods. Once the host calls AttachToDialogWindow, the Loaded handler fills
 * the period list from resources, reads the field's current grouping through PivotTableHelper, and
 * then wires the change handlers. LoadData picks date or numeric mode, and that mode decides which
 * controls are visible. When the user confirms, Execute runs ValidateValue and turns the inputs
 * into a PivotTableCommand.Group command. That command is executed through the workbook set's
 * CommandManager. The _isUpdating flag stops the auto check boxes and their text boxes from
 * re-triggering each other.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// Interaction logic for PivotGroupField.xaml
    /// </summary>
    internal partial class PivotGroupField : UserControl, IDialogControl
    {
        /// <summary>
        /// Set by AttachToDialogWindow and used without a null check by LoadResources and
        /// lstPeriods_SelectionChanged, so the dialog must be attached before the control's Loaded
        /// event fires.
        /// </summary>
        private DesignerDialog _designerDialog;
        private BelnoRex _spread;
        private IPivotTable _pivotTable;
        /// <summary>
        /// Only the index is kept; LoadData looks the field up again in _pivotTable.PivotFields.
        /// </summary>
        private int _fieldIndex;
        /// <summary>
        /// Auto bounds from GetGroupFieldSettings, stored only in numeric mode and written back
        /// into the text box when its auto check box is checked.
        /// </summary>
        private double _autoStartValue;
        private double _autoEndValue;
        /// <summary>
        /// True selects date grouping (period list plus day count); false selects the numeric "by"
        /// interval.
        /// </summary>
        private bool _isDate;
        /// <summary>
        /// Re-entrancy guard: set while a handler changes a linked control, so the handler for that
        /// control returns at once.
        /// </summary>
        private bool _isUpdating;

        public PivotGroupField(BelnoRex spread, IPivotField field)
        {
            InitializeComponent();
            this._spread = spread;
            this._fieldIndex = field.Index;
            this._pivotTable = field.PivotTable;
        }

        private System.Resources.ResourceManager resourceManager
        {
            get { return ResourceManagers.PivotGroupField; }
        }

        public ICommand Command { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Returns false and leaves the pivot table unchanged when validation fails; ValidateValue
        /// has already shown the warning in that case.
        /// </summary>
        public bool Execute()
        {
            if (ValidateValue())
            {
                double? start = null;
                // A checked auto box passes null for that bound. Otherwise the already validated
                // text is parsed again, so the IsValid result can be ignored here.
                if (this.chkStart.IsChecked != true)
                {
                    double startValue;
                    PivotTableValueFilter.IsValid(txtStart.Text, out startValue);
                    start = startValue;
                }
                double? end = null;
                if (this.chkEnd.IsChecked != true)
                {
                    double endValue;
                    PivotTableValueFilter.IsValid(txtEnd.Text, out endValue);
                    end = endValue;
                }
                double by;
                PivotGroupPeriods[] periods;
                // Date mode takes the interval from the day spinner and the periods from the
                // selected list items. Numeric mode parses the "by" text and passes no periods.
                if (_isDate)
                {
                    by = (double)this.nudDays.Value.Value;
                    periods = this.lstPeriods.SelectedItems.Cast<Tuple<PivotGroupPeriods, string>>().Select(item => item.Item1).ToArray();
                }
                else
                {
                    PivotTableValueFilter.IsValid(this.txtBy.Text, out by);
                    periods = null;
                }
                // The group command applies to the active sheet's current selection, not to the
                // field this dialog was built from.
                GrapeCity.Spreadsheet.Commands.Command cmd = PivotTableCommand.Group(this._spread.ActiveSheet.Selection, start, end, by, periods);
                this._spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, this._spread.Workbook, true);
                return true;
            }
            return false;
        }

        public void OnClosing()
        {

        }

        public void OnShown()
        {
            this.txtStart.Focus();
            this.txtStart.SelectAll();
        }

        /// <summary>
        /// Checks fields in a fixed order: start, end, end greater than start, then the day count
        /// or the "by" interval. The first failure sets a resource key and focuses the offending
        /// control; checking stops there, so only one warning is shown. Example: start "10" and end
        /// "5" both parse, 5 &lt;= 10, so the key is "Error.Number.EndMustBeGreaterThanStart" and
        /// the end box gets focus. The start and end texts are checked even when the auto boxes are
        /// ticked, because LoadData fills them with the auto values.
        /// </summary>
        public bool ValidateValue()
        {
            string message = null;

            string txt = this.txtStart.Text;
            if (string.IsNullOrEmpty(txt))
            {
                message = "Error.Number.Invalid";
                this.txtStart.Focus();
            }
            else
            {
                double start;
                if (!PivotTableValueFilter.IsValid(txt, out start))
                {
                    message = "Error.Number.EntryNotAllowed";
                    this.txtStart.Focus();
                }
                else
                {
                    txt = this.txtEnd.Text;
                    if (string.IsNullOrEmpty(txt))
                    {
                        message = "Error.Number.Invalid";
                        this.txtEnd.Focus();
                    }
                    else
                    {
                        double end;
                        if (!PivotTableValueFilter.IsValid(txt, out end))
                        {
                            message = "Error.Number.EntryNotAllowed";
                            this.txtEnd.Focus();
                        }
                        else if (end <= start)
                        {
                            message = "Error.Number.EndMustBeGreaterThanStart";
                            this.txtEnd.Focus();
                        }
                        else
                        {
                            if (_isDate)
                            {
                                txt = this.nudDays.Text;
                                // The spinner is disabled unless Days is the only selected period,
                                // so focus is moved to it only when it is enabled.
                                bool isFocusable = this.nudDays.IsEnabled;
                                int days;
                                if (string.IsNullOrEmpty(txt))
                                {
                                    message = "Error.Number.Invalid";
                                    if (isFocusable)
                                    {
                                        this.nudDays.Focus();
                                    }
                                }
                                else if (!int.TryParse(txt, out days))
                                {
                                    message = "Error.Number.IntegerInvalid";
                                    if (isFocusable)
                                    {
                                        this.nudDays.Focus();
                                    }
                                }
                                else if (days < 1 || days > short.MaxValue)
                                {
                                    message = "Error.Number.OutOfRange";
                                    if (isFocusable)
                                    {
                                        this.nudDays.Focus();
                                    }
                                }
                            }
                            else
                            {
                                string tbby = this.txtBy.Text;
                                double by;
                                if (string.IsNullOrEmpty(tbby))
                                {
                                    message = "Error.Number.Invalid";
                                    this.txtBy.Focus();
                                }
                                else if (!PivotTableValueFilter.IsValid(tbby, out by))
                                {
                                    message = "Error.Number.EntryNotAllowed";
                                    this.txtBy.Focus();
                                }
                                else if (by <= 0)
                                {
                                    message = "Error.Number.MustBeGreaterThanZero";
                                    this.txtBy.Focus();
                                }
                            }
                            if (message == null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // The message key is looked up in the dialog's resource manager and shown as a warning
            // with the shared default dialog title.
            MessageBox.Show(message == null ? null : resourceManager.GetString(message), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // A null dialog is ignored and leaves any earlier attachment in place. A non-null
            // dialog must be a DesignerDialog, or the cast throws.
            if (dialog != null)
            {
                this._designerDialog = (DesignerDialog)dialog;
            }
        }

        /// <summary>
        /// The order matters: LoadData walks the list items that LoadResources adds. InitEvents
        /// runs last, so the values LoadData writes do not fire the change handlers.
        /// </summary>
        private void PivotGroupField_Loaded(object sender, RoutedEventArgs e)
        {
            LoadResources();
            LoadData();
            InitEvents();
        }

        private void InitEvents()
        {
            // Only Checked is subscribed for the check boxes, so clearing a check box by hand
            // leaves the text as it is.
            this.txtStart.TextChanged += txtStart_TextChanged;
            this.txtEnd.TextChanged += txtEnd_TextChanged;
            this.chkStart.Checked += chkStart_CheckedChanged;
            this.chkEnd.Checked += chkEnd_CheckedChanged;
            this.lstPeriods.SelectionChanged += lstPeriods_SelectionChanged;
        }

        /// <summary>
        /// In date mode, an empty selection disables the dialog's OK button and the day spinner.
        /// Otherwise OK is enabled, and the spinner and its label are enabled only when Days is the
        /// sole selection. Numeric mode ignores the event.
        /// </summary>
        private void lstPeriods_SelectionChanged(object sender, EventArgs e)
        {
            if (_isDate)
            {
                if (this.lstPeriods.SelectedItems == null || this.lstPeriods.SelectedItems.Count == 0)
                {
                    this._designerDialog.buttonOk.IsEnabled = false;
                    this.nudDays.IsEnabled = false;
                    this.lblDays.IsEnabled = false;
                }
                else
                {
                    this._designerDialog.buttonOk.IsEnabled = true;
                    if (IsOnlyDaysSelected())
                    {
                        this.nudDays.IsEnabled = true;
                        this.lblDays.IsEnabled = true;
                    }
                    else
                    {
                        this.nudDays.IsEnabled = false;
                        this.lblDays.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Typing a start value clears the auto box. The guard keeps this from firing while
        /// chkStart_CheckedChanged writes the auto value into the text.
        /// </summary>
        private void txtStart_TextChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }
            _isUpdating = true;
            this.chkStart.IsChecked = false;
            _isUpdating = false;
        }

        private void txtEnd_TextChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }
            _isUpdating = true;
            this.chkEnd.IsChecked = false;
            _isUpdating = false;
        }

        /// <summary>
        /// In numeric mode, checking the box restores the stored auto start. For example, with an
        /// auto start of 0 the text becomes "0" and the box stays checked, because
        /// txtStart_TextChanged returns early under the guard.
        /// </summary>
        private void chkStart_CheckedChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }
            if (!_isDate)
            {
                if (this.chkStart.IsChecked == true)
                {
                    _isUpdating = true;
                    this.txtStart.Text = this._autoStartValue.ToString();
                    _isUpdating = false;
                }
            }
        }

        private void chkEnd_CheckedChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }
            if (!_isDate)
            {
                if (this.chkEnd.IsChecked == true)
                {
                    _isUpdating = true;
                    this.txtEnd.Text = this._autoEndValue.ToString();
                    _isUpdating = false;
                }
            }
        }

        /// <summary>
        /// Chooses one of three built-in workbook formatters by the shape of the value. Values
        /// below 1 use format 21, whole numbers use 14, and others use 22. For example, 0.25 uses
        /// 21, 45000 uses 14 and 45000.5 uses 22.
        /// </summary>
        private string FormatDate(double date)
        {
            if (date < 1)
            {
                return BuiltInNumberFormats.GetBuiltInFormatter(this._spread.Workbook, 21, null).Format(date, FormatOptions.NoColor).Text;
            }
            if (date == (int)date)
            {
                return BuiltInNumberFormats.GetBuiltInFormatter(this._spread.Workbook, 14, null).Format(date, FormatOptions.NoColor).Text;
            }
            return BuiltInNumberFormats.GetBuiltInFormatter(this._spread.Workbook, 22, null).Format(date, FormatOptions.NoColor).Text;
        }

        private void LoadData()
        {
            IPivotField field = this._pivotTable.PivotFields[_fieldIndex];

            bool isDate;
            double? start;
            double? end;
            double by;
            double autoStart;
            double autoEnd;
            bool[] selectedPeriods;
            PivotTableHelper.GetGroupFieldSettings(field, out isDate, out start, out end, out by, out autoStart, out autoEnd, out selectedPeriods);
            // When the helper reports date grouping, date mode also needs a period array.
            // Otherwise a DateTime field with no grouping still opens in date mode.
            _isDate = isDate ? (selectedPeriods != null) : (field.DataType == PivotFieldDataType.DateTime);

            // A zero interval from the settings is shown as 1.
            if (by == 0)
            {
                by = 1;
            }

            if (_isDate)
            {
                // Date mode always starts with both auto boxes checked and shows the formatted
                // auto bounds, whatever start and end were saved.
                this.chkStart.IsChecked = this.chkEnd.IsChecked = true;
                this.txtStart.Text = FormatDate(autoStart);
                this.txtEnd.Text = FormatDate(autoEnd);
                this.nudDays.Value = 1;
                if (selectedPeriods != null)
                {
                    int count = this.lstPeriods.Items.Count;
                    for (int i = 0; i < count; i++)
                    {
                        var tp = (Tuple<PivotGroupPeriods, string>)this.lstPeriods.Items[i];
                        PivotGroupPeriods p = tp.Item1;
                        // The array is indexed by each period's integer enum value, so it must
                        // have an entry for every value listed in lstPeriods.
                        if (selectedPeriods[(int)p])
                        {
                            this.lstPeriods.SelectedItems.Add(tp);
                        }
                    }
                }
                if (this.lstPeriods.SelectedItems == null || this.lstPeriods.SelectedItems.Count == 0)
                {
                    // With no saved periods, a fixed list entry is selected by position. That
                    // entry is not Days when the spinner is disabled here.
                    this.lstPeriods.SelectedIndex = 4;
                    this.nudDays.IsEnabled = false;
                    this.lblDays.IsEnabled = false;
                }
                else
                {
                    if (IsOnlyDaysSelected())
                    {
                        this.nudDays.IsEnabled = true;
                        this.lblDays.IsEnabled = true;
                    }
                    else
                    {
                        this.nudDays.IsEnabled = false;
                        this.lblDays.IsEnabled = false;
                    }
                }
                this.lblBy.Visibility = Visibility.Collapsed;
                this.txtBy.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Numeric mode shows a saved bound with its auto box cleared, or the auto bound
                // with the box checked. It then hides the date-only controls.
                this._autoStartValue = autoStart;
                this._autoEndValue = autoEnd;
                if (start.HasValue)
                {
                    this.chkStart.IsChecked = false;
                    this.txtStart.Text = start.ToString();
                }
                else
                {
                    this.chkStart.IsChecked = true;
                    this.txtStart.Text = this._autoStartValue.ToString();
                }
                if (end.HasValue)
                {
                    this.chkEnd.IsChecked = false;
                    this.txtEnd.Text = end.ToString();
                }
                else
                {
                    this.chkEnd.IsChecked = true;
                    this.txtEnd.Text = this._autoEndValue.ToString();
                }
                this.txtBy.Text = by.ToString();
                this.lstPeriods.Visibility = Visibility.Collapsed;
                this.lblByDate.Visibility = Visibility.Collapsed;
                this.lblDays.Visibility = Visibility.Collapsed;
                this.nudDays.Visibility = Visibility.Collapsed;
            }
        }

        private bool IsOnlyDaysSelected()
        {
            // True only for a single selected item whose period is Days. SelectedItem is the one
            // selected item when the count is 1.
            return this.lstPeriods.SelectedItems.Count == 1 && ((Tuple<PivotGroupPeriods, string>)(this.lstPeriods.SelectedItem)).Item1 == PivotGroupPeriods.Days;
        }

        private void LoadResources()
        {
            this._designerDialog.Title = this.resourceManager.GetString("Grouping");
            this.lblAuto.Text = this.resourceManager.GetString("lblAuto.Text");
            this.chkStart.Content = this.resourceManager.GetString("chkStart.Text");
            this.chkEnd.Content = this.resourceManager.GetString("chkEnd.Text");
            this.lblBy.Content = this.resourceManager.GetString("lblBy.Text");

            var items = this.lstPeriods.Items;
            // Adds one (period, localized text) tuple per enum value in the order Enum.GetValues
            // returns them, using the resource key "PivotGroupPeriods.<name>.Text".
            // SelectedValuePath and DisplayMemberPath then expose the period as the value and the
            // text as the caption.
            foreach (PivotGroupPeriods p in Enum.GetValues(typeof(PivotGroupPeriods)))
            {
                items.Add(new Tuple<PivotGroupPeriods, string>(p, this.resourceManager.GetString("PivotGroupPeriods." + p + ".Text")));
            }
            this.lstPeriods.SelectedValuePath = "Item1";
            this.lstPeriods.DisplayMemberPath = "Item2";

            this.lblByDate.Text = this.resourceManager.GetString("lblByDate.Text");
            this.lblDays.Content = this.resourceManager.GetString("lblDays.Text");
        }
    }
}
