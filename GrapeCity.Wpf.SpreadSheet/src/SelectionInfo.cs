/*
 * Describes one rectangle of cells. When not linked to a SheetInfo it keeps four plain fields;
 * when linked it is a live view of the sheet's selection or sort range. _type picks the source:
 * Sheet reads the view selection at _selectionIndex, and any other value reads
 * Worksheet.Sort.Range. Each setter ignores negative values and, when the sheet is attached,
 * writes the whole rectangle back using the other three current bounds. It also stores the value
 * in its field.
 */
using GrapeCity.Spreadsheet;
using System;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents a selection range (Row ,Column, Row2, Column2)
    /// </summary>
    public sealed class SelectionInfo
    {
        private int _row;
        private int _column;
        private int _row2;
        private int _column2;
        internal int _selectionIndex;
        internal SelectionType _type;
        /// <summary>
        /// If this is non-null, the getters read from the sheet or report defaults; if it is null,
        /// they return the local fields.
        /// </summary>
        internal SheetInfo _sheet;

        private Reference Range
        {
            get
            {
                // Only Sheet reads a view selection; every other type reads the sort range.
                if (_type == SelectionType.Sheet)
                {
                    return _sheet.Worksheet.View.GetSelection(_selectionIndex);
                }
                else
                {
                    return _sheet.Worksheet.Sort.Range;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the SelectionInfo class.
        /// </summary>
        public SelectionInfo()
        {
        }

        /// <summary>
        /// Links the item to a sheet. Bounds are then read from the sheet, and no local values are
        /// set.
        /// </summary>
        internal SelectionInfo(SheetInfo sheet, SelectionType type, int selectionIndex = 0)
        {
            _type = type;
            _sheet = sheet;
            _selectionIndex = selectionIndex;
        }

        /// <summary>
        /// Runs through the setters with _sheet null, so only the fields change; a negative bound
        /// stays at 0.
        /// </summary>
        internal SelectionInfo(int row, int column, int row2, int column2)
        {
            Row = row;
            Column = column;
            Row2 = row2;
            Column2 = column2;
        }


        /// <summary><c>Row</c> of the first cell in a range</summary>
        [NotifyParentProperty(true)]
        public int Row
        {
            get
            {
                if (_sheet != null)
                {
                    // A linked but unattached sheet reports 0, not the stored _row.
                    return _sheet.IsAttached ? Range.Row : 0;
                }
                else
                {
                    return _row;
                }
            }

            set
            {
                // Negative values are dropped without an exception.
                if (value >= 0)
                {
                    if (_sheet != null && _sheet.IsAttached)
                    {
                        if (_type == SelectionType.AutoFilter)
                        {
                            // Replaces the sort range with a new Reference built from the new row
                            // and the other three current bounds.
                            _sheet.Worksheet.Sort.Range = new Reference(value, Column, Row2, Column2);
                        }
                        else
                        {
                            _sheet.Worksheet.View.ModifySelection(value, Column, Row2, Column2, _selectionIndex);
                        }
                    }
                    // Stored even after writing to the worksheet, so the value is returned again
                    // once _sheet is cleared.
                    _row = value;
                }
            }
        }

        /// <summary><c>Row</c> of the last cell in a range</summary>
        [NotifyParentProperty(true)]
        public int Row2
        {
            get
            {
                if (_sheet != null)
                {
                    // Linked but unattached, the range ends at the last row: RowCount 100 gives
                    // 99, and RowCount 0 gives 0 through Math.Max.
                    return _sheet.IsAttached ? Range.Row2 : Math.Max(0, _sheet.RowCount.Value - 1);
                }
                else
                {
                    return _row2;
                }
            }

            set
            {
                if (value >= 0)
                {
                    if (_sheet != null && _sheet.IsAttached)
                    {
                        if (_type == SelectionType.AutoFilter)
                        {
                            _sheet.Worksheet.Sort.Range = new Reference(Row, Column, value, Column2);
                        }
                        else
                        {
                            _sheet.Worksheet.View.ModifySelection(Row, Column, value, Column2, _selectionIndex);
                        }
                    }
                    _row2 = value;
                }
            }
        }

        // <c>Column index</c> of the first cell in a range
        [NotifyParentProperty(true)]
        public int Column
        {
            get
            {
                if (_sheet != null)
                {
                    return _sheet.IsAttached ? Range.Column : 0;
                }
                else
                {
                    return _column;
                }
            }

            set
            {
                if (value >= 0)
                {
                    if (_sheet != null && _sheet.IsAttached)
                    {
                        if (_type == SelectionType.AutoFilter)
                        {
                            _sheet.Worksheet.Sort.Range = new Reference(Row, value, Row2, Column2);
                        }
                        else
                        {
                            _sheet.Worksheet.View.ModifySelection(Row, value, Row2, Column2, _selectionIndex);
                        }
                    }
                    _column = value;
                }
            }
        }

        [NotifyParentProperty(true)]
        public int Column2
        {
            get
            {
                if (_sheet != null)
                {
                    // Works like Row2, using ColumnCount: 26 columns give 25.
                    return _sheet.IsAttached ? Range.Column2 : Math.Max(0, _sheet.ColumnCount.Value - 1);
                }
                else
                {
                    return _column2;
                }

            }
            set
            {
                if (value >= 0)
                {
                    if (_sheet != null && _sheet.IsAttached)
                    {
                        if (_type == SelectionType.AutoFilter)
                        {
                            _sheet.Worksheet.Sort.Range = new Reference(Row, Column, Row2, value);
                        }
                        else
                        {
                            // Each bound change rewrites the selection at _selectionIndex with all
                            // four bounds.
                            _sheet.Worksheet.View.ModifySelection(Row, Column, Row2, value, _selectionIndex);
                        }
                    }
                    _column2 = value;
                }
            }
        }

    }
}
