/*
 * Shows and applies the settings of one pivot table row, column or page field in a dialog. The
 * constructor stores the pivot table, the field's orientation and position. GetPivotField uses
 * these to look the field up again whenever it is needed. On Loaded, the control adds a
 * number-format button to the host dialog, fills captions and list items, then copies the field's
 * current values into the controls. Execute validates the name, compares each control with the
 * live field and sends one field-settings command carrying only the values that differ.
 */
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// Interaction logic for PivotFieldSettings.xaml
    /// </summary>
    internal partial class PivotFieldSettings : UserControl, IDialogControl
    {
        /// <summary>
        /// Used for the command manager, the workbook and the active cell that seeds the
        /// number-format preview.
        /// </summary>
        private BelnoRex _spread;
        private IPivotTable _pivotTable;
        private GrapeCity.Spreadsheet.NumberFormat _newNumberFormat;
        /// <summary>
        /// Together with _orientation, this locates the field inside RowFields, ColumnFields or
        /// PageFields of _pivotTable.
        /// </summary>
        private int _fieldPosition;
        private PivotFieldOrientation _orientation;
        /// <summary>
        /// Set by AttachToDialogWindow, which must run before Loaded, because the Loaded handler
        /// and LoadResources dereference it without a null check.
        /// </summary>
        private DesignerDialog _designerDialog;

        private ResourceManager resources => ResourceManagers.PivotFieldSettings;

        public PivotFieldSettings(BelnoRex spread, IPivotField field)
        {
            InitializeComponent();
            this._spread = spread;
            this._pivotTable = field.PivotTable;
            this._fieldPosition = field.Position;
            this._orientation = field.Orientation;

            // Empty means the user has not opened the number-format dialog. Execute then leaves
            // the field's format untouched.
            this._newNumberFormat = GrapeCity.Spreadsheet.NumberFormat.Empty;
        }

        public ICommand Command { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Maps the three subtotal radio buttons to one flag value. Only the Custom choice reads
        /// the list selection.
        /// </summary>
        private ConsolidationFunction CollectSubtotalsFunction()
        {
            if (rdoNone.IsChecked == true)
                return global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction.None;

            if (rdoAutomatic.IsChecked == true)
                return global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction.Automatic;

            // Starting from None, each selected list item's function is OR-ed in, so picking two
            // functions yields both flags combined. With Custom checked and nothing selected, the
            // result stays None.
            var result = global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction.None;
            foreach (var item in lstFunctions.SelectedItems)
            {
                // The list holds the tuples built in LoadResources: the function in Item1 and its
                // caption in Item2.
                var temp = (Tuple<ConsolidationFunction, string>)item;
                result = result | temp.Item1;
            }
            return result;
        }

        public bool Execute()
        {
            // A failed validation returns false before anything is compared or sent.
            if (!ValidateValue()) return false;
            // Every nullable below stays null unless its control differs from the field, and a
            // null argument leaves that property unchanged. Renaming "Region" to "Area" alone, for
            // example, sends only fieldCaption.
            GrapeCity.Spreadsheet.Commands.Command command = null;
            bool needToExecuteCommand = false;
            string fieldCaption = null;
            string numberFormat = null;
            global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction? newSubtotals = null;
            bool? newIncludeNewItemsInFilter = null;
            LayoutFormType? newLayoutForm = null;
            bool? newLayoutCompactRow = null;
            SubtotalLocationType? newLayoutSubtotalLocation = null;
            bool? newLayoutBlankLine = null;
            bool? newRepeatLabels = null;
            bool? newShowAllItems = null;


            // get current PivotField
            var field = this.GetPivotField();

            // collect changes
            // - fieldProperties ...
            if (txtCustomName.Text != field.Caption)
            {
                fieldCaption = txtCustomName.Text;
                needToExecuteCommand = true;
            }
            var newSubtotalsSetting = this.CollectSubtotalsFunction();
            if (newSubtotalsSetting != field.Subtotals)
            {
                needToExecuteCommand = true;
                newSubtotals = newSubtotalsSetting;
            }

            // - fieldItem ...
            if (chkIncludeNewItems.IsChecked != field.IncludeNewItemsInFilter)
            {
                needToExecuteCommand = true;
                newIncludeNewItemsInFilter = chkIncludeNewItems.IsChecked;
            }

            // - LayoutForm
            if (rdoShowInOutlineForm.IsChecked != (field.LayoutForm == LayoutFormType.Outline))
            {
                needToExecuteCommand = true;
                newLayoutForm = rdoShowInOutlineForm.IsChecked == true ? LayoutFormType.Outline : LayoutFormType.Tabular;
            }
            // The compact-row and subtotal-location options belong to outline form. In tabular
            // form they are not compared, so their stored values are kept.
            if (rdoShowInOutlineForm.IsChecked == true)
            {
                // - LayoutForm
                if (chkDisplayLabels.IsChecked != field.LayoutCompactRow)
                {
                    needToExecuteCommand = true;
                    newLayoutCompactRow = chkDisplayLabels.IsChecked;
                }
                // The checkbox means subtotals at the top. Unchecked maps to Bottom.
                if (chkDisplaySubtotals.IsChecked != (field.LayoutSubtotalLocation == SubtotalLocationType.Top))
                {
                    needToExecuteCommand = true;
                    newLayoutSubtotalLocation = chkDisplaySubtotals.IsChecked == true ? SubtotalLocationType.Top : SubtotalLocationType.Bottom;
                }
            }
            if (chkRepeatItemLabels.IsChecked != field.RepeatLabels)
            {
                needToExecuteCommand = true;
                newRepeatLabels = chkRepeatItemLabels.IsChecked;
            }
            if (chkInsertBlankLine.IsChecked != field.LayoutBlankLine)
            {
                needToExecuteCommand = true;
                newLayoutBlankLine = chkInsertBlankLine.IsChecked;
            }
            if (chkShowItemsNoData.IsChecked != field.ShowAllItems)
            {
                needToExecuteCommand = true;
                newShowAllItems = chkShowItemsNoData.IsChecked;
            }

            // - numberFormat
            if (!_newNumberFormat.IsEmpty() && _newNumberFormat.FormatCode != field.NumberFormat)
            {
                needToExecuteCommand = true;
                numberFormat = _newNumberFormat.FormatCode;
            }
            // create new command
            if (needToExecuteCommand)
            {
                // The field is addressed by field.Index, not by the position used to find it.
                command = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.CreateFieldSettings(this._pivotTable, field.Index,
                    fieldCaption, // fieldCaption 
                    newSubtotals, //consolidationFunction, 
                    newIncludeNewItemsInFilter, //includeNewItemsInFilter
                    newLayoutForm, // layoutForm
                    newLayoutCompactRow,
                    newLayoutSubtotalLocation,
                    newRepeatLabels,
                    newLayoutBlankLine,
                    newShowAllItems,
                    numberFormat);//numberFormat
            }

            if (command != null)
            {
                // A failed result whose CustomData is a string closes the host dialog before
                // showing that text as a warning. Any other failure just returns false.
                var cr = this._spread.Workbook.WorkbookSet.CommandManager.Execute(command, this._spread.Workbook, true);
                if (!cr.Success)
                {
                    if (cr.CustomData is string errMsg)
                    {
                        _designerDialog.Close();
                        MessageBox.Show(errMsg, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                return cr.Success;
            }

            return true;
        }

        public void OnClosing()
        {
        }

        public void OnShown()
        {
            // Selecting the whole caption lets typing replace it at once.
            txtCustomName.Focus();
            txtCustomName.SelectAll();
        }

        public bool ValidateValue()
        {
            // custom name
            string customName = txtCustomName.Text;
            // An empty custom name is rejected with a warning, and focus returns to the text box.
            if (string.IsNullOrEmpty(customName))
            {
                var message = resources.GetString("FieldNameEmptyErrorMessage.Text");
                MessageBox.Show(message, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                txtCustomName.Focus();
                return false;
            }
            var field = this.GetPivotField();
            // A new name is checked against the pivot table's fields. Keeping the current caption
            // skips the lookup, so an unchanged name always passes.
            if (field.Caption != customName && _pivotTable.PivotFields[customName] != null)
            {
                var message = resources.GetString("FieldNameExistErrorMessage");
                MessageBox.Show(message, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                txtCustomName.Focus();
                return false;
            }

            return true;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // A null dialog leaves _designerDialog unset, which later breaks the Loaded handler.
            if (dialog is null) return;
            _designerDialog = (DesignerDialog)dialog;
        }

        private void PivotFieldSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The number-format button is created in code because it sits in the host dialog's
            // button row, not in this control's XAML.
            var cmd = new Button();
            cmd.Name = "btnNumberFormat";
            cmd.MinWidth = 75;
            cmd.MinHeight = 23;
            cmd.VerticalAlignment = VerticalAlignment.Center;
            cmd.Margin = new Thickness(3, 0, 5, 0);
            cmd.Padding = new Thickness(3);
            cmd.Content = resources.GetString("btnNumberFormat.Text");
            cmd.Click += BtnNumberFormat_Click;
            var field = GetPivotField();
            // Because && binds tighter than ||, the button is hidden when the field has no number
            // format. It is also hidden when the field is neither numeric nor date-time and is not
            // a group field. Otherwise it is shown.
            cmd.Visibility = field.NumberFormat is null || (field.DataType is not PivotFieldDataType.Numeric and not PivotFieldDataType.DateTime) && !global::GrapeCity.Spreadsheet.UI.UIHelper.IsGroupField(field, out _, out _) ? Visibility.Collapsed : Visibility.Visible;
            _designerDialog.AddOptionalButton(cmd);
            _designerDialog.buttonCancel.Margin = new Thickness(3, 5, 5, 5);

            // LoadResources must run first, because it fills lstFunctions, whose items LoadData
            // selects from.
            LoadResources();
            LoadData();
        }

        /// <summary>
        /// Re-reads the field from the pivot table on every call. Any orientation other than Page
        /// or Column falls back to the row fields.
        /// </summary>
        private IPivotField GetPivotField()
        {
            return _orientation switch
            {
                PivotFieldOrientation.Row => _pivotTable.RowFields[_fieldPosition],
                PivotFieldOrientation.Column => _pivotTable.ColumnFields[_fieldPosition],
                PivotFieldOrientation.Page => _pivotTable.PageFields[_fieldPosition],
                _ => _pivotTable.RowFields[_fieldPosition]
            };
        }

        private void BtnNumberFormat_Click(object sender, RoutedEventArgs e)
        {
            var orgStyleFormat = GrapeCity.Spreadsheet.StyleFormat.Empty;
            // On the first click, the working format is seeded from the field. A code found among
            // the built-in formats uses that built-in object; any other code becomes a custom
            // NumberFormat.
            if (_newNumberFormat.IsEmpty())
            {
                var field = GetPivotField();
                var builtinNumberFormatId = GrapeCity.Spreadsheet.BuiltInNumberFormats.GetBuiltInId(field.NumberFormat);
                if (builtinNumberFormatId >= 0)
                    _newNumberFormat = GrapeCity.Spreadsheet.BuiltInNumberFormats.GetBuiltInNumberFormat(builtinNumberFormatId, null);
                else
                    _newNumberFormat = new GrapeCity.Spreadsheet.NumberFormat(field.NumberFormat);
            }
            orgStyleFormat.NumberFormat = _newNumberFormat;

            // The active cell's value gives the format-cells control a sample to preview.
            var sampleCellValue = this._spread.ActiveSheet.ActiveCell.Value;
            var formatCellsDlgCtrl = FormatCellsControl.NumberFormat(this._spread, orgStyleFormat, sampleCellValue);
            var dlg = new DesignerDialog(true);
            dlg.DialogControl = formatCellsDlgCtrl;

            // Opens a nested modal dialog. Cancelling keeps the seeded format in _newNumberFormat.
            if (((IDialog)dlg).ShowDialog(double.NaN, double.NaN))
            {
                var ctrl = dlg.DialogControl as FormatCellsControl;
                var styleFormat = ctrl.StyleFormat;

                // check if styleFormat contains numberformat
                if (!styleFormat.IsEmpty())
                {
                    _newNumberFormat = styleFormat.NumberFormat;
                }
            }
        }

        private void LoadResources()
        {
            _designerDialog.Title = resources.GetString("FieldSettings");
            lblSourceName.Content = resources.GetString("lblSourceName.Text");
            lblCustomName.Content = resources.GetString("lblCustomName.Text");

            tabPageSubtotalsAndFilters.Header = resources.GetString("tabPageSubtotalsAndFilters.Text");
            lblSubtotals.Content = resources.GetString("lblSubtotals.Text");
            rdoAutomatic.Content = resources.GetString("rdoAutomatic.Text");
            rdoCustom.Content = resources.GetString("rdoCustom.Text");
            rdoNone.Content = resources.GetString("rdoNone.Text");
            lblSelectFunctions.Content = resources.GetString("lblSelectFunctions.Text");
            var functions = lstFunctions.Items;
            // Each remaining enum value becomes one list row, whose caption comes from the
            // resource key CustomFunction.<name>.Text.
            foreach (ConsolidationFunction item in Enum.GetValues(typeof(ConsolidationFunction)))
            {
                if (item == ConsolidationFunction.None || item == ConsolidationFunction.Automatic) continue; // skip None & Automatic
                string key = $"CustomFunction.{item}.Text";
                var caption = resources.GetString(key);
                functions.Add(new Tuple<ConsolidationFunction, string>(item, caption));
            }
            // SelectedValue then yields the function and the list shows the caption.
            lstFunctions.SelectedValuePath = "Item1";
            lstFunctions.DisplayMemberPath = "Item2";

            lblFilter.Content = resources.GetString("lblFilter.Text");
            chkIncludeNewItems.Content = resources.GetString("chkIncludeNewItems.Text");

            tabPagePrintAndLayout.Header = resources.GetString("tabPagePrintAndLayout.Text");
            lblLayout.Content = resources.GetString("lblLayout.Text");
            rdoShowInOutlineForm.Content = resources.GetString("rdoShowInOutlineForm.Text");
            chkDisplayLabels.Content = resources.GetString("chkDisplayLabels.Text");
            chkDisplaySubtotals.Content = resources.GetString("chkDisplaySubtotals.Text");
            rdoShowInTabularForm.Content = resources.GetString("rdoShowInTabularForm.Text");
            chkRepeatItemLabels.Content = resources.GetString("chkRepeatItemLabels.Text");
            chkInsertBlankLine.Content = resources.GetString("chkInsertBlankLine.Text");
            chkShowItemsNoData.Content = resources.GetString("chkShowItemsNoData.Text");
            lblPrint.Content = resources.GetString("lblPrint.Text");
            chkInsertPageBreak.Content = resources.GetString("chkInsertPageBreak.Text");

            var cmdNumberFormat = _designerDialog.FindChild<Button>("btnNumberFormat");
        }

        private void LoadData()
        {
            var field = GetPivotField();
            lblSourceNameValue.Content = field.SourceName;
            txtCustomName.Text = field.Caption;
            chkIncludeNewItems.IsChecked = field.IncludeNewItemsInFilter;

            // SubtotalsAndFilters
            var subtotals = field.Subtotals;
            // Automatic and None map straight to their radio buttons. Any other value is treated
            // as a set of custom functions.
            switch (subtotals)
            {
                case ConsolidationFunction.Automatic:
                    rdoAutomatic.IsChecked = true;
                    break;
                case ConsolidationFunction.None:
                    rdoNone.IsChecked = true;
                    break;
                default:
                    rdoCustom.IsChecked = true;
                    var subtotalUserDefine = field.Subtotals;
                    lstFunctions.SelectedItems.Clear();
                    // Each list row whose flag overlaps the field's subtotals is selected. A field
                    // with Sum and Count therefore selects exactly those two rows.
                    for (int i = 0; i < lstFunctions.Items.Count; i++)
                    {
                        var item = (Tuple<ConsolidationFunction, string>)lstFunctions.Items[i];
                        var func = item.Item1;
                        if ((subtotalUserDefine & func) != 0)
                        {
                            lstFunctions.SelectedItems.Add(item);
                        }
                    }
                    break;
            }

            // PrintAndLayout
            rdoShowInTabularForm.IsChecked = field.LayoutForm == LayoutFormType.Tabular;
            chkDisplayLabels.IsChecked = field.LayoutCompactRow;
            chkDisplaySubtotals.IsChecked = field.LayoutSubtotalLocation == SubtotalLocationType.Top;
            // Outline is set as the negation of Tabular, so a field whose form is neither still
            // shows as outline.
            rdoShowInOutlineForm.IsChecked = !rdoShowInTabularForm.IsChecked;
            chkRepeatItemLabels.IsChecked = field.RepeatLabels;
            chkInsertBlankLine.IsChecked = field.LayoutBlankLine;
            chkShowItemsNoData.IsChecked = field.ShowAllItems;
        }
    }
}
