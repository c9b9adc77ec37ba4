/*
 * Lays out one table row's cells horizontally. Right-pinned cells sit against the table's visible
 * right edge and left-pinned cells at the start. Non-pinned cells scroll between them and are
 * clipped where they pass under either pane. Connect subscribes to the row's column definition
 * collection and builds cells through UpdateCells, which reuses children via GetCell, disconnects
 * cells of virtualized columns that ShouldVirtualize allows, and drops disconnected children in
 * CleanUp. Width, pin, scroll and data-context changes invalidate measure, so MeasureOverride and
 * ArrangeOverride rerun against the current definitions.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{

    /// <summary>
    /// Several loops cast every child straight to AdvCellControl, so the panel expects no other
    /// child type.
    /// </summary>
    [DesignTimeVisible(false)]
    public class AdvCellPanel : Panel
    {
        private const int _VirtualizedCellCacheCount = 1;

        /// <summary>
        /// Set once in OnInitialized from the visual tree; most members use it and its ParentTable
        /// without a null check, so the panel must sit inside a row that belongs to a table.
        /// </summary>
        internal AdvRowControl ParentRow { get; private set; }

        /// <summary>
        /// True only when the row has a table, is connected, and the table uses a virtualizing mode
        /// without suppressing cell virtualization.
        /// </summary>
        protected bool IsVirtualizing
        {
            get { return ParentRow != null && ParentRow.ParentTable != null && ParentRow.IsConnected && ParentRow.ParentTable.VirtualizingMode != VirtualizingMode.None && !ParentRow.ParentTable.SuppressCellVirtualization; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The scroll and pin handlers attached here are attached again in HandleLoaded, which
            // removes them first so each stays registered once.
            ParentRow = this.GetVisualParent<AdvRowControl>();
            ScrollViewer sv = ParentRow.ParentTable.ScrollViewer;
            if (sv != null)
            {
                sv.ScrollChanged += HandleScrollChanged;
            }

            this.DataContextChanged += HandleDataContextChanged;
            ParentRow.ParentTable.AddHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
        }

        /// <summary>
        /// True only while the measure loop runs, so HandleColumnIsVirtualizedChanged can defer
        /// UpdateCells instead of rebuilding the children being measured.
        /// </summary>
        protected bool Measuring { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;
            int visibleIndex = 0;

            // A panel measured before it has any children builds cells for the row's current
            // definitions first.
            if (this.InternalChildren.Count == 0)
                UpdateCells();

            Measuring = true;
            // Cells are measured in IndexInRow order; width sums each fixed PixelWidth, or the
            // desired width where PixelWidth is NaN, and height is the tallest cell. Widths 80,
            // NaN (desired 45) and 60 give 185.
            foreach (AdvCellControl cell in this.InternalChildren.OfType<AdvCellControl>().OrderBy(c => c.IndexInRow))
            {
                MeasureCell(cell, availableSize.Height, visibleIndex++);
                double w = cell.CellDefinition.PixelWidth;
                width += double.IsNaN(w) ? cell.DesiredSize.Width : w;
                height = Math.Max(height, cell.DesiredSize.Height);
            }
            Measuring = false;

            // A finite available width caps the result; an infinite one keeps the full sum.
            if (!double.IsInfinity(availableSize.Width) && width > availableSize.Width)
                width = availableSize.Width;
            return new Size(width, height);
        }

        /// <summary>
        /// Takes the first non-zero value of the items host's AvailableWidth, the scroll viewer's
        /// usable width and the table's ActualWidth, or 0 if all are 0.
        /// </summary>
        private double GetParentTableAvailableWidth()
        {
            double available = 0;
            AdvTabularControlPanel panel = ParentRow.ParentTable.ItemsHost as AdvTabularControlPanel;
            if(panel != null)
                available = panel.AvailableWidth;
            if (available == 0 && ParentRow.ParentTable.ScrollViewer != null)
                available = ParentRow.ParentTable.ScrollViewer.UsableActualWidth();
            if (available == 0)
                available = ParentRow.ParentTable.ActualWidth;
            return available;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Disconnected children are excluded and so are not arranged in this pass.
            var cells = this.InternalChildren.OfType<AdvCellControl>().Where(c => c.IsConnected).OrderBy(c => c.IndexInRow).ToList();

            Rect rect = new Rect(0, 0, 0, finalSize.Height);
            int visibleIndex = 0;

            double leftMost = 0;
            double rightMost = finalSize.Width;
            // MinValue marks that no right-pinned cell has been placed yet.
            double startRightPane = double.MinValue;
            // Right-pinned cells are placed right to left, each ending where the previous one
            // began, so the last right-pinned column touches the right edge.
            foreach (AdvCellControl cell in cells.Where(c => c.CellDefinition.Pin == ColumnPin.Right).Reverse())
            {
                cell.ClearValue(UIElement.ClipProperty);

                if (startRightPane == double.MinValue)
                {
                    if (ParentRow.ParentTable.ScrollViewer != null)
                    {
                        // With a scroll viewer the edge is the table's available width less any
                        // grid row header rather than finalSize, keeping the pane at the visible
                        // right edge.
                        startRightPane = GetParentTableAvailableWidth();
                        AdvGrid grid = ParentRow.ParentTable as AdvGrid;
                        if (grid != null)
                            startRightPane -= grid.RowHeaderWidth;
                    }
                    else
                    {
                        startRightPane = finalSize.Width;
                    }

                    rect.X = startRightPane;
                }

                // The base GetArrangeWidth ignores the index, so int.MaxValue only matters to
                // overrides.
                rect.Width = GetArrangeWidth(cell, int.MaxValue);

                rect.X -= rect.Width;
                cell.Arrange(rect);

                rightMost = rect.X;
            }

            // After any right-pinned cell the separator is subtracted and rightMost becomes the
            // limit for non-pinned cells. Edge 500, widths 60 and 40, separator 2 give rightMost
            // 398.
            if (startRightPane != double.MinValue)
            {
                rect.X -= ParentRow.ParentTable.ColumnDefinitions.RightPinSeparatorWidth;
                rightMost = rect.X;
            }

            rect.X = 0;
            foreach (AdvCellControl cell in cells.Where(c => c.CellDefinition.Pin == ColumnPin.Left))
            {
                cell.ClearValue(UIElement.ClipProperty);

                rect.Width = GetArrangeWidth(cell, visibleIndex++);
                cell.Arrange(rect);
                rect.X += rect.Width;

                leftMost = rect.X;
            }

            // The left separator is added only when left-pinned cells took some width.
            if (leftMost > 0)
            {
                rect.X += ParentRow.ParentTable.ColumnDefinitions.LeftPinSeparatorWidth;
                leftMost = rect.X;
            }

            double startNonPinned = rect.X;
            // Non-pinned cells begin after the left pane, shifted back by the horizontal scroll
            // offset.
            AdjustStartingPositionForNonPinnedCells(ref startNonPinned);
            rect.X = startNonPinned;

            ColumnDefinition lastVisible = null;
            // Looked up only when a right pane exists: the last non-pinned column in the table's
            // definitions.
            if (rightMost < startRightPane)
            {
                lastVisible = ParentRow.ParentTable.ColumnDefinitions
                    .Where(c => c.Pin == ColumnPin.NotPinned)
                    .LastOrDefault();
            }

            foreach (AdvCellControl cell in cells.Where(c => c.CellDefinition.Pin == ColumnPin.NotPinned))
            {
                double aw = GetArrangeWidth(cell, visibleIndex++);
                rect.Width = aw;
                // Zero-width cells (collapsed, disconnected or virtualized) are still arranged so
                // they occupy no space, and no clip is computed for them.
                if (aw == 0)
                {
                    cell.Arrange(rect);
                    continue;
                }

                Rect clipBounds = new Rect(0, 0, aw, rect.Height);

              
                // A cell crossing rightMost is clipped to the part left of it; the last non-pinned
                // column, if it ends short of rightMost, is stretched to reach it.
                if (rightMost < startRightPane)
                {
                    if (rect.X + aw > rightMost)
                        clipBounds.Width = Math.Max(0, rightMost - rect.X);
                    else if (cell.CellDefinition == lastVisible)
                    {
                        rect.Width = Math.Max(0, rightMost - rect.X);
                        clipBounds.Width = rect.Width; // grid should already always be the right size, but sometimes last few pixels will get cut off so we over-extend it 
                    }
                }

                // A cell scrolled under the left pane is clipped by the overlap: leftMost 100 and
                // rect.X 70 give clipBounds.X 30.
                if (leftMost > 0 && rect.X < leftMost)
                {
                    clipBounds.X = leftMost - rect.Left;
                }

                // A clip is set only when something is cut off; otherwise any clip left from an
                // earlier pass is cleared.
                if (clipBounds.X > 0 || clipBounds.Width < rect.Width)
                    cell.Clip = new RectangleGeometry(clipBounds);
                else
                    cell.ClearValue(UIElement.ClipProperty);

                cell.Arrange(rect);
                // Advances by rect.Width, not aw, so a stretched last column moves the position by
                // its new width.
                rect.X += rect.Width;
            }
            return finalSize;
        }

        /// <summary>
        /// Returns 0 for collapsed, disconnected or virtualized cells, otherwise the fixed
        /// PixelWidth, or the measured desired width when PixelWidth is NaN.
        /// </summary>
        protected virtual double GetArrangeWidth(AdvCellControl cell, int visibleIndex)
        {
            if (cell.Visibility == Visibility.Collapsed || !cell.IsConnected || cell.CellDefinition.IsColumnVirtualized)
                return 0;
            return double.IsNaN(cell.CellDefinition.PixelWidth) ? cell.DesiredSize.Width : cell.CellDefinition.PixelWidth;
        }

        /// <summary>
        /// Auto-sizing or NaN-width columns are measured with unlimited width so the cell reports
        /// its natural width; auto-sizing columns then pass that width to RegisterWidthForAutoSize.
        /// </summary>
        protected virtual void MeasureCell(AdvCellControl cell, double measureHeight, int visibleIndex)
        {
            double w = cell.CellDefinition.PixelWidth;
            bool isAutoSizing = cell.CellDefinition.IsAutoSizing;
            double measureWidth = isAutoSizing || double.IsNaN(w) ? double.PositiveInfinity : w;
            cell.Measure(new Size(measureWidth, measureHeight));
            if (!isAutoSizing)
                return;

            cell.CellDefinition.RegisterWidthForAutoSize(cell.DesiredSize.Width);
        }

        /// <summary>
        /// Applies only when the scroll viewer scrolls by content and the offset is positive.
        /// Leading virtualized non-pinned columns arrange at zero width, so their widths are added
        /// back until the first visible non-virtualized one. Start 100, offset 250 and two
        /// virtualized columns of 80 give 10.
        /// </summary>
        protected virtual void AdjustStartingPositionForNonPinnedCells(ref double left)
        {
            double screenLeft = ParentRow.ParentTable.ScrollViewer == null || !ParentRow.ParentTable.ScrollViewer.CanContentScroll ? 0 : ParentRow.ParentTable.ScrollViewer.HorizontalOffset;
            if (screenLeft <= 0)
                return;
            left = left - screenLeft;
            foreach (ColumnDefinition f in ParentRow.CellDefinitions)
            {
                if (f.Visibility == Visibility.Collapsed || f.Pin != ColumnPin.NotPinned)
                    continue;
                if (!f.IsColumnVirtualized)
                    return;
                left = left + f.PixelWidth;
            }
        }

        /// <summary>
        /// Focused or selected cells are kept even in a virtualized column, so focus and selection
        /// are not lost.
        /// </summary>
        protected virtual bool ShouldVirtualize(AdvCellControl cell)
        {
            return IsVirtualizing && !cell.IsFocused && !cell.IsSelected;
        }

        protected virtual void HandleColumnPixelWidthChanged(object sender, ColumnEventArgs e)
        {
            InvalidateMeasure();
        }

        protected virtual void HandleColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCells();
        }

        protected virtual void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Vertical-only scrolling leaves horizontal layout unchanged and is ignored.
            if (e.HorizontalChange == 0 && e.ViewportWidthChange == 0)
                return;

            InvalidateMeasure();
        }

        protected virtual void HandleColumnPinChanged(object sender, RoutedEventArgs e)
        {
            InvalidateMeasure();
        }

        protected virtual void HandleColumnIsVirtualizedChanged(object sender, ColumnEventArgs e)
        {
            // During measuring, the rebuild is posted at Send priority so children are not added
            // or removed while they are being measured.
            if (Measuring)
            {
                Dispatcher.BeginInvoke(new Action(UpdateCells), DispatcherPriority.Send);
                return;
            }
            UpdateCells();
        }

        protected virtual void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first means neither a repeated Loaded nor the subscriptions from
            // OnInitialized leave duplicate handlers.
            DetachParentHandlers();
            var table = ParentRow != null ? ParentRow.ParentTable : null;
            if (table == null)
                return;
            if (table.ScrollViewer != null)
                table.ScrollViewer.ScrollChanged += HandleScrollChanged;
            table.AddHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            DetachParentHandlers();
        }

        private void DetachParentHandlers()
        {
            var table = ParentRow != null ? ParentRow.ParentTable : null;
            if (table == null)
                return;
            if (table.ScrollViewer != null)
                table.ScrollViewer.ScrollChanged -= HandleScrollChanged;
            // A new delegate with the same target and method equals the one added, so this removes
            // it.
            table.RemoveHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
        }

        /// <summary>
        /// Children are only unbound here and stay in the panel, where GetCell can later reconnect
        /// or reuse them.
        /// </summary>
        internal void Disconnect(ColumnDefinitionCollection cellDefinitions)
        {
            cellDefinitions.ColumnPixelWidthChanged -= HandleColumnPixelWidthChanged;
            cellDefinitions.CollectionChanged -= HandleColumnsCollectionChanged;
            cellDefinitions.ColumnIsVirtualizedChanged -= HandleColumnIsVirtualizedChanged;
            foreach (AdvCellControl visual in InternalChildren)
            {
                visual.Disconnect();
            }
        }

        internal void Connect(ColumnDefinitionCollection cellDefinitions)
        {
            cellDefinitions.ColumnPixelWidthChanged += HandleColumnPixelWidthChanged;
            cellDefinitions.CollectionChanged += HandleColumnsCollectionChanged;
            cellDefinitions.ColumnIsVirtualizedChanged += HandleColumnIsVirtualizedChanged;
            UpdateCells();
        }

        /// <summary>
        /// Returns a connected child bound to cellDef, or, when create is true, reconnects a
        /// disconnected one. Failing that, create reuses the last child with no definition, or
        /// makes a new cell. Without create the result is null unless a connected match exists.
        /// </summary>
        internal AdvCellControl GetCell(ColumnDefinition cellDef, bool create)
        {
            AdvCellControl recyclableVisual = null;
            AdvCellControl cell = null;

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                AdvCellControl control = (AdvCellControl)InternalChildren[i];
                if (control.CellDefinition == cellDef)
                {
                    if (control.IsConnected)
                        cell = control;
                    else if (create)
                    {
                        control.Connect(ParentRow, cellDef);
                        cell = control;
                    }
                    if (cell != null)
                        break;
                }
                else if (create && control.CellDefinition == null)
                    recyclableVisual = control;
            }

            if (cell == null && create)
            {
                cell = recyclableVisual;
                if (cell == null)
                    cell = CreateCell(cellDef);
                else
                    cell.Connect(ParentRow, cellDef);
            }

            return cell;
        }

        /// <summary>
        /// No definitions clears all children. Otherwise non-virtualized columns get a cell created
        /// or reconnected, and virtualized ones only find an existing connected cell, which is
        /// disconnected unless ShouldVirtualize keeps it. CleanUp then removes every disconnected
        /// child.
        /// </summary>
        private void UpdateCells()
        {
            ColumnDefinitionCollection defs = ParentRow.CellDefinitions;
            if (defs == null)
            {
                if (base.InternalChildren.Count > 0)
                    base.InternalChildren.Clear();
                return;
            }

            foreach (ColumnDefinition def in defs)
            {
                AdvCellControl cell = GetCell(def, !def.IsColumnVirtualized);
                if (cell != null && def.IsColumnVirtualized && ShouldVirtualize(cell))
                    cell.Disconnect();
            }

            CleanUp();
            InvalidateMeasure();
        }

        private AdvCellControl CreateCell(ColumnDefinition cellDef)
        {
            AdvCellControl cell = ParentRow.CreateCell();
            // The row supplies the control, which is bound to its definition before joining the
            // children.
            cell.Connect(ParentRow, cellDef);
            InternalChildren.Add(cell);
            return cell;
        }


        private void CleanUp()
        {
            // Walks backwards so RemoveAt does not shift the indices still to be checked.
            for (int i = InternalChildren.Count - 1; i >= 0; i--)
            {
                AdvCellControl cell = (AdvCellControl)InternalChildren[i];
                if (!cell.IsConnected)
                    InternalChildren.RemoveAt(i);
            }
        }
    }
}
