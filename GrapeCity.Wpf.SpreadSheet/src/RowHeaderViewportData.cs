/*
 * Supplies the cells drawn in a worksheet's row header viewport. The indexer reads a cell from the
 * base ViewportData, except for the pseudo row at int.MaxValue - 1, which is never looked up
 * there. In the header's last column, a missing cell or one without a value gets a label: "*" for
 * the pseudo row, kept in _newRowData, or a one-based row number, kept in the base cache. Each
 * non-null cell returned has any fill equal to the workbook's normal fill cleared, and its font
 * scaled by the owner sheet's zoom.
 */
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
using GrapeCity.Wpf.SpreadSheet.Data;
using GrapeCity.Wpf.SpreadSheet.Calculation.Evaluator.Excel;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal sealed class RowHeaderViewportData : ViewportData
    {
        public RowHeaderViewportData(Worksheet worksheet, BelnoRex spread, BorderLayoutEngine borderLayoutEngine)
            : base(worksheet, spread, borderLayoutEngine, Reference.Empty)
        {
        }

        /// <summary>
        /// Builds header cells from model indexes through the same LayoutData helper as the column
        /// header, with the final flag false.
        /// </summary>
        protected internal override CellData CreateCellData(int modelRow, int modelColumn)
        {
            return LayoutData.CreateCellDataFromModelIndexes(_worksheet, modelRow, modelColumn, false);
        }

        internal override CellData this[int row, int column]
        {
            get
            {
                // The pseudo row at int.MaxValue - 1 skips the base lookup and always starts as
                // null, so its marker cell is rebuilt on every read.
                CellData cellData = row == int.MaxValue - 1
                                        ? null
                                        : base[row, column];
                if (cellData == null || cellData.Value == null)   // no other visible backing object for the cell
                {
                    // Only the last header column gets a label: with a two-column header, column 1
                    // qualifies, while column 0 falls through to the shared formatting below.
                    if (column == LayoutData.GetColumnLayoutModel(ViewportType.RowHeader).Count - 1)   // last column
                    {
                        var worksheetInternal = (SubWorksheet)_worksheet;
                        var book = worksheetInternal.Workbook;
                        Worksheet owner;
                        if (cellData == null)   // no backing Cell.CellData for the cell
                        {
                            // A new cell starts from the workbook's normal style with its fill set
                            // to empty.
                            cellData = new CellData();
                            cellData.CellFormatInternal.Format = worksheetInternal.Workbook.Styles.NormalStyle;
                            cellData.CellFormatInternal.Format.Fill = Fill.Empty;
                        }
                        else
                        {
                            Fill currentFill = cellData.CellFormatInternal.Format.Fill;
                            // A fill identical to the normal style's fill is cleared; empty and
                            // no-fill values are left as they are.
                            if (!currentFill.IsEmpty() && !currentFill.IsNoFill() && book.Styles.IsSameAsNormalFill(ref currentFill))
                            {
                                cellData.CellFormatInternal.Format.Fill = Fill.Empty;
                            }
                        }
                        owner = (Worksheet)(worksheetInternal.Owner);
                        int zoom = owner.View.ZoomScale;
                        // The zoom is a percentage, so 75 gives a font factor of 0.75; at 100 the
                        // font is not touched.
                        if (zoom != 100)
                        {
                            cellData.CellFormatInternal.Format.ScaleFont(zoom / 100d);
                        }

                        if (row == int.MaxValue - 1)   // pseudo row for adding a new row
                        {
                            cellData.Value = "*";
                            // The marker cell goes into _newRowData, not the base cache. That
                            // array is created on first use with one slot per worksheet column and
                            // indexed by the header column.
                            if (_newRowData == null)
                            {
                                _newRowData = new RowData(worksheetInternal.ColumnCount);
                            }
                            _newRowData[column] = cellData;
                            return cellData;
                        }
                        else
                        {
                            // The header row index is translated through the cell viewport's row
                            // layout, so the number reflects the model row rather than the visible
                            // position.
                            int modelRow = LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(row);
                            WorksheetUIData wsUIData = WorksheetUIData.Get(null, owner, false);
                            // The label is the model row plus one plus RowHeaderAutoLabelIndex
                            // when UI data exists: model row 4 gives "5" without UI data, and "15"
                            // with an index of 10. It is formatted with the invariant culture.
                            var rowHeader = (modelRow + (wsUIData == null ? 1 : 1 + wsUIData.RowHeaderAutoLabelIndex)).
                                ToString(SpreadsheetHelper.InvariantCulture);
                            cellData.Value = rowHeader;
                            // Caches the labelled cell so that later reads get it from the base
                            // indexer with its value already set.
                            base[row, column] = cellData;
                            return cellData;
                        }
                    }
                }
                // Existing cells with a value, and cells in other header columns, get the same
                // fill clearing and zoom scaling; a null cell is returned as null.
                if (cellData != null)
                {
                    var worksheetInternal = (SubWorksheet)_worksheet;
                    var fill = cellData.CellFormatInternal.Format.Fill;
                    if (!fill.IsEmpty() && !fill.IsNoFill() && worksheetInternal.Workbook.Styles.IsSameAsNormalFill(ref fill))
                    {
                        cellData.CellFormatInternal.Format.Fill = Fill.Empty;
                    }
                    Worksheet owner = (Worksheet)(worksheetInternal.Owner);
                    int zoom = owner.View.ZoomScale;
                    if (zoom != 100)
                    {
                        cellData.CellFormatInternal.Format.ScaleFont(zoom / 100d);
                    }
                }
                return cellData;
            }
            private protected set
            {
                base[row, column] = value;
            }
        }
    }
}
