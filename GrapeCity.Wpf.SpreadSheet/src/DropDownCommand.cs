/*
 * Opens a list-box dropdown under a filter button and turns the picked item into a spreadsheet
 * command when the dropdown closes. Subclasses supply the items, the target cell, the index to
 * preselect and the mapping from a selection to a command. Execute ends any cell or tab editing,
 * sizes the list from the target cell's layout, stores the popup in the viewport's _dropdownPopup
 * field and shows it; a non-null value in that field stops a second dropdown from opening. Opened
 * sets the dropdown state, then sizes and focuses the list. Closed runs the command unless the
 * cell is locked under a protection mode other than AutoFilters, then resets the popup, button and
 * dropdown state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Localization;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Constants = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants;

namespace GrapeCity.Wpf.SpreadSheet
{
    abstract class DropDownCommand : ICommand
    {
        /// <summary>
        /// Shared with the popup handlers: it owns the open popup, the filter button adorner and
        /// the worksheet they act on.
        /// </summary>
        internal Viewport _viewport;

        /// <summary>
        /// Receives the items source, not the command parameter, and yields sheet coordinates that
        /// Execute later maps to view indexes.
        /// </summary>
        abstract internal void GetRowCol(object source, out int row, out int column);
        /// <summary>
        /// Returns true when command should run; row and column name the cell whose lock state is
        /// checked first.
        /// </summary>
        abstract internal bool ProcessData_Onclosed(ListBox listBox, int selectedIndex, Worksheet worksheet, out Command command, out int row, out int column);
        abstract internal IEnumerable GetItemSource(object parameter);
        /// <summary>
        /// A negative result means nothing to preselect, so focus goes to the list itself.
        /// </summary>
        abstract internal int GetCurrentIndex();

        public DropDownCommand(Viewport viewport)
        {
            _viewport = viewport;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Throws InvalidCastException if the parameter is not a FilterButton.
            FilterButton filterButton = (FilterButton)parameter;

            if (_viewport._dropdownPopup != null)
                return;

            BelnoRex spreadSheet = _viewport.Spread;
            // If committing the edit is cancelled, the dropdown does not open.
            if (spreadSheet.IsEditing && spreadSheet.StopCellEditing(false, false, false, false, true, false, true) == StopEditingResult.Cancel)
                return;

            if (spreadSheet.TabStrip != null && spreadSheet.TabStrip.IsEditing)
            {
                // A false result means the tab name edit could not end, so the dropdown does not
                // open.
                if (!spreadSheet.TabStrip.StopTabEditing(false, true))
                    return;
            }

            // Taken from the parameter's button before filterButton is reassigned below; it sets
            // both the list width and the popup offset.
            Size size = filterButton.RenderSize;

            IEnumerable itemsSource = GetItemSource(parameter);

            // A null source means there is nothing to list.
            if (itemsSource == null)
                return;

            #region GetCellLayout

            LayoutData layoutData = spreadSheet.LayoutData;
            LayoutModel rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
            int targetRow, targetColumn;
            GetRowCol(itemsSource, out targetRow, out targetColumn);
            targetRow = rowLayoutModel.GetViewIndex(targetRow);
            targetColumn = columnLayoutModel.GetViewIndex(targetColumn);
            // A negative index is read as the complement of a view index, so ~ recovers it: -4
            // becomes 3.
            if (targetRow < 0) { targetRow = ~targetRow; }
            if (targetColumn < 0) { targetColumn = ~targetColumn; }
            double cellLeft, cellTop, cellWidth, cellHeight;
            _viewport.GetCellLayout(targetRow, targetColumn, out cellLeft, out cellTop, out cellWidth, out cellHeight, false, false);

            // Example: a 64-wide cell and a 16-wide button give a list width of 81.
            double width = cellWidth + size.Width + 1; //The width is equal to that of filterButton's cellWidth + setButton's width.
            #endregion GetCellLayout

            // The popup is anchored to the viewport's own adorner button, which stays pressed
            // until Closed clears it.
            filterButton = _viewport._dvFilterButton.Element;
            filterButton.Pressed = true;

            ListBoxDropdownPopup popup = new ListBoxDropdownPopup();
            var list = popup.ListBox;
            // Font follows the sheet zoom: 12 at zoom 1.5 becomes 18.
            list.FontSize *= layoutData.Zoom;
            popup.Closed += DataValidationPopup_Closed;
            popup.Opened += DataValidationPopup_Opened;
            // Stored before Show so that a repeated Execute returns at the guard above.
            _viewport._dropdownPopup = popup;

            list.Width = width;
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Hidden);
            list.ItemsSource = itemsSource;
            bool menuDropAlignment = SystemParameters.MenuDropAlignment;
            // With a 16-wide button and width 81, the x offset is 16 when the setting is true and
            // -65 when false; y sits one unit below the button.
            popup.Show(filterButton, new Point(menuDropAlignment ? size.Width : size.Width - width, size.Height + 1));
        }

        private void DataValidationPopup_Closed(object popupSender, EventArgs __)
        {
            BelnoRex spreadSheet = _viewport.Spread;

            var popup = (ListBoxDropdownPopup)popupSender;
            int itemIndex = popup.SelectedIndex;
            // A negative index means the popup closed without a pick, so only the cleanup below
            // runs.
            if (itemIndex >= 0)
            {
                ListBox itemList = popup.ListBox;
                Command command;
                int row, column;
                bool isCommand = ProcessData_Onclosed(itemList, itemIndex, _viewport.Worksheet, out command, out row, out column);

                if (isCommand)
                {
                    var sheet = _viewport.Worksheet;
                    if (sheet.ProtectionMode != ProtectionMode.AutoFilters && sheet.Cells[row, column].Locked)
                        MessageBox.Show(Localizer.Exceptions.GetLocalizedText("Worksheet.CellLocked", null), Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    else
                    {
                        // Focus returns to the spreadsheet before the command runs against the
                        // workbook.
                        spreadSheet.Focus();
                        sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
                    }
                }
            }

            //close all active dropdown popups
            if (_viewport._dropdownPopup != null)
            {
                // Clearing the field lets the next Execute open a new dropdown.
                _viewport._dropdownPopup.Close();
                _viewport._dropdownPopup = null;
            }

            GenericAdorner<FilterButton> dvFilterButton = _viewport._dvFilterButton;
            if (dvFilterButton != null)
                dvFilterButton.Element.Pressed = false;

            // Reverses the flag set in Opened.
            spreadSheet.IsDropDownOpened = false;
        }


        /// <summary>
        /// Rows shown before the list scrolls; subclasses may override it.
        /// </summary>
        internal virtual int MaxDisplayItemCount => 8;

        private void DataValidationPopup_Opened(object popupSender, EventArgs __)
        {
            BelnoRex spreadSheet = _viewport.Spread;
            spreadSheet.IsDropDownOpened = true;
            ListBoxDropdownPopup popup = (ListBoxDropdownPopup)popupSender;
            ListBox list = (ListBox)popup.Child;

            // The height fits the item count, capped at MaxDisplayItemCount rows.
            list.Height = TreeHelper.GetListBoxPreferredHeight(list, list.Items.Count, MaxDisplayItemCount);

            int selectedIndex = GetCurrentIndex();
            if (selectedIndex >= 0)
            {
                //Focus on the current index.
                list.SelectedIndex = selectedIndex;
                // Scrolling first makes the row's container exist, so ContainerFromIndex can
                // return it for focusing.
                list.ScrollIntoView(list.SelectedItem);
                ListBoxItem item = (ListBoxItem)list.ItemContainerGenerator.ContainerFromIndex(selectedIndex);
                item.Focus();
                Keyboard.Focus(item);
            }
            else
            {
                list.Focus();
                Keyboard.Focus(list);
            }
        }
    }
}
