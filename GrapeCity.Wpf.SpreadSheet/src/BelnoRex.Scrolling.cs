/*
 * Handles scrolling of the spreadsheet panes and the mouse, focus and layout upkeep around it.
 * Scrollbar commands come into HandleScrollExecuted, which turns the scrollbar value into a pixel
 * position or a view index depending on the scroll mode, then calls ScrollPixel or Scroll. Both of
 * those keep the target between the frozen region and the last row or column, scroll every pane in
 * the affected pane row or column of _panes, write the pane's model index and offset into the
 * active sheet's LayoutManager, and update the ViewEngine pane size. The mouse-down overrides
 * decide whether a click keeps cell or tab editing alive and where keyboard focus goes.
 * InvalidateLayout, UpdateView and PostponeUpdateView share the RequireUpdateLayout and
 * RequiredUpdateView flags to defer or merge view refreshes.
 */
using GrapeCity.Common;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet
{
    public partial class BelnoRex : Control, GenericAdorner<ResizingLine>.IAdornerLayout, IBackgroundHoverManager
    {
        #region Methods


        /// <summary>
        /// Does nothing until the controls exist or while the drag-fill data belongs to another
        /// sheet; otherwise it refreshes only the contextual layer of the pane whose row and column
        /// DataFillData recorded.
        /// </summary>
        void RefreshDragFillButton()
        {
            if (ControlsCreated)
            {
                if (DragFillData != null && DragFillData.Worksheet == ActiveSheet)
                {
                    var r = DragFillData.PaneRow; var c = DragFillData.PaneColumn;
                    var pane = (SpreadsheetPane)GetPane(r, c);
                    pane.Viewport.ContextualLayer.Refresh();
                }
            }
        }

        internal void UpdateStructureStatus(bool enabled, bool affectNewSheetButton = true)
        {
            if (_tabStrip != null)
            {
                // The new-sheet button needs three things: `enabled` (ignored when
                // affectNewSheetButton is false), no Structure lock on the workbook, and a view
                // mode other than ViewOnly.
                _tabStrip.NewSheetEnabled = (affectNewSheetButton ? enabled : true) && (WorkbookInternal.Locks & GcWorkbookLocks.Structure) != GcWorkbookLocks.Structure
                        && ViewMode != ViewMode.ViewOnly;
                // Sheet tabs follow `enabled` only during formula selection when the editor
                // connector cannot change the reference source; in every other case they are
                // enabled.
                _tabStrip.SetSheetTabsEnable((IsFormulaSelecting && !FormulaSelectionFeauture.FormulaEditorConnector.CanChangeReferenceSource) ? enabled : true);
            }
            // Split bars and the tab strip splitter follow `enabled` directly, with no extra
            // conditions.
            SetSplitBarsEnabled(enabled);
            if (_tabStripGridSplitter != null)
            {
                _tabStripGridSplitter.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// Runs only for presses nobody handled and only when the control lacks keyboard focus or
        /// logical focus; it decides where focus should go before the normal mouse-down handling.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (!e.Handled)
            {
                if (!(IsKeyboardFocused && IsFocused))
                {
                    // Holds whether the focus move worked; if it stays false, the press is marked
                    // handled at the end so it goes no further.
                    var focused = true;
                    var editingControl = EditingControl;
                    // A press inside the editing control leaves focus alone when the editor
                    // already holds keyboard focus, or when the scope's focused element sits
                    // inside the editor, or is a non-focusable element inside the formula bar text
                    // box.
                    if (IsEditing && e.Source is Visual source && TreeHelper.IsBelongTo(editingControl, source))
                    {
                        if (editingControl.IsKeyboardFocusWithin)
                            return;

                        var scope = FocusManager.GetFocusScope(this);
                        var focusedElement = FocusManager.GetFocusedElement(scope);
                        if (focusedElement != null
                            && (EditingCellType.ContainsFocus(editingControl, focusedElement)
                                || !focusedElement.Focusable && FormulaBar is GcFormulaBar formulaBar && EditingCellType.ContainsFocus(formulaBar.formulaTextBox, focusedElement)))
                            return;
                    }

                    if (IsEditing)
                    {
                        // While editing, keyboard focus goes back to the editor unless the editor
                        // or the formula bar text box already has it.
                        if (!editingControl.IsKeyboardFocused)

                            if (FormulaBar is GcFormulaBar formulaBar == false || formulaBar.formulaTextBox.IsKeyboardFocused == false)
                                Keyboard.Focus(editingControl);
                    }
                    else if (_tabStrip != null && _tabStrip.IsEditing)
                    {
                        // A sheet tab is being renamed. A press on a tab commits the rename with
                        // StopTabEditing(false, false), then activates that tab. A press elsewhere
                        // on the strip uses StopTabEditing(false, true). If stopping fails, the
                        // press is swallowed and focus does not move. Presses outside the strip
                        // focus the control, except on a SpreadScrollBar.
                        if (e.Source is TabStrip)
                        {
                            if (e.OriginalSource is FrameworkElement source2)
                            {
                                var activeSheetTab = TreeHelper.FindVisualParrent<SheetTab>(source2);
                                if (activeSheetTab != null)
                                {
                                    if (!_tabStrip.StopTabEditing(false, false))
                                    {
                                        e.Handled = true;
                                        return;
                                    }
                                    activeSheetTab.IsActive = true;
                                    focused = Focus();
                                }
                                else if (!_tabStrip.StopTabEditing(false, true))
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        else if (!(e.Source is SpreadScrollBar))
                            focused = Focus();
                    }
                    else
                        focused = Focus();

                    if (!focused)
                        e.Handled = true;
                }
            }
        }

        /// <summary>
        /// While editing, a press ends cell editing unless IsKeepEditing says otherwise; a Cancel
        /// result keeps the editor open and handles the event. When not editing and a modeless
        /// window is open, the press is swallowed and focus goes to that window.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && IsEditing)
            {
                if (IsKeepEditing(e))
                    return;

                if (StopCellEditing(false, false, false, false) == StopEditingResult.Cancel)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (ModelessWindow != null)
            {
                e.Handled = true;
                ModelessWindow.Focus();
            }
        }

        /// <summary>
        /// Returns true for presses inside the active pane's editing area, or on the outline, this
        /// control, the tab strip, a viewport's gray area or the bottom grid. For all but the first
        /// case, it also moves focus back to the formula bar, if its text box had focus, or else to
        /// the editing control, and marks the event handled.
        /// </summary>
        internal bool IsKeepEditing(MouseButtonEventArgs e)
        {
            if (GetActivePane().InsideEditingArea(e))
                return true;

            object source = e.Source;
            if (source is Controls.Outline || source is BelnoRex || source is TabStrip
                || (source is Viewport viewport && viewport.Pane.IsGrayArea(e))
                || (source is Grid grid && ReferenceEquals(grid, _bottomGrid)))
            {
                if (FormulaBar is GcFormulaBar formulaBar && formulaBar.formulaTextBox.IsFocused)
                    formulaBar.Focus();
                else
                    // If the `editingControl` has `IsFocus`, it won't `updateEditingValue` when stopping editing, 
                    // so focus the `editingControl`.
                    EditingControl.Focus();

                e.Handled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs when a thumb drag ends. In pure Pixel mode it only resizes the thumb: ViewportSize
        /// becomes LargeChange's share of the value range, times the track length in the
        /// scrollbar's direction.
        /// </summary>
        void HandleThumbDraggingFinished(object sender, ExecutedRoutedEventArgs e)
        {
            var scrollBar = e.OriginalSource as SpreadScrollBar;

            var isHorizontal = scrollBar.IsHorizontal;
            if (isHorizontal && HorizontalScrollMode == HorizontalScrollMode.Pixel ||
                !isHorizontal && VerticalScrollMode == VerticalScrollMode.Pixel)
            {
                var trackSize = isHorizontal ? scrollBar.Track.ActualWidth : scrollBar.Track.ActualHeight;
                scrollBar.ViewportSize = scrollBar.LargeChange / (scrollBar.Maximum - scrollBar.Minimum + 1) * trackSize;
                return;
            }

            var activeSheetLayoutManager = ActiveSheet.LayoutManager;

            if (isHorizontal)
            {
                // In PixelAndColumn mode a drag can end part way into a column, so this snaps to a
                // whole column. If the offset is past half of the first visible column and a next
                // column exists, that next column becomes the pane column. Otherwise any nonzero
                // offset is reset to 0. Example: with a 64 px column, an offset of 40 (> 32) moves
                // on one column, while an offset of 20 resets to 0.
                if (HorizontalScrollMode == HorizontalScrollMode.PixelAndColumn)
                {
                    var paneIndex = scrollBar.PaneIndex;
                    var columnLayoutModel = LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                    var viewIndex = columnLayoutModel.GetViewIndex(activeSheetLayoutManager.GetPaneColumn(paneIndex));
                    var offsetPixel = activeSheetLayoutManager.GetScaledPaneOffsetX(paneIndex);
                    double offset = offsetPixel;
                    // viewIndex + 1 must stay below Count to have a model index.
                    if (offsetPixel > columnLayoutModel.GetSize(viewIndex) / 2d && viewIndex + 1 < columnLayoutModel.Count)
                    {
                        activeSheetLayoutManager.SetPaneColumn(paneIndex, columnLayoutModel.GetModelIndex(viewIndex + 1));
                        // Each vertical pane sharing this pane column gets its width updated and
                        // is laid out synchronously, so its Scroll call to the next view index
                        // with offset 0 runs against the new layout.
                        for (int i = 0; i < activeSheetLayoutManager.GetVerticalPaneCount(); i++)
                        {
                            var pane = _panes[i, paneIndex];
                            ViewEngine.UpdatePaneWidth(LayoutData, paneIndex, pane.ActualWidth);
                            pane.InvalidateMeasure();
                            pane.InvalidateArrange();
                            pane.UpdateLayout();

                            offset = 0;
                            var newViewIndex = viewIndex + 1;
                            pane.Scroll(true, ref newViewIndex, ref offset);
                        }
                    }
                    else if (activeSheetLayoutManager.GetPaneOffsetX(paneIndex) != 0)
                    {
                        activeSheetLayoutManager.SetPaneOffsetX(paneIndex, 0);
                        for (int i = 0; i < activeSheetLayoutManager.GetVerticalPaneCount(); i++)
                        {
                            var pane = _panes[i, paneIndex];
                            ViewEngine.UpdatePaneWidth(LayoutData, paneIndex, pane.ActualWidth);
                            pane.Refresh();
                        }
                        return;
                    }
                }
            }
            else
            {
                // The same snapping for rows in PixelAndRow mode. _panes is indexed [row pane,
                // column pane], so here the loop runs across the horizontal panes of one pane row.
                if (VerticalScrollMode == VerticalScrollMode.PixelAndRow)
                {
                    var paneIndex = scrollBar.PaneIndex;
                    var rowLayoutModel = LayoutData.GetRowLayoutModel(ViewportType.Cell);
                    var viewIndex = rowLayoutModel.GetViewIndex(activeSheetLayoutManager.GetPaneRow(paneIndex));
                    var offsetPixel = activeSheetLayoutManager.GetScaledPaneOffsetY(paneIndex);
                    double offset = offsetPixel;
                    if (offsetPixel > rowLayoutModel.GetSize(viewIndex) / 2d && viewIndex + 1 < rowLayoutModel.Count)
                    {
                        activeSheetLayoutManager.SetPaneRow(paneIndex, rowLayoutModel.GetModelIndex(viewIndex + 1));
                        for (int j = 0; j < activeSheetLayoutManager.GetHorizontalPaneCount(); j++)
                        {
                            var pane = _panes[paneIndex, j];
                            ViewEngine.UpdatePaneHeight(LayoutData, paneIndex, pane.ActualHeight);
                            pane.InvalidateMeasure();
                            pane.InvalidateArrange();
                            pane.UpdateLayout();
                            
                            offset = 0;
                            var newViewIndex = viewIndex + 1;
                            pane.Scroll(false, ref newViewIndex, ref offset);
                        }
                    }
                    else if (activeSheetLayoutManager.GetPaneOffsetY(paneIndex) != 0)
                    {
                        activeSheetLayoutManager.SetPaneOffsetY(paneIndex, 0);
                        for (int j = 0; j < activeSheetLayoutManager.GetHorizontalPaneCount(); j++)
                        {
                            var pane = _panes[paneIndex, j];
                            ViewEngine.UpdatePaneHeight(LayoutData, paneIndex, pane.ActualHeight);
                            pane.Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls to the scrollbar's current Value. The command parameter is only compared with
        /// it: `forward` is true when Value is greater, and that only steers pixel rounding in
        /// ScrollPixel.
        /// </summary>
        void HandleScrollExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Scroll commands are ignored while layout is suspended.
            if (_suspendLayout)
                return;

            var scrollBar = e.OriginalSource as SpreadScrollBar;
            if (scrollBar.Minimum == 0 && scrollBar.Maximum == 1E-12 && scrollBar.Value > 0)
            {
                // 在 ScrollBar 的 ValueChanged 事件里修改了 Maximum, 而导致主动设值的 Value 后没有引发 OnScroll 事件
                return;
            }
            var isHorizontal = scrollBar.IsHorizontal;
            var paneIndex = scrollBar.PaneIndex;
            var currentPosition = scrollBar.Value;
            double newPosition = (double)e.Parameter;
            var forward = currentPosition > newPosition;

            var layoutModel = isHorizontal
                ? LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                : LayoutData.GetRowLayoutModel(ViewportType.Cell);

            // Pure Pixel modes always scroll by pixels. The mixed modes scroll by pixels only
            // while the thumb is dragging, and otherwise by whole columns or rows.
            bool pixelMode = false;
            if (isHorizontal)
            {
                if (HorizontalScrollMode == HorizontalScrollMode.Pixel
                    || HorizontalScrollMode == HorizontalScrollMode.PixelAndColumn && scrollBar.IsThumbDragging)
                {
                    if (HorizontalScrollMode == HorizontalScrollMode.Pixel)
                    {
                        // In Pixel mode the value counts SmallChange steps at zoom 1, so the pixel
                        // position is value × SmallChange × Zoom. Example: value 30, SmallChange
                        // 5, Zoom 1.5 gives 225.
                        currentPosition = currentPosition * HorizontalScrollBarSmallChange * LayoutData.Zoom;
                    }
                    else
                    {
                        // While dragging in the mixed mode, the integer part of the value is a
                        // view index and the fraction is a share of that column's width. Example:
                        // value 3.25, with 192 px before index 3 and column 3 at 80 px, gives 192
                        // + 20 = 212.
                        int index = (int)Math.Floor(currentPosition);
                        currentPosition = layoutModel.GetDistance(0, index) + layoutModel.GetSize(index) * (currentPosition - index);//这里用SmallChange不合适，因为SmallChange
                                                                                                                                     //应该按列进行计算。
                    }

                    pixelMode = true;
                }

            }
            else
            {
                if ((VerticalScrollMode == VerticalScrollMode.Pixel
                    || VerticalScrollMode == VerticalScrollMode.PixelAndRow && scrollBar.IsThumbDragging))
                {
                    if (VerticalScrollMode == VerticalScrollMode.Pixel)
                    {
                        currentPosition = currentPosition * VerticalScrollBarSmallChange * LayoutData.Zoom;
                    }
                    else
                    {
                        int index = (int)Math.Floor(currentPosition);
                        currentPosition = layoutModel.GetDistance(0, index) + layoutModel.GetSize(index) * (currentPosition - index);
                    }

                    pixelMode = true;
                }
            }
            if (isHorizontal)
            {
                if (pixelMode)
                {
                    ScrollPixel(paneIndex, currentPosition, forward, true, false);
                }
                else if (layoutModel.GetViewIndex(ActiveSheet.LayoutManager.GetPaneColumn(paneIndex)) != currentPosition)
                {
                    // In index mode it scrolls only when the pane's current view index differs
                    // from the value, rounding halves away from zero (2.5 becomes 3).
                    Scroll(paneIndex, (int)Math.Round(currentPosition, MidpointRounding.AwayFromZero), true);
                }
            }
            else
            {
                if (pixelMode)
                {
                    ScrollPixel(paneIndex, currentPosition, forward, false, false);
                }
                else if (layoutModel.GetViewIndex(ActiveSheet.LayoutManager.GetPaneRow(paneIndex)) != currentPosition)
                {
                    Scroll(paneIndex, (int)Math.Round(currentPosition, MidpointRounding.AwayFromZero), false);
                }
            }
        }

        /// <summary>
        /// Rounds the target toward the scroll direction. Forward always ends on the ceiling and
        /// backward on the floor, so 12.3 becomes 13 forward and 12 backward.
        /// </summary>
        void ScrollPixel(int paneIndex, double newPixelPosition, bool forward, bool isHorizontal, bool updateScrollBar)
        {
            var temp = Math.Round(newPixelPosition, MidpointRounding.AwayFromZero);
            if (forward)
                newPixelPosition = temp <= newPixelPosition ? Math.Ceiling(newPixelPosition) : temp;
            else
                newPixelPosition = temp >= newPixelPosition ? Math.Floor(newPixelPosition) : temp;

            var pixelPosition = newPixelPosition;

            var activeSheet = WorkbookInternal.ActiveSheet;
            var layoutModel = isHorizontal
                ? LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                : LayoutData.GetRowLayoutModel(ViewportType.Cell);
            // The first scrollable view index is the split column or row when panes are frozen,
            // and 0 otherwise. A negative GetViewIndex result is complemented, so -4 becomes 3.
            var freezedViewIndex = activeSheet.View.FreezePanes
                ? isHorizontal
                    ? activeSheet.View.SplitColumn
                    : activeSheet.View.SplitRow
                : 0;
            freezedViewIndex = layoutModel.GetViewIndex(freezedViewIndex);
            if (freezedViewIndex < 0)
                freezedViewIndex = ~freezedViewIndex;

            // For bound data whose new row sits before the first row, the lower limit becomes -1
            // so that placeholder position can be reached.
            if (freezedViewIndex == 0 && activeSheet.IsBindingData() && activeSheet.DataManager.NewRowPosition == NewRowPosition.BeforeFirstRow)
                freezedViewIndex = -1;

            // Finds the view index whose span contains the pixel position, measured from index 0.
            var viewIndex = layoutModel.FindIndex(0, pixelPosition, false);

            if (viewIndex <= freezedViewIndex)
                viewIndex = freezedViewIndex;
            else
            {
                // The upper limit is Count, one slot past the last index, when bound data uses
                // InitialNewRow; otherwise it is Count - 1.
                var max = activeSheet.IsBindingData() && activeSheet.DataManager.NewRowPosition == NewRowPosition.InitialNewRow ? layoutModel.Count : layoutModel.Count - 1;
                if (viewIndex > max)
                    viewIndex = max;
            }

            // The offset is the number of pixels into the chosen index, and it is 0 at the Count
            // slot. If clamping moved the index past the position, the offset would be negative,
            // so both it and the target become 0.
            var offset = viewIndex == layoutModel.Count ? 0 : (pixelPosition - layoutModel.GetDistance(0, viewIndex));
            if (offset < 0)
            {
                offset = 0;
                newPixelPosition = 0;
            }

            var activeSheetLayoutManager = activeSheet.LayoutManager;
            // The Count slot maps to the sheet's ColumnCount or RowCount, since it has no model
            // index of its own.
            var modelIndex = viewIndex == layoutModel.Count
                ? isHorizontal
                    ? activeSheet.ColumnCount
                    : activeSheet.RowCount
                : layoutModel.GetModelIndex(viewIndex);
            if (isHorizontal)
            {
                // Panes are remeasured only when the offset or the first model column actually
                // changes.
                var paneNeedInvalidateMeasure = offset != activeSheetLayoutManager.GetScaledPaneOffsetX(paneIndex)
                    || !(activeSheetLayoutManager.GetPaneColumn(paneIndex) == modelIndex);
                for (int i = 0; i < activeSheet.LayoutManager.GetVerticalPaneCount(); i++)
                {
                    // Each pane gets its own copy of the index, because Scroll takes it by ref and
                    // could change it.
                    int v = viewIndex;
                    _panes[i, paneIndex].Scroll(true, ref v, ref offset);
                    if (paneNeedInvalidateMeasure)
                        _panes[i, paneIndex].InvalidateMeasure();
                }
                var oldOffset = activeSheetLayoutManager.GetPaneOffsetX(paneIndex);
                // The stored offset is an unzoomed whole number. If it rounds back to the old
                // stored value, it is nudged by one: up when the target is past the old offset,
                // and down otherwise when above 0. Example: Zoom 4, offset 6 gives 1.5, rounded to
                // 2; with an old value of 2 and a larger target, it becomes 3.
                pixelPosition = (int)Math.Round(offset / LayoutData.Zoom);
                if (pixelPosition == oldOffset)
                {
                    if (newPixelPosition > oldOffset)
                        pixelPosition++;
                    else if (pixelPosition > 0)
                        pixelPosition--;
                }

                activeSheetLayoutManager.SetPaneColumn(paneIndex, modelIndex);
                activeSheetLayoutManager.SetPaneOffsetX(paneIndex, (int)pixelPosition);

                // The offset is added to the width because that many pixels of the first column
                // are scrolled out of view.
                this.ViewEngine.UpdatePaneWidth(this.LayoutData, paneIndex, _panes[0, paneIndex].ActualWidth + offset);

                // Only in Pixel mode, and only when asked, the scrollbar value is rebuilt from
                // pixels: the start of the first scrollable index, plus the distance to viewIndex,
                // plus the offset, divided by SmallChange × Zoom. This reverses the conversion in
                // HandleScrollExecuted.
                if (updateScrollBar && HorizontalScrollMode == HorizontalScrollMode.Pixel && this._horizontalScrollBars != null)
                {
                    var scrollBar = this._horizontalScrollBars[paneIndex];
                    scrollBar.SetValueInternal((layoutModel.GetStartPostion(freezedViewIndex) + layoutModel.GetDistance(freezedViewIndex, viewIndex) + offset) / (this.HorizontalScrollBarSmallChange * LayoutData.Zoom));
                }
            }
            else
            {
                var paneNeedInvalidateMeasure = offset != activeSheetLayoutManager.GetScaledPaneOffsetY(paneIndex)
                    || !(activeSheetLayoutManager.GetPaneRow(paneIndex) == modelIndex);
                for (int i = 0; i < activeSheet.LayoutManager.GetHorizontalPaneCount(); i++)
                {
                    // Here viewIndex goes by ref straight into each pane's Scroll, so a change
                    // made by one pane carries into the next pane and into the scrollbar value.
                    _panes[paneIndex, i].Scroll(false, ref viewIndex, ref offset);
                    if (paneNeedInvalidateMeasure)
                        _panes[paneIndex, i].InvalidateMeasure();
                }
                activeSheetLayoutManager.SetPaneRow(paneIndex, modelIndex);
                // The row offset is stored rounded and unzoomed without the one-pixel nudge, and
                // the pane height is passed without the offset.
                activeSheetLayoutManager.SetPaneOffsetY(paneIndex, (int)Math.Round(offset / LayoutData.Zoom));

                this.ViewEngine.UpdatePaneHeight(this.LayoutData, paneIndex, this._panes[paneIndex, 0].ActualHeight);

                if (updateScrollBar && VerticalScrollMode == VerticalScrollMode.Pixel && this._verticalScrollBars != null)
                {
                    var scrollBar = this._verticalScrollBars[paneIndex];
                    scrollBar.SetValueInternal((layoutModel.GetStartPostion(freezedViewIndex) + layoutModel.GetDistance(freezedViewIndex, viewIndex) + offset) / (this.VerticalScrollBarSmallChange * LayoutData.Zoom));
                }
            }
        }

        /// <summary>
        /// Scrolls to a whole view index with offset 0. It clamps like ScrollPixel, but the new-row
        /// limits also require DataAllowAddNew. Index -1 maps to model index -1, and the Count slot
        /// maps to the sheet's RowCount.
        /// </summary>
        internal void Scroll(int paneIndex, int newViewIndex, bool isHorizontal)
        {
            var activeSheet = WorkbookInternal.ActiveSheet;
            var layoutModel = isHorizontal
                ? LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                : LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var freezedViewIndex = activeSheet.View.FreezePanes
                ? isHorizontal
                    ? activeSheet.View.SplitColumn
                    : activeSheet.View.SplitRow
                : 0;
            freezedViewIndex = layoutModel.GetViewIndex(freezedViewIndex);
            if (freezedViewIndex < 0)
                freezedViewIndex = ~freezedViewIndex;

            if (freezedViewIndex == 0 && activeSheet.IsBindingData() && activeSheet.DataManager.DataAllowAddNew && activeSheet.DataManager.NewRowPosition == NewRowPosition.BeforeFirstRow)
                freezedViewIndex = -1;

            if (newViewIndex <= freezedViewIndex)
                newViewIndex = freezedViewIndex;
            else
            {
                var max = activeSheet.IsBindingData() && activeSheet.DataManager.DataAllowAddNew && activeSheet.DataManager.NewRowPosition == NewRowPosition.InitialNewRow ? layoutModel.Count : layoutModel.Count - 1;
                if (newViewIndex > max)
                    newViewIndex = max;
            }

            var activeSheetLayoutManager = activeSheet.LayoutManager;
            var modelIndex = (newViewIndex == -1 || newViewIndex == layoutModel.Count)
                ? newViewIndex == -1 ? -1
                    : activeSheet.RowCount
                : layoutModel.GetModelIndex(newViewIndex);
            // The pane starts at the leading edge of the index; the stored pixel offset in the
            // layout manager is not changed here.
            double offset = 0;
            if (isHorizontal)
            {
                var needInvalidateMeasure = !(activeSheetLayoutManager.GetPaneColumn(paneIndex) == modelIndex);
                int viewIndex = newViewIndex;
                for (int v = 0; v < activeSheet.LayoutManager.GetVerticalPaneCount(); v++)
                {
                    _panes[v, paneIndex].Scroll(true, ref viewIndex, ref offset);
                    if (needInvalidateMeasure)
                        _panes[v, paneIndex].InvalidateMeasure();
                }
                activeSheetLayoutManager.SetPaneColumn(paneIndex, modelIndex);
                this.ViewEngine.UpdatePaneWidth(this.LayoutData, paneIndex, _panes[0, paneIndex].ActualWidth);

                // In index modes one scrollbar unit is one column or row, so the clamped view
                // index is written straight into the scrollbar.
                if (_horizontalScrollBars != null)
                {
                    var scrollBar = this._horizontalScrollBars[paneIndex];
                    scrollBar.SetValueInternal(newViewIndex);
                }
            }
            else
            {
                var needInvalidateMeasure = !(activeSheetLayoutManager.GetPaneRow(paneIndex) == modelIndex);
                int viewIndex = newViewIndex;
                for (int v = 0; v < activeSheet.LayoutManager.GetHorizontalPaneCount(); v++)
                {
                    _panes[paneIndex, v].Scroll(false, ref viewIndex, ref offset);
                    if (needInvalidateMeasure)
                        _panes[paneIndex, v].InvalidateMeasure();
                }

                activeSheetLayoutManager.SetPaneRow(paneIndex, modelIndex);
                this.ViewEngine.UpdatePaneHeight(this.LayoutData, paneIndex, _panes[paneIndex, 0].ActualHeight);

                if (_verticalScrollBars != null)
                {
                    var scrollBar = this._verticalScrollBars[paneIndex];
                    scrollBar.SetValueInternal(newViewIndex);
                }
            }
        }

        /// <summary>
        /// Skipped while painting or when there is no cached layout. Before the controls exist, it
        /// only drops the cache. While updates are postponed, it sets RequireUpdateLayout for
        /// UpdateView to handle later. A pending full view update is done with Invalidate(false)
        /// instead.
        /// </summary>
        internal void InvalidateLayout()
        {
            if (_painting)
                return;
            var spreadLayout = _spreadLayout;
            if (spreadLayout == null)
                return;
            if (!this.ControlsCreated)
            {
                _spreadLayout = null;
                return;
            }
            if (this.PostponeUpdateView)
            {
                this.RequireUpdateLayout = true;
                return;
            }
            if (RequiredUpdateView)
                Invalidate(false);
            else
            {
                RequireUpdateLayout = false;
                _measuredSize = Size.Empty;
                _spreadLayout = null;

                // Records whether a sheet tab rename is in progress, so the relayout can treat it
                // as an ongoing action.
                _processingAction = _tabStrip != null && _tabStrip.IsEditing ? ProcessingAction.SheetRenaming : ProcessingAction.None;
                var sheets = WorkbookInternal.Sheets;
                for (int i = 0, count = sheets.Count; i < count; i++)
                {
                    // Get is called with false, so only sheets that already have UI data are
                    // invalidated; `?.` skips the rest.
                    var worksheetData = WorksheetUIData.Get(this, (Worksheet)sheets[i], false);
                    worksheetData?.InvalidateLayout();
                }
                // Measure and arrange are invalidated and the pane container is refreshed after
                // the caches are cleared, so the next pass rebuilds the layout.
                this.InvalidateMeasure();
                this.InvalidateArrange();
                _paneContainer.Refresh();
            }
        }
        /// <summary>
        /// Drops the new-row selection once the active sheet is no longer bound or no longer allows
        /// adding rows.
        /// </summary>
        internal void CheckNewDataRowSelectionChanged()
        {
            if (_isNewRowSelected)
            {
                if (!this.ActiveSheet.IsBindingData() || !ActiveSheet.DataManager.DataAllowAddNew)
                {
                    _isNewRowSelected = false;
                }
            }
        }

        /// <summary>
        /// Moves the new-row selection saved on the active sheet's UI data into the control's
        /// fields, then clears the flag on the sheet data so it is picked up only once. Missing
        /// binding or add permission leaves it unselected.
        /// </summary>
        internal void InvalidateNewDataRowSelection()
        {
            var wsData = WorksheetUIData.Get(this, this.ActiveSheet, true);
            if (wsData.IsNewRowSelected && this.ActiveSheet.IsBindingData() && ActiveSheet.DataManager.DataAllowAddNew)
            {
                _isNewRowSelected = true;
                _newRowAnchorColumn = wsData.NewRowAnchorColumn;
                _newRowData = wsData.NewRowData;
                _newRowSelection = wsData.NewRowSelection;
                wsData.IsNewRowSelected = false;
            }
            else
            {
                _isNewRowSelected = false;
            }
        }

        internal bool ControlsCreated
        {
            get;set;
        }

        internal bool RequireUpdateLayout
        {
            get;set;
        }

        internal bool RequiredUpdateView
        {
            get;set;
        }

        /// <summary>
        /// Only a real change counts. Switching postponement off immediately runs UpdateView(false)
        /// to apply whatever was deferred.
        /// </summary>
        internal bool PostponeUpdateView
        {
            get { return _postponeUpdateView; }
            set
            {
                if (_postponeUpdateView != value)
                {
                    _postponeUpdateView = value;
                    if (!value)
                    {
                        UpdateView(false);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the field directly rather than through the setter, so UpdateView is not called
        /// again. A full view invalidation takes priority over a layout-only one, and with neither
        /// flag set nothing happens.
        /// </summary>
        internal void UpdateView(bool keepEditingControl)
        {
            _postponeUpdateView = false;
            if (RequiredUpdateView)
            {
                Invalidate(keepEditingControl, _postponeShowActiveSheet);
            }
            else if (RequireUpdateLayout)
            {
                InvalidateLayout();
            }
        }

        /// <summary>
        /// The split row counts only when panes are frozen; with no active sheet, or no freeze, it
        /// is 0.
        /// </summary>
        int FrozenModelRow
        {
            get
            {
                var activeSheet = this.ActiveSheet;
                if (activeSheet != null && activeSheet.View.FreezePanes) return this.ActiveSheet.View.SplitRow;
                return 0;
            }
        }

        int FrozenModelColumn
        {
            get
            {
                var activeSheet = this.ActiveSheet;
                if (activeSheet != null && activeSheet.View.FreezePanes) return activeSheet.View.SplitColumn;
                return 0;
            }
        }

        /// <summary>
        /// True when either frozen count is above 0.
        /// </summary>
        bool IsFrozen
        {
            get
            {
                return FrozenModelColumn > 0 || FrozenModelRow > 0;
            }
        }

        /// <summary>
        /// Splits the bottom grid into three columns. The horizontal scrollbar is shown: column 0
        /// gets SheetTabRatio when tabs are shown, and 0 otherwise. The scrollbar is hidden: column
        /// 0 gets everything. Column 2 takes the remainder, so a ratio of 0.6 gives 0.6* and 0.4*.
        /// Column 1 is Auto only when both the tabs and the scrollbar are shown, and 0 wide
        /// otherwise.
        /// </summary>
        private void UpdateTabStripLayout()
        {
            var workbookInternal = this.WorkbookInternal;
            var showSheetTabs = workbookInternal.ShowSheetTabs;
            var showHorizontalScroll = workbookInternal.ShowHorizontalScroll;
            var tabStripProportion = showHorizontalScroll ? showSheetTabs ? workbookInternal.SheetTabRatio : 0 : 1;
            var grid = _bottomGrid;
            grid.ColumnDefinitions[0].Width = new GridLength(tabStripProportion, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = showHorizontalScroll && showSheetTabs ? GridLength.Auto : new GridLength(0);
            grid.ColumnDefinitions[2].Width = new GridLength(1 - tabStripProportion, GridUnitType.Star);
        }
        #endregion
    }
}
