/*
 * Lets the user reorder columns by dragging their headers within a ColumnsPresenter. The drag
 * handler finds the dragged item from the column container under the pointer and refuses locked
 * columns. The drop handler accepts only a ColumnDefinition dragged from this same presenter and
 * dropped inside the header band. While dragging, it scrolls near either edge and moves or removes
 * a header-high insertion marker.
 */
namespace DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Handles dragging for the ColumnsPresenter
    /// </summary>
    internal class ColumnsPresenterDragHandler : ItemsControlDragHandler
    {
        #region Private Variables

        /// <summary>
        /// Cached dragged item; it stays null while the press is not on an unlocked column, so Data
        /// retries the lookup on each read.
        /// </summary>
        private object _Data;

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles determine the data during a drag operation.
        /// </summary>
        private void SetData()
        {
            var ic = (ItemsControl)DragSource;
            // Walks from the element that started the drag to its ColumnPresenter; a press outside
            // any column gives null.
            var container = ic.ContainerFromElement(OriginalDragSource) as ColumnPresenter;

            // Locked columns leave _Data null, so no data is offered and CanDrop rejects the drag.
            if (container == null || container.ColumnDefinition.IsLocked)
                return;

            _Data = ic.ItemContainerGenerator.ItemFromContainer(container);
        }

        #endregion

        #region Base Overloads

        /// <summary>
        /// Gets the data for the drag operation
        /// </summary>
        public override object Data
        {
            get
            {
                if (_Data == null)
                    SetData();
                return _Data;
            }
        }

        #endregion
    }

    /// <summary>
    /// Handles drop logic for the ColumnsPresenter
    /// </summary>
    internal class ColumnsPresenterDropHandler : ItemsControlDropHandler
    {
        #region Private Properties

        /// <summary>Returns the drop target as a ColumnsPresenter</summary>
        private ColumnsPresenter ColumnsPresenter => (ColumnsPresenter)DropTarget;

        #endregion

        #region Base Overloads

        protected internal override bool CanDrop(Point mousePosition)
        {
            // The exact type check excludes subclasses, and the source check allows only
            // reordering within this presenter. Y must fall strictly inside the header band: with
            // HeaderHeight 24, Y = 10 passes, while 0 or 24 fail.
            return Data != null &&
                   Data.GetType() == typeof(ColumnDefinition) &&
                   DropTarget == ActiveDragHandler.DragSource &&
                   mousePosition.Y < ColumnsPresenter.HeaderHeight &&
                   mousePosition.Y > 0;
        }
        /// <summary>
        /// Creates the adorner and sets its height to the header height.
        /// </summary>
        protected override IDragDropAdorner CreateAdorner()
        {
            var adorner = base.CreateAdorner();
            adorner.Height = ColumnsPresenter.HeaderHeight;
            return adorner;
        }
        /// <summary>
        /// Handles scrolling the columns
        /// </summary>
        protected override bool DoScroll(Point mousePosition)
        {
            var sv = ColumnsPresenter.ColumnsOwner.ScrollViewer;
            if (sv == null)
                return false;

            var scrolled = false;
            // Edge zones are 25 pixels wide and each call scrolls 10 pixels. With a width of 400,
            // X = 380 exceeds 375 and scrolls right, X = 20 scrolls left, and X = 200 does
            // nothing.
            if (mousePosition.X > DropTarget.RenderSize.Width - 25)
            {
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + 10);
                scrolled = true;
            }
            else if (mousePosition.X < 25)
            {
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - 10);
                scrolled = true;
            }

            if (scrolled)
            {
                // Waits only when an offset actually changed.
                DispatcherHelper.WaitForPriority(DispatcherPriority.Render);
            }

            return scrolled;
        }

        protected override void UpdateAdorner(Point mousePosition)
        {
            var insertionLocation = GetInsertionIndex(mousePosition, out var position, out var cp);
            var defn = (ColumnPresenter)cp;

            // Over a locked column the marker is left where it was, neither moved nor removed.
            if (defn.ColumnDefinition.IsLocked)
                return;

            // Shows the marker only when the point lies within the presenter's width and an
            // insertion index was found.
            if (position.X >= 0 && position.X <= ColumnsPresenter.ActualWidth && insertionLocation >= 0 && !defn.ColumnDefinition.IsLocked)
            {
                DropAdorner.SetPosition(position);
            }
            else
            {
                RemoveAdorner();
            }
        }

        #endregion
    }
}
