/*
 * Lays out one row of cell controls for a table and keeps the set of live cell controls in step
 * with the row's column definitions. Connect subscribes to the definition collection and builds
 * cells through UpdateCells, which uses GetCell to reuse or create controls, disconnects
 * virtualized ones and then drops disconnected children in CleanUp. MeasureOverride sums cell
 * widths, and ArrangeOverride places right-pinned cells, then left-pinned cells, then scrolled
 * non-pinned cells clipped between the two pinned areas. Scroll, pin, width, data-context and
 * virtualization changes from the parent table feed back as a new measure or a cell rebuild.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Hosts one logical row of cell controls in an advanced grid.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvCellPanel : Panel
    {
        private const int _VirtualizedCellCacheCount = 1;

        /// <summary>
        /// Gets the parent row control the cell hosts.
        /// </summary>
        internal AdvRowControl ParentRow { get; private set; }

        /// <summary>
        /// Gets if the panel should virtualize cell control hosting.
        /// </summary>
        protected bool IsVirtualizing
        {
            get
            {
                // True only when the row and its table are both present, the row is connected, the
                // table's mode is not None and cell virtualization is not suppressed; any missing
                // link turns virtualization off.
                return (this.ParentRow != null && this.ParentRow.ParentTable != null &&
                    this.ParentRow.IsConnected && this.ParentRow.ParentTable.VirtualizingMode != AdvTableVirtualization.None &&
                    !this.ParentRow.ParentTable.SuppressCellVirtualization);
            }
        }

        /// <summary>
        /// Called when initialization occurs.
        /// </summary>
        /// <param name="e">Event details</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The ancestor row is resolved once here, and every later member reads the row and its
            // table through this property.
            this.ParentRow = this.GetVisualParent<AdvRowControl>(null, true);

            var scrollViewer = ParentRow.ParentTable.ScrollViewer;
            if (scrollViewer != null)
            {
                // These table-level subscriptions are removed and added again in HandleLoaded, so
                // a load that follows initialization does not leave two copies of each handler.
                scrollViewer.ScrollChanged += HandleScrollChanged;
            }
            this.DataContextChanged += HandleDataContextChanged;
            ParentRow.ParentTable.AddHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
            this.Loaded += HandleLoaded;
            this.Unloaded += HandleUnloaded;
        }

        /// <summary>
        /// Gets or sets value that indicates if measure is working.
        /// </summary>
        protected bool Measuring { get; set; }

        /// <summary>
        /// Handles measuring the layout.
        /// </summary>
        /// <param name="availableSize">Available sizing.</param>
        /// <returns>Desired size.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var desiredWidth = 0.0;
            var desiredHeight = 0.0;
            var measureHeight = availableSize.Height;

            var visibleIndex = 0;

            // An empty panel builds its cells on first measure, so a panel that was never
            // connected still gets controls.
            if (this.InternalChildren.Count == 0)
            {
                this.UpdateCells();
            }

            // HandleColumnIsVirtualizedChanged reads this flag and defers UpdateCells while the
            // loop below is measuring children.
            Measuring = true;
            // Cells are measured in column order; visibleIndex counts every child, including
            // collapsed ones.
            foreach (var child in this.InternalChildren.OfType<AdvCellControl>().OrderBy(c => c.IndexInRow))
            {
                MeasureCell(child, measureHeight, visibleIndex++);
                // A fixed pixel width counts in full even if the cell wants less, and only NaN
                // widths fall back to the desired width. For example, widths 50 and NaN with a
                // desired 30 give 80; the row height is the tallest child's desired height.
                var w = child.CellDefinition.PixelWidth;
                if (double.IsNaN(w))
                    desiredWidth += child.DesiredSize.Width;
                else
                    desiredWidth += w;
                desiredHeight = Math.Max(desiredHeight,
                    child.DesiredSize.Height);
            }

            Measuring = false;

            // With a finite available width the result is capped, so 80 against an available 60
            // reports 60 while children keep their own sizes.
            if (!double.IsInfinity(availableSize.Width) && desiredWidth > availableSize.Width)
            {
                desiredWidth = availableSize.Width;
            }

            return new Size(desiredWidth, desiredHeight);
        }

        private double GetParentTableAvailableWidth()
        {
            // Each source is tried only when the previous one gave 0: the items host's
            // AvailableWidth, then the scroll viewer's usable width, then the table's ActualWidth.
            double parentTableWidth = 0;
            var itemsHost = ParentRow.ParentTable.ItemsHost as AdvTabularControlPanel;
            if (itemsHost != null)
            {
                parentTableWidth = itemsHost.AvailableWidth;
            }
            if (parentTableWidth == 0 && ParentRow.ParentTable.ScrollViewer != null)
            {
                parentTableWidth = ParentRow.ParentTable.ScrollViewer.UsableActualWidth();
            }
            if (parentTableWidth == 0)
            {
                parentTableWidth = ParentRow.ParentTable.ActualWidth;
            }
            return parentTableWidth;
        }

        /// <summary>
        /// Handles arranging the layout.
        /// </summary>
        /// <param name="finalSize">Final size.</param>
        /// <returns>Final size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Only connected cells are arranged; disconnected children keep their last layout
            // until CleanUp removes them.
            var cells = this.InternalChildren.OfType<AdvCellControl>().Where(c => c.IsConnected).OrderBy(c => c.IndexInRow).ToList();
            Rect arrangeBounds = new Rect(0, 0, 0, finalSize.Height);

            var visibleIndex = 0;
            double leftBoundary = 0;
            var rightBoundary = finalSize.Width;
            // double.MinValue marks that no right-pinned cell has been seen yet, and later checks
            // use it to skip all right-pin handling.
            var rightPinStartBoundary = double.MinValue;

            // Right-pinned cells are laid from the right edge leftwards, so the list is reversed
            // to start with the last column.
            foreach (var child in cells.Where(c => c.CellDefinition.Pin == ColumnPin.Right).Reverse())
            {
                child.ClearValue(UIElement.ClipProperty);

                if (rightPinStartBoundary == double.MinValue)
                {
                    // calculate the right boundary
                    if (ParentRow.ParentTable.ScrollViewer != null)
                    {
                        // Under a scroll viewer the edge is the table's visible width, not this
                        // panel's width, so right-pinned cells stay in view while the row content
                        // scrolls. For example, 500 wide minus a 40 row header starts at 460;
                        // cells 80 and 60 wide (last first) land at 380 and 320.
                        rightPinStartBoundary = GetParentTableAvailableWidth();

                        var parentGrid = ParentRow.ParentTable as AdvGrid;
                        if (parentGrid != null)
                        {
                            rightPinStartBoundary -= parentGrid.RowHeaderWidth;
                        }
                    }
                    else
                    {
                        rightPinStartBoundary = finalSize.Width;
                    }

                    arrangeBounds.X = rightPinStartBoundary;
                }

                // int.MaxValue is passed because right-pinned cells take no part in the visible
                // index count.
                arrangeBounds.Width = this.GetArrangeWidth(child, int.MaxValue);
                arrangeBounds.X -= arrangeBounds.Width;

                child.Arrange(arrangeBounds);
                rightBoundary = arrangeBounds.X;
            }

            // When right-pinned cells exist, the separator width is reserved left of them, and
            // rightBoundary becomes the limit for non-pinned cells.
            if (rightPinStartBoundary != double.MinValue)
            {
                arrangeBounds.X -= ParentRow.ParentTable.ColumnDefinitions.RightPinSeparatorWidth;
                rightBoundary = arrangeBounds.X;
            }

            arrangeBounds.X = 0;

            // Left-pinned cells start at 0 and consume visible indexes before the non-pinned cells
            // do.
            foreach (var child in cells.Where(c => c.CellDefinition.Pin == ColumnPin.Left))
            {
                child.ClearValue(UIElement.ClipProperty);

                arrangeBounds.Width = this.GetArrangeWidth(child, visibleIndex++);

                child.Arrange(arrangeBounds);
                arrangeBounds.X += arrangeBounds.Width;
                leftBoundary = arrangeBounds.X;
            }

            // leftBoundary stays 0 unless a left-pinned cell had width, so the separator is only
            // added when there is a visible left-pinned area.
            if (leftBoundary > 0)
            {
                arrangeBounds.X += ParentRow.ParentTable.ColumnDefinitions.LeftPinSeparatorWidth;
                leftBoundary = arrangeBounds.X;
            }

            var firstLeftX = arrangeBounds.X;

            // The start of the non-pinned area moves left by the horizontal scroll offset, with
            // virtualized leading columns added back.
            this.AdjustStartingPositionForNonPinnedCells(ref firstLeftX);
            arrangeBounds.X = firstLeftX;

            ColumnDefinition lastNotPinnedDefinition = null;
            // This holds whenever a right-pinned area exists, since its width and separator always
            // put rightBoundary left of the start edge.
            if (rightBoundary < rightPinStartBoundary)
            {
                // The last non-pinned column of the whole table, not just of this row, is the one
                // allowed to stretch into any leftover gap.
                lastNotPinnedDefinition = ParentRow.ParentTable.ColumnDefinitions.Where(c => c.Pin == ColumnPin.NotPinned).LastOrDefault();
            }

            foreach (var child in cells.Where(c => c.CellDefinition.Pin == ColumnPin.NotPinned))
            {
                double childWidth = this.GetArrangeWidth(child, visibleIndex++);

                arrangeBounds.Width = childWidth;

                // Zero-width cells (collapsed, disconnected or virtualized) are arranged without a
                // clip and without moving X.
                if (childWidth == 0)
                {
                    child.Arrange(arrangeBounds);
                    continue;
                }

                var clipBounds = new Rect(0, 0, childWidth, arrangeBounds.Height);

                if (rightBoundary < rightPinStartBoundary)
                {
                    // A cell running past the right-pinned area is clipped to the part left of it,
                    // for example X 300, width 50, boundary 320 gives a visible width of 20.
                    if (arrangeBounds.X + childWidth > rightBoundary)
                    {
                        clipBounds.Width = Math.Max(0, rightBoundary - arrangeBounds.X);
                    }
                    else if (child.CellDefinition == lastNotPinnedDefinition)
                    {
                        // A last non-pinned cell that ends short of the right-pinned area is
                        // widened to meet it, for example X 200, boundary 320 gives width 120.
                        arrangeBounds.Width = Math.Max(0, rightBoundary - arrangeBounds.X);
                        clipBounds.Width = arrangeBounds.Width;
                    }
                }

                if (leftBoundary > 0 && arrangeBounds.X < leftBoundary)
                {
                    // A cell scrolled under the left-pinned area hides its leading part, for
                    // example boundary 100 and X 70 gives a clip starting at 30.
                    clipBounds.X = leftBoundary - arrangeBounds.Left;
                }

                // A clip is only kept when part of the cell is actually hidden, otherwise any
                // earlier clip is cleared.
                if (clipBounds.X > 0 || clipBounds.Width < arrangeBounds.Width)
                    child.Clip = new System.Windows.Media.RectangleGeometry(clipBounds);
                else
                    child.ClearValue(UIElement.ClipProperty);

                child.Arrange(arrangeBounds);
                arrangeBounds.X += arrangeBounds.Width;
            }

            return finalSize;
        }

        /// <summary>
        /// Gets the width to pass to the arrange call.
        /// </summary>
        /// <param name="cell">Cell control to arrange.</param>
        /// <param name="visibleIndex">Visible index.</param>
        /// <returns></returns>
        protected virtual double GetArrangeWidth(AdvCellControl cell, int visibleIndex)
        {
            // The base version ignores visibleIndex; it returns 0 for collapsed, disconnected or
            // virtualized cells, so they take no space.
            if (cell.Visibility == Visibility.Collapsed || !cell.IsConnected || cell.CellDefinition.IsColumnVirtualized)
            {
                return 0;
            }

            // A fixed pixel width wins over the measured size, and NaN means the width follows the
            // cell's desired size.
            if (!double.IsNaN(cell.CellDefinition.PixelWidth))
            {
                return cell.CellDefinition.PixelWidth;
            }

            return cell.DesiredSize.Width;
        }

        /// <summary>
        /// Measures the cell control.
        /// </summary>
        /// <param name="cell">Cell to measure.</param>
        /// <param name="measureHeight">Measurement height.</param>
        /// <param name="visibleIndex">Visible index.</param>
        protected virtual void MeasureCell(AdvCellControl cell, double measureHeight, int visibleIndex)
        {
            var columnDef = cell.CellDefinition;

            var width = columnDef.PixelWidth;
            var isAutoSizing = cell.CellDefinition.IsAutoSizing;
            double measureWidth;
            // Auto-sizing and NaN widths are measured unconstrained so the cell reports its
            // natural width.
            if (isAutoSizing || double.IsNaN(width))
            {
                measureWidth = double.PositiveInfinity;
            }
            else
            {
                measureWidth = width;
            }

            cell.Measure(new System.Windows.Size(measureWidth, measureHeight));

            if (isAutoSizing)
            {
                // Each auto-sized cell reports its natural width to the column definition it
                // shares with other rows.
                cell.CellDefinition.RegisterWidthForAutoSize(cell.DesiredSize.Width);
            }
        }

        /// <summary>
        /// Helper method that adjusts the starting column so virtualized columns are always after pinned.
        /// </summary>
        /// <param name="left">Left position.</param>
        protected virtual void AdjustStartingPositionForNonPinnedCells(ref double left)
        {
            // The offset is only applied when the scroll viewer scrolls content logically;
            // otherwise the offset is treated as 0 and nothing changes.
            var scrollOffset = (ParentRow.ParentTable.ScrollViewer != null && ParentRow.ParentTable.ScrollViewer.CanContentScroll)
                                   ? ParentRow.ParentTable.ScrollViewer.HorizontalOffset
                                   : 0;
            if (scrollOffset > 0)
            {
                left -= scrollOffset;

                // Leading non-pinned, visible columns that are virtualized arrange at width 0, so
                // their widths are added back until the first non-virtualized one. For example,
                // left 100, offset 150 and two virtualized 60-wide columns give 100 - 150 + 120 =
                // 70.
                foreach (var efinition in ParentRow.CellDefinitions)
                {
                    if (efinition.Visibility == Visibility.Collapsed || efinition.Pin != ColumnPin.NotPinned)
                    {
                        continue;
                    }

                    if (!efinition.IsColumnVirtualized)
                    {
                        break;
                    }

                    left += efinition.PixelWidth;
                }
            }
        }

        /// <summary>
        /// Returns a value indicating if the given cell should be virtualized.
        /// </summary>
        /// <param name="cell">Cell to test.</param>
        /// <returns>True to virtualize.</returns>
        protected virtual bool ShouldVirtualize(AdvCellControl cell)
        {
            // Focused or selected cells are never virtualized, so the user's current cell survives
            // scrolling.
            return IsVirtualizing && !cell.IsFocused && !cell.IsSelected;
        }

        /// <summary>
        /// Called to handle when a column's pixel width changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        protected virtual void HandleColumnPixelWidthChanged(object sender, ColumnEventArgs e)
        {
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Called when the columns collection changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        protected virtual void HandleColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateCells();
        }

        /// <summary>
        /// Called when scroll changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        protected virtual void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Vertical scrolling alone does not change horizontal placement, so it triggers no new
            // measure.
            if (e.HorizontalChange != 0 || e.ViewportWidthChange != 0)
            {
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Called when a column's pin position changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        protected virtual void HandleColumnPinChanged(object sender, RoutedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Called when the column's virtualized state changed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        protected virtual void HandleColumnIsVirtualizedChanged(object sender, ColumnEventArgs e)
        {
            // During MeasureOverride the rebuild is posted to the dispatcher at Send priority
            // instead of changing children mid-measure.
            if (Measuring)
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateCells), DispatcherPriority.Send);
            }
            else
            {
                this.UpdateCells();
            }
        }

        /// <summary>
        /// Called when the data context changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        protected virtual void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps the subscriptions single across OnInitialized and repeated
            // Loaded events.
            this.DetachParentHandlers();
            var table = this.ParentRow != null ? this.ParentRow.ParentTable : null;
            if (table == null)
            {
                return;
            }

            if (table.ScrollViewer != null)
            {
                table.ScrollViewer.ScrollChanged += HandleScrollChanged;
            }
            table.AddHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            this.DetachParentHandlers();
        }

        private void DetachParentHandlers()
        {
            var table = this.ParentRow != null ? this.ParentRow.ParentTable : null;
            if (table == null)
            {
                return;
            }

            if (table.ScrollViewer != null)
            {
                table.ScrollViewer.ScrollChanged -= HandleScrollChanged;
            }
            // Removal with a new delegate works because delegates compare equal by target and
            // method.
            table.RemoveHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
        }

        /// <summary>
        /// Disconnects the panel from the row and cell definition collection.
        /// </summary>
        /// <param name="cellDefinitions">Cell definition collection.</param>
        internal void Disconnect(ColumnDefinitionCollection cellDefinitions)
        {
            // Must mirror Connect so this panel stops reacting to a definition collection it no
            // longer shows.
            cellDefinitions.ColumnPixelWidthChanged -= this.HandleColumnPixelWidthChanged;
            cellDefinitions.CollectionChanged -= this.HandleColumnsCollectionChanged;
            cellDefinitions.ColumnIsVirtualizedChanged -= this.HandleColumnIsVirtualizedChanged;

            // Child cells are disconnected but not removed, so a later Connect can reuse them
            // through GetCell.
            foreach (AdvCellControl cell in this.InternalChildren)
            {
                cell.Disconnect();
            }
        }

        /// <summary>
        /// Connects the panel to the given row.
        /// </summary>
        /// <param name="cellDefinitions">Cell definitions.</param>
        internal void Connect(ColumnDefinitionCollection cellDefinitions)
        {
            cellDefinitions.ColumnPixelWidthChanged += this.HandleColumnPixelWidthChanged;
            cellDefinitions.CollectionChanged += this.HandleColumnsCollectionChanged;
            cellDefinitions.ColumnIsVirtualizedChanged += this.HandleColumnIsVirtualizedChanged;

            // Subscription comes before building cells, so later changes to the definitions are
            // not missed.
            this.UpdateCells();
        }

        /// <summary>
        /// Gets the cell control for the given cell definition
        /// </summary>
        /// <param name="cellDef">Cell definition to get cell control for.</param>
        /// <param name="create">If True the cell control is created, and measured, if it doesnt exist.</param>
        /// <returns>Cell or null.</returns>
        internal AdvCellControl GetCell(ColumnDefinition cellDef, bool create)
        {
            AdvCellControl availableCell = null;
            AdvCellControl foundCell = null;

            // A connected cell with the same definition is returned as is, and a disconnected one
            // is reconnected only when create is true. A child whose CellDefinition is null is
            // remembered as reusable, the last such one found.
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                var cell = (AdvCellControl)this.InternalChildren[i];

                if (cell.CellDefinition == cellDef)
                {
                    if (cell.IsConnected)
                    {
                        foundCell = cell;
                    }
                    else if (create)
                    {
                        cell.Connect(this.ParentRow, cellDef);
                        foundCell = cell;
                    }

                    if (foundCell != null)
                    {
                        break;
                    }

                    continue;
                }

                if (create && cell.CellDefinition == null)
                {
                    availableCell = cell;
                }
            }

            // With create false the result is null unless a connected cell already exists; with
            // create true a free child is reused before a new one is made.
            if (foundCell == null && create)
            {
                foundCell = availableCell;
                if (foundCell == null)
                {
                    foundCell = this.CreateCell(cellDef);
                }
                else
                {
                    foundCell.Connect(this.ParentRow, cellDef);
                }
            }

            return foundCell;
        }

        /// <summary>
        /// Called to update the cells when the parent row is refreshed.
        /// </summary>
        private void UpdateCells()
        {
            // A row with no definitions clears all children.
            var cellDefinitions = ParentRow.CellDefinitions;

            if (cellDefinitions == null)
            {
                if (this.InternalChildren.Count > 0)
                {
                    this.InternalChildren.Clear();
                }

                return;
            }

            foreach (var cellDef in cellDefinitions)
            {
                // Virtualized columns are looked up without creating, so only cells that are
                // already connected come back for them.
                var cell = this.GetCell(cellDef, !cellDef.IsColumnVirtualized);

                // An existing cell of a virtualized column is disconnected unless it is focused,
                // selected or virtualization is off for this panel.
                if (cell != null && cellDef.IsColumnVirtualized && this.ShouldVirtualize(cell))
                {
                    cell.Disconnect();
                }
            }

            // Removing disconnected children after the loop keeps GetCell's index walk stable
            // during the loop.
            this.CleanUp();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Helper method that creates a control for the given column definition.
        /// </summary>
        /// <param name="cellDef">Cell definition.</param>
        /// <returns>The created cell control.</returns>
        private AdvCellControl CreateCell(ColumnDefinition cellDef)
        {
            // The row supplies the control so the cell type matches the row, and it is connected
            // before entering the visual tree.
            AdvCellControl cell = this.ParentRow.CreateCell();
            cell.Connect(this.ParentRow, cellDef);
            this.InternalChildren.Add(cell);
            return cell;
        }

        /// <summary>
        /// Performs cleanup.
        /// </summary>
        private void CleanUp()
        {
            // Walking backwards keeps indexes of unvisited children valid as RemoveAt shifts later
            // items.
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                if (((AdvCellControl)this.InternalChildren[i]).IsConnected)
                {
                    continue;
                }

                this.InternalChildren.RemoveAt(i);
            }
        }

        public T GetVisualParent<T>(object arg0, bool arg1) => default!;
    }
}
