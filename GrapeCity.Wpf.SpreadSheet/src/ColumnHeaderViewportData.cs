/*
 * Supplies the cells drawn in a worksheet's column header viewport. The indexer first asks the
 * base ViewportData for a cell. For the header's last row, when there is no cell or it has no
 * value, it builds a label from the bound data column's caption or from an automatic column label,
 * then stores it back in the base cache. Each non-null cell returned has any fill equal to the
 * workbook's normal fill cleared, and its font scaled by the owner sheet's zoom.
 */
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
using GrapeCity.Wpf.SpreadSheet.Data;
using GrapeCity.Wpf.SpreadSheet.Calculation.Evaluator.Excel;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal sealed class ColumnHeaderViewportData : ViewportData
    {
        public ColumnHeaderViewportData(Worksheet worksheet, BelnoRex spread, BorderLayoutEngine borderLayoutEngine)
            : base(worksheet, spread, borderLayoutEngine, Reference.Empty)
        {
        }

        /// <summary>
        /// Builds header cells from model indexes through the same LayoutData helper as the row
        /// header, with the final flag false.
        /// </summary>
        protected internal override CellData CreateCellData(int modelRow, int modelColumn)
        {
            return LayoutData.CreateCellDataFromModelIndexes(_worksheet, modelRow, modelColumn, false);
        }

        /// <summary>
        /// Row and column are viewport positions; only the column is mapped to a model index, and
        /// only when a label has to be made.
        /// </summary>
        internal override CellData this[int row, int column]
        {
            get
            {
                var cellData = base[row, column];
                if (cellData == null || cellData.Value == null)   // no other visible backing object for the cell
                {
                    // Only the last header row gets a made-up label: with a three-row header
                    // layout, row 2 qualifies, while rows 0 and 1 fall through to the shared
                    // formatting below.
                    if (row == LayoutData.GetRowLayoutModel(ViewportType.ColumnHeader).Count - 1)   // last row
                    {
                        var worksheetInternal = (SubWorksheet)Worksheet;
                        Worksheet owner;
                        if (cellData == null)   // no backing Cell.CellData for the cell
                        {
                            // A new cell starts from the workbook's normal style with its fill set
                            // to empty.
                            cellData = new CellData();
                            cellData.CellFormatInternal.Format = worksheetInternal.Workbook.Styles.NormalStyle;
                            cellData.CellFormatInternal.Format.Fill = Fill.Empty;
                        }
                        else  // Cell.CellData is created already for the cell
                        {
                            Fill currentFill = cellData.CellFormatInternal.Format.Fill;
                            // A fill identical to the normal style's fill is cleared; empty and
                            // no-fill values are left as they are.
                            if (!currentFill.IsEmpty() && !currentFill.IsNoFill() && worksheetInternal.Workbook.Styles.IsSameAsNormalFill(ref currentFill))
                            {
                                cellData.CellFormatInternal.Format.Fill = Fill.Empty;
                            }
                        }
                        owner = (Worksheet)(worksheetInternal.Owner);
                        int zoom = owner.View.ZoomScale;
                        // The zoom is a percentage, so 150 gives a font factor of 1.5; at 100 the
                        // font is not touched.
                        if (zoom != 100)
                        {
                            cellData.CellFormatInternal.Format.ScaleFont(zoom / 100d);
                        }

                        // The header column index is translated through the cell viewport's column
                        // layout, so the label follows the model column rather than the visible
                        // position.
                        int modelColumn = LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(column);
                        // Captions are used only while the owner sheet is bound to data; a null or
                        // empty caption leaves Value null, so the automatic label below takes
                        // over.
                        DataManager dataManager = owner.IsBindingData() ? owner.DataManager : null;
                        if (dataManager != null)
                        {
                            string caption = dataManager.GetDataColumnCaption(modelColumn);
                            if (!string.IsNullOrEmpty(caption))
                                cellData.Value = caption;
                        }
                        if (cellData.Value == null)
                        {
                            WorksheetUIData wsUIData = WorksheetUIData.Get(null, owner, false);
                            // The index passed is one-based and shifted by
                            // ColumnHeaderAutoLabelIndex when UI data exists: model column 2
                            // passes 3 without UI data, and 7 with an index of 4.
                            cellData.Value = SuperHelper.IndexToLetter(modelColumn + (wsUIData == null ? 1 : wsUIData.ColumnHeaderAutoLabelIndex + 1));
                        }
                        // Caches the made-up cell so that later reads get it from the base indexer
                        // with its value already set.
                        base[row, column] = cellData;
                        return cellData;
                    }
                }
                // Existing cells with a value, and cells in other header rows, get the same fill
                // clearing and zoom scaling; a null cell is returned as null.
                if (cellData != null)
                {
                    var worksheetInternal = (SubWorksheet)Worksheet;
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
