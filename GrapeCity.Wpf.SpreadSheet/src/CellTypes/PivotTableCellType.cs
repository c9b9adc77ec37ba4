/*
 * Cell type for pivot table cells: it paints them with PivotTableCell, widens the preferred width
 * for filter buttons and drill indicators, and allows editing only where the pivot cell is
 * editable. It keeps the owning pivot table together with settable label flags and a hierarchy
 * level. GetTextPadding turns the hierarchy level and any collapse icon into left text padding.
 */
using System;
using System.Linq;
using System.Windows;

using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.UndoService;
using GrapeCity.Spreadsheet.Formulas;
using GrapeCity.Spreadsheet.UndoService.PivotTableUndo;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.CellTypes
{
    internal sealed class PivotTableCellType : UniversalCellType, IPivotTableCellType
    {
        private IWorkbook _workbook;

        internal PivotTableCellType(IWorkbook owner, IPivotTable pivotTable)
            : base(owner)
        {
            PivotTable = pivotTable;
            this._workbook = owner;
        }

        public bool IsRowLabels { get; set; }

        public bool IsColumnLabels { get; set; }

        public IPivotTable PivotTable { get; private set; }

        public int HierarchyLevel { get; set; }

        protected internal override IFormatter GetFormatter(System.Globalization.CultureInfo culture)
        {
            // No formatter is supplied for pivot cells.
            return null;
        }

        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData paintingData)
        {
            // A cell with no value paints no content element.
            if (paintingData.Value == null)
            {
                return null;
            }

            return new PivotTableCell(paintingContext, row, column, paintingData.Value, ref paintingData.CellFormatInternal, this);
        }

        protected internal override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
        {
            int width = base.GetPreferredWidth(paintingContext, cellValue, ref cellFormat, height);

            int row = paintingContext.GetRowModelIndex();
            int column = paintingContext.GetColumnModelIndex();

            // 列幅計算時にボタンの幅を考慮
            if (PivotTableHelper.HasFilterButton(paintingContext.Worksheet, row, column))
            {
                var align = cellFormat.Format.Alignment.HAlignment;
                bool isCenter = align == GrapeCity.Spreadsheet.HorizontalAlignment.Center || align == GrapeCity.Spreadsheet.HorizontalAlignment.Distributed;
                // The filter button adds min(17, height), doubled for centred or distributed text.
                // Height 20 centred adds 34, while height 12 left-aligned adds 12.
                width += Math.Min(17, (int)height) * (isCenter ? 2 : 1);
            }

            // ドリルインジケーター表示のために、幅を広くとる
            if (this.PivotTable.ShowDrillIndicators)
            {
                // Passing a null item with -1 indexes makes GetTextPadding read the cell position
                // from the painting context.
                width += (int)this.GetTextPadding(paintingContext, null, -1, -1, ref cellFormat);
            }

            return width;
        }

        internal double GetTextPadding(PaintingContext paintingContext, IPivotItem pivotItem, int modelRow, int modelColumn, ref CfExecutedResult cellFormat)
        {
            // Nested levels always reserve the icon width, scaled by the indent when
            // CompactRowIndent is 1; indent 2 with icon width 12 gives (1 + 1) * 12 = 24. Level 0
            // reserves the icon width only when a collapsible pivot item exists at the cell, and 0
            // otherwise.
            if (this.HierarchyLevel != 0)
            {
                // 2列目以降のテキスト頭揃えのためにテキスト左の余白を設定
                double iconWidth = PivotTableCell.GetIconTotalWidth(paintingContext.ZoomScale, paintingContext.DpiX, paintingContext.Spread, cellFormat.Format.Font);
                if (this.PivotTable.CompactRowIndent != 1)
                {
                    return iconWidth;
                }

                return (int)(((cellFormat.Format.Alignment.Indent / 2f) + 1) * iconWidth);
            }

            // アイコンの有無識別
            if (pivotItem == null)
            {
                modelRow = paintingContext.GetRowModelIndex();
                modelColumn = paintingContext.GetColumnModelIndex();
            }

            var item = PivotTableHelper.GetCollapsePivotItem(paintingContext.WorksheetInternal, modelRow, modelColumn, pivotItem, true);
            if (item != null)
            {
                double width = PivotTableCell.GetIconTotalWidth(paintingContext.ZoomScale, paintingContext.DpiX, paintingContext.Spread, cellFormat.Format.Font);
                return width;
            }

            return 0d;
        }

        public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData cellData, EventArgs eventArgs)
        {
            IRange r = paintingContext.WorksheetInternal.Cells[row, column];
            // Pivot cells that are not editable get no editing element.
            if (PivotTableHelper.IsEditable(r.PivotCell))
            {
                return base.GetEditingElement(paintingContext, row, column, cellData, eventArgs);
            }

            return null;
        }
    }
}
