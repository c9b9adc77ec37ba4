/*
 * Drives the drop-down list for a data-validation cell. The suggestion list stored in the Tag of
 * the viewport's floating filter button supplies both the entries and the target cell.
 * GetItemSource hands that list to the drop-down, and resyncs the floating button first when the
 * clicked button carries no list. GetCurrentIndex matches the cell's present value against the
 * list to pick the starting entry. ProcessData_Onclosed turns the chosen entry into a cell edit
 * command and clears any invalid-cell mark left on that cell.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal sealed class DataValidationDropDownCommand : DropDownCommand
    {
        public DataValidationDropDownCommand(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport viewport)
            : base(viewport)
        {

        }

        /// <summary>
        /// Returns true only when the floating button's Tag holds a suggestion list. In that case
        /// the chosen entry's value becomes a CellEditCommand whose start and end are the same
        /// cell, and row and column report that cell. With no list, row and column are zeroed and
        /// the command is null.
        /// </summary>
        internal override Boolean ProcessData_Onclosed(ListBox listBox, int selectedIndex, Worksheet worksheet,
            out Command command, out int row, out int column)
        {
            var item = listBox.Items[selectedIndex];
            var dvItem = (DataValidationSuggestionList)_viewport._dvFilterButton.Element.Tag;
            if (dvItem != null)
            {
                DataValidationSuggestionItem dvItem2 = (DataValidationSuggestionItem)item;

                row = dvItem.Row;
                column = dvItem.Column;
                command = new CellEditCommand(worksheet, row, column, row, column, dvItem2.Value, false);

                BelnoRex spread = _viewport.Spread;
                WorksheetUIData wsUIData = WorksheetUIData.Get(spread, worksheet, false);
                // The validation layer is redrawn only when an invalid-cell mark was actually
                // removed for this cell; a null UI data object skips the redraw.
                if (wsUIData != null && wsUIData.RemoveInvalidCell(row, column))
                {
                    spread.RefreshDataValidationLayer();
                }
                return true;
            }

            row = column = 0;
            command = null;
            return false;
        }

        internal override int GetCurrentIndex()
        {
            // The index comes from the suggestion list's own Match against the value now in the
            // target cell, so it reflects any edit made since the list was built.
            var dvItem = (DataValidationSuggestionList)_viewport._dvFilterButton.Element.Tag;
            var cellValue = _viewport.Worksheet.GetValue(dvItem.Row, dvItem.Column);
            return dvItem.Match(cellValue);
        }

        internal override void GetRowCol(Object source, out int row, out int column)
        {
            var dvItem = (DataValidationSuggestionList)source;
            row = dvItem.Row;
            column = dvItem.Column;
        }

        /// <summary>
        /// The returned list is itself the item source; the button passed in as parameter is the
        /// first place to look for it.
        /// </summary>
        internal override IEnumerable GetItemSource(Object parameter)
        {

            Views.Spreadsheet.FilterButton btn = ((Views.Spreadsheet.FilterButton)parameter);
            var dataItem = ((DataValidationSuggestionList)btn.Tag);

            // When the clicked button has no list, the floating button is resynced and its list is
            // taken only if the sync reports success; otherwise null is returned.
            if (null == dataItem)
            {
                if (_viewport.SyncDataValidationFloatingButton(false, true))
                    dataItem = ((DataValidationSuggestionList)_viewport._dvFilterButton.Element.Tag);
            }

            return dataItem;
        }
    }

}
