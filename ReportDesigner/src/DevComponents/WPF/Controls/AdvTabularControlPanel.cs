/*
 * Lays out the rows of a tabular control and serves as its own IScrollInfo. It stacks top-pinned
 * rows, a separator, the scrolling visible rows, then a separator and bottom-pinned rows. Vertical
 * extent, viewport and layout offset come from the container manager's LayoutUpdated event.
 * Horizontal extent and viewport are computed from column pixel widths, and pinned columns are
 * taken out of the viewport. Column width, visibility, pin and collection changes, and width
 * changes of the scroll owner, all lead to SetHorizontalScrollDataFromColumns and
 * SetColumnVirtualizingData, which mark unpinned columns outside the horizontal viewport as
 * virtualized.
 */
using DevComponents.WPF.Controls;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
	[System.ComponentModel.DesignTimeVisibleAttribute(false)]
	public abstract class AdvTabularControlPanel : ItemsControlPanel, IScrollInfo
	{
		#region Protected

		/// <summary>
		/// Copied from the container manager's layout event and added to the Y of the first visible
		/// row in ArrangeOverride, so the scrolling rows can start partly above the area below the
		/// top-pinned rows.
		/// </summary>
		protected double LayoutVerticalOffset { get; set; }

		protected ColumnDefinitionCollection ColumnDefinitions { get { return (Host as AdvTabularControl)?.ColumnDefinitions; } }

		/// <summary>
		/// Falls back to Normal when the host is not an AdvTabularControl.
		/// </summary>
		internal ScrollMode ScrollMode => Host is AdvTabularControl ? (Host as AdvTabularControl).ScrollMode : ScrollMode.Normal;

		internal void InvalidateHorizontalScrollData(bool reset)
		{
			SetHorizontalScrollDataFromColumns(reset);
		}
		/// <summary>
		/// Both sizes are recorded by MeasureOverride; the width feeds the parameterless
		/// SetHorizontalScrollDataFromColumns and the height feeds GetBoundingBoxHeight.
		/// </summary>
		internal double AvailableHeight { get; set; }

		internal double AvailableWidth { get; set; }

		protected override void OnInitialized(EventArgs args)
		{
			base.OnInitialized(args);
			if (Host != null)
			{
				var containerManager = Host.ItemContainerManager as TabularControlItemContainerManager;
				if (containerManager != null)
					containerManager.LayoutUpdated += HandleLayoutUpdated;
				var adv = Host as AdvTabularControl;
				if (adv != null)
				{
					// The lambda moves the width, visibility and collection handlers from the old
					// column collection to the new one whenever the host swaps collections.
					adv.ColumnDefinitionsChanged += (s, e) =>
					{
						this.SetupColumnDefinitionEventHandlers((ColumnDefinitionCollection)e.OldValue, (ColumnDefinitionCollection)e.NewValue);
					};
					if (adv.ColumnDefinitions != null)
					{
						SetupColumnDefinitionEventHandlers(null, adv.ColumnDefinitions);
						// Queued on the dispatcher with reset true so it runs after this call
						// returns; SetHorizontalScrollDataFromColumns returns early while
						// ScrollOwner is still null.
						Dispatcher.BeginInvoke(new Action<bool>(SetHorizontalScrollDataFromColumns), true);
					}

					adv.AddHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(this.HandleColumnPinChanged));
				}
			}
			// Row pin changes arrive as a routed event through this panel and only force a
			// remeasure, because the container manager decides which rows are pinned.
			this.AddHandler(AdvRowControl.PinChangedEvent, new RoutedEventHandler(this.HandleRowPinChanged));
			this.Loaded += HandleLoaded;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			this.AvailableHeight = availableSize.Height;
			this.AvailableWidth = availableSize.Width;

			var containerManager = (TabularControlItemContainerManager)Host.ItemContainerManager;
			var columnDefinitions = this.ColumnDefinitions;
			// With no children yet, the container manager is asked to lay out from index 0, and
			// column virtualization and horizontal scroll data are set up before anything is
			// measured.
			if (this.Children.Count == 0)
			{
				containerManager.UpdateLayout(0);
				this.SetColumnVirtualizingData();
				this.SetHorizontalScrollDataFromColumns();
			}

			// Every row is measured with an infinite constraint, so DesiredSize is its natural
			// size; the return value is the widest row by the summed heights of all rows and
			// separators.
			var consumedSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
			var maxWidth = 0d;
			var consumedHeight = 0d;

			columnDefinitions?.SuspendColumnChangedNotification();
			foreach (AdvRowControl row in containerManager.TopPinnedContainers)
			{
				row.Measure(consumedSize);
				maxWidth = Math.Max(maxWidth, row.DesiredSize.Width);
				consumedHeight += row.DesiredSize.Height;
			}

			foreach (AdvRowControl row in containerManager.BottomPinnedContainers)
			{
				row.Measure(consumedSize);
				maxWidth = Math.Max(maxWidth, row.DesiredSize.Width);
				consumedHeight += row.DesiredSize.Height;
			}

			if (containerManager.TopPinnedRowsSeparator != null)
			{
				containerManager.TopPinnedRowsSeparator.Measure(consumedSize);
				consumedHeight += containerManager.TopPinnedRowsSeparator.DesiredSize.Height;
			}

			if (containerManager.BottomPinnedRowsSeparator != null)
			{
				containerManager.BottomPinnedRowsSeparator.Measure(consumedSize);
				consumedHeight += containerManager.BottomPinnedRowsSeparator.DesiredSize.Height;
			}

			foreach (FrameworkElement element in Host.ItemContainerManager.VisibleContainers)
			{
				element.Measure(consumedSize);
				maxWidth = Math.Max(maxWidth, element.DesiredSize.Width);
				consumedHeight += element.DesiredSize.Height;
			}

			// With column definitions, horizontal extent and viewport come from the columns
			// instead; without them the widest row gives the extent, and a finite available width
			// gives the viewport.
			if (columnDefinitions != null)
				columnDefinitions.ResumeColumnChangedNotification();
			else
			{
				UpdateExtentWidth(maxWidth);
				if (!double.IsInfinity(availableSize.Width))
					UpdateViewportWidth(availableSize.Width);
			}

			return new Size(maxWidth, consumedHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			double standardRowHeight = 0;
			var containerManager = (TabularControlItemContainerManager)Host.ItemContainerManager;
			var bounds = new Rect(0, 0, finalSize.Width, 0);

			// Bottom-pinned rows stack upward from the bounding box height. For example, with a
			// height of 400 and 20-pixel rows, the first lands at 380 and the second at 360. With
			// no bottom-pinned rows, standardRowHeight stays 0, so no visible row gets a bottom
			// clip.
			foreach (AdvRowControl row in containerManager.BottomPinnedContainers)
			{
				if (bounds.Y == 0)
				{
					standardRowHeight = this.GetBoundingBoxHeight();
					bounds.Y = standardRowHeight;
				}
				var desiredSize = row.DesiredSize;
				bounds.Height = desiredSize.Height;
				bounds.Y -= bounds.Height;
				row.Arrange(bounds);

			}

			if (containerManager.BottomPinnedRowsSeparator != null)
			{
				var desiredSize = containerManager.BottomPinnedRowsSeparator.DesiredSize;
				bounds.Height = desiredSize.Height;
				bounds.Y -= bounds.Height;
				containerManager.BottomPinnedRowsSeparator.Arrange(bounds);
			}

			// Top edge of the bottom-pinned region, used to clip visible rows that reach into it.
			var bottomPinnedOffset = bounds.Y;
			bounds.Y = 0;

			foreach (AdvRowControl row in containerManager.TopPinnedContainers)
			{
				var desiredSize = row.DesiredSize;
				bounds.Height = desiredSize.Height;
				row.Arrange(bounds);
				bounds.Y += bounds.Height;
			}

			if (containerManager.TopPinnedRowsSeparator != null)
			{
				var desiredSize = containerManager.TopPinnedRowsSeparator.DesiredSize;
				bounds.Height = desiredSize.Height;
				containerManager.TopPinnedRowsSeparator.Arrange(bounds);
				bounds.Y += bounds.Height;
			}

			// Bottom of the top-pinned area; visible rows start here, shifted by
			// LayoutVerticalOffset.
			var scrollY = bounds.Y;
			bounds.Y += LayoutVerticalOffset;

			foreach (AdvRowControl element in containerManager.VisibleContainers)
			{
				var desiredSize = element.DesiredSize;
				bounds.Height = desiredSize.Height;

				// A row that starts above scrollY is clipped at the top: with scrollY 40, a row at
				// Y 30 with height 20 keeps a rectangle from 10 of height 10. A row that crosses
				// bottomPinnedOffset is clipped at the bottom. Any other row has a clip from an
				// earlier pass removed.
				if (scrollY > 0 && bounds.Y < scrollY)
					element.Clip = new RectangleGeometry(new Rect(0, scrollY - bounds.Y, bounds.Width, Math.Max(0, bounds.Height - (scrollY - bounds.Y))));
				else if (bottomPinnedOffset < standardRowHeight && bounds.Y + bounds.Height > bottomPinnedOffset)
					element.Clip = new RectangleGeometry(new Rect(0, 0, bounds.Width, Math.Max(0, bottomPinnedOffset - bounds.Y)));
				else element.ClearValue(ClipProperty);

				element.Arrange(bounds);
				bounds.Y += bounds.Height;
			}

			// Hidden containers are arranged at zero size so they take no space.
			bounds.Width = bounds.Height = 0;
			foreach (FrameworkElement element in containerManager.HiddenContainers)
			{
				element.Arrange(bounds);
			}

			return finalSize;
		}

		/// <summary>
		/// Returns the vertical offset change. With a ScrollOwner, the row is resolved to an index
		/// and scrolled by item, and an unknown row throws. Otherwise the host's ScrollViewer is
		/// read before and after FrameworkElement.BringIntoView to measure the change.
		/// </summary>
		protected internal virtual double BringIntoView(AdvRowControl row)
		{
			if (Host == null)
				return 0;

			if (ScrollOwner != null)
			{
				var index = Host.ItemContainerManager.IndexFromContainer(row);
				if (index < 0)
					throw new InvalidOperationException("Cannot find row.");
				return BringIntoView(index);
			}
			else
			{
				var thisScrollViewer = ((AdvTabularControl)Host).ScrollViewer;
				if (thisScrollViewer == null)
					return 0;
				var originalVerticalOffset = thisScrollViewer.VerticalOffset;
				row.BringIntoView();
				return thisScrollViewer.VerticalOffset - originalVerticalOffset;
			}
		}

		/// <summary>
		/// Offsets here are in item units: the index is compared directly with VerticalOffset and
		/// ViewportHeight. With offset 10 and viewport 5, rows 10 to 14 are shown, and index 17
		/// gives a change of 3. The result is clamped so the offset plus viewport never passes the
		/// extent.
		/// </summary>
		protected internal virtual double BringIntoView(int index)
		{
			if (ScrollOwner != null)
			{
				var offsetChange = 0d;
				if (index < VerticalOffset)
				{
					offsetChange = index - VerticalOffset;
					if (VerticalOffset + offsetChange < 0)
						offsetChange = -VerticalOffset;
				}
				else
				if (index > VerticalOffset + ViewportHeight - 1)
				{
					offsetChange = index - (VerticalOffset + ViewportHeight - 1);
					if (VerticalOffset + ViewportHeight + offsetChange > ExtentHeight)
						offsetChange = ExtentHeight - (VerticalOffset + ViewportHeight);
				}

				if (offsetChange != 0)
				{
					var originalViewPortHeight = ViewportHeight;
					SetVerticalOffset(VerticalOffset + offsetChange, ScrollMode);
					// Waits until the dispatcher has processed Loaded priority, so layout and
					// ViewportHeight are updated before they are compared below.
					DispatcherHelper.WaitForPriority(DispatcherPriority.Loaded);

					// there is an issue were bringing an item with virtual children into view causes the viewport to be clipped by one pixel
					if (originalViewPortHeight != ViewportHeight && offsetChange > 0)
					{
						offsetChange += 1;
						SetVerticalOffset(VerticalOffset + 1, ScrollMode);
						DispatcherHelper.WaitForPriority(DispatcherPriority.Loaded);
					}
				}

				return offsetChange;
			}
			else if (Host != null)
			{
				// Without a ScrollOwner, the container is fetched by index and the row overload
				// scrolls the host's ScrollViewer.
				return BringIntoView(((AdvTabularControl)Host).ContainerFromIndex(index, true));
			}

			return 0;
		}

		protected internal virtual double BringIntoView(ColumnDefinition column)
		{
			if (column.Pin != PinMode.None) // pinned columns are not scrolled into view
				return 0;
			// The host's ScrollViewer is preferred over ScrollOwner.
			var scrollViewer = ((AdvTabularControl)Host).ScrollViewer ?? ScrollOwner;
			if (scrollViewer != null)
				return this.BringIntoView(column, 0, scrollViewer);
			return 0;
		}

		/// <summary>
		/// Distance is the summed PixelWidth of unpinned columns before the target, minus
		/// presenterOffset; collapsed columns are not skipped. For example, with widths 100 and 80
		/// before a 60-wide target, hOffset 50 and viewport 150, distance is 180, the right edge
		/// 240 passes 200, and the view scrolls by 40.
		/// </summary>
		internal double BringIntoView(ColumnDefinition column, double presenterOffset, ScrollViewer scrollViewer)
		{
			var offsetChange = 0d;
			var distance = -presenterOffset;
			foreach (ColumnDefinition def in column.ParentCollection)
			{
				if (def.Pin == PinMode.None)
				{
					if (def == column)
						break;
					distance += def.PixelWidth;
				}
			}

			var hOffset = scrollViewer.HorizontalOffset;
			var viewPortWidth = scrollViewer.ViewportWidth;
			if (distance < hOffset)
			{
				offsetChange = distance - hOffset;
				if (hOffset + offsetChange < 0)
					offsetChange = -hOffset;
			}
			else if (distance + column.PixelWidth > hOffset + viewPortWidth)
			{
				var extentWidth = scrollViewer.ExtentWidth;
				offsetChange = distance + column.PixelWidth - hOffset - viewPortWidth;
				if (offsetChange + hOffset + column.PixelWidth > extentWidth)
					offsetChange = extentWidth - hOffset - viewPortWidth;
			}

			if (offsetChange != 0)
				scrollViewer.ScrollToHorizontalOffset(hOffset + offsetChange);

			return offsetChange;
		}

		protected virtual void SetHorizontalScrollDataFromColumns(double availableWidth, bool reset)
		{
			if (ColumnDefinitions == null || ScrollOwner == null)
				return;

			// Set for the duration so HandleColumnWidthChanged ignores width changes made while
			// star widths are recalculated.
			_SettingHorizontalScrollData = true;

			// Zero means the width is unknown, so the scroll owner's usable width is used.
			if (availableWidth == 0)
				availableWidth = ScrollOwner != null ? ScrollOwner.UsableActualWidth() : ActualWidth;

			// Viewport is the available width minus both pin separators and the visible pinned
			// columns; extent is the sum of visible unpinned columns. For example, 500 minus
			// separators of 2 and 2 and a 100-wide pinned column gives 296, and unpinned columns
			// of 150 and 300 give an extent of 450.
			var totalAvailableWidth = availableWidth - ColumnDefinitions.LeftPinSeparatorWidth - ColumnDefinitions.RightPinSeparatorWidth;
			var fixedWidth = 0d;
			foreach (var colDef in ColumnDefinitions)
			{
				if (colDef.Visibility != Visibility.Collapsed)
				{
					if (colDef.Pin == PinMode.None)
						fixedWidth += colDef.PixelWidth;
					else totalAvailableWidth -= colDef.PixelWidth;
				}
			}

			// Star widths are only updated once a viewport exists; if any width changed, the
			// extent is summed again from the new pixel widths.
			if (ViewportWidth > 0 && ColumnDefinitions.UpdateStarredColumnWidths(availableWidth, fixedWidth, availableWidth - ViewportWidth, reset))
			{
				fixedWidth = 0d;
				foreach (var colDef in ColumnDefinitions)
				{
					if (colDef.Visibility != Visibility.Collapsed && colDef.Pin == PinMode.None)
						fixedWidth += colDef.PixelWidth;
				}
			}

			UpdateExtentWidth(Math.Max(0, fixedWidth));
			UpdateViewportWidth(Math.Max(0, totalAvailableWidth));
			_SettingHorizontalScrollData = false;
		}

		#endregion

		#region Private

		/// <summary>
		/// Uses the measured available height when it is finite and positive. Otherwise it uses the
		/// usable height of the scroll owner or the host's ScrollViewer, and falls back to
		/// ActualHeight.
		/// </summary>
		private double GetBoundingBoxHeight()
		{
			var availableHeight = AvailableHeight;
			if (availableHeight > 0 && !double.IsInfinity(availableHeight))
				return availableHeight;

			var scrollOwner = ScrollOwner;
			if (scrollOwner == null)
			{
				var thisControl = Host as AdvTabularControl;
				if (thisControl != null)
					scrollOwner = thisControl.ScrollViewer;
			}

			return scrollOwner == null ? this.ActualHeight : scrollOwner.UsableActualHeight();
		}

		private void HandleLoaded(object sender, RoutedEventArgs e)
		{
			// Runs once; it unsubscribes itself and then hooks the scroll owner's size changes.
			Loaded -= HandleLoaded;
			if (ScrollOwner != null)
				((System.Windows.FrameworkElement)this.ScrollOwner).SizeChanged += HandleSizeChanged;

			this.SetHorizontalScrollDataFromColumns();
			this.SetColumnVirtualizingData();
		}

		/// <summary>
		/// Detaches from the old collection before attaching to the new one, so a replaced
		/// collection no longer drives this panel; a null new collection only detaches.
		/// </summary>
		private void SetupColumnDefinitionEventHandlers(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
		{
			if (oldCollection != null)
			{
				oldCollection.ColumnPixelWidthChanged -= this.HandleColumnWidthChanged;
				oldCollection.ColumnVisibilityChanged -= this.HandleColumnVisibilityChanged;
				oldCollection.CollectionChanged -= HandleColumnDefinitionsCollectionChanged;
			}

			if (newCollection == null)
				return;

			newCollection.ColumnPixelWidthChanged += this.HandleColumnWidthChanged;
			newCollection.ColumnVisibilityChanged += this.HandleColumnVisibilityChanged;
			newCollection.CollectionChanged += HandleColumnDefinitionsCollectionChanged;
		}

		private void HandleColumnDefinitionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Collection changes pass reset true to UpdateStarredColumnWidths; the other handlers
			// pass false.
			SetHorizontalScrollDataFromColumns(true);
			SetColumnVirtualizingData();
		}

		private void HandleColumnVisibilityChanged(object sender, ColumnEventArgs e)
		{
			SetHorizontalScrollDataFromColumns();
			SetColumnVirtualizingData();
		}

		private void HandleSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// Height-only changes are ignored because the horizontal data depends only on width.
			if (!e.WidthChanged)
				return;
			this.SetHorizontalScrollDataFromColumns();
		}

		private void HandleColumnPinChanged(object sender, RoutedEventArgs e)
		{
			this.SetHorizontalScrollDataFromColumns();
			this.SetColumnVirtualizingData();
		}

		private void SetHorizontalScrollDataFromColumns(bool reset = false)
		{
			SetHorizontalScrollDataFromColumns(AvailableWidth, reset);
		}

		private bool _SettingHorizontalScrollData = false;
		private void HandleColumnWidthChanged(object sender, EventArgs e)
		{
			// Width changes before load, or while this panel is itself setting widths, are ignored
			// to avoid re-entering the calculation.
			if (!IsLoaded || _SettingHorizontalScrollData)
				return;

			SetHorizontalScrollDataFromColumns();
			SetColumnVirtualizingData();
		}

		private void HandleLayoutUpdated(object sender, TabularControlItemContainerManager.LayoutUpdatedEventArgs e)
		{
			// The container manager reports viewport and extent in the same units as
			// VerticalOffset, and the remeasure picks up its new set of visible containers.
			UpdateViewportHeight(e.ViewportHeight);
			UpdateExtentHeight(e.ExtentHeight);
			if (LayoutVerticalOffset != e.LayoutVerticalOffset)
				LayoutVerticalOffset = e.LayoutVerticalOffset;
			InvalidateMeasure();
		}

		private void HandleRowPinChanged(object sender, RoutedEventArgs e)
		{
			InvalidateMeasure();
		}

		private void SetColumnVirtualizingData()
		{
			var thisControl = Host as AdvTabularControl;
			if (thisControl == null || thisControl.ColumnDefinitions == null)
				return;

			thisControl.ColumnDefinitions.SuspendColumnChangedNotification();
			// remainingWidth tracks each column's left edge relative to the viewport. For example,
			// with offset 120, widths 100, 50 and 200, and viewport 150: the first ends at -20 and
			// is virtualized; the second ends at 30 and is kept; the third starts at 30 and is
			// kept; a fourth at 230 is virtualized.
			var remainingWidth = -HorizontalOffset;

			foreach (var columnDefinition in thisControl.ColumnDefinitions)
			{
				// Pinned columns, and all columns when not virtualizing, are never virtualized.
				// Collapsed columns are virtualized without moving remainingWidth.
				if (IsVirtualizing == false || columnDefinition.Pin != PinMode.None)
				{
					columnDefinition.IsColumnVirtualized = false;
					continue;
				}

				if (columnDefinition.Visibility == Visibility.Collapsed)
				{
					columnDefinition.IsColumnVirtualized = true;
					continue;
				}

				var width = columnDefinition.PixelWidth;
				if (remainingWidth < 0)
				{
					remainingWidth += width;
					columnDefinition.IsColumnVirtualized = remainingWidth <= 0;
				}
				else
				{
					columnDefinition.IsColumnVirtualized = remainingWidth > ViewportWidth;
					remainingWidth += width;
				}
			}

			thisControl.ColumnDefinitions.ResumeColumnChangedNotification();
		}

		protected void UpdateExtentHeight(double height)
		{
			// Each Update method ignores changes of 0.01 or less, pulls the offset back when the
			// content now ends too early, and tells the ScrollOwner to reread the scroll data.
			if (!SignificantDifference(ExtentHeight, height))
				return;

			ExtentHeight = height;
			// For example, when the extent shrinks to 50 with viewport 20 and offset 40, the
			// offset becomes 30.
			if (ExtentHeight < ViewportHeight + VerticalOffset)
				SetVerticalOffset(ExtentHeight - ViewportHeight);

			if (ScrollOwner == null)
				return;
			ScrollOwner.InvalidateScrollInfo();
		}

		protected void UpdateViewportHeight(double height)
		{
			if (!SignificantDifference(ViewportHeight, height))
				return;

			ViewportHeight = height;
			if (ExtentHeight < ViewportHeight + VerticalOffset)
				SetVerticalOffset(ExtentHeight - ViewportHeight);

			if (ScrollOwner == null)
				return;
			ScrollOwner.InvalidateScrollInfo();
		}

		protected void UpdateExtentWidth(double width)
		{
			if (!SignificantDifference(ExtentWidth, width))
				return;

			ExtentWidth = width;
			if (HorizontalOffset > ExtentWidth - ViewportWidth)
				SetHorizontalOffset(ExtentWidth - ViewportWidth);

			if (ScrollOwner == null)
				return;

			ScrollOwner.InvalidateScrollInfo();
		}

		protected void UpdateViewportWidth(double width)
		{
			if (!SignificantDifference(ViewportWidth, width))
				return;

			ViewportWidth = width;

			if (HorizontalOffset > ExtentWidth - ViewportWidth)
				SetHorizontalOffset(ExtentWidth - ViewportWidth);

			if (ScrollOwner != null)
				ScrollOwner.InvalidateScrollInfo();
			// A new viewport width changes which columns fall outside it, so virtualization is
			// recomputed.
			if (!IsVirtualizing)
				return;

			SetColumnVirtualizingData();
		}

		#endregion

		#region IScrollInfo

		public ScrollViewer ScrollOwner { get; set; }

		public bool CanHorizontallyScroll { get; set; }

		public bool CanVerticallyScroll { get; set; }

		public double HorizontalOffset { get; private set; }

		/// <summary>
		/// The setter assigns directly without clamping; SetVerticalOffset is the clamped path.
		/// </summary>
		public double VerticalOffset { get; set; }

		public double ExtentHeight { get; private set; }

		public double ExtentWidth { get; private set; }

		public double ViewportHeight { get; private set; }

		public double ViewportWidth { get; private set; }

		/// <summary>
		/// Line steps land on whole items: from 3.4, LineUp goes to 3 and LineDown goes to 4.
		/// </summary>
		public void LineUp()
		{
			SetVerticalOffset(Math.Ceiling(VerticalOffset - 1));
		}

		public void LineDown()
		{
			SetVerticalOffset(Math.Floor(VerticalOffset + 1));
		}

		public void PageUp()
		{
			// A page moves a third of the viewport, not a full viewport.
			SetVerticalOffset(VerticalOffset - ViewportHeight / 3);
		}

		public void PageDown()
		{
			SetVerticalOffset(VerticalOffset + ViewportHeight / 3);
		}

		public void MouseWheelUp()
		{
			SetVerticalOffset(VerticalOffset - 1);
		}

		public void MouseWheelDown()
		{
			SetVerticalOffset(VerticalOffset + 1);
		}

		public void LineLeft()
		{
			var tabular = this.Host as AdvTabularControl;
			// In Normal mode the step is 5% of the scrollable width, capped at 10; a scrollable
			// width of 600 gives 10 and one of 100 gives 5. In other modes it is the distance to
			// the next column edge, and a zero result leaves the offset unchanged.
			var offsetChange = this.ScrollMode == ScrollMode.Normal || tabular == null ? Math.Min(10.0, (this.ExtentWidth - this.ViewportWidth) * 0.05) : GetColumnItemScrollDistance(tabular.ColumnsPresenter, true);
			if (offsetChange <= 0)
				return;
			SetHorizontalOffset(this.HorizontalOffset - offsetChange);
		}

		public void LineRight()
		{
			var tabular = this.Host as AdvTabularControl;
			var offsetChange = this.ScrollMode == ScrollMode.Normal || tabular == null ? Math.Min(10.0, (this.ExtentWidth - this.ViewportWidth) * 0.05) : GetColumnItemScrollDistance(tabular.ColumnsPresenter, false);
			if (offsetChange <= 0)
				return;
			SetHorizontalOffset(this.HorizontalOffset + offsetChange);
		}

		/// <summary>
		/// Returns an empty Rect and changes no offset.
		/// </summary>
		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			return new Rect();
		}

		public void MouseWheelLeft()
		{
			var offsetChange = Math.Min(10.0, (this.ExtentWidth - this.ViewportWidth) * 0.05);
			if (offsetChange <= 0)
				return;
			SetHorizontalOffset(this.HorizontalOffset - offsetChange);
		}

		public void MouseWheelRight()
		{
			var offsetChange = Math.Min(10.0, (this.ExtentWidth - this.ViewportWidth) * 0.05);
			if (offsetChange <= 0)
				return;
			SetHorizontalOffset(this.HorizontalOffset + offsetChange);
		}

		public void PageLeft()
		{
			// A page step is 20% of the scrollable width, capped at 50.
			var offsetChange = Math.Min(50.0, (this.ExtentWidth - this.ViewportWidth) * 0.2);
			if (offsetChange <= 0)
				return;
			SetHorizontalOffset(this.HorizontalOffset - offsetChange);
		}

		public void PageRight()
		{
			var offsetChange = Math.Min(50.0, (this.ExtentWidth - this.ViewportWidth) * 0.2);
			if (offsetChange <= 0)
				return;
			SetHorizontalOffset(this.HorizontalOffset + offsetChange);
		}

		public void SetHorizontalOffset(double offset)
		{
			// Clamped to the range from 0 to ExtentWidth minus ViewportWidth, and set to 0
			// whenever the content fits. Only arrange is invalidated, because horizontal movement
			// does not change which rows are shown.
			if (offset < 0 || ViewportWidth >= ExtentWidth)
				offset = 0;
			else if (offset + ViewportWidth > ExtentWidth)
				offset = ExtentWidth - ViewportWidth;

			if (!SignificantDifference(this.HorizontalOffset, offset))
				return;

			this.HorizontalOffset = offset;
			if (ScrollOwner != null)
				ScrollOwner.InvalidateScrollInfo();
			if (IsVirtualizing)
				SetColumnVirtualizingData();
			InvalidateArrange();
		}

		public void SetVerticalOffset(double offset)
		{
			SetVerticalOffset(offset, this.ScrollMode);
		}

		private void SetVerticalOffset(double offset, ScrollMode scrollMode)
		{
			if (offset < 0 || ViewportHeight >= ExtentHeight)
				offset = 0;
			else
			{
				// Non-Normal modes round up to a whole item. ByItem may go up to the rounded-up
				// scrollable height, so extent 10.5 with viewport 4 allows 7. Other modes stop at
				// ExtentHeight minus ViewportHeight exactly.
				if (scrollMode != ScrollMode.Normal)
					offset = Math.Ceiling(offset);

				if (scrollMode == ScrollMode.ByItem)
				{
					if (offset > Math.Ceiling(ExtentHeight - ViewportHeight))
						offset = Math.Ceiling(ExtentHeight - ViewportHeight);
				}
				else if (offset + ViewportHeight > ExtentHeight)
					offset = ExtentHeight - ViewportHeight;
			}

			if (!SignificantDifference(VerticalOffset, offset))
				return;

			VerticalOffset = offset;
			if (ScrollOwner != null)
				ScrollOwner.InvalidateScrollInfo();
			// Measure is invalidated because a new vertical offset changes which rows are shown.
			InvalidateMeasure();
		}

		private bool SignificantDifference(double value1, double value2)
		{
			return Math.Abs(value1 - value2) > 0.01;
		}

		private static double GetColumnItemScrollDistance(ColumnsPresenter columnsPresenter, bool scrollingLeft)
		{
			// Walks visible column presenters left to right by their X relative to the presenter.
			// Scrolling right returns the first positive X, or the right edge of a column
			// straddling the left edge with more than 3 pixels showing. Scrolling left returns -X
			// of a column hidden by more than 3 pixels, or the previous column's X negated (80 for
			// a column at -80). It returns 0 when nothing qualifies.
			var leftMinX = double.MaxValue;
			foreach (ColumnPresenter child in columnsPresenter.ColumnPresenters)
			{
				// don't navigate across hidden columns
				if (child.Visibility == Visibility.Collapsed)
					continue;

				var point = child.TranslatePoint(new System.Windows.Point(0, 0), columnsPresenter);
				if (scrollingLeft == false)
				{
					if (point.X > 0)
						return point.X;
					if (point.X < 0 && point.X + child.ActualWidth > 3)
						return point.X + child.ActualWidth;
				}
				else
				{
					if (point.X < -3 && point.X + child.ActualWidth > 0)
						return -point.X;
					else if (point.X >= 0 && leftMinX < double.MaxValue)
						return -leftMinX;
				}

				leftMinX = point.X;
			}

			return 0;
		}

		#endregion
	}
}
