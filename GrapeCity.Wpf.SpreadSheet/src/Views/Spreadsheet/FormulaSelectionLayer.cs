/*
 * Draws borders around formula references and animated borders around ranges being chosen for a
 * formula over one viewport, and routes mouse presses on them to drag, resize or new-selection
 * adapters. Clear, Draw and Scroll discard every child and only schedule a new measure.
 * MeasureOverride then builds a FormulaSelectionFrame for each qualifying FormulaSelectionItems
 * entry and a FlickerRectangle for each FormulaChoosingRanges entry, with their pixel bounds and
 * which frame edges lie in this pane. ArrangeOverride places each child at the Bounds stored
 * during measure. All FlickerRectangles add their dash animations to one Storyboard owned by the
 * layer, which is stopped and emptied before a rebuild and begun at the end of each full measure
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GrapeCity.Spreadsheet.Data;
using DoubleAnimation = System.Windows.Media.Animation.DoubleAnimation;
using Duration = System.Windows.Duration;
using RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior;
using Reference = GrapeCity.Spreadsheet.Reference;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Represents a canvas to draw selection in spread.
    /// </summary>
    internal class FormulaSelectionLayer : UILayer, IConsumerProvider
    {
        /// <summary>
        /// Children built by the last MeasureOverride, kept by type so ArrangeOverride and
        /// InvalidateArrange can reach them; both lists are emptied at the start of every measure.
        /// </summary>
        internal List<FormulaSelectionFrame> FormulaSelectionFrames;
        internal List<FlickerRectangle> FlickerRectangles;

        public FormulaSelectionLayer(Viewport viewport)
            : base(viewport)
        {
            this.FormulaSelectionFrames = new List<FormulaSelectionFrame>();
            this.FlickerRectangles = new List<FlickerRectangle>();
        }

        /// <summary>
        /// Created on first use and shared by every FlickerRectangle of this layer; each adds four
        /// animations to it while it is measured.
        /// </summary>
        private Storyboard _flickerStoryBoard;
        internal Storyboard FlickerStoryBoard
        {
            get
            {
                if (this._flickerStoryBoard == null)
                {
                    this._flickerStoryBoard = new Storyboard();
                }
                return _flickerStoryBoard;
            }
        }
        private void StartFlickering()
        {
            FlickerStoryBoard.Begin();
        }

        /// <summary>
        /// Stopping halts the current animations, and clearing drops them, so the next measure's
        /// FlickerRectangles add a fresh set instead of piling onto animations for removed lines.
        /// </summary>
        private void EndFlickering()
        {
            FlickerStoryBoard.Stop();
            FlickerStoryBoard.Children.Clear();
        }

        /// <summary>
        /// Removes the children and their animations but leaves the two lists alone; those are
        /// emptied in MeasureOverride.
        /// </summary>
        internal void ClearFormulaSelectionControl()
        {
            this.Children.Clear();
            this.EndFlickering();
        }

        /// <summary>
        /// Clears the selections in the specified area. 
        /// </summary>
        /// <param name="row">The first row of range to clear.</param>
        /// <param name="column">The first column of range to clear.</param>
        /// <param name="row2">The last row of range to clear.</param>
        /// <param name="column2">The last column of range to clear.</param>
        public override void Clear(int row, int column, int row2, int column2)
        {
            // The range arguments are not used: the whole layer is discarded and the measure pass
            // rebuilds it from the current items.
            this.ClearFormulaSelectionControl();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Paints the selections in the specified area. 
        /// </summary>
        /// <param name="row">The first row of range to be painted.</param>
        /// <param name="column">The first column of range to be painted.</param>
        /// <param name="row2">The last row of range to be painted.</param>
        /// <param name="column2">The last column of range to be painted.</param>
        /// <param name="availableSize">The size to allow for measuring.</param>
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            // As in Clear, the range is ignored and everything is rebuilt on the next measure.
            this.ClearFormulaSelectionControl();
            this.InvalidateMeasure();
        }

        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            this.ClearFormulaSelectionControl();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Rebuilds all children from scratch on each pass and always reports availableSize as its
        /// desired size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (Children.Count != 0)
            {
                this.EndFlickering();
                Children.Clear();
            }
            this.FormulaSelectionFrames.Clear();
            this.FlickerRectangles.Clear();

            var feature = this.Viewport.Spread.FormulaSelectionFeauture;
            var formulaEditorConnector = feature.FormulaEditorConnector;
            var defineCustomBounds = feature.FormulaSelectionItems;

            var sheet = Viewport.Spread.ActiveSheet;
            var layoutData = this.Viewport.Spread.LayoutData;
            var viewport = this.Viewport;
            var spread = viewport.Spread;

            // The frame section runs only when there are selection items; the flicker section
            // below runs either way.
            if (defineCustomBounds.Count > 0)
            {
                var startRow = viewport.Row;
                var endRow = viewport.Row2;
                var columnLayout = spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
                var rowLayout = spread.LayoutData.GetRowLayoutModel(viewport.ViewportType);
                var rowMax = rowLayout.Count - 1;
                var columnMax = columnLayout.Count - 1;

                // An empty viewport range returns at once, which also skips the flicker borders
                // and leaves the storyboard unstarted.
                if (viewport.Row > viewport.Row2 || viewport.Column > viewport.Column2)
                {
                    return availableSize;
                }

                // With ShowNewRow, a start row of -1 becomes 0, and otherwise an end row past the
                // last layout row is clamped to rowMax, so the edge tests below compare against
                // existing rows.
                if (viewport.ShowNewRow)
                {
                    if (startRow == -1) startRow = 0;
                    else if (endRow > rowMax) endRow = rowMax;
                }

                int startColumn = viewport.Column;
                int endColumn = viewport.Column2;

                // These become true when the viewport's rows or columns together are taller or
                // wider than the space given, so the last one is cut off. They are computed only
                // for an unfrozen sheet or for the scrolling pane (PaneRow or PaneColumn 1) of a
                // frozen one.
                bool hasRowOutsideV = false;
                bool hasColumnOutsideV = false;
                double availableHeight = availableSize.Height;
                double availableWidth = availableSize.Width;
                bool isFreezeOpen = sheet.View.FreezePanes;
                if ((isFreezeOpen && viewport.PaneRow == 1) || !isFreezeOpen)
                {
                    if (viewport.Row != -2 && viewport.Row2 != -2)
                    { if (rowLayout.GetSize(viewport.Row, viewport.Row2) > availableHeight) hasRowOutsideV = true; }
                }
                if ((isFreezeOpen && viewport.PaneColumn == 1) || !isFreezeOpen)
                {
                    if (columnLayout.GetSize(viewport.Column, viewport.Column2) > availableWidth) hasColumnOutsideV = true;
                }

                for (int i = 0; i < defineCustomBounds.Count; i++)
                {
                    FormulaSelectionItem item = defineCustomBounds[i];
                    // An item gets a frame only if it belongs to the active sheet and either
                    // _suspendStopAppendingMode is set, the item has its own Color, or the
                    // connector reports it through IsAppendingParam.
                    if (item.BelongTo(sheet))
                    {
                        if (formulaEditorConnector._suspendStopAppendingMode
                            ||
                            item.Color != null ||
                            formulaEditorConnector.IsAppendingParam(item, false))
                        {
                            Reference absoluteRange = item.AbsoluteRange;
                            if (!absoluteRange.IsEmpty())
                            {
                                FormulaSelectionFrame control = new FormulaSelectionFrame(this, item);
                                Reference mergeRange;
                                // A single-cell reference at the top-left cell of a merged area
                                // grows to the whole merge; a cell inside a merge but not at its
                                // top-left stays one cell. Example: with rows 1-2 and columns 1-2
                                // merged, (1,1) grows to the merge and (2,2) stays single.
                                if (absoluteRange.IsOneCell())
                                {
                                    if (sheet.LayoutManager.FindMergedCell(absoluteRange.Row, absoluteRange.Column, out mergeRange) &&
                                        absoluteRange.Row == mergeRange.Row && absoluteRange.Column == mergeRange.Column)
                                        absoluteRange = mergeRange;
                                }

                                // A reference over whole columns (Row -1, or rows 0 to RowCount -
                                // 1) counts as reaching the sheet's top and bottom; whole rows
                                // likewise count for left and right. Example: with 100 rows, a
                                // range over rows 0..99 is a top edge.
                                bool isTopEdge = absoluteRange.Row == -1 || (absoluteRange.Row == 0 && absoluteRange.Row2 == sheet.RowCount - 1);
                                bool isLeftEdge = absoluteRange.Column == -1 || (absoluteRange.Column == 0 && absoluteRange.Column2 == sheet.ColumnCount - 1);
                                Reference viewCoord;

                                // References that cannot be mapped to view indices, and those with
                                // zero-width or zero-height bounds, get no frame.
                                if (layoutData.ConvertModelReferenceToViewReference(absoluteRange, out viewCoord))
                                {
                                    var selectionBounds = Viewport.GetRangeBounds(viewCoord, true);
                                    if (selectionBounds.Width != 0 && selectionBounds.Height != 0)
                                    {
                                        // For whole-column ranges the top line shows only in a
                                        // viewport starting at row 0, and the bottom line only in
                                        // one that reaches the last layout row.
                                        if (isTopEdge)
                                        {
                                            control.IsTopVisible = (startRow == 0);
                                            control.IsBottomVisible = (endRow == rowMax);
                                        }
                                        else
                                        {
                                            // The top line shows when the range's first view row
                                            // is inside this viewport. In the frozen top pane
                                            // (PaneRow 0), a range starting at endRow + 1 also
                                            // shows it, since that line lies on the pane's bottom
                                            // edge. Example: frozen rows 0..2 and a range starting
                                            // at row 3.
                                            bool verticalVisibility = viewCoord.Row >= startRow && viewCoord.Row <= endRow;
                                            if (!verticalVisibility && isFreezeOpen && viewport.PaneRow == 0)
                                            {
                                                verticalVisibility = viewCoord.Row == endRow + 1;
                                            }
                                            control.IsTopVisible = verticalVisibility;

                                            // When the last row is cut off, the range must end by
                                            // endRow - 1 to show its bottom line; otherwise the
                                            // bottom line is always shown. Example: rows 10..20
                                            // with row 20 cut off, so a range ending at 20 hides
                                            // its bottom and one ending at 19 shows it.
                                            int refRow2 = viewCoord.Row2;
                                            bool rowVisibility2 = hasRowOutsideV ?
                                                ((refRow2 >= startRow) && (refRow2 <= endRow - 1)) : true;
                                            // In the scrolling pane of a frozen sheet, a range
                                            // ending just above the pane, at startRow - 1, still
                                            // shows its bottom line on the pane's top edge.
                                            if (!rowVisibility2 && isFreezeOpen && viewport.PaneRow == 1)
                                            {
                                                rowVisibility2 = refRow2 == startRow - 1;
                                            }
                                            control.IsBottomVisible = rowVisibility2;
                                        }
                                        // Columns follow the same rules as rows, using Column,
                                        // Column2 and PaneColumn.
                                        if (isLeftEdge)
                                        {
                                            control.IsLeftVisible = (startColumn == 0);
                                            control.IsRightVisible = (endColumn == columnMax);
                                        }
                                        else
                                        {
                                            bool horizontalVisibility = viewCoord.Column >= startColumn && viewCoord.Column <= endColumn;
                                            if (!horizontalVisibility && isFreezeOpen && viewport.PaneColumn == 0)
                                            {
                                                horizontalVisibility = viewCoord.Column == endColumn + 1;
                                            }
                                            control.IsLeftVisible = horizontalVisibility;

                                            int refColumn2 = viewCoord.Column2;
                                            bool columnVisibility2 = hasColumnOutsideV ? ((refColumn2 >= startColumn) &&
                                                    (refColumn2 <= endColumn - 1)) : true;
                                            if (!columnVisibility2 && isFreezeOpen && viewport.PaneColumn == 1)
                                            {
                                                columnVisibility2 = refColumn2 == startColumn - 1;
                                            }
                                            control.IsRightVisible = columnVisibility2;
                                        }
                                        // Fixed range references keep their frame but cannot be
                                        // moved or resized from the UI.
                                        if (item.IsFixedRangeReference)
                                        {
                                            control.CanChangeBoundsByUI = false;
                                        }
                                        control.IgnoreMouseEvent = item.IgnoreMouseEvent;
                                        FormulaSelectionFrames.Add(control);
                                        // The frame is measured at its bounds' size, and the
                                        // bounds are kept so ArrangeOverride can place it; flicker
                                        // borders below do the same.
                                        Children.Add(control);
                                        control.Measure(selectionBounds.Size);
                                        control.Bounds = selectionBounds;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // add flicker for the formula choosing range
            var choosingRanges = viewport.Spread.FormulaChoosingRanges;
            // Flicker borders get the same merged-cell growth but no edge visibility or zero-size
            // checks.
            if (choosingRanges.Count > 0)
            {
                for (int i = 0; i < choosingRanges.Count; i++)
                {
                    Reference absoluteRange = choosingRanges[i];
                    Reference mergeRange;
                    if (absoluteRange.IsOneCell())
                    {
                        if (sheet.LayoutManager.FindMergedCell(absoluteRange.Row, absoluteRange.Column, out mergeRange) &&
                            absoluteRange.Row == mergeRange.Row && absoluteRange.Column == mergeRange.Column)
                            absoluteRange = mergeRange;
                    }
                    Reference viewCoord;
                    if (!absoluteRange.IsEmpty() &&
                        layoutData.ConvertModelReferenceToViewReference(absoluteRange, out viewCoord))
                    {
                        var selectionBounds = Viewport.GetRangeBounds(viewCoord, true);
                        // The Measure call below runs FlickerRectangle's MeasureOverride, which
                        // adds its animations to FlickerStoryBoard, so all of them exist before
                        // StartFlickering.
                        FlickerRectangle flicker = new FlickerRectangle(viewCoord, this);
                        FlickerRectangles.Add(flicker);
                        Children.Add(flicker);
                        flicker.Measure(selectionBounds.Size);
                        flicker.Bounds = selectionBounds;
                    }
                }
            }
            // Begins every animation added during this pass, even when no flicker borders were
            // made.
            this.StartFlickering();
            return availableSize;
        }

        private DoubleAnimation CreateFlickerAnimation(bool increase)
        {
            DoubleAnimation flickerAnimation = new DoubleAnimation();
            if (increase)
            {
                flickerAnimation.From = 0;
                flickerAnimation.To = 20;
            }
            else
            {
                flickerAnimation.From = 20;
                flickerAnimation.To = 0;
            }
            flickerAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 5, 0));
            flickerAnimation.RepeatBehavior = RepeatBehavior.Forever;
            flickerAnimation.By = 2;
            return flickerAnimation;
        }

        /// <summary>
        /// Recomputes nothing here; it asks the spread to invalidate the formula selection layer,
        /// passing false.
        /// </summary>
        internal void UpdateVisibilities()
        {
            var spread = Viewport.Spread;
            spread.InvalidateFormulaSelectionLayer(false);
        }

        /// <summary>
        /// Children whose reference has since become empty, or whose Bounds is Rect.Empty, are left
        /// unarranged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (FormulaSelectionFrames != null)
            {
                for (int i = 0; i < FormulaSelectionFrames.Count; i++)
                {
                    FormulaSelectionFrame span = FormulaSelectionFrames[i];
                    FormulaSelectionItem customBounds = span.SelectionItem;
                    if (customBounds.AbsoluteRange.IsEmpty()) continue;
                    Rect absoluteBounds = span.Bounds;
                    if (absoluteBounds.IsEmpty) continue;
                    span.Arrange(absoluteBounds);
                }
            }

            if (FlickerRectangles != null)
            {
                for (int i = 0; i < FlickerRectangles.Count; i++)
                {
                    FlickerRectangle span = FlickerRectangles[i];
                    if (span.Range.IsEmpty()) continue;
                    Rect absoluteBounds = span.Bounds;
                    if (absoluteBounds.IsEmpty) continue;
                    span.Arrange(absoluteBounds);
                }
            }
            return finalSize;
        }

        bool IConsumerProvider.IsAllowSelectionLayerHandleRightClick()
        {
            return true;
        }

        /// <summary>
        /// Always true; GetConsumer makes the real choice and returns null when nothing fits.
        /// </summary>
        public bool IsConsummerAvailable(MouseButtonEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// While a cell or the formula bar is editing, a press on part of a frame moves the
        /// reference when CanMove is true (center or side) and resizes it at a corner; a press
        /// elsewhere starts a new reference selection only when InputableRange is set. Outside
        /// editing, modeless selecting reuses the spread's ModelessAdapter. A chosen adapter is
        /// wrapped in a SelectionLayerConsumer.
        /// </summary>
        public InteractionConsumer GetConsumer(MouseButtonEventArgs e)
        {
            BelnoRex spread = this.Viewport.Spread;
            Adapters.SelectionAdapterBase consumer = null;

            if (spread.IsEditing || (spread.FormulaBar != null && spread.FormulaBar.IsEditingWithoutEditor))
            {
                FormulaSelectionInfo data;
                if (GetOriginalSourceData(e.OriginalSource, out data))
                {
                    if (data.CanMove)
                    {
                        consumer = new Adapters.FormulaDragDropAdapter(spread, data);
                    }
                    else
                        consumer = new Adapters.FormulaResizeAdapter(spread, data);

                }
                else if (this.Viewport.Spread.FormulaSelectionFeauture.InputableRange)
                {
                    consumer = new Adapters.FormulaSelectionAdapter(spread);
                }
            }
            else if (spread.IsModelessSelecting)
            {
                consumer = spread.ModelessAdapter;
            }
            if (consumer != null)
                return new SelectionLayerConsumer(this, consumer);
            return null;
        }

        /// <summary>
        /// During IsEditing, a press on a frame or with InputableRange set keeps editing going, and
        /// any other press ends it; when IsEditing is false this returns false.
        /// </summary>
        bool IConsumerProvider.ShouldStopEditing(BelnoRex spread, MouseButtonEventArgs e)
        {
            if (spread.IsEditing)
            {
                FormulaSelectionInfo data;
                if (GetOriginalSourceData(e.OriginalSource, out data))
                    return false;
                if (this.Viewport.Spread.FormulaSelectionFeauture.InputableRange)
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Succeeds only when the hit element is a RectangleExtend whose parent is a
        /// FormulaSelectionFrame. It records the frame item's index in FormulaSelectionItems and
        /// which part of the frame was hit, and CanMove later reads that part.
        /// </summary>
        internal bool GetOriginalSourceData(object originalSource, out FormulaSelectionInfo formulaSelectionInfo)
        {
            RectangleExtend rectangle = originalSource as RectangleExtend;
            if (rectangle != null)
            {
                FormulaSelectionFrame span = rectangle.Parent as FormulaSelectionFrame;
                if (span != null)
                {
                    formulaSelectionInfo = new FormulaSelectionInfo();
                    formulaSelectionInfo.SelectionItemIndex = Viewport.Spread.FormulaSelectionFeauture.FormulaSelectionItems.IndexOf(span.SelectionItem);
                    formulaSelectionInfo.Position = span.GetPosition(rectangle);
                    return true;
                }
            }

            formulaSelectionInfo = null;
            return false;
        }

        /// <summary>
        /// With includeChild, each frame and flicker border is invalidated too, so they redo their
        /// inner layout even when the layer's arrange leaves their rectangles unchanged.
        /// </summary>
        internal void InvalidateArrange(bool includeChild)
        {
            this.InvalidateArrange();
            if (includeChild)
            {
                // Invalidate arrange for frames.
                for (int i = 0; i < FormulaSelectionFrames.Count; i++)
                {
                    FormulaSelectionFrame frame = FormulaSelectionFrames[i];
                    frame.InvalidateArrange();
                }
                for (int i = 0; i < FlickerRectangles.Count; i++)
                {
                    FlickerRectangle frame = FlickerRectangles[i];
                    frame.InvalidateArrange();
                }
            }
        }
    }

    /// <summary>
    /// Represents an animated dashed border around a range being chosen for a formula.
    /// </summary>
    internal class FlickerRectangle : Panel
    {
        /// <summary>
        /// The four lines are recreated on every measure. The layer sets Bounds before arranging,
        /// and Range holds the view reference the layer checks for emptiness.
        /// </summary>
        private System.Windows.Shapes.Line _left, _right, _top, _bottom;
        internal Rect Bounds;
        private FormulaSelectionLayer _layer;
        internal Reference Range;

        internal FlickerRectangle(Reference range, FormulaSelectionLayer layer)
        {
            this._layer = layer;
            this.Range = range;
            // It takes no hit tests, so presses reach whatever lies beneath it.
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Each pass replaces the four lines and adds four new animations to the layer's shared
        /// storyboard, then returns the base panel's size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (Children.Count != 0)
            {
                Children.Clear();
            }
            System.Windows.Media.Brush brush = System.Windows.Media.Brushes.Green;
            int width = 2;
            _left = new System.Windows.Shapes.Line() { Stroke = brush, StrokeThickness = width, StrokeDashArray = CreateDoubleCollection(width), StrokeDashOffset = -0.25 };
            _right = new System.Windows.Shapes.Line() { Stroke = brush, StrokeThickness = width, StrokeDashArray = CreateDoubleCollection(width), StrokeDashOffset = -0.25 };
            _top = new System.Windows.Shapes.Line() { Stroke = brush, StrokeThickness = width, StrokeDashArray = CreateDoubleCollection(width), StrokeDashOffset = -0.25 };
            _bottom = new System.Windows.Shapes.Line() { Stroke = brush, StrokeThickness = width, StrokeDashArray = CreateDoubleCollection(width), StrokeDashOffset = -0.25 };
            Children.Add(_left);
            Children.Add(_right);
            Children.Add(_top);
            Children.Add(_bottom);
            CreateFlickerStoryBoard();
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Each line spans the full height or width. The right and bottom lines start one pixel
        /// inside the far edge in a 2-pixel slot, so a width of 100 puts the right line at x = 99.
        /// This relies on measure having created the lines first.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _left.Y2 = finalSize.Height; _left.Arrange(new Rect(0, 0, 2, finalSize.Height));
            _right.Y2 = finalSize.Height; _right.Arrange(new Rect(finalSize.Width - 1, 0, 2, finalSize.Height));
            _top.X2 = finalSize.Width; _top.Arrange(new Rect(0, 0, finalSize.Width, 2));
            _bottom.X2 = finalSize.Width; _bottom.Arrange(new Rect(0, finalSize.Height - 1, finalSize.Width, 2));
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Dash lengths are multiples of the stroke thickness, so dividing by it fixes them in
        /// pixels: with thickness 2 the array is 3.5 and 1, giving 7-pixel dashes and 2-pixel gaps.
        /// </summary>
        private System.Windows.Media.DoubleCollection CreateDoubleCollection(double borderThickness)
        {
            System.Windows.Media.DoubleCollection collection = new System.Windows.Media.DoubleCollection();
            collection.Add(7.0 / borderThickness);
            collection.Add(2.0 / borderThickness);
            return collection;
        }

        /// <summary>
        /// Left and bottom raise the dash offset and right and top lower it, so dashes on opposite
        /// sides move in opposite directions and appear to travel around the rectangle.
        /// </summary>
        private void CreateFlickerStoryBoard()
        {
            Storyboard storyboard = _layer.FlickerStoryBoard;
            DoubleAnimation flickerAnimation = CreateFlickerAnimation(true);
            Storyboard.SetTarget(flickerAnimation, _left);
            Storyboard.SetTargetProperty(flickerAnimation, new System.Windows.PropertyPath(System.Windows.Shapes.Shape.StrokeDashOffsetProperty));
            storyboard.Children.Add(flickerAnimation);

            flickerAnimation = CreateFlickerAnimation(false);
            Storyboard.SetTarget(flickerAnimation, _right);
            Storyboard.SetTargetProperty(flickerAnimation, new System.Windows.PropertyPath(System.Windows.Shapes.Shape.StrokeDashOffsetProperty));
            storyboard.Children.Add(flickerAnimation);

            flickerAnimation = CreateFlickerAnimation(false);
            Storyboard.SetTarget(flickerAnimation, _top);
            Storyboard.SetTargetProperty(flickerAnimation, new System.Windows.PropertyPath(System.Windows.Shapes.Shape.StrokeDashOffsetProperty));
            storyboard.Children.Add(flickerAnimation);

            flickerAnimation = CreateFlickerAnimation(true);
            Storyboard.SetTarget(flickerAnimation, _bottom);
            Storyboard.SetTargetProperty(flickerAnimation, new System.Windows.PropertyPath(System.Windows.Shapes.Shape.StrokeDashOffsetProperty));
            storyboard.Children.Add(flickerAnimation);
        }


        /// <summary>
        /// The offset runs 0 to 20, or 20 to 0, over two seconds and repeats forever.
        /// </summary>
        private DoubleAnimation CreateFlickerAnimation(bool increase)
        {
            DoubleAnimation flickerAnimation = new DoubleAnimation();
            if (increase)
            {
                flickerAnimation.From = 0;
                flickerAnimation.To = 20;
            }
            else
            {
                flickerAnimation.From = 20;
                flickerAnimation.To = 0;
            }
            flickerAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 2, 0));
            flickerAnimation.RepeatBehavior = RepeatBehavior.Forever;
            flickerAnimation.By = 2;
            return flickerAnimation;
        }
    }
}
