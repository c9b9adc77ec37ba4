using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Base for drop targets. A handler is bound to one target and one drag for the duration of a
    /// drag, listens to the target's drag events, and detaches itself in OnDragComplete.
    /// </summary>
    public abstract class DropHandler
    {
        #region Internal Implementation

        /// <summary>
        /// A handler attached through DragDrop.GetDropHandler takes precedence. After that, each
        /// type check runs only while no handler has been found, so the first matching check wins.
        /// Returns null when nothing matches.
        /// </summary>
        internal static DropHandler GetDropHandlerFor(UIElement dropTarget, DragHandler dragHandler)
        {
            DropHandler dropHandler = DragDrop.GetDropHandler(dropTarget);

            if (dropHandler == null && dropTarget is AdvTree)
                dropHandler = new AdvTreeDropHandler();

            if (dropHandler == null && dropTarget is ColumnsPresenter)
                dropHandler = new ColumnsPresenterDropHandler();

            if (dropHandler == null && dropTarget is ItemsControl)
                dropHandler = new ItemsControlDropHandler();

            // Does nothing for a null handler, so the null result is passed back to the caller as
            // is.
            EnsureDropTarget(dropHandler, dropTarget, dragHandler);

            return dropHandler;
        }

        internal static void EnsureDropTarget(DropHandler dropHandler, UIElement dropTarget, DragHandler dragHandler)
        {
            if (dropHandler == null)
                return;

            // DropTarget and ActiveDragHandler must be set before SetupEventHandlers, which
            // subscribes on DropTarget, and before any drag event, since the event handlers read
            // Data through ActiveDragHandler.
            dropHandler.DropTarget = dropTarget;
            dropHandler.ActiveDragHandler = dragHandler;
            dropHandler.SetupEventHandlers();
        }

        /// <summary>
        /// Raised after DoDrop and before the routed Dropped event, only when the drop was not
        /// cancelled by a Dropping handler.
        /// </summary>
        internal event EventHandler Dropped;

        #endregion

        #region Public Members

        /// <summary>
        /// Returns a value indicating whether the drop is valid at the specified location.
        /// </summary>
        /// <param name="mousePosition">Specifies the position being checked for drop validity.</param>
        /// <returns>true if the position is a valid drop position; false otherwise.</returns>
        protected internal abstract bool CanDrop(Point mousePosition);

        /// <summary>
        /// Performs the actual drop (valid only if CanDrop(mousePosition) returns true).
        /// </summary>
        /// <param name="mousePosition"></param>
        protected abstract void DoDrop(Point mousePosition);

        /// <summary>
        /// Updates the UI element to the current position.
        /// </summary>
        /// <param name="mousePosition"></param>
        protected abstract void UpdateAdorner(Point mousePosition);

        /// <summary>
        /// Gets a reference to DropTarget.
        /// </summary>
        public virtual UIElement DropTarget { get; protected set; }

        protected internal DragHandler ActiveDragHandler { get; set; }

        /// <summary>
        /// Gets a reference to DragData passed from the dragged item.
        /// </summary>
        protected object Data
        {
            get
            {
                if (ActiveDragHandler != null)
                    return ActiveDragHandler.Data;
                return null;
            }
        }

        /// <summary>
        /// Gets an instance of IDragDropAdorner object to use for drag/drop.
        /// </summary>
        protected IDragDropAdorner DropAdorner { get; private set; }

        /// <summary>
        /// Performs the same cleanup as a finished drop, without calling DoDrop or raising any
        /// notification.
        /// </summary>
        public void Abort()
        {
            OnDragComplete();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Updates visual cue for drop handler.
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <returns>Returns the DragDropEffects for source item (Move, Copy, etc.)</returns>
        protected virtual DragDropEffects UpdateVisualCue(Point mousePosition)
        {
            // Scrolls first so that CanDrop and the adorner are evaluated against the content
            // under the cursor after scrolling.
            DoScroll(mousePosition);

            var canDrop = CanDrop(mousePosition);
            if (canDrop)
                ShowAdorner(mousePosition);
            else
                RemoveAdorner();

            // The returned effects drive the cursor. None tells the drag source that this position
            // is not a valid drop location.
            return canDrop ? DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll : DragDropEffects.None;
        }

        /// <summary>
        /// Creates a new adorner instance.
        /// </summary>
        protected virtual IDragDropAdorner CreateAdorner()
        {
            var template = DragDrop.GetDropAdornerTemplate(DropTarget);
            // With no template, no cue is shown, but CanDrop alone still decides whether the drop
            // is accepted.
            if (template == null)
                return null;

            var result = new TemplatedDragDropAdorner(DropTarget, template, Data);
            return result;
        }

        /// <summary>
        /// Shows adorner at specified position.
        /// </summary>
        /// <param name="position">Mouse position.</param>
        protected void ShowAdorner(Point position)
        {
            // The adorner is created once and reused across drag-over events until RemoveAdorner
            // clears it.
            if (DropAdorner == null)
                DropAdorner = CreateAdorner();

            // CreateAdorner can return null, in which case UpdateAdorner is never called.
            if (DropAdorner == null)
                return;

            UpdateAdorner(position);
        }

        /// <summary>
        /// Removes adorner from the drop target.
        /// </summary>
        protected internal void RemoveAdorner()
        {
            if (DropAdorner == null)
                return;

            DropAdorner.Detach();
            DropAdorner = null;
        }

        /// <summary>
        /// Performs auto-scroll.
        /// </summary>
        /// <param name="mousePosition">Mouse position.</param>
        /// <returns>true if scroll operation was performed; otherwise false.</returns>
        protected virtual bool DoScroll(Point mousePosition)
        {
            return false;
        }

        /// <summary>
        /// Operation is performed on completion of drag and drop.
        /// </summary>
        protected virtual void OnDragComplete()
        {
            // Repeat calls do nothing, because DropTarget is cleared below. Adorner removal and
            // unsubscribing need DropTarget, so it is cleared only after them.
            if (DropTarget == null)
                return;

            RemoveAdorner();
            CleanUpEventHandlers();
            DropTarget = null;
            // ActiveDragHandler must be non-null here. EnsureDropTarget sets it together with
            // DropTarget.
            ActiveDragHandler.ActiveDropHandler = null;
        }

        /// <summary>
        /// Operation is performed before drop is completed.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnDropping(DragDropRoutedEventArgs args)
        {
            DropTarget.RaiseEvent(args);
        }

        /// <summary>
        /// Operation is performed when drop is completed.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnDropped(DragDropRoutedEventArgs args)
        {
            DropTarget.RaiseEvent(args);
        }

        #endregion

        #region Private Methods

        private void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            // Marked handled so the drop is not processed further by other handlers on the route.
            e.Handled = true;

            Point dropPosition = e.GetPosition(DropTarget);

            DragDropRoutedEventArgs args = new DragDropRoutedEventArgs(DragDrop.DroppingEvent, Data, DropTarget, dropPosition);
            OnDropping(args);
            // A Dropping listener that sets Handled cancels the drop. DoDrop and both dropped
            // notifications are skipped.
            if (args.Handled)
            {
                OnDragComplete();
                return;
            }

            DoDrop(dropPosition);

            if (Dropped != null)
                Dropped(this, new EventArgs());

            OnDropped(new DragDropRoutedEventArgs(DragDrop.DroppedEvent, Data, DropTarget, dropPosition));
            OnDragComplete();
        }

        private void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            // The returned effects are reported back, so the cursor reflects whether a drop is
            // allowed at this point.
            Point cursorPos = DropTarget.TrueCursorPosition();
            e.Effects = UpdateVisualCue(cursorPos);
            e.Handled = true;
        }

        private void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;

            Point mousePosition = DropTarget.TrueCursorPosition();

            // A drag leave also fires when the cursor moves onto a child element. The drag is
            // aborted only when the cursor lies outside the target's bounds, where the edges 0 and
            // RenderSize count as inside.
            if ((mousePosition.X >= 0 && mousePosition.Y >= 0) &&
                (mousePosition.X <= DropTarget.RenderSize.Width && mousePosition.Y <= DropTarget.RenderSize.Height))
                return;

            Abort();
        }

        private void DropTarget_Drag(object sender, DragEventArgs e)
        {
            e.Handled = true;
            // DragEnter and DragOver report Move.
            e.Effects = DragDropEffects.Move;
        }

        private void CleanUpEventHandlers()
        {
            // Removes exactly the handlers added in SetupEventHandlers, so the target no longer
            // reacts once the drag is complete.
            DropTarget.DragOver -= DropTarget_Drag;
            DropTarget.DragEnter -= DropTarget_Drag;
            DropTarget.PreviewDragOver -= DropTarget_PreviewDragOver;
            DropTarget.PreviewDrop -= DropTarget_PreviewDrop;
            DropTarget.PreviewDragLeave -= DropTarget_PreviewDragLeave;
        }

        private void SetupEventHandlers()
        {
            DropTarget.DragOver += DropTarget_Drag;
            DropTarget.DragEnter += DropTarget_Drag;
            DropTarget.PreviewDragOver += DropTarget_PreviewDragOver;
            DropTarget.PreviewDrop += DropTarget_PreviewDrop;
            DropTarget.PreviewDragLeave += DropTarget_PreviewDragLeave;
        }

        #endregion
    }
}
