/*
 * Keeps the per-worksheet UI state for cells that data validation marks as invalid, with one
 * instance stored in the worksheet's Tag by Get. The list of invalid cells is kept in model (row,
 * column) coordinates in _originUnprocessedInvalidCells, and _unprocessedInvalidCells is set to
 * the same array whenever the view data must be rebuilt. CircleInvalid replaces the list, and
 * AddInvalidEdtitingCell, RemoveInvalidCell and ProcessInvalidCells edit it. The InvalidCells
 * getter then lazily converts the list to view indexes and builds DataValidationContexts, which
 * line up with it index by index. The editing-error flags on the BelnoRex owner are tied to the
 * last entry of the list.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
    internal sealed class WorksheetUIData
    {
        private BelnoRex _spread;
        private Worksheet _worksheet;
        // Fields for lazy evaluation.
        private CellReference[] _unprocessedInvalidCells;
        /// <summary>
        /// The list of invalid cells in model coordinates, where null means there are none. Every
        /// method that edits the list writes the new array here and to _unprocessedInvalidCells
        /// together.
        /// </summary>
        private CellReference[] _originUnprocessedInvalidCells;
        /// <summary>
        /// View-index form of the list, cached by InvalidCells; entry i refers to the same cell as
        /// _modelInvalidCells[i].
        /// </summary>
        private CellReference[] _invalidCells;
        private CellReference[] _modelInvalidCells;
        
        // Fields for workaround.
        internal DataValidationContext[] DataValidationContexts;
        internal bool IsNewRowSelected;
        internal int NewRowAnchorColumn;
        internal Reference NewRowSelection;
        internal RowData NewRowData;
        internal int ColumnHeaderAutoLabelIndex;
        internal int RowHeaderAutoLabelIndex;
        internal int MaxViewColumn;
        internal int MaxViewRow;

        private WorksheetUIData(BelnoRex spread, Worksheet worksheet)
        {
            _spread = spread;
            _worksheet = worksheet;
            MaxViewColumn = MaxViewRow = Int32.MaxValue;
        }

        internal bool HasInvalideCells
        {
            // Reads the model list rather than the cache, so it is true even before InvalidCells
            // has been computed. CircleInvalid stores an empty array as null, and removing the
            // last entry sets null.
            get { return _originUnprocessedInvalidCells != null; }
        }

        public CellReference[] InvalidCells
        {
            get
            {
                if (_unprocessedInvalidCells != null)
                {
                    // Returns view indexes and outputs model indexes in the same order, so i
                    // addresses the same cell in both arrays.
                    _invalidCells = FilterInvalidCells(out _modelInvalidCells);

                    // Contexts are built only when a template is set; otherwise
                    // DataValidationContexts stays null.
                    if (_spread.DataValidationTemplate != null)
                    {
                        var rowLayoutModel = _spread.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                        var columnLayoutModel = _spread.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                        int count = _invalidCells.Length;

                        DataValidationContexts = new DataValidationContext[_invalidCells == null ? 0 : _invalidCells.Length];

                        for (int i = 0; i < count; i++)
                        {
                            var modelIndex = _modelInvalidCells[i];

                            // A negative view row while a new row is selected means the cell lies
                            // on the new row. Its model row becomes 0 for FirstRow, or else
                            // RowCount, the row after the last one (for example 10 when RowCount
                            // is 10).
                            if (_invalidCells[i].Row < 0 && _spread.IsNewRowSelected && _invalidCells[i].Column >= 0)
                            {
                                int actualRowIndex = _worksheet.DataManager.NewRowPosition == NewRowPosition.FirstRow ? 0 : _worksheet.RowCount;
                                DataValidationContexts[i] = new DataValidationContext(_worksheet, actualRowIndex, modelIndex.Column, _spread.editErrorException);
                                continue;
                            }

                            GrapeCity.Spreadsheet.DataValidation invalidDataValidation = _worksheet.DataValidations[modelIndex.Row, modelIndex.Column];
                            // Only the last entry can be the editing error, because
                            // AddInvalidEdtitingCell always moves the edited cell to the end of
                            // the list.
                            if (i == count - 1 && _spread.isEditingError) //is editing error?
                            {
                                DataValidationContexts[i] = new DataValidationContext(_worksheet, modelIndex.Row, modelIndex.Column, _spread.editErrorException);
                            }
                            else
                            {
                                DataValidationContexts[i] = new DataValidationContext(_worksheet, modelIndex.Row, modelIndex.Column, invalidDataValidation, false, true, false);
                            }
                            
                        }
                    }

                    // Clearing the flag marks _invalidCells and the contexts as up to date.
                    _unprocessedInvalidCells = null;
                }
                return _invalidCells;
            }
        }

        internal void Refresh()
        {
            _originUnprocessedInvalidCells = _unprocessedInvalidCells = _invalidCells = _modelInvalidCells = null;
            DataValidationContexts = null;
        }

        internal void InvalidateLayout()
        {
            // Keeps the list but restores the flag, so the next read of InvalidCells recomputes
            // view indexes against the current layout.
            _unprocessedInvalidCells = _originUnprocessedInvalidCells;
            DataValidationContexts = null;
            _invalidCells = _modelInvalidCells = null;
        }

        /// <summary>
        /// Tests or clears the invalid cells inside the model range row..row2 by column..column2,
        /// comparing in view coordinates. With remove false, it returns true at the first hit,
        /// which makes it a membership check. With remove true, it deletes every hit and reports
        /// whether any were deleted.
        /// </summary>
        internal bool ProcessInvalidCells(int row, int column, int row2, int column2, bool remove)
        {
            CellReference[] unprocessed = _originUnprocessedInvalidCells;
            if (unprocessed != null)
            {
                // Note: To set to the appropriate range, I convert the absolute position to the view position.
                var rowLayoutModel = _spread.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                var columnLayoutModel = _spread.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                int minRow = rowLayoutModel.GetViewIndex(row);
                int maxRow = rowLayoutModel.GetViewIndex(row2);
                int minColumn = columnLayoutModel.GetViewIndex(column);
                int maxColumn = columnLayoutModel.GetViewIndex(column2);
                // A negative view index is replaced by its bitwise complement, so -4 becomes 3 and
                // the bound is non-negative.
                if (minRow < 0) minRow = ~minRow;
                if (maxRow < 0) maxRow = ~maxRow;
                if (minColumn < 0) minColumn = ~minColumn;
                if (maxColumn < 0) maxColumn = ~maxColumn;

                // The loop walks from the end. RemoveInvalidCell(i) shrinks the current array
                // while the loop keeps reading the older snapshot, and entries below i have the
                // same index in both, so each removal hits the intended cell.
                bool changed = false;

                // search from end (as workaround for fast invalidate for chart)
                for (int i = unprocessed.Length - 1; i >= 0; i--)
                {
                    CellReference viewIndex;
                    viewIndex = new CellReference(rowLayoutModel.GetViewIndex(unprocessed[i].Row), columnLayoutModel.GetViewIndex(unprocessed[i].Column));
                    // Note for code maintainability: Restore the condition code twisting.
                    if (minRow <= viewIndex.Row && viewIndex.Row <= maxRow
                        && minColumn <= viewIndex.Column && viewIndex.Column <= maxColumn)
                    {
                        if (remove)
                        {
                            RemoveInvalidCell(i);
                            changed = true;
                        }
                        else
                        {
                            return true; // Because using it for checking. 
                        }
                    }
                }
                return changed;
            }
            
            return false;
        }

        /// <summary>
        /// Removes every entry whose model coordinates equal (row, column) exactly and reports
        /// whether anything was removed.
        /// </summary>
        internal bool RemoveInvalidCell(int row, int column)
        {
            var unprocessed = _originUnprocessedInvalidCells;

            if (unprocessed != null)
            {
                var reference = new CellReference(row, column);
                bool changed = false;
                for (int i = 0, length = unprocessed.Length; i < length; i++)
                {
                    CellReference viewIndex;
                    viewIndex = unprocessed[i];
                    if (viewIndex.Equals(reference))
                    {
                        RemoveInvalidCell(i);
                        changed = true;
                    }
                }
                return changed;
            }
            return false;
        }

        /// <summary>
        /// Drops one entry from the model list. It first unfocuses that entry's context and, if the
        /// context carries an editing error, clears the editing-error state on the owner. Contexts
        /// are then discarded because later indexes shift. For example, with length 4 and index 1,
        /// entry 0 is copied and then entries 2–3 are copied into positions 1–2. Removing the only
        /// entry nulls every array.
        /// </summary>
        private void RemoveInvalidCell(int index)
        {
            var unprocessed = _originUnprocessedInvalidCells;
            int length = unprocessed.Length;
            if (DataValidationContexts != null && index < DataValidationContexts.Length)
            {
                DataValidationContexts[index].IsFocused = false;
                if (!String.IsNullOrEmpty(DataValidationContexts[index].EditingErrorException))
                {
                    _spread.editErrorException = null;
                    _spread.isEditingError = false;
                }
            }
            DataValidationContexts = null;
            if (length == 1)
            {
                _originUnprocessedInvalidCells = _unprocessedInvalidCells = _invalidCells = _modelInvalidCells = null;
                return;
            }

            var newInvalidCells = new CellReference[length - 1];
            if (index > 0)
                Array.Copy(unprocessed, 0, newInvalidCells, 0, index);
            if (index < length - 1)
                Array.Copy(unprocessed, index + 1, newInvalidCells, index, length - (index + 1));
            // Setting the flag array makes InvalidCells rebuild its view data on the next read.
            _originUnprocessedInvalidCells = _unprocessedInvalidCells = newInvalidCells;
           
        }

        /// <summary>
        /// Records (row, column) as the cell with an editing error and makes it the last entry,
        /// which is where InvalidCells looks for it. An entry that is already present but not last
        /// is moved to the end, so [A, B, C] with A becomes [B, C, A]. A new cell is appended, and
        /// a null list becomes a one-element list.
        /// </summary>
        internal void AddInvalidEdtitingCell(int row, int column, string directErrorMessage)
        {
            var unprocessed = _originUnprocessedInvalidCells;
            if (unprocessed != null)
            {
                int length = unprocessed.Length;
                var reference = new CellReference(row, column);
                bool found = false;
                for (int i = 0; i < length; i++)
                {
                    if (unprocessed[i].Equals(reference))
                    {
                        var view = DataValidationContexts;
                        // The existing context is updated in place. This is what survives when the
                        // cell is already last; after a reorder the contexts are discarded.
                        if (view != null && i < view.Length)
                        {
                            view[i].IsEditError = true;
                            view[i].EditingErrorException = directErrorMessage;
                        }
                        found = true;
                        if (i != length - 1)
                        {
                            var reordered = new CellReference[length];
                            Array.Copy(unprocessed, 0, reordered, 0, i);
                            Array.Copy(unprocessed, i + 1, reordered, i, length - (i + 1));
                            reordered[length - 1] = reference;
                            _originUnprocessedInvalidCells = _unprocessedInvalidCells = reordered;
                            DataValidationContexts = null;
                        }
                        break;
                    }
                }
                if (!found)
                {
                    var newInvalidCells = new CellReference[length + 1];
                    Array.Copy(unprocessed, 0, newInvalidCells, 0, length);
                    newInvalidCells[length] = reference;
                    _originUnprocessedInvalidCells = _unprocessedInvalidCells = newInvalidCells;
                }
            }
            else
            {
                unprocessed = new CellReference[1];
                unprocessed[0] = new CellReference(row, column);
                _originUnprocessedInvalidCells = _unprocessedInvalidCells = unprocessed;
            }
            _spread.editErrorException = directErrorMessage;
            _spread.isEditingError = true;
        }



        /// <summary>
        /// Requires _unprocessedInvalidCells to be non-null, which the InvalidCells getter ensures.
        /// It copies each entry into the model array and then maps each one to a view (row, column)
        /// through the cell viewport's layout models, keeping the order. An empty list yields null
        /// for both outputs.
        /// </summary>
        private CellReference[] FilterInvalidCells(out CellReference[] modelInvalidCells)
        {
            var validCells = new List<CellReference>();
            var unprocessed = _unprocessedInvalidCells;
            var layoutManager = _worksheet.LayoutManager; // Worksheet.LayoutManager is public, but LayoutModel is internal.
            var columnVisibility = layoutManager.GetColumnAxisVisibility();
            var rowVisibility = layoutManager.GetRowAxisVisibility();
            var rowLayoutModel = _spread.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
            var columnLayoutModel = _spread.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);

            int length = unprocessed.Length;
            for (var i = 0; i < length; i++)
            {
                CellReference pos = unprocessed[i];
                validCells.Add(new CellReference(pos.Row, pos.Column));
            }

            if (validCells.Count == 0)
            {
                modelInvalidCells = null;
                return null;
            }
            modelInvalidCells = validCells.ToArray();

            var newInvalidCells = new CellReference[length];
            for (int i = 0; i < length; i++)
            {
                newInvalidCells[i] = new CellReference(rowLayoutModel.GetViewIndex(modelInvalidCells[i].Row), columnLayoutModel.GetViewIndex(modelInvalidCells[i].Column));
            }

            return  newInvalidCells;
        }


        /// <summary>
        /// One instance per worksheet, cached in worksheet.Tag. It is created on the first call
        /// with create true; with create false the result can be null. If Tag holds an object of
        /// another type, create true replaces it.
        /// </summary>
        public static WorksheetUIData Get(BelnoRex spread, Worksheet worksheet, bool create = true)
        {
            WorksheetUIData worksheetUIData = worksheet.Tag as WorksheetUIData;
            if (worksheetUIData == null & create)
            {
                worksheetUIData = new WorksheetUIData(spread, worksheet);
                worksheet.Tag = worksheetUIData;
            }
            return worksheetUIData;
        }

        /// <summary>
        /// Passing the array already stored returns at once and keeps the caches. A null or empty
        /// array clears the list. The validation layer is redrawn only when this worksheet is the
        /// active sheet.
        /// </summary>
        internal void CircleInvalid(CellReference[] invalidCells)
        {
            if (_originUnprocessedInvalidCells == invalidCells)
            {
                return;
            }
            _originUnprocessedInvalidCells = _unprocessedInvalidCells = ((invalidCells == null) || (invalidCells.Length == 0)) ? null : invalidCells;
            _invalidCells = _modelInvalidCells = null;
            DataValidationContexts = null;
            if (_worksheet == _spread.WorkbookInternal.ActiveSheet)
            {
                _spread.RefreshDataValidationLayer(false);
            }
        }
    }
}
