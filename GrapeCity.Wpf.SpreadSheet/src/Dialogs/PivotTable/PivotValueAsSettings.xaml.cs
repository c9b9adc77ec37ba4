/*
 * Shows a pivot value field's "show values as" settings, lets the user pick a base field and, for
 * some calculations, a base item, then applies the chosen calculation as a workbook command. The
 * host must call AttachToDialogWindow before the Loaded event, because the Loaded handler sets the
 * stored DesignerDialog's title and minimum size. Loaded then reads texts from resources, fills
 * both combo boxes and only then hooks the base field's SelectionChanged handler. The base item
 * combo holds two fixed entries, previous and next, followed by the selected field's item
 * captions, so a combo index is an item index shifted by two. Execute reverses that mapping.
 */
using GrapeCity.Spreadsheet.PivotTables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands.PivotTables;
namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
   /// <summary>
   /// PivotValueAsSettings.xaml の相互作用ロジック
   /// </summary>
   public partial class PivotValueAsSettings : System.Windows.Controls.UserControl, IDialogControl
   {
        /// <summary>
        /// Values stored as the base item index in place of a real item; LoadBaseItemList maps them
        /// to combo entries 0 and 1, and Execute maps those entries back to them.
        /// </summary>
        private const int PreviousBaseItem = 1048828;
        private const int NextBaseItem = 1048829;

        private BelnoRex _spread;
        private IPivotTable _pivotTable;
        /// <summary>
        /// Holds the field's Position and is used as the index into DataFields everywhere in this
        /// class.
        /// </summary>
        private int _fieldIndex;
        private string _rsPreviousText;
        private string _rsNextText;
        private string _newNumberFormat;

        private DesignerDialog _designerDialog;

        /// <summary>
        /// The calculation requested by the caller, which LoadData compares with the field's
        /// current calculation.
        /// </summary>
        private PivotFieldCalculation _calculation;
        private int _itemIndex;

        /// <summary>
        /// Only captures the table, the field position and the requested calculation; the controls
        /// are filled later, in the Loaded handler.
        /// </summary>
        public PivotValueAsSettings(BelnoRex spread, IPivotField field, IPivotItem pivotItem, PivotFieldCalculation calculation)
        {
            this.InitializeComponent();
            _spread = spread;
            _pivotTable = field.PivotTable;
            _fieldIndex = field.Position;
            _calculation = calculation;
            _itemIndex = pivotItem.Index;
        }

        private void PivotValueAsSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the value field settings dialog's resource set from that type's assembly, so
            // the two dialogs share their strings.
            var resources = new System.Resources.ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotValueFieldSettings", typeof(PivotValueFieldSettings).Assembly);
            LoadResources(resources);
            LoadData();
            // Hooked after LoadData so that setting the initial SelectedValue does not run
            // LoadBaseItemList(-1) and replace the stored base item selection.
            AddEvents();

            // The size after the first layout becomes the minimum, so resizing, which
            // AttachToDialogWindow enables, can only enlarge the dialog.
            _designerDialog.MinWidth = _designerDialog.ActualWidth;
            _designerDialog.MinHeight = _designerDialog.ActualHeight;
        }

        private void LoadResources(ResourceManager resources)
        {
            var field = _pivotTable.DataFields[_fieldIndex];
            _designerDialog.Title = string.Format(resources.GetString("ShowValuesAs.Title.Text"), field.Caption);
            lblCalculationTitle.Content = resources.GetString("Calculation.Text");
            lblBaseField.Content = resources.GetString("lblBaseField.Text");
            lblBaseItem.Content = resources.GetString("lblBaseItem.Text");
            _rsPreviousText = resources.GetString("lblBaseItem.Previous.Text");
            _rsNextText = resources.GetString("lblBaseItem.Next.Text");
        }

        /// <summary>
        /// Reads the field's current calculation, not a requested one. It returns true for every
        /// calculation that uses a base field, and sets the out flag only for the three that also
        /// need a base item; any other calculation returns false with the flag false.
        /// </summary>
        internal static bool HasBaseFieldSettings(IPivotTable pivotTable, int fieldIndex, out bool hasBaseItemSettings)
        {
            hasBaseItemSettings = false;
            switch (pivotTable.DataFields[fieldIndex].Calculation)
            {
                case PivotFieldCalculation.DifferenceFrom:
                case PivotFieldCalculation.PercentOf:
                case PivotFieldCalculation.PercentDifferenceFrom:
                    hasBaseItemSettings = true;
                    return true;
                case PivotFieldCalculation.RunningTotal:
                case PivotFieldCalculation.PercentOfParent:
                case PivotFieldCalculation.PercentRunningTotal:
                case PivotFieldCalculation.RankAscending:
                case PivotFieldCalculation.RankDecending:
                    return true;
            }
            return false;
        }

        private void LoadData()
        {
            var valueField = _pivotTable.DataFields[_fieldIndex];
            var fields = _pivotTable.PivotFields;
            var baseFields = new ObservableCollection<KeyValuePair<string, int>>();

            bool hasBaseFieldSettings;
            bool hasBaseItemSettings;
            hasBaseFieldSettings = HasBaseFieldSettings(_pivotTable, _fieldIndex, out hasBaseItemSettings);
            // -1 means the current calculation has no base field or item.
            var baseFieldIndex = hasBaseFieldSettings ? valueField.BaseField.Index : -1;
            var baseItemIndex = hasBaseItemSettings ? valueField.BaseItem.Index : -1;

            // Offers row and column fields plus the current base field, even when that field is no
            // longer on rows or columns. The value stored with each name is its index in
            // PivotFields.
            for (int i = 0, length = fields.Count; i < length; ++i)
            {
                var field = fields[i];
                if (field.Orientation == PivotFieldOrientation.RowField ||
                    field.Orientation == PivotFieldOrientation.ColumnField ||
                    (hasBaseFieldSettings && i == baseFieldIndex))
                    baseFields.Add(new KeyValuePair<string, int>(field.Name, i));
            }
            cboBaseField.DisplayMemberPath = "Key";
            cboBaseField.SelectedValuePath = "Value";
            cboBaseField.ItemsSource = baseFields;

            // When the calculation is changing, the defaults come from the active sheet through
            // the helper, not from the field's stored settings. For PercentOfParent the selection
            // moves one level outward: if the helper gives the row field at position 2, the row
            // field at position 1 is chosen; a field at position 0 stays.
            if (valueField.Calculation != _calculation)
            {
                PivotTableHelper.GetBaseFieldItemIndexes(_spread.ActiveSheet, _pivotTable, out baseFieldIndex, out baseItemIndex);
                if (_calculation == PivotFieldCalculation.PercentOfParent)
                {
                    var field = fields[baseFieldIndex];
                    int position = field.Position;
                    if (position > 0)
                    {
                        fields = field.Orientation == PivotFieldOrientation.RowField ? _pivotTable.RowFields : _pivotTable.ColumnFields;
                        baseFieldIndex = fields[position - 1].Index;
                    }
                }
            }

            // Must be set before LoadBaseItemList, which reads SelectedValue to choose whose items
            // to list.
            cboBaseField.SelectedValue = baseFieldIndex;
            LoadBaseItemList(baseItemIndex);

            // These calculations take no base item, so the base item row is hidden, grid row 2
            // collapses and the control shrinks to its minimum height.
            switch (_calculation)
            {
                case PivotFieldCalculation.RunningTotal:
                case PivotFieldCalculation.PercentOfParent:
                case PivotFieldCalculation.PercentRunningTotal:
                case PivotFieldCalculation.RankAscending:
                case PivotFieldCalculation.RankDecending:
                    lblBaseItem.Visibility = cboBaseItem.Visibility = Visibility.Collapsed;
                    grdView.RowDefinitions[2].Height = new GridLength(0);
                    Height = MinHeight;
                    UpdateLayout();
                    break;
            }
        }

        /// <summary>
        /// index is a base item index, one of the two constants, or -1, which selects the first
        /// real item at combo index 2. Example: index 3 selects combo entry 5.
        /// </summary>
        private void LoadBaseItemList(int index)
        {
            const int exceptIndex = 2;

            // The first call adds the two fixed entries; later calls keep them and remove all
            // entries after them, dropping the previous field's captions.
            if (cboBaseItem.Items.Count == 0)
            {
                cboBaseItem.Items.Add(_rsPreviousText);
                cboBaseItem.Items.Add(_rsNextText);
            }
            else if (cboBaseItem.Items.Count > exceptIndex)
            {
                while (cboBaseItem.Items.Count > exceptIndex)
                {
                    cboBaseItem.Items.RemoveAt(exceptIndex);
                }
            }

            var items = _pivotTable.PivotFields[(int)cboBaseField.SelectedValue].PivotItems;
            for (int i = 0, length = items.Count; i < length; ++i)
            {
                cboBaseItem.Items.Add(items[i].Caption);
            }

            if (index == -1)
                cboBaseItem.SelectedIndex = exceptIndex;
            else
            {
                switch (index)
                {
                    case PreviousBaseItem:
                        cboBaseItem.SelectedIndex = 0;
                        break;
                    case NextBaseItem:
                        cboBaseItem.SelectedIndex = 1;
                        break;
                    default:
                        cboBaseItem.SelectedIndex = index + exceptIndex;// first index "(Previous)"
                        break;
                }
            }
        }

        private void AddEvents()
        {
            cboBaseField.SelectionChanged += BaseField_SelectionChanged;
        }

        /// <summary>
        /// Reloads only when the base item list is shown. Passing -1 resets the selection, since
        /// the old item index belonged to a different field.
        /// </summary>
        private void BaseField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboBaseItem.Visibility == Visibility.Visible)
                LoadBaseItemList(-1);
        }

        // implement IDialogControl
        public ICommand Command { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Accepts every selection; nothing is checked before Execute.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// The base item stays null when its combo is hidden. Combo entry 4 becomes item index 2,
        /// and entries 0 and 1 become the two constants.
        /// </summary>
        public bool Execute()
        {
            var valueField = _pivotTable.DataFields[_fieldIndex];
            int? baseFieldIndex = null;
            int? baseItemIndex = null;

            baseFieldIndex = (int)cboBaseField.SelectedValue;
            if (cboBaseItem.Visibility == Visibility.Visible)
            {
                switch (cboBaseItem.SelectedIndex)
                {
                    case 0:
                        baseItemIndex = PreviousBaseItem;
                        break;
                    case 1:
                        baseItemIndex = NextBaseItem;
                        break;
                    default:
                        baseItemIndex = cboBaseItem.SelectedIndex - 2;
                        break;
                }
            }

            var book = (Workbook)_spread.Workbook;
            // The number format is derived from the workbook, the field, the requested calculation
            // and the field's function.
            NumberFormat updateNumberFormat = PivotTableHelper.GetUpdateNumberFormat(book, valueField, _calculation, valueField.Function);

            var command = PivotTableCommand.UpdateShowValuesAsSettings(_pivotTable, valueField, _calculation, updateNumberFormat, baseFieldIndex, baseItemIndex);
            // Runs the update through the workbook set's command manager and reports only whether
            // it succeeded.
            return book.WorkbookSet.CommandManager.Execute(command, book, true).Success;
        }

        public void OnClosing()
        { }

        public void OnShown()
        {
            // Puts keyboard focus on the base field list when the dialog appears.
            cboBaseField.Focus();
        }
        /// <summary>
        /// A null dialog is ignored and leaves _designerDialog unset; any other host must be a
        /// DesignerDialog for the cast to succeed. Top alignment and WidthAndHeight sizing let the
        /// dialog fit its content, and the Loaded handler then takes that size as the minimum.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                _designerDialog = (DesignerDialog)dialog;
                _designerDialog.Presenter.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                dialog.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                dialog.ResizeMode = System.Windows.ResizeMode.CanResize;
            }
        }
    }

}
