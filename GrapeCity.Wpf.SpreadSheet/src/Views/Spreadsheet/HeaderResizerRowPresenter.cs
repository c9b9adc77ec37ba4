/*
 * Places the HeaderResizer children of a header presenter by turning layout end positions into
 * offsets from one starting position in the viewport. For column headers, only the presenter at
 * index 0 arranges anything. Each of its resizers sits at the end of its column, pulled back by
 * PrevSize, and stretches to the full row-layout height. For row headers, each resizer sits at the
 * end of its row and spans the full column-layout width. A sentinel ResizeIndex marks the new-row
 * slot, whose position depends on whether the worksheet's new row is at the top or the bottom.
 */
using System.Windows;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class HeaderResizerRowPresenter : RowControlPresenter
    {
        /// <summary>
        /// Sentinel ResizeIndex (one below int.MaxValue) that marks the new-row resizer instead of
        /// a real row index.
        /// </summary>
        private const int NewRowTagHeaderIndex = int.MaxValue - 1;

        private bool _isColumnHeader;
        private bool _isOnTopMergeLayer;

        public HeaderResizerRowPresenter(bool isColumnHeader, int index, bool isOnTopMergeLayer) : base(index)
        {
            _isColumnHeader = isColumnHeader;
            _isOnTopMergeLayer = isOnTopMergeLayer;
        }

        /// <summary>
        /// Fixed width of 8 for cells with a negative index, replacing the base presenter's value.
        /// </summary>
        private protected override int GetNegativeIndexCellWidth()
        {
            return 8;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var children = Children;
            if (children.Count != 0)
            {
                // Column resizers are all laid out by the index-0 presenter across the whole
                // viewport, so other column-header presenters return without arranging their
                // children.
                if (_isColumnHeader && Index != 0)
                {
                    return arrangeSize;
                }
                var vp = Viewport;
                var spread = vp.Spread;
                var colLayout = spread.LayoutData.GetColumnLayoutModel(vp.ViewportType);
                var rowLayout = spread.LayoutData.GetRowLayoutModel(vp.ViewportType);
                var ctrl = children[0] as HeaderResizer; // 1つのViewportを最大幅で使うので1つだけでよい
                var resizeIndex = ctrl.ResizeIndex;

                // Layout coordinate that becomes 0 inside this panel; every child offset below is
                // measured from it.
                double startPos;
                if (_isColumnHeader)
                {
                    startPos = colLayout.GetStartPostion(vp.Column);
                }
                else
                {
                    // For the new-row resizer, the origin is 0 when the new row is on top,
                    // otherwise the end of the last data row.
                    if (resizeIndex == NewRowTagHeaderIndex)
                    {
                        var sheet = (vp.Worksheet as SubWorksheet).Owner as GrapeCity.Spreadsheet.Worksheet;
                        if (sheet.DataManager.NewRowPosition == NewRowPosition.Top)
                        {
                            startPos = 0;
                        }
                        else
                        {
                            startPos = rowLayout.GetEndPostion(rowLayout.Count - 1);
                        }
                    }
                    else
                    {
                        // A negative ResizeIndex falls back to the viewport's first row.
                        startPos = rowLayout.GetStartPostion(resizeIndex < 0 ? vp.Row : resizeIndex);
                    }
                }

                for (int i = 0, count = children.Count; i < count; ++i)
                {
                    var child = (HeaderResizer)children[i];
                    resizeIndex = child.ResizeIndex;
                    if (_isColumnHeader)
                    {
                        // Example: startPos 100, column end 180, PrevSize 3 gives x = 77; a
                        // negative index puts the resizer at -PrevSize.
                        var pos = resizeIndex < 0 ? startPos : colLayout.GetEndPostion(resizeIndex);
                        child.Arrange(new Rect(pos - startPos - child.PrevSize, 0, child.Width,
                            rowLayout.GetEndPostion(rowLayout.Count - 1)));
                    }
                    else
                    {
                        double endValue;
                        if (resizeIndex == NewRowTagHeaderIndex)
                        {
                            var sheet = (vp.Worksheet as SubWorksheet).Owner as GrapeCity.Spreadsheet.Worksheet;
                            // The new row's end is its height alone when it is on top, or the end
                            // of the last row plus its height when it is below. Example: rows end
                            // at 400 and the new row is 20 high, giving 420.
                            endValue = spread.GetNewRowHeight(sheet);
                            if (sheet.DataManager.NewRowPosition != NewRowPosition.Top)
                            {
                                endValue += rowLayout.GetEndPostion(rowLayout.Count - 1);
                            }
                        }
                        else
                        {
                            endValue = resizeIndex < 0 ? startPos : rowLayout.GetEndPostion(resizeIndex);
                        }
                        // Same relative placement as for columns: y = endValue - startPos -
                        // PrevSize, with the width spanning every column.
                        child.Arrange(new Rect(0, endValue - startPos - child.PrevSize,
                            colLayout.GetEndPostion(colLayout.Count - 1), child.Height));
                    }

                }
            }
            return arrangeSize;
        }
    }
}
