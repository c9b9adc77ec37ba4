/*
 * Keeps a pivot table's field layout in sync with five list boxes: one listing every field, plus
 * one each for filters, columns, rows and values. Check boxes, drag and drop, and context menu
 * choices become pivot table commands run through the workbook set's command manager. When the
 * defer layout update box is unchecked, each edit changes the lists and runs its command at once.
 * When it is checked, only the lists change, and the Update button later sends the whole layout in
 * one UpdateFields command. LoadData rebuilds every list from the table, and _isStateChanging
 * stops the panel's own commands from making it reload or re-enter. A pseudo field with index -2
 * stands for the summation values entry, which sits in rows or columns once two or more value
 * fields exist.
 */
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using BelnoRex = GrapeCity.Wpf.SpreadSheet.BelnoRex;
using Key = System.Windows.Input.Key;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Cursors = System.Windows.Input.Cursors;
using WorkbookSet = GrapeCity.Spreadsheet.WorkbookSet;
using StateEventArgs = GrapeCity.Spreadsheet.UI.StateEventArgs;
using ISheet = GrapeCity.Spreadsheet.ISheet;
using IPivotTable = GrapeCity.Spreadsheet.PivotTables.IPivotTable;
using IPivotField = GrapeCity.Spreadsheet.PivotTables.IPivotField;
using PivotFieldOrientation = GrapeCity.Spreadsheet.PivotTables.PivotFieldOrientation;
using IPivotItems = GrapeCity.Spreadsheet.PivotTables.IPivotItems;
using ConsolidationFunction = GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction;
using PivotDataField = GrapeCity.Spreadsheet.PivotTables.PivotDataField;
using PivotTableHelper = GrapeCity.Spreadsheet.PivotTables.PivotTableHelper;
using Workbook = GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook;
using SpreadCursors = GrapeCity.Wpf.SpreadSheet.Input.SpreadCursors;
using FilterContextMenu = GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenu;
using IPivotFields = GrapeCity.Spreadsheet.PivotTables.IPivotFields;
using PivotTableCommand = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand;
using IPivotFormulas = GrapeCity.Spreadsheet.PivotTables.IPivotFormulas;
using System.Collections;
using GrapeCity.Wpf.SpreadSheet.CellTypes;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using Common = GrapeCity.Spreadsheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// PivotTableFields.xaml 的交互逻辑
    /// </summary>
    internal partial class PivotTableFields : UserControl, IDialogControl
    {
        #region Fields

        /// <summary>
        /// Save current spreadsheet controls.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// Save current DesignerDialog.
        /// </summary>
        private DesignerDialog _designerDialog;
        /// <summary>
        /// Save current pivot table.
        /// </summary>
        private IPivotTable _pvTable;
        /// <summary>
        /// Save drag start location.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Fixed summary in picot table fields of fieldindex.
        /// </summary>
        private const int SUMMATION_FIELD_ID = -2;
        /// <summary>
        /// Says which axis list should hold the summation values pseudo item. The constructor sets
        /// it from DataOnRows. LoadData updates it when a row or column field has a negative index,
        /// and drags or menu moves of the pseudo item also update it. UpdateSummationValues reads
        /// it to decide where to add or remove the item.
        /// </summary>
        private PivotFieldOrientation _lastSummationValuesOrientation;
        /// <summary>
        /// Is state changing or not.
        /// </summary>
        private bool _isStateChanging;
        /// <summary>
        /// Not set in the constructor: PivotTableFields_Loaded takes it from the search control's
        /// ListFields. LoadData and the other methods that use it therefore rely on Loaded having
        /// run first.
        /// </summary>
        private ListBox listFields;

        /// <summary>
        /// pvTable must be non-null because DataOnRows is read at once. The fields list lives in a
        /// PivotFieldSearchControl placed in pivotFieldEditor, and later code casts
        /// pivotFieldEditor.Content back to that type to reach it.
        /// </summary>
        public PivotTableFields(BelnoRex spread, IPivotTable pvTable)
        {
            InitializeComponent();
            _pvTable = pvTable;
            _spread = spread;
            // If the table shows its data on rows, the summation values pseudo item belongs in
            // rows at first; otherwise it belongs in columns.
            _lastSummationValuesOrientation = _pvTable.DataOnRows ? PivotFieldOrientation.RowField : PivotFieldOrientation.ColumnField;
            btnUpdate.Click += BtnUpdate_Click;
            PivotFieldSearchControl search = new PivotFieldSearchControl();
            pivotFieldEditor.Content = search;
            // This subscription is moved by SetPivotTable and removed in OnClosing, both through
            // the workbook set of the current _spread.
            _spread.Workbook.WorkbookSet.UIManager.StateChanged += UIManager_StateChanged;
        }

        /// <summary>
        /// Rebuilds the lists when the workbook set reports a pivot field change that this panel
        /// did not cause. All other state events are ignored.
        /// </summary>
        private void UIManager_StateChanged(object sender, StateEventArgs e)
        {
            // While one of this panel's own operations runs, the state change raised by its
            // command must not rebuild the lists that the operation is still editing.
            if (_isStateChanging)
            {
                return;
            }
            if (e is Common.PivotTableStateEventArgs pivotArgs)
            {
                if (pivotArgs.PivotField)
                {
                    // LoadData replaces every entry in the fields list, so the search control is
                    // then told to refresh its own item collection to match.
                    LoadData();
                    PivotFieldSearchControl search = (PivotFieldSearchControl)pivotFieldEditor.Content;
                    search.UpdatePivotFieldItemCollection();
                }
            }

        }

        /// <summary>
        /// Switches the panel to another pivot table, which may belong to another workbook set. A
        /// null table or the current table does nothing.
        /// </summary>
        internal void SetPivotTable(IPivotTable pivotTable)
        {
            if (pivotTable == null || pivotTable == _pvTable)
            {
                return;
            }
            // The handler is detached from the old workbook set before it is attached to the new
            // table's set, so it stays registered on only one set.
            _spread.Workbook.WorkbookSet.UIManager.StateChanged -= UIManager_StateChanged;
            pivotTable.TableRange1.Worksheet.Workbook.WorkbookSet.UIManager.StateChanged += UIManager_StateChanged;
            // The workbook that owns the new table's range is cast to WpfWorkbook (aliased
            // Workbook) to reach its spread, so later commands run against that workbook.
            _spread = ((Workbook)pivotTable.TableRange1.Worksheet.Workbook).Spread;
            _pvTable = pivotTable;
            LoadData();
        }

        #endregion

        #region List Operation

        /// <summary>
        /// Moves an entry from one area list to another, for example from rows to filters. The move
        /// is checked first with IsCanMoveField, which shows its own warning. In immediate mode the
        /// MoveField command then runs, and last the lists are adjusted. Returns false when the
        /// move is refused, when a failed command carries a message, or when the field is already
        /// in the target axis list.
        /// </summary>
        private bool MoveField(ListBox listBox, ListBox toListBox, PivotFieldItem item, int newPosition = -1)
        {
            PivotFieldOrientation src = GetOrientation(listBox);
            PivotFieldOrientation dest = GetOrientation(toListBox);

            if (!IsCanMoveField(item.FieldIndex, dest)) return false;
            // Taken before anything is removed: this is the entry's position within its source
            // orientation, which the command needs.
            int oldIndex = listBox.Items.IndexOf(item);
            // The clone gets the destination's orientation and caption. The original entry stays
            // in the source list until the removal steps below.
            PivotFieldItem pvField = item.Clone();
            UpdateItemSettings(pvField, dest);

            // Only an explicit false for IsChecked runs the command now. A checked box leaves the
            // table alone until Update is pressed.
            if (chkDeferLayoutUpdate.IsChecked == false)
            {
                Spreadsheet.Commands.Command cmd = PivotTableCommand.MoveField(_pvTable, oldIndex, src, pvField.Orientation, newPosition);
                var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook, true);
                if (!result.Success)
                {
                    // A failed command stops the move only when its CustomData is a string. That
                    // string is shown as a warning before returning.
                    string str = result.CustomData as string;
                    if (str != null)
                    {
                        MessageBox.Show(str, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }

            // Despite its name, isFiltered is true when the field already sits in the filters,
            // rows or columns list. A field appears at most once across those axis lists, but it
            // may appear several times in values.
            bool isFiltered = IsContains(this.listFilters, item) || IsContains(this.listRows, item) || IsContains(this.listColumns, item);
            if (chkDeferLayoutUpdate.IsChecked ?? false)
            {
                // The fields list always keeps every field, so it is never emptied by a move.
                if (listBox != this.listFields)
                {
                    ListBoxRemoveItem(listBox, item);
                }
                if (isFiltered)
                {
                    ListBoxRemoveItem(item);
                }
            }
            else
            {
                // This reduces to: remove from the source unless the source is values and the
                // field is also on an axis. In that case the values entry is kept.
                if (listBox != this.listValues || (listBox == this.listValues && !isFiltered))
                {
                    ListBoxRemoveItem(listBox, item);
                }
                // Moving to an axis when the field is already on an axis: if it is already in the
                // target list, the move stops here. Otherwise every axis copy is removed, so the
                // field ends up on one axis only.
                if (toListBox != this.listValues && isFiltered)
                {
                    if (IsContains(toListBox, item))
                    {
                        return false;
                    }
                    ListBoxRemoveItem(item);
                }
            }
            // A negative position, or one at or past the end, appends. For example, with 3 items a
            // newPosition of 5 adds the clone at index 3 and records 3.
            if (newPosition >= toListBox.Items.Count || newPosition < 0)
            {
                toListBox.Items.Add(pvField);
                newPosition = toListBox.Items.Count - 1;
            }
            else
            {
                toListBox.Items.Insert(newPosition, pvField);
            }
            // The move may change how many value fields there are, so the summation pseudo item is
            // added or removed to match.
            UpdateSummationValues();
            newPosition = Math.Min(newPosition, toListBox.Items.Count - 1);
            UpdateCheckedState(pvField.FieldIndex);
            // The pseudo item has no entry in the fields list. Only real fields refresh the
            // IsFiltered flag of their fields-list entry.
            if (pvField.FieldIndex != SUMMATION_FIELD_ID)
            {
                item = GetListBoxItem(this.listFields, pvField.FieldIndex);
                item.IsFiltered = IsInFiltered(pvField.FieldIndex);
            }
            return true;
        }

        /// <summary>
        /// Reorders an entry inside one list: it is removed and then reinserted, so newPosition
        /// counts positions after the removal. For example, [A,B,C] with A moved to 1 gives
        /// [B,A,C]. A move-to-end call with 2 (Count-1 before removal) appends after removal,
        /// giving [B,C,A]. In immediate mode ChangeField then runs with the old and new positions.
        /// </summary>
        private bool ChangeField(ListBox listBox, PivotFieldItem item, int newPosition = -1)
        {
            int oldIndex = listBox.Items.IndexOf(item);
            // In values the match is by caption; in other lists it is by field index.
            ListBoxRemoveItem(listBox, item);
            if (newPosition >= listBox.Items.Count || newPosition < 0)
            {
                listBox.Items.Add(item);
                newPosition = listBox.Items.Count - 1;
            }
            else
            {
                listBox.Items.Insert(newPosition, item);
            }
            if (chkDeferLayoutUpdate.IsChecked == false)
            {
                Spreadsheet.Commands.Command cmd = PivotTableCommand.ChangeField(_pvTable, oldIndex, item.Orientation, newPosition);
                var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook, true);
            }
            return true;
        }

        /// <summary>
        /// Adds a field to toListBox, usually from the fields list. IsCanAddField checks the
        /// request first. In immediate mode the AddField command runs, and a date/time field placed
        /// on rows or columns from the fields list is also auto-grouped. After that the lists are
        /// updated in the same way as in MoveField. Returns false when the add is refused, when a
        /// failed command carries a message, or when the field is already in the target axis list.
        /// </summary>
        private bool AddField(ListBox listBox, ListBox toListBox, PivotFieldItem item, int position = -1)
        {
            PivotFieldOrientation src = GetOrientation(listBox);
            PivotFieldOrientation dest = GetOrientation(toListBox);

            if (!IsCanAddField(item.FieldIndex, dest)) return false;
            // Set only when auto grouping ran. Grouping can change the table's fields, so the
            // lists are then rebuilt from the table at the end.
            bool isPivotTableModified = false;
            if (chkDeferLayoutUpdate.IsChecked == false)
            {
                Spreadsheet.Commands.Command cmd = PivotTableCommand.AddField(_pvTable, item.FieldIndex, dest, position);
                var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook, true);
                if (!result.Success)
                {
                    string str = result.CustomData as string;
                    if (str != null)
                    {
                        MessageBox.Show(str, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                // Auto grouping applies only to fresh additions from the fields list into rows or
                // columns, and only to fields whose data type is DateTime.
                if (listBox == this.listFields)
                {
                    if (toListBox == this.listRows || toListBox == this.listColumns)
                    {
                        if (_pvTable.PivotFields[item.FieldIndex].DataType == GrapeCity.Spreadsheet.PivotTables.PivotFieldDataType.DateTime)
                        {
                            Spreadsheet.Commands.Command commandGroup = PivotTableCommand.AutoGroup(_pvTable, item.FieldIndex);
                            if (!_spread.Workbook.WorkbookSet.CommandManager.Execute(commandGroup, _spread.Workbook, true).Success)
                            {
                                string str = result.CustomData as string;
                                if (str != null)
                                {
                                    MessageBox.Show(str, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return false;
                                }
                            }
                            isPivotTableModified = true;
                        }
                    }
                }
            }

            // Same meaning as in MoveField: true when the field is already on the filters, rows or
            // columns list.
            bool isFiltered = IsContains(this.listFilters, item) || IsContains(this.listRows, item) || IsContains(this.listColumns, item);
            if (chkDeferLayoutUpdate.IsChecked ?? false)
            {
                // In deferred mode the entry leaves its source list unless that list is the fields
                // list. Any axis copy is also dropped when the target is an axis.
                if (listBox != this.listFields)
                {
                    ListBoxRemoveItem(listBox, item);
                }
                if (toListBox != this.listValues && isFiltered)
                {
                    ListBoxRemoveItem(item);
                }
            }
            else
            {
                if (listBox != this.listFields)
                {
                    // The entry is removed from its source unless the source is values, the target
                    // is a different list, and the field is also on an axis.
                    if (listBox == toListBox || listBox != this.listValues || (listBox == this.listValues && !isFiltered))
                    {
                        ListBoxRemoveItem(listBox, item);
                    }
                }
                if (toListBox != this.listValues && isFiltered)
                {
                    // Adding to an axis that already holds the field stops here, even though the
                    // command has already run.
                    if (IsContains(toListBox, item))
                    {
                        return false;
                    }
                    ListBoxRemoveItem(item);
                }
            }

            // The clone is restyled only when the lists differ, so a same-list add keeps its
            // caption, function and number format.
            PivotFieldItem pvField = item.Clone();
            if (listBox != toListBox)
            {
                UpdateItemSettings(pvField, dest);
            }
            if (position >= toListBox.Items.Count || position < 0)
            {
                toListBox.Items.Add(pvField);
                position = toListBox.Items.Count - 1;
            }
            else
            {
                toListBox.Items.Insert(position, pvField);
            }
            UpdateSummationValues();
            UpdateCheckedState(pvField.FieldIndex);
            // After auto grouping, the whole panel is reloaded, and the search control is
            // refreshed to match the new fields list.
            if (isPivotTableModified)
            {
                LoadData();
                PivotFieldSearchControl search = (PivotFieldSearchControl)pivotFieldEditor.Content;
                search.UpdatePivotFieldItemCollection();

            }
            // item is the source entry, usually the one in the fields list, so its filter icon
            // state is refreshed there.
            item.IsFiltered = IsInFiltered(item.FieldIndex);
            return true;
        }

        /// <summary>
        /// Removes an entry from an area list. In immediate mode the DeleteField command then runs,
        /// using the entry's orientation and its position in that list.
        /// </summary>
        private bool RemoveField(ListBox listBox, PivotFieldItem item, int index)
        {
            PivotFieldOrientation srcOrientation = GetOrientation(listBox);
            ListBoxRemoveItem(listBox, item);
            if (item.FieldIndex == SUMMATION_FIELD_ID)
            {
                // The pseudo item only exists while two or more value fields do, so removing it
                // clears every value entry.
                listValues.Items.Clear();
            }
            UpdateSummationValues();
            UpdateCheckedState(item.FieldIndex);
            if (chkDeferLayoutUpdate.IsChecked == false)
            {
                Spreadsheet.Commands.Command cmd = PivotTableCommand.DeleteField(_pvTable, item.Orientation, index);
                var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook, true);
                // After a data field is deleted, the lists are rebuilt from the table, since its
                // data fields and summation item may have changed.
                if (srcOrientation == PivotFieldOrientation.DataField)
                {
                    LoadData();
                }
            }
            return true;
        }

        #endregion

        #region RoutedEvent
        /// <summary>
        /// Sends the whole layout held in the lists to the table in one UpdateFields command. It
        /// runs when Update is clicked, and PivotTableFields_CheckedChanged calls it directly with
        /// null arguments, which it never reads.
        /// </summary>
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (_isStateChanging)
            {
                return;
            }

            // These checks run only when the table has pivot formulas. The bit array is indexed by
            // field index and marks fields already seen in values. For example, field 3 appearing
            // twice in values trips the first warning, and nothing is sent.
            if (_pvTable.PivotFormulas.Count > 0)
            {
                System.Collections.BitArray pvFieldIndexs = new System.Collections.BitArray(_pvTable.PivotFields.Count);
                int count = this.listValues.Items.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        PivotFieldItem pvFieldItem = (PivotFieldItem)this.listValues.Items[i];
                        if (pvFieldIndexs.Get(pvFieldItem.FieldIndex))
                        {
                            ResourceManager resourceManager =
                                new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                                    typeof(PivotTableFields).Assembly);
                            MessageBox.Show(resourceManager.GetString("PivotTable.ErrorMovePivotFieldCalculatedToDataMultipleDataField"), Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        pvFieldIndexs.Set(pvFieldItem.FieldIndex, true);
                    }

                    // With pivot formulas present, a field in values must not also appear in rows,
                    // columns or filters. The first such field shows a warning and stops the
                    // update.
                    for (int i = 0; i < count; i++)
                    {
                        PivotFieldItem pvFieldItem = (PivotFieldItem)this.listValues.Items[i];
                        if (IsFieldExistInListBox(this.listRows, pvFieldItem.FieldIndex) ||
                            IsFieldExistInListBox(this.listColumns, pvFieldItem.FieldIndex) ||
                            IsFieldExistInListBox(this.listFilters, pvFieldItem.FieldIndex))
                        {
                            ResourceManager resourceManager =
                                new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                                    typeof(PivotTableFields).Assembly);
                            MessageBox.Show(resourceManager.GetString("PivotTable.ErrorMovePivotFieldCalculatedToData"), Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                }
            }

            // Set before the command runs, so the state change it raises does not trigger a reload
            // through UIManager_StateChanged.
            _isStateChanging = true;
            // Rows come first, then columns, then filters, each in list order and paired with its
            // orientation. This includes the summation pseudo item with index -2 wherever it sits.
            List<Tuple<int, PivotFieldOrientation>> go = new List<Tuple<int, PivotFieldOrientation>>();
            for (int i = 0, count = this.listRows.Items.Count; i < count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)this.listRows.Items[i];
                go.Add(new Tuple<int, PivotFieldOrientation>(item.FieldIndex, PivotFieldOrientation.RowField));
            }
            for (int i = 0, count = this.listColumns.Items.Count; i < count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)this.listColumns.Items[i];
                go.Add(new Tuple<int, PivotFieldOrientation>(item.FieldIndex, PivotFieldOrientation.ColumnField));
            }
            for (int i = 0, count = this.listFilters.Items.Count; i < count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)this.listFilters.Items[i];
                go.Add(new Tuple<int, PivotFieldOrientation>(item.FieldIndex, PivotFieldOrientation.PageField));
            }
            List<Tuple<PivotDataField, string>> dataFields = new List<Tuple<PivotDataField, string>>();
            for (int i = 0, count = this.listValues.Items.Count; i < count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)this.listValues.Items[i];
                // Each value entry sends its data field definition together with its own number
                // format.
                dataFields.Add(new Tuple<PivotDataField, string>(item.GetPivotDataField(), item.NumberFormat));
            }
            Spreadsheet.Commands.Command cmd = PivotTableCommand.UpdateFields(_pvTable, go.ToArray(), dataFields.ToArray());
            var result = _spread.Workbook.WorkbookSet.CommandManager.Execute(cmd, _spread.Workbook, true);
            _isStateChanging = false;
        }

        /// <summary>
        /// Runs after AttachToDialogWindow, since LoadResources sets the dialog title through
        /// _designerDialog. The fields list exists only inside the search control, so listFields
        /// must be fetched here before LoadData can run.
        /// </summary>
        private void PivotTableFields_Loaded(object sender, RoutedEventArgs e)
        {
            LoadResources();
            PivotFieldSearchControl search = (PivotFieldSearchControl)pivotFieldEditor.Content;
            search.Focus();
            this.listFields = search.ListFields;
            // The template comes from this control's resources and renders each field entry in the
            // search control's list.
            DataTemplate dataTemplate = (DataTemplate)FindResource("PivotFieldToReportTemplate");
            this.listFields.ItemTemplate = dataTemplate;
            // These handlers make the fields list a drag source and a drop target. Dropping an
            // entry onto it removes that field from the layout.
            this.listFields.PreviewMouseMove += ListBox_PreviewMouseMove;
            this.listFields.PreviewMouseLeftButtonDown += ListBox_PreviewMouseDown;
            this.listFields.PreviewMouseRightButtonDown += ListBox_PreviewMouseDown;
            // Key handling is done on key up, so Tab has already moved focus into the list when it
            // runs.
            this.listFields.PreviewKeyUp += ListFields_PreviewKeyUp;
            this.listFields.Drop += ListBox_DragDrop;
            LoadData();
        }

        /// <summary>
        /// Tab gives keyboard focus to the selected visible entry, or to the first visible entry if
        /// nothing visible is selected. Space flips the check box of the selected entry and keeps
        /// it selected and focused.
        /// </summary>
        private void ListFields_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    {
                        int indexOfList = this.listFields.SelectedIndex;
                        // Entries whose Visible is not Visibility.Visible are skipped. If none is
                        // visible, indexOfList stays -1 and nothing happens.
                        if (indexOfList == -1 || ((PivotFieldItem)listFields.Items[indexOfList]).Visible != Visibility.Visible)
                        {
                            for (int i = 0; i < this.listFields.Items.Count; i++)
                            {
                                if (((PivotFieldItem)listFields.Items[i]).Visible == Visibility.Visible)
                                {
                                    indexOfList = i;
                                    break;
                                }
                            }
                        }
                        if (indexOfList == -1)
                        {
                            break;
                        }
                        PivotFieldItem item = (PivotFieldItem)this.listFields.Items[indexOfList];
                        this.listFields.SelectedItem = item;
                        this.listFields.SelectedIndex = indexOfList;
                        // Forces containers to be generated, so ContainerFromItem can return the
                        // selected entry's ListBoxItem.
                        this.listFields.UpdateLayout();
                        ListBoxItem listBoxItem = (ListBoxItem)listFields.ItemContainerGenerator.ContainerFromItem(listFields.SelectedItem);
                        if (listBoxItem != null && !listBoxItem.IsFocused)
                        {
                            listBoxItem.Focus();
                            break;
                        }
                        break;
                    }

                case Key.Space:
                    {
                        int index = this.listFields.SelectedIndex;
                        if (index > -1)
                        {
                            PivotFieldItem item = (PivotFieldItem)this.listFields.Items[index];
                            // Flipping IsChecked is what the CheckedChanged subscription set up in
                            // LoadData reacts to, adding or removing the field.
                            item.IsChecked = !item.IsChecked;
                            UIElement focusedElement = (UIElement)Keyboard.FocusedElement;
                            focusedElement.Focus();
                            // The list may have been reloaded while the check changed, so the
                            // entry is reselected by index after a layout pass and its container
                            // is focused again.
                            this.listFields.UpdateLayout();
                            this.listFields.SelectedItem = item;
                            this.listFields.SelectedIndex = index;
                            e.Handled = true;
                            ListBoxItem listBoxItem = (ListBoxItem)listFields.ItemContainerGenerator.ContainerFromItem(listFields.SelectedItem);
                            if (listBoxItem != null && !listBoxItem.IsFocused)
                            {
                                listBoxItem.Focus();
                                break;
                            }
                            break;
                        }
                        break;
                    }
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Fills the dialog title and every label and button text from this dialog's resource
        /// strings, looked up by fixed keys.
        /// </summary>
        private void LoadResources()
        {
            ResourceManager resourceManager = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                    typeof(PivotTableFields).Assembly);
            _designerDialog.Title = resourceManager.GetString("PivotTableFields");
            this.lblColumns.Content = resourceManager.GetString("Columns");
            this.lblRows.Content = resourceManager.GetString("Rows");
            this.lblValues.Content = resourceManager.GetString("Values");
            this.lblFilters.Content = resourceManager.GetString("Filters");
            this.lblPivotTableFields.Content = resourceManager.GetString("PivotTableFields");
            this.lblChoseFields.Content = resourceManager.GetString("FieldsToReport");
            this.lblDragFields.Content = resourceManager.GetString("DragFields");;
            this.chkDeferLayoutUpdate.Content = resourceManager.GetString("DeleteLayoutUpdate");
            this.btnUpdate.Content = resourceManager.GetString("Update");
        }

        /// <summary>
        /// Asks PivotTableHelper whether the table field at fieldIndex currently has filtering. The
        /// index must be a real field index, not the pseudo -2.
        /// </summary>
        private bool IsInFiltered(int fieldIndex)
        {
            return PivotTableHelper.IsFiltered(_pvTable.PivotFields[fieldIndex]);
        }

        /// <summary>
        /// Recomputes IsFiltered for each fields-list entry from the table. The loop bound is
        /// PivotFields.Count, which after LoadData equals the number of fields-list entries.
        /// </summary>
        private void UpdateGroupFiltered(int fieldIndex, bool isFiltered = false)
        {
            for (int i = 0, count = _pvTable.PivotFields.Count; i < count; i++)
            {
                ((PivotFieldItem)listFields.Items[i]).IsFiltered = IsInFiltered(((PivotFieldItem)listFields.Items[i]).FieldIndex);
            }
        }

        /// <summary>
        /// Rebuilds all five lists from _pvTable. Each table field gets a fields-list entry,
        /// checked when its orientation is not Undefined or when it is a data field. The entries
        /// are sorted when the table asks for ascending order. The filter, column, row and value
        /// lists follow the table's own collections in order. When _pvTable is null, all lists are
        /// left empty.
        /// </summary>
        private void LoadData()
        {
            this.listFields.Items.Clear();
            this.listFilters.Items.Clear();
            this.listColumns.Items.Clear();
            this.listRows.Items.Clear();
            this.listValues.Items.Clear();
            if (_pvTable != null)
            {
                List<PivotFieldItem> sortList = new List<PivotFieldItem>();
                for (int i = 0, count = _pvTable.PivotFields.Count; i < count; i++)
                {
                    IPivotField pvField = _pvTable.PivotFields[i];
                    PivotFieldItem item = new PivotFieldItem(pvField);
                    sortList.Add(item);
                    item.IsFiltered = IsInFiltered(item.FieldIndex);
                    item.IsChecked = pvField.Orientation != PivotFieldOrientation.Undefined;
                }
                if (_pvTable.FieldListSortAscending)
                {
                    // Sort uses PivotFieldItem's own comparison. From here on, a position in the
                    // fields list may differ from the field index, which is why GetListFieldIndex
                    // exists.
                    sortList.Sort();
                }
                for (int i = 0, count = _pvTable.PageFields.Count; i < count; i++)
                {
                    IPivotField pvField = _pvTable.PageFields[i];
                    PivotFieldItem item = new PivotFieldItem(pvField);
                    this.listFilters.Items.Add(item);
                }
                for (int i = 0, count = _pvTable.ColumnFields.Count; i < count; i++)
                {
                    IPivotField pvField = _pvTable.ColumnFields[i];
                    PivotFieldItem item = new PivotFieldItem(pvField);
                    this.listColumns.Items.Add(item);
                    // A negative index on a column or row field marks the table's summation values
                    // field. Its axis is remembered so UpdateSummationValues keeps it there.
                    if (pvField.Index < 0)
                    {
                        _lastSummationValuesOrientation = PivotFieldOrientation.ColumnField;
                    }
                }
                for (int i = 0, count = _pvTable.RowFields.Count; i < count; i++)
                {
                    IPivotField pvField = _pvTable.RowFields[i];
                    PivotFieldItem item = new PivotFieldItem(pvField);
                    this.listRows.Items.Add(item);
                    if (pvField.Index < 0)
                    {
                        _lastSummationValuesOrientation = PivotFieldOrientation.RowField;
                    }
                }
                for (int i = 0, count = _pvTable.DataFields.Count; i < count; i++)
                {
                    IPivotField pvField = _pvTable.DataFields[i];
                    PivotFieldItem item = new PivotFieldItem(pvField);
                    this.listValues.Items.Add(item);
                    // A data field's Index is the index of its source field, so the matching
                    // fields-list entry is checked even if that field is not on any axis.
                    SetItemChecked(sortList, pvField.Index, true);
                }
                for (int i = 0, count = sortList.Count; i < count; i++)
                {
                    this.listFields.Items.Add(sortList[i]);
                }
                // Handlers are attached only after every IsChecked value is set, so loading does
                // not itself add or remove fields. Each new entry gets exactly one handler.
                for (int i = 0, count = _pvTable.PivotFields.Count; i < count; i++)
                {
                    ((PivotFieldItem)listFields.Items[i]).CheckedChanged += PivotTableFields_CheckedChanged;
                }
                UpdateSummationValues();
            }
        }

        /// <summary>
        /// Sets IsChecked on the first entry with the given field index and stops. If no entry
        /// matches, nothing changes.
        /// </summary>
        private void SetItemChecked(List<PivotFieldItem> items, int fieldIndex, bool isChecked)
        {
            for (int i = 0, count = items.Count; i < count; i++)
            {
                if (items[i].FieldIndex == fieldIndex)
                {
                    items[i].IsChecked = isChecked;
                    break;
                }
            }
        }

        /// <summary>
        /// Reacts to a fields-list check box. Checking adds the field. Unchecking removes it from
        /// every area list, including all its value entries. In immediate mode the new layout is
        /// then applied to the table and the lists are reloaded. Changes made while
        /// _isStateChanging is set are ignored, which stops the panel's own IsChecked updates from
        /// cascading.
        /// </summary>
        private void PivotTableFields_CheckedChanged(object sender, EventArgs e)
        {
            if (_isStateChanging)
            {
                return;
            }

            _isStateChanging = true;
            PivotFieldItem item = (PivotFieldItem)sender;
            if (item.IsChecked)
            {
                // Calculated and numeric fields go to values; all others go to rows. For example,
                // a numeric sales field lands in values, while a text region field lands in rows.
                bool isDataField = _pvTable.PivotFields[item.FieldIndex].IsCalculated ||
                    _pvTable.PivotFields[item.FieldIndex].DataType == GrapeCity.Spreadsheet.PivotTables.PivotFieldDataType.Numeric;
                this.AddField(this.listFields, isDataField ? this.listValues : this.listRows, item);
            }
            else
            {
                this.ListBoxRemoveItem(item);
                this.RemoveDataFields(item.FieldIndex);
                this.UpdateSummationValues();
                this.UpdateCheckedState(item.FieldIndex);
                if (chkDeferLayoutUpdate.IsChecked == false)
                {
                    // BtnUpdate_Click returns at once while the flag is set, so the flag is
                    // cleared first. The current lists are then sent as the new layout and
                    // reloaded from the table.
                    _isStateChanging = false;
                    BtnUpdate_Click(null, null);
                    LoadData();
                }
                // The search control is refreshed after an uncheck in both modes, because the
                // entries it shows may have changed.
                PivotFieldSearchControl search = (PivotFieldSearchControl)pivotFieldEditor.Content;
                search.UpdatePivotFieldItemCollection();
            }
            _isStateChanging = false;
        }

        private void BtnNumberFormat_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region IDiaglogControl
        /// <summary>
        /// Initialize PivotTable fields control Command.
        /// </summary>
        /// <attention>Not Used.</attention>
        public ICommand Command { get; set; }

        /// <summary>
        /// Init PivotTable fields control Value.
        /// </summary>
        /// <attention>Not Used.</attention>
        public object Value { get; set; }

        /// <summary>
        /// Validate PivotTable fields control value.
        /// </summary>
        /// <attention>Not Used.</attention>
        public bool ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Perform Executing.
        /// </summary>
        /// <attention>Not Used.</attention>
        public bool Execute()
        {
            return true;
        }

        /// <summary>
        /// Called when PivotTable fields control being closed.
        /// </summary>
        public void OnClosing()
        {
            // Detaches from the workbook set of the current _spread. After SetPivotTable, that is
            // the set the handler was last attached to.
            _spread.Workbook.WorkbookSet.UIManager.StateChanged -= UIManager_StateChanged;
        }

        /// <summary>
        /// Called when PivotTable fields control being shown.
        /// </summary>
        public void OnShown()
        {

        }

        /// <summary>
        /// The dialog must be a DesignerDialog, since it is cast without a check. It is made
        /// resizable at 320 by 640, with a minimum of 280 by 360. It is stored here before Loaded
        /// uses it in LoadResources.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                _designerDialog = (DesignerDialog)dialog;
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.ResizeMode = ResizeMode.CanResize;
                dialog.Width = 320;
                dialog.Height = 640;
                dialog.MinWidth = 280;
                dialog.MinHeight = 360;
                _designerDialog.IsVisibleChanged += _designerDialog_IsVisibleChanged;
            }
        }

        /// <summary>
        /// Runs both when the dialog is shown and when it is hidden. If the active cell lies in a
        /// different, non-null pivot table, the panel switches to that table and reloads. Otherwise
        /// the current lists are kept.
        /// </summary>
        private void _designerDialog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var pivotTable = _spread.Workbook.ActiveSheet.ActiveCell.PivotTable;
            if (pivotTable != null && pivotTable != _pvTable)
            {
                _pvTable = pivotTable;
                LoadData();
            }
        }
        #endregion

        #region ListBox Operation
        /// <summary>
        /// Records where a left or right press began, in window coordinates, as the reference for
        /// the drag threshold in ListBox_PreviewMouseMove.
        /// </summary>
        private void ListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Starts a drag once the left button is held and the pointer has moved past the system
        /// drag distance on either axis. The data object carries the entry's index in the source
        /// list under the int type key, and the source list under "DragSourceListBox".
        /// ListBox_DragDrop reads both.
        /// </summary>
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = _dragStartPoint - mousePos;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    ListBox lb = sender as ListBox;
                    // Walks up from the element under the pointer to its ListBoxItem. A press on
                    // empty list space finds none and starts no drag.
                    ListBoxItem lbi = Helper.SpreadsheetHelper.FindFirstVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
                    if (lbi != null)
                    {
                        PivotFieldItem pvField = (PivotFieldItem)lbi.Content;
                        if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                        {
                            DataObject dragData = new DataObject();
                            dragData.SetData(typeof(int), lb.Items.IndexOf(pvField));
                            dragData.SetData("DragSourceListBox", lb);
                            DragDrop.DoDragDrop(lb, dragData, DragDropEffects.Move);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Handles a drop onto any of the lists. It expects the data set by
        /// ListBox_PreviewMouseMove, finds the dragged entry by its index in the source list, and
        /// works out the target position. It then chooses: reorder within one list, remove when
        /// dropped on the fields list, add when dragged from the fields list, or move between two
        /// area lists.
        /// </summary>
        private void ListBox_DragDrop(object sender, RoutedEventArgs e)
        {
            DataObject dataObject = ((DragEventArgs)e).Data as DataObject;
            ListBox listBox = (ListBox)sender;
            ListBox listSrc = dataObject.GetData("DragSourceListBox") as ListBox;
            int index = (int)dataObject.GetData(typeof(int));
            PivotFieldItem item = (PivotFieldItem)listSrc.Items[index];
            PivotFieldItem itemTemp = item.Clone();
            PivotFieldOrientation oldOrientation = item.Orientation;
            PivotFieldOrientation newOrientation = GetOrientation(listBox);
            int newPosition = 0;
            FrameworkElement dropTarget = (FrameworkElement)e.OriginalSource;

            // Dropping on an entry targets that entry's index; for example, dropping on the third
            // entry gives 2. Dropping on empty space targets the end.
            if (dropTarget.DataContext is PivotFieldItem droppedItem)
            {
                newPosition = listBox.Items.IndexOf(droppedItem);
            }
            else
            {
                newPosition = listBox.Items.Count;
            }
            if (listSrc == listBox)
            {
                // A drop back into the fields list, or to the same position in the same list,
                // changes nothing.
                if (listBox == listFields || index == newPosition)
                {
                    return;
                }
            }
            _isStateChanging = true;

            // When the summation pseudo item is dropped on rows or columns, that axis is
            // remembered before the move, so UpdateSummationValues keeps it there.
            if (item.FieldIndex == SUMMATION_FIELD_ID && newOrientation != PivotFieldOrientation.Undefined)
            {
                if (newOrientation == PivotFieldOrientation.RowField || newOrientation == PivotFieldOrientation.ColumnField)
                {
                    _lastSummationValuesOrientation = newOrientation;
                }
            }
            if (listSrc == listBox)
            {
                // A list with one entry has nothing to reorder. The flag is cleared before this
                // early return, because the return skips the reset at the end.
                if (listSrc.Items.Count == 1)
                {
                    _isStateChanging = false;
                    return;
                }
                ChangeField(listBox, item, newPosition);
            }
            else if (listBox == listFields)
            {
                // The index in the source list doubles as the position within that orientation,
                // which DeleteField uses.
                RemoveField(listSrc, item, index);
            }
            else if (listSrc == listFields)
            {
                AddField(listSrc, listBox, item, newPosition);
            }
            else
            {
                MoveField(listSrc, listBox, item, newPosition);
            }
            _isStateChanging = false;
        }

        /// <summary>
        /// Reports whether any entry in lb has the given field index. Captions and orientations are
        /// not compared.
        /// </summary>
        private bool IsContain(ListBox lb, int fieldIndex)
        {
            for (int i = 0, count = lb.Items.Count; i < count; i++)
            {
                if (((PivotFieldItem)lb.Items[i]).FieldIndex == fieldIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the move cursor on first use and caches it in _moveItemCursor. The pack URI
        /// combines the full name of the assembly that contains SpreadCursors with
        /// Res/Cursors/Move.cur, and the stream is read with Application.GetResourceStream.
        /// </summary>
        private Cursor LoadMoveItemCursor()
        {
            if (_moveItemCursor == null)
            {
                //load cursor
                string cursorName = "Move.cur";
                string resourcePath = "pack://application:,,,/" + typeof(SpreadCursors).Assembly.FullName + ";component/Res/Cursors/";
                Uri uri = new Uri(resourcePath + cursorName);
                StreamResourceInfo info = Application.GetResourceStream(uri);
                _moveItemCursor = new Cursor(info.Stream, true);
            }
            return _moveItemCursor;
        }

        /// <summary>
        /// Cached after the first LoadMoveItemCursor call and shared by every grid that shows the
        /// move cursor.
        /// </summary>
        private Cursor _moveItemCursor;
        /// <summary>
        /// One menu is shared by every fields-list entry. It is built on the first right click,
        /// then re-pointed at the clicked grid and its item each time.
        /// </summary>
        private ContextMenu _checkedListBoxContextMenu;

        /// <summary>
        /// Shows the move cursor over the grid that raised the event; Grid_MouseLeave restores the
        /// arrow.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Cursor = LoadMoveItemCursor();
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Shows the grid's fourth child on hover, except for calculated fields, which never show
        /// it. This relies on the template's child order staying the same.
        /// </summary>
        private void gridCheckBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid grid = (Grid)sender;
            // The grid's DataContext is the PivotFieldItem that it renders.
            PivotFieldItem item = (PivotFieldItem)((Grid)sender).DataContext;
            if (!item.IsCalculated)
            {
                grid.Children[3].Visibility = Visibility.Visible;
            }
            grid.Cursor = LoadMoveItemCursor();
        }

        /// <summary>
        /// Hides the fourth child again and restores the arrow cursor, whatever the field type.
        /// </summary>
        private void gridCheckBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid grid = (Grid)sender;
            grid.Children[3].Visibility = Visibility.Collapsed;
            grid.Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// Returns the first MenuItem whose Name matches, or null. Separators and other
        /// non-MenuItem children are skipped by the type check.
        /// </summary>
        private MenuItem GetMenuItem(ContextMenu contextMenu, string name)
        {
            MenuItem[] menuItems = contextMenu.Items.Cast<object>().Where(i => i is MenuItem && ((MenuItem)i).Name == name).Cast<MenuItem>().ToArray();
            if (menuItems == null || menuItems.Length == 0)
            {
                return null;
            }
            return menuItems.First();
        }

        /// <summary>
        /// A left click on an area-list entry opens a menu of moves, removal and field settings.
        /// The menu is built once per grid and kept in grid.ContextMenu. Its enabled states are
        /// recomputed on every click from the entry's position, its list, and the defer setting.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PivotFieldItem item = (PivotFieldItem)((Grid)sender).DataContext;
            ListBox listBox = Helper.SpreadsheetHelper.FindFirstVisualParent<ListBox>((DependencyObject)e.OriginalSource);
            int index = listBox.Items.IndexOf(item);
            if (e.ChangedButton == MouseButton.Left)
            {
                Grid grid = sender as Grid;
                if (grid.ContextMenu == null)
                {
                    ResourceManager resourceManager =
                        new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                            typeof(PivotTableFields).Assembly);
                    ContextMenu contextMenu = new ContextMenu();
                    // The menu takes the list box's name, so ContextMenu_Closed1 and
                    // ListBoxItem_ContextMenu_Click can find the list again through GetListBox.
                    contextMenu.Name = listBox.Name;
                    MenuItem moveUpItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveUp")),
                        Name = "MoveUp"
                    };
                    moveUpItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveDownItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveDown")),
                        Name = "MoveDown"
                    };
                    moveDownItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveToBeginItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveToBeginning")),
                        Name = "MoveToBegin"
                    };
                    moveToBeginItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveToEndItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveToEnd")),
                        Name = "MoveToEnd"
                    };
                    moveToEndItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveToFilterItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveToReportFilter")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["FiltersIcon"]
                        },
                        Name = "MoveToFilter"
                    };
                    moveToFilterItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveToRowItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveToRowLabels")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["ColumnsIcon"]
                        },
                        Name = "MoveToRow"
                    };
                    moveToRowItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveToColumnItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveToColumnLabels")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["RowsIcon"]
                        },
                        Name = "MoveToColumn"
                    };
                    moveToColumnItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem moveToValueItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("MoveToValues")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["ValuesIcon"]
                        },
                        Name = "MoveToValue"
                    };
                    moveToValueItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem removeFieldItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("RemoveField")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["RemoveField"]
                        },
                        Name = "RemoveField"
                    };
                    removeFieldItem.Click += ListBoxItem_ContextMenu_Click;

                    MenuItem fieldSettingItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("FieldSettings")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["ValueFieldSettings"]
                        },
                        Name = "FieldSetting"
                    };
                    fieldSettingItem.Click += ListBoxItem_ContextMenu_Click;

                    contextMenu.Items.Add(moveUpItem);
                    contextMenu.Items.Add(moveDownItem);
                    contextMenu.Items.Add(moveToBeginItem);
                    contextMenu.Items.Add(moveToEndItem);
                    contextMenu.Items.Add(new Separator());
                    contextMenu.Items.Add(moveToFilterItem);
                    contextMenu.Items.Add(moveToRowItem);
                    contextMenu.Items.Add(moveToColumnItem);
                    contextMenu.Items.Add(moveToValueItem);
                    contextMenu.Items.Add(new Separator());
                    contextMenu.Items.Add(removeFieldItem);
                    contextMenu.Items.Add(new Separator());
                    contextMenu.Items.Add(fieldSettingItem);
                    grid.ContextMenu = contextMenu;
                    grid.ContextMenu.Closed += ContextMenu_Closed1;

                }
                // Example with 3 entries: at index 0, move up and move to beginning are disabled
                // and the down moves are enabled; at index 2, the reverse. A single entry disables
                // all four.
                int count = listBox.Items.Count;
                MenuItem menuItemMoveToBegin = GetMenuItem(grid.ContextMenu, "MoveToBegin");
                MenuItem menuItemMoveUp = GetMenuItem(grid.ContextMenu, "MoveUp");
                menuItemMoveUp.IsEnabled = menuItemMoveToBegin.IsEnabled = (count > 1 && index > 0);
                MenuItem menuItemMoveToEnd = GetMenuItem(grid.ContextMenu, "MoveToEnd");
                MenuItem menuItemMoveDown = GetMenuItem(grid.ContextMenu, "MoveDown");
                menuItemMoveDown.IsEnabled = menuItemMoveToEnd.IsEnabled = (count > 1 && index < (count - 1));
                // The summation pseudo item can never go to filters or values, which matches the
                // rule in IsCanMoveField.
                GetMenuItem(grid.ContextMenu, "MoveToFilter").IsEnabled = listBox != listFilters && !(item.FieldIndex == SUMMATION_FIELD_ID);
                GetMenuItem(grid.ContextMenu, "MoveToRow").IsEnabled = listBox != listRows;
                GetMenuItem(grid.ContextMenu, "MoveToColumn").IsEnabled = listBox != listColumns;
                GetMenuItem(grid.ContextMenu, "MoveToValue").IsEnabled = listBox != listValues && !(item.FieldIndex == SUMMATION_FIELD_ID);

                MenuItem menuItemFileSetting = GetMenuItem(grid.ContextMenu, "FieldSetting");
                // In the values list, the settings item's header is replaced with the value field
                // settings text. The menu stays attached to the grid, so the new text stays too.
                if (listBox == listValues)
                {
                    ResourceManager resourceManager =
                        new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                            typeof(PivotTableFields).Assembly);
                    ((AccessTextControl)menuItemFileSetting.Header).Text = resourceManager.GetString("ValueFieldSettings");
                }
                // Field settings are offered only for real fields when the defer box is explicitly
                // unchecked. The settings dialogs index the table's collections by list position,
                // which only lines up while every change is applied at once.
                menuItemFileSetting.IsEnabled = item.FieldIndex != SUMMATION_FIELD_ID && chkDeferLayoutUpdate.IsChecked == false;
                if (!menuItemFileSetting.IsEnabled)
                {
                    menuItemFileSetting.Icon = new Image()
                    {
                        Source = (ImageSource)Resources["ValueFieldSettingsDisable"]
                    };
                }
                // The menu's DataContext is set to the entry, so each MenuItem inherits it and the
                // click handler can read the PivotFieldItem.
                grid.ContextMenu.PlacementTarget = grid;
                ((FrameworkElement)grid.ContextMenu).DataContext = grid.DataContext;
                grid.ContextMenu.IsOpen = true;
            }
            // Marked handled so the mouse-up does not route further once the menu is open.
            e.Handled = true;
        }

        /// <summary>
        /// After an area-list menu closes, the list's selection is cleared. The list is found
        /// through the menu's Name.
        /// </summary>
        private void ContextMenu_Closed1(object sender, RoutedEventArgs e)
        {
            ListBox listbox = GetListBox(((ContextMenu)e.OriginalSource).Name);
            listbox.SelectedItem = null;
            listbox.SelectedIndex = -1;
        }

        /// <summary>
        /// Maps the four area list box names back to their lists. Any other name, including that of
        /// the fields list, gives null.
        /// </summary>
        private ListBox GetListBox(string name)
        {
            switch (name)
            {
                case "listRows":
                    return this.listRows;
                case "listColumns":
                    return this.listColumns;
                case "listFilters":
                    return this.listFilters;
                case "listValues":
                    return this.listValues;
            }
            return null;
        }


        /// <summary>
        /// Runs an area-list menu command. The entry comes from the menu item's DataContext, the
        /// list from the parent menu's Name, and index is the entry's current position. Every
        /// branch runs with _isStateChanging set, so command-driven state events and check changes
        /// are ignored until it ends.
        /// </summary>
        private void ListBoxItem_ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (_isStateChanging)
            {
                return;
            }
            MenuItem menu = (MenuItem)sender;
            PivotFieldItem item = (PivotFieldItem)menu.DataContext;
            ListBox listbox = GetListBox(((ContextMenu)menu.Parent).Name);
            int index = listbox.Items.IndexOf(item);
            _isStateChanging = true;
            switch (menu.Name)
            {
                case "MoveUp":
                    // Moving up from index 2 calls ChangeField with 1: the entry is removed and
                    // reinserted at index 1. At index 0 this item is disabled.
                    ChangeField(listbox, item, index - 1);
                    break;
                case "MoveDown":
                    ChangeField(listbox, item, index + 1);
                    break;
                case "MoveToBegin":
                    ChangeField(listbox, item, 0);
                    break;
                case "MoveToEnd":
                    // Count-1 is computed before ChangeField removes the entry, so after removal
                    // it equals the new count and the entry is appended.
                    ChangeField(listbox, item, listbox.Items.Count - 1);
                    break;
                case "MoveToRow":
                    if (listbox == this.listRows)
                    {
                        break;
                    }
                    // Moving the summation pseudo item to rows records that axis first, so
                    // UpdateSummationValues keeps it there.
                    if (item.FieldIndex == SUMMATION_FIELD_ID)
                    {
                        _lastSummationValuesOrientation = PivotFieldOrientation.RowField;
                    }
                    MoveField(listbox, this.listRows, item);
                    break;
                case "MoveToColumn":
                    if (listbox == this.listColumns)
                    {
                        break;
                    }
                    if (item.FieldIndex == SUMMATION_FIELD_ID)
                    {
                        _lastSummationValuesOrientation = PivotFieldOrientation.ColumnField;
                    }
                    MoveField(listbox, this.listColumns, item);
                    break;
                case "MoveToFilter":
                    if (listbox == this.listFilters)
                    {
                        break;
                    }
                    MoveField(listbox, this.listFilters, item);
                    break;
                case "MoveToValue":
                    if (listbox == this.listValues)
                    {
                        break;
                    }
                    MoveField(listbox, this.listValues, item);
                    break;
                case "RemoveField":
                    RemoveField(listbox, item, index);
                    break;
                case "FieldSetting":
                    if (listbox == this.listValues)
                    {
                        // index is the position in the values list, used as an index into the
                        // table's DataFields. This relies on both being in the same order, which
                        // holds while changes are applied at once.
                        IDialog cellTypeDialog = BuiltInDialogs.PivotValueFieldSettings(_spread, _pvTable.DataFields[index], true);
                        bool? result = cellTypeDialog.ShowDialog();
                        if (result != null && result.Value)
                        {
                            // Only a true result from the dialog reloads the lists; cancel or null
                            // leaves them as they are.
                            LoadData();
                        }
                    }
                    else
                    {
                        // For axis entries, the table field is taken by the same position from the
                        // collection for the entry's orientation.
                        IPivotField iPivotField = null;
                        switch (item.Orientation)
                        {
                            case PivotFieldOrientation.ColumnField:
                                iPivotField = _pvTable.ColumnFields[index];
                                break;
                            case PivotFieldOrientation.RowField:
                                iPivotField = _pvTable.RowFields[index];
                                break;
                            case PivotFieldOrientation.PageField:
                                iPivotField = _pvTable.PageFields[index];
                                break;
                        }
                        IDialog cellTypeDialog = BuiltInDialogs.PivotFieldSettings(_spread, iPivotField);
                        bool? result = cellTypeDialog.ShowDialog();
                        if (result != null && result.Value)
                        {
                            LoadData();
                        }
                    }
                    break;

            }
            _isStateChanging = false;
        }

        /// <summary>
        /// A left click on an entry's filter image opens the table's filter menu for that field, to
        /// the right of the entry's ContentControl. Nothing opens in deferred mode or for
        /// calculated fields.
        /// </summary>
        private void AddFilter_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (chkDeferLayoutUpdate.IsChecked ?? false)
                {
                    return;
                }

                ContentControl contentControl = Helper.SpreadsheetHelper.FindFirstVisualParent<ContentControl>((DependencyObject)e.OriginalSource);
                PivotFieldItem item = (PivotFieldItem)((Image)sender).DataContext;
                IPivotField pvField = _pvTable.PivotFields[item.FieldIndex];
                if (pvField.IsCalculated)
                {
                    return;
                }
                // The menu is generated by PivotTableCell for just this one table field.
                ContextMenu menu = PivotTableCell.GeneratePivotContextMenu((Workbook)_spread.Workbook, _pvTable, new IPivotField[] { _pvTable.PivotFields[item.FieldIndex] }, 0);
                Style style = TryFindResource("FilterContextMenu") as Style;
                menu.Style = style;
                menu.Width = 275;
                menu.PlacementTarget = contentControl;
                menu.Placement = PlacementMode.Right;
                // When the filter menu closes, the entry's filter icon state is recomputed.
                menu.Closed += ContextMenu_Closed;
                menu.IsOpen = true;
            }
        }

        /// <summary>
        /// Acts only when the closed filter menu's DataContext is a PivotFieldItem. A field counts
        /// as filtered when it has pivot filters or hidden items, and the fields list is refreshed
        /// only when that state changed.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            PivotFieldItem item = ((FilterContextMenu)sender).DataContext as PivotFieldItem;
            if (item != null)
            {
                var pvfield = _pvTable.PivotFields[item.FieldIndex];
                bool isFiltered = pvfield.PivotFilters.Count > 0 || pvfield.HiddenItems.Count > 0;
                if (item.IsFiltered != isFiltered)
                {
                    item.IsFiltered = isFiltered;
                    this.UpdateGroupFiltered(item.FieldIndex, isFiltered);
                }
            }
        }

        /// <summary>
        /// A right click on a fields-list entry shows the shared add-to menu. The menu is built
        /// once, then attached to the clicked grid with the entry as its DataContext, so
        /// CheckedListBoxItem_ContextMenu_Click can read the item.
        /// </summary>
        private void gridCheckBoxItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                Grid grid = sender as Grid;
                if (_checkedListBoxContextMenu == null)
                {
                    ResourceManager resourceManager =
                        new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                            typeof(PivotTableFields).Assembly);
                    ContextMenu contextMenu = new ContextMenu();
                    MenuItem addToFilterItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("ContextMenu.AddToReportFilter")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["FiltersIcon"]
                        },
                        Name = "AddToFilter"
                    };
                    addToFilterItem.Click += CheckedListBoxItem_ContextMenu_Click;
                    MenuItem addToRowItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("ContextMenu.AddToRowLabels")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["ColumnsIcon"]
                        },
                        Name = "AddToRow"
                    };
                    addToRowItem.Click += CheckedListBoxItem_ContextMenu_Click;
                    MenuItem addToColumnItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("ContextMenu.AddToColumnLabels")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["RowsIcon"]
                        },
                        Name = "AddToColumn"
                    };
                    addToColumnItem.Click += CheckedListBoxItem_ContextMenu_Click;

                    MenuItem addToValueItem = new MenuItem()
                    {
                        Header = new AccessTextControl(resourceManager.GetString("ContextMenu.AddToValues")),
                        Icon = new Image()
                        {
                            Source = (ImageSource)Resources["ValuesIcon"]
                        },
                        Name = "AddToValue"
                    };
                    addToValueItem.Click += CheckedListBoxItem_ContextMenu_Click;

                    contextMenu.Items.Add(addToFilterItem);
                    contextMenu.Items.Add(addToRowItem);
                    contextMenu.Items.Add(addToColumnItem);
                    contextMenu.Items.Add(addToValueItem);
                    _checkedListBoxContextMenu = contextMenu;
                }
                grid.ContextMenu = _checkedListBoxContextMenu;
                PivotFieldItem item = (PivotFieldItem)grid.DataContext;
                this._checkedListBoxContextMenu.PlacementTarget = grid;
                ((FrameworkElement)_checkedListBoxContextMenu).DataContext = grid.DataContext;
                this._checkedListBoxContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Adds the entry to the area chosen in the add-to menu. It does nothing while another
        /// operation runs, or in deferred mode when the field is already checked.
        /// </summary>
        private void CheckedListBoxItem_ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            ListBox listBox = null;
            PivotFieldItem item = (PivotFieldItem)menu.DataContext;
            if (_isStateChanging || (chkDeferLayoutUpdate.IsChecked ?? false) && item.IsChecked)
            {
                return;
            }
            _isStateChanging = true;
            switch (menu.Name)
            {
                case "AddToFilter":
                    listBox = this.listFilters;
                    break;
                case "AddToRow":
                    listBox = this.listRows;
                    break;
                case "AddToColumn":
                    listBox = this.listColumns;
                    break;
                case "AddToValue":
                    listBox = this.listValues;
                    break;
            }
            // Values accept the same field more than once. An axis list accepts the field only if
            // it does not already hold it.
            if (listBox == this.listValues || !IsContains(listBox, item))
                this.AddField(this.listFields, listBox, item);
            _isStateChanging = false;
        }

        /// <summary>
        /// Maps each area list to its orientation. The fields list, or any other list, gives
        /// Undefined.
        /// </summary>
        private PivotFieldOrientation GetOrientation(ListBox listbox)
        {
            if (listbox == this.listRows)
            {
                return PivotFieldOrientation.RowField;
            }
            else if (listbox == this.listColumns)
            {
                return PivotFieldOrientation.ColumnField;
            }
            else if (listbox == this.listFilters)
            {
                return PivotFieldOrientation.PageField;
            }
            else if (listbox == this.listValues)
            {
                return PivotFieldOrientation.DataField;
            }
            return PivotFieldOrientation.Undefined;
        }

        /// <summary>
        /// Matches by field index only, so value entries with different captions for the same field
        /// all count.
        /// </summary>
        private bool IsContains(ListBox listBox, PivotFieldItem item)
        {
            return listBox.Items.Cast<PivotFieldItem>().Any(x => x.FieldIndex == item.FieldIndex);
        }

        /// <summary>
        /// Returns the first entry with the given field index, or null when none matches.
        /// </summary>
        private PivotFieldItem GetListBoxItem(ListBox listBox, int fieldIndex)
        {
            var items = listBox.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == fieldIndex);
            if (items.Count() > 0)
            {
                return items.First();
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry with exactly this caption, or null. Captions are what tell apart
        /// several value entries built from the same field.
        /// </summary>
        private PivotFieldItem GetListBoxItem(ListBox listBox, string caption)
        {
            var items = listBox.Items.Cast<PivotFieldItem>().Where(x => x.Caption == caption);
            if (items.Count() > 0)
            {
                return items.First();
            }
            return null;
        }

        /// <summary>
        /// Builds a value entry caption by putting the field name into the function's name format,
        /// then makes it unique in the values list. If the format gave, for instance, "Sum of
        /// Sales" and that caption were already present, the result would be "Sum of Sales2".
        /// </summary>
        private string GetCaption(IPivotTable pvTable, int fieldIndex, ConsolidationFunction function)
        {
            ResourceManager resourceManager =
                new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                    typeof(PivotTableFields).Assembly);
            string caption = string.Format(PivotTableHelper.GetFunctionName(function), pvTable.PivotFields[fieldIndex].Name);
            return GenerateNewCaption(caption);
        }

        /// <summary>
        /// Restyles an entry for its new orientation. On rows, columns or filters, a real field's
        /// caption goes back to the field name, while the pseudo item keeps its caption. In values,
        /// calculated fields use Sum and others use the helper's automatic function, and the
        /// caption, default number format and OriginPosition of -1 are then set. Any other
        /// orientation only sets Orientation.
        /// </summary>
        private void UpdateItemSettings(PivotFieldItem item, PivotFieldOrientation orientation)
        {
            item.Orientation = orientation;
            switch (item.Orientation)
            {
                case PivotFieldOrientation.RowField:
                case PivotFieldOrientation.ColumnField:
                case PivotFieldOrientation.PageField:
                    if (item.FieldIndex != SUMMATION_FIELD_ID)
                    {
                        item.Caption = _pvTable.PivotFields[item.FieldIndex].Name;
                    }
                    break;
                case PivotFieldOrientation.DataField:
                    {
                        IPivotField pvField = _pvTable.PivotFields[item.FieldIndex];
                        ConsolidationFunction function = pvField.IsCalculated ? ConsolidationFunction.Sum : ConsolidationFunction.Automatic;
                        item.Function = function == ConsolidationFunction.Automatic ? PivotTableHelper.GetAutoConsolidationFunction(pvField) : function;
                        item.Caption = GetCaption(_pvTable, item.FieldIndex, item.Function);
                        item.NumberFormat = PivotTableHelper.GetDefaultNumberFormat((GrapeCity.Spreadsheet.Workbook)_spread.Workbook, pvField, item.Function);
                        item.OriginPosition = -1;
                        break;
                    }
            }
        }

        /// <summary>
        /// Appends an increasing number, starting at 2, until no value entry uses the caption. For
        /// example, with "X" and "X2" already taken, the result is "X3".
        /// </summary>
        internal string GenerateNewCaption(string caption)
        {
            int index = 1;
            string itemCaption = caption;
            while (this.listValues.Items.Cast<PivotFieldItem>().Where(x => x.Caption == itemCaption).Count() > 0)
            {
                index++;
                itemCaption = caption + index.ToString();
            }
            return itemCaption;
        }

        /// <summary>
        /// True when the field appears in any of the four area lists; the fields list is not
        /// checked.
        /// </summary>
        private bool IsFieldExistInListBox(int fieldIndex)
        {
            if (IsFieldExistInListBox(this.listRows, fieldIndex))
            {
                return true;
            }
            if (IsFieldExistInListBox(this.listColumns, fieldIndex))
            {
                return true;
            }
            if (IsFieldExistInListBox(this.listFilters, fieldIndex))
            {
                return true;
            }
            if (IsFieldExistInListBox(this.listValues, fieldIndex))
            {
                return true;
            }
            return false;
        }

        private bool IsFieldExistInListBox(ListBox listBox, int fieldIndex)
        {
            for (int i = 0, count = listBox.Items.Count; i < count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)listBox.Items[i];
                if (item.FieldIndex == fieldIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the table's current collections, not the lists, so it only sees applied changes.
        /// Orientations other than the four areas always give false.
        /// </summary>
        private bool IsExistInOrientation(int fieldIndex, PivotFieldOrientation orientation)
        {
            IPivotFields iPivotFields;
            switch (orientation)
            {
                case PivotFieldOrientation.ColumnField:
                    iPivotFields = _pvTable.ColumnFields;
                    break;
                case PivotFieldOrientation.DataField:
                    iPivotFields = _pvTable.DataFields;
                    break;
                case PivotFieldOrientation.PageField:
                    iPivotFields = _pvTable.PageFields;
                    break;
                case PivotFieldOrientation.RowField:
                    iPivotFields = _pvTable.RowFields;
                    break;
                default:
                    return false;
            }
            for (int i = 0, count = iPivotFields.Count; i < count; i++)
            {
                if (iPivotFields[i].Index == fieldIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a field may be added to an orientation. When it may not, it shows the
        /// matching warning and returns false. Group fields are refused in values when the table
        /// has pivot formulas. A calculated field may go only to values, and not twice in immediate
        /// mode. With pivot formulas present, other fields are refused where they would clash with
        /// an applied data field, and refused in filters when they have calculated items.
        /// </summary>
        private bool IsCanAddField(int fieldIndex, PivotFieldOrientation orientation)
        {
            string key = null;
            IPivotField pvField = _pvTable.PivotFields[fieldIndex];
            IPivotFormulas pvFormulas = _pvTable.PivotFormulas;
            bool isCalculated = pvField.IsCalculated;
            bool isGroup = Common.UIHelper.IsGroupField(pvField, out int childFieldIndex, out bool containsDateGroup);
            bool hasCalculatedItems = pvField.CalculatedItems.Count > 0;
            bool hasCalculatedFormulas = pvFormulas.Count > 0;
            if (isGroup)
            {
                if (orientation == PivotFieldOrientation.DataField && hasCalculatedFormulas)
                {
                    key = "PivotTable.ErrorMovePivotFieldCalculatedGroupToData";
                }

            }
            else
            {
                if (isCalculated)
                {
                    if (orientation == PivotFieldOrientation.DataField)
                    {
                        // The duplicate check reads the table's applied data fields, so it runs
                        // only in immediate mode. In deferred mode, BtnUpdate_Click checks for
                        // duplicates when the layout is sent.
                        if (chkDeferLayoutUpdate.IsChecked == false)
                        {
                            for (int i = 0, count = _pvTable.DataFields.Count; i < count; i++)
                            {
                                if (_pvTable.DataFields[i].Index == fieldIndex)
                                {
                                    key = "PivotTable.ErrorMovePivotFieldCalculatedToDataMultipleDataField";
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        key = "PivotTable.ErrorMovePivotField";
                    }
                }
                else if (hasCalculatedFormulas)
                {
                    switch (orientation)
                    {
                        case PivotFieldOrientation.RowField:
                        case PivotFieldOrientation.ColumnField:
                            if (chkDeferLayoutUpdate.IsChecked == false && IsExistInOrientation(fieldIndex, PivotFieldOrientation.DataField))
                            {
                                key = "PivotTable.ErrorMovePivotFieldCalculatedToData";
                            }
                            break;
                        case PivotFieldOrientation.PageField:
                            if (hasCalculatedItems)
                            {
                                key = "PivotTable.ErrorMovePivotFieldCalculatedToPage";
                            }
                            else if (chkDeferLayoutUpdate.IsChecked == false && IsExistInOrientation(fieldIndex, PivotFieldOrientation.DataField))
                            {
                                key = "PivotTable.ErrorMovePivotFieldCalculatedToData";
                            }
                            break;
                        case PivotFieldOrientation.DataField:
                            if (chkDeferLayoutUpdate.IsChecked == false)
                            {
                                if (IsExistInOrientation(fieldIndex, PivotFieldOrientation.DataField))
                                {
                                    key = "PivotTable.ErrorMovePivotFieldCalculatedToDataMultipleDataField";
                                }
                                else if (IsExistInOrientation(fieldIndex, PivotFieldOrientation.ColumnField) ||
                                    IsExistInOrientation(fieldIndex, PivotFieldOrientation.RowField) ||
                                    IsExistInOrientation(fieldIndex, PivotFieldOrientation.PageField))
                                {
                                    key = "PivotTable.ErrorMovePivotFieldCalculatedToData";
                                }
                            }
                            break;
                    }

                }
            }
            if (key != null)
            {
                ResourceManager resourceManager =
                    new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                        typeof(PivotTableFields).Assembly);
                MessageBox.Show(resourceManager.GetString(key), Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether an entry may move to an orientation, showing a warning and returning
        /// false when not. The summation pseudo item may not go to filters or values. Group fields
        /// may not go to values when pivot formulas exist. Calculated fields may go only to values.
        /// In immediate mode, fields with calculated items may not go to filters.
        /// </summary>
        private bool IsCanMoveField(int fieldIndex, PivotFieldOrientation orientation)
        {
            string key = null;
            if (fieldIndex == SUMMATION_FIELD_ID)
            {
                if (orientation == PivotFieldOrientation.PageField || orientation == PivotFieldOrientation.DataField)
                {
                    key = "PivotTable.ErrorMovePivotField";
                }
            }
            else
            {
                IPivotField pvField = _pvTable.PivotFields[fieldIndex];
                IPivotFormulas pvFormulas = _pvTable.PivotFormulas;
                bool isCalculated = pvField.IsCalculated;
                bool isGroup = Common.UIHelper.IsGroupField(pvField, out int childFieldIndex, out bool containsDateGroup);
                bool hasCalculatedItems = pvField.CalculatedItems.Count > 0;
                bool hasCalculatedFormulas = pvFormulas.Count > 0;
                if (isGroup)
                {
                    if (orientation == PivotFieldOrientation.DataField && hasCalculatedFormulas)
                    {
                        key = "PivotTable.ErrorMovePivotFieldCalculatedGroupToData";
                    }
                }
                else
                {
                    if (isCalculated)
                    {
                        if (orientation != PivotFieldOrientation.DataField)
                        {
                            key = "PivotTable.ErrorMovePivotField";
                        }
                    }
                    else
                    {
                        if (chkDeferLayoutUpdate.IsChecked == false && hasCalculatedItems && orientation == PivotFieldOrientation.PageField)
                        {
                            key = "PivotTable.ErrorMovePivotFieldCalculatedToPage";
                        }
                    }
                }
            }
            if (key != null)
            {
                ResourceManager resourceManager =
                    new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableFields",
                        typeof(PivotTableFields).Assembly);
                MessageBox.Show(resourceManager.GetString(key), Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the summation values caption from the strings resource of the assembly that holds
        /// the core Workbook type. It uses the current culture and falls back to parent cultures.
        /// </summary>
        private string GetSummationValuesCaption()
        {
            string stringKey = "PivotTable.SummationValuesCaption";
            Assembly assembly = typeof(GrapeCity.Spreadsheet.Workbook).Assembly;
            ResourceManager resourceManager = new ResourceManager("GrapeCity.Spreadsheet.Resources.Strings", assembly);
            ResourceSet resourceSet = resourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true);
            return resourceSet.GetString(stringKey);
        }

        /// <summary>
        /// Keeps the pseudo item in step with the value count, in the axis named by
        /// _lastSummationValuesOrientation. Two or more value fields add it if it is missing; fewer
        /// remove it. For example, going from one value field to two on rows appends the pseudo
        /// item to rows, and going back to one removes it. Only the remembered axis is examined.
        /// </summary>
        private void UpdateSummationValues()
        {
            if (listValues.Items.Count >= 2)
            {
                switch (_lastSummationValuesOrientation)
                {
                    case PivotFieldOrientation.RowField:
                        if (listRows.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == SUMMATION_FIELD_ID).Count() <= 0)
                        {
                            //add
                            Image image = new Image()
                            {
                                Source = (ImageSource)Resources["ValuesIcon"]
                            };
                            PivotFieldItem item = new PivotFieldItem(SUMMATION_FIELD_ID, PivotFieldOrientation.RowField, GetSummationValuesCaption());
                            listRows.Items.Add(item);
                        }
                        break;
                    case PivotFieldOrientation.ColumnField:
                        if (listColumns.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == SUMMATION_FIELD_ID).Count() <= 0)
                        {
                            //add
                            Image image = new Image()
                            {
                                Source = (ImageSource)Resources["ValuesIcon"]
                            };
                            PivotFieldItem item = new PivotFieldItem(SUMMATION_FIELD_ID, PivotFieldOrientation.ColumnField, GetSummationValuesCaption());
                            listColumns.Items.Add(item);
                        }
                        break;
                }
            }
            else
            {
                switch (_lastSummationValuesOrientation)
                {
                    case PivotFieldOrientation.RowField:
                        if (listRows.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == SUMMATION_FIELD_ID).Count() > 0)
                        {
                            var item = listRows.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == SUMMATION_FIELD_ID).First();
                            listRows.Items.Remove(item);
                            _lastSummationValuesOrientation = PivotFieldOrientation.RowField;
                        }
                        break;
                    case PivotFieldOrientation.ColumnField:
                        if (listColumns.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == SUMMATION_FIELD_ID).Count() > 0)
                        {
                            var item = listColumns.Items.Cast<PivotFieldItem>().Where(x => x.FieldIndex == SUMMATION_FIELD_ID).First();
                            listColumns.Items.Remove(item);
                            _lastSummationValuesOrientation = PivotFieldOrientation.ColumnField;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Finds a field's position in the fields list. After sorting this can differ from the
        /// field index: if field 0 sorts third, the result is 2. Returns -1 when no entry matches.
        /// </summary>
        private int GetListFieldIndex(int fieldIndex)
        {
            for (int i = 0, count = this.listFields.Items.Count; i < count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)this.listFields.Items[i];
                if (item.FieldIndex == fieldIndex)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Makes a fields-list check box match whether the field appears in any area list.
        /// IsChecked is written only when it differs. Callers run with _isStateChanging set, so
        /// PivotTableFields_CheckedChanged ignores these writes.
        /// </summary>
        private void UpdateCheckedState(int fieldIndex)
        {
            if (fieldIndex == SUMMATION_FIELD_ID)
            {
                for (int i = 0, count = this.listFields.Items.Count; i < count; i++)
                {
                    UpdateCheckedState(i);
                }
                return;
            }
            if (IsFieldExistInListBox(fieldIndex))
            {
                int index = GetListFieldIndex(fieldIndex);
                if (index != -1)
                {
                    if (!((PivotFieldItem)this.listFields.Items[index]).IsChecked)
                    {
                        ((PivotFieldItem)this.listFields.Items[index]).IsChecked = true;
                    }
                }
            }
            else
            {
                int index = GetListFieldIndex(fieldIndex);
                if (index != -1)
                {
                    if (((PivotFieldItem)this.listFields.Items[index]).IsChecked)
                    {
                        ((PivotFieldItem)this.listFields.Items[index]).IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Appends a clone of the entry to the list, restyled for that list's orientation, leaving
        /// the original entry unchanged.
        /// </summary>
        private void ListBoxAddItem(ListBox listBox, PivotFieldItem item)
        {
            PivotFieldItem pvField = item.Clone();
            UpdateItemSettings(pvField, GetOrientation(listBox));
            listBox.Items.Add(pvField);
        }

        /// <summary>
        /// Removes one matching entry. In values the match is by caption, because the same field
        /// can appear there several times; in other lists it is by field index. If nothing matches,
        /// nothing happens.
        /// </summary>
        private void ListBoxRemoveItem(ListBox listBox, PivotFieldItem item)
        {
            if (listBox == this.listValues)
            {
                PivotFieldItem result = GetListBoxItem(listBox, item.Caption);
                if (result != null)
                {
                    this.listValues.Items.Remove(result);
                }
            }
            else
            {
                PivotFieldItem result = GetListBoxItem(listBox, item.FieldIndex);
                if (result != null)
                {
                    listBox.Items.Remove(result);
                }
            }
        }

        /// <summary>
        /// Removes the field from filters, columns and rows, leaving any value entries in place.
        /// </summary>
        private void ListBoxRemoveItem(PivotFieldItem item)
        {
            PivotFieldItem result = GetListBoxItem(this.listFilters, item.FieldIndex);
            if (result != null)
            {
                this.listFilters.Items.Remove(result);
            }
            result = GetListBoxItem(this.listColumns, item.FieldIndex);
            if (result != null)
            {
                this.listColumns.Items.Remove(result);
            }
            result = GetListBoxItem(this.listRows, item.FieldIndex);
            if (result != null)
            {
                this.listRows.Items.Remove(result);
            }
        }

        /// <summary>
        /// Removes every value entry built from the field. The loop runs backwards so that RemoveAt
        /// does not shift entries not yet visited.
        /// </summary>
        private void RemoveDataFields(int fieldIndex)
        {
            for (int i = this.listValues.Items.Count - 1; i >= 0; i--)
            {
                if ((((PivotFieldItem)this.listValues.Items[i]).FieldIndex) == fieldIndex)
                {
                    this.listValues.Items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Deferred mode is on: list edits now wait for the Update button, so it is enabled.
        /// </summary>
        private void chkDelete_Checked(object sender, RoutedEventArgs e)
        {
            btnUpdate.IsEnabled = true;
        }

        /// <summary>
        /// Leaving deferred mode throws away pending list edits by reloading from the table. The
        /// Update button is disabled, and the search control is refreshed to match.
        /// </summary>
        private void chkDelete_Unchecked(object sender, RoutedEventArgs e)
        {
            btnUpdate.IsEnabled = false;
            LoadData();
            PivotFieldSearchControl search = (PivotFieldSearchControl)pivotFieldEditor.Content;
            search.UpdatePivotFieldItemCollection();
        }
        #endregion
    }
}
