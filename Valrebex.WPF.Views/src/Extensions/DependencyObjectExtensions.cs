using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Fast.Dock;
using Fast.Grid;
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views.Extensions
{
    /// <summary>
    /// Static helpers over the WPF visual tree; all lookups follow VisualTreeHelper, so elements
    /// not yet in a loaded visual tree have no children or parents here.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Session token compared by queued focus callbacks; only ever incremented, so a mismatch
        /// means a transition happened after the callback was queued.
        /// </summary>
        private static int _gridFocusSession;

        /// <summary>
        /// Bump the session token so any grid-focus callback that was queued for an
        /// outgoing view short-circuits instead of stealing focus across the transition.
        /// </summary>
        public static void InvalidatePendingGridFocus()
        {
            Interlocked.Increment(ref _gridFocusSession);
        }

        /// <summary>
        /// Recursively get all children of a DependencyObject
        /// </summary>
        /// <param name="parent">The parent DependencyObject</param>
        /// <returns>All child DependencyObjects</returns>
        public static IEnumerable<DependencyObject> GetAllChildren(this DependencyObject parent)
        {
            // A null root yields an empty sequence rather than throwing, so callers can pass an
            // unchecked lookup result.
            if (parent == null) yield break;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            // Depth-first pre-order: a child is yielded before its own descendants, so the first
            // match found is the first grid in visual order.
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;

                // Recursively get children of children
                foreach (var grandChild in GetAllChildren(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Cancel edit mode for GridControl components within a control and its children
        /// </summary>
        /// <param name="control">The control to search for GridControl components</param>
        public static void CancelGridEditMode(this DependencyObject control)
        {
            // Despite the name, open edits are committed, not discarded.
            if (control == null)
                return;

            // The control itself is checked separately because GetAllChildren yields descendants
            // only.
            Fast.Grid.GridControl gridControl = control as GridControl;
            if (gridControl != null && gridControl.IsEditing)
            {
                gridControl.CommitEdit();
            }

            var children = GetAllChildren(control);
            foreach (var child in children)
            {
                if (child is GridControl childGrid && childGrid.IsEditing)
                {
                    childGrid.CommitEdit();
                }
            }
        }

        /// <summary>
        /// Check if any GridControl components within a control and its children are in edit mode
        /// </summary>
        /// <param name="control">The control to search for GridControl components</param>
        /// <returns>True if any GridControl is in edit mode, otherwise false</returns>
        public static bool IsGridEditing(this DependencyObject control)
        {
            if (control == null)
                return false;

            // Same self-then-descendants order as CancelGridEditMode; returns on the first editing
            // grid without walking the rest.
            Fast.Grid.GridControl gridControl = control as GridControl;
            if (gridControl != null && gridControl.IsEditing)
                return true;

            var children = GetAllChildren(control);
            foreach (var child in children)
            {
                if (child is GridControl childGrid && childGrid.IsEditing)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set focus to the currently active grid in the control or its children.
        /// Enqueued at <see cref="DispatcherPriority.Input"/>. The callback short-circuits
        /// if the owning dock is no longer the active content, suspends focus management,
        /// or if another view transition happened while it was queued.
        /// </summary>
        public static void SetGridFocus(this DependencyObject control)
        {
            if (control == null) return;
            // A non-FrameworkElement has no dispatcher here, so the application dispatcher is
            // used; with neither, nothing is queued.
            Dispatcher dispatcher = (control as FrameworkElement)?.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher == null) return;

            // Captured before queuing; if InvalidatePendingGridFocus runs in between, the callback
            // sees a different value and does nothing.
            int sessionAtEnqueue = Volatile.Read(ref _gridFocusSession);
            // Input priority lets pending layout and rendering finish first, so the grid exists
            // and can take focus when the callback runs.
            dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (sessionAtEnqueue != Volatile.Read(ref _gridFocusSession)) return;
                TryFocusFirstGrid(control);
            }));
        }

        /// <summary>
        /// Synchronous variant that focuses the first grid right away instead of queuing it.
        /// By default the owning dock must show this control as its active content and must
        /// not suspend focus management; with <paramref name="ignoreFocusManagementGate"/>
        /// only the active-content check applies.
        /// </summary>
        public static void SetGridFocusNow(this DependencyObject control, bool ignoreFocusManagementGate = false)
        {
            if (control == null) return;
            // Default path: both the suspend flag and the active-content check must pass.
            if (!ignoreFocusManagementGate && !ShouldApplyGridFocus(control)) return;
            // With the gate ignored, SuspendFocusManagement is skipped but the control must still
            // be the dock's active content.
            if (ignoreFocusManagementGate && !IsActiveDockContent(control)) return;
            FocusFirstGrid(control);
        }

        private static bool IsActiveDockContent(DependencyObject control)
        {
            var dockControl = control.GetParentOfType<DockControl>() as DockControl;
            var activeContent = dockControl?.Layout?.ActiveContent?.Content;
            // Reference equality: the control must be the very object shown as active content, not
            // an equal or wrapping one.
            return activeContent != null && ReferenceEquals(activeContent, control);
        }

        private static void TryFocusFirstGrid(DependencyObject control)
        {
            if (!ShouldApplyGridFocus(control)) return;
            FocusFirstGrid(control);
        }

        /// <summary>
        /// Focuses one grid at most, the control itself if it is a grid, otherwise the first
        /// descendant grid in depth-first order.
        /// </summary>
        private static void FocusFirstGrid(DependencyObject control)
        {
            if (control is GridControl directGrid)
            {
                directGrid.Focus();
                return;
            }

            foreach (var child in GetAllChildren(control))
            {
                if (child is GridControl childGrid)
                {
                    childGrid.Focus();
                    return;
                }
            }
        }

        private static bool ShouldApplyGridFocus(DependencyObject control)
        {
            var dockControl = control.GetParentOfType<DockControl>() as DockControl;
            // Outside any DockControl focus is never applied, so SetGridFocus does nothing for
            // controls not hosted in a dock.
            if (dockControl == null) return false;
            if (dockControl.SuspendFocusManagement) return false;
            var activeContent = dockControl.Layout?.ActiveContent?.Content;
            if (activeContent == null || !ReferenceEquals(activeContent, control)) return false;
            return true;
        }

        /// <summary>
        /// No-op retained for compatibility with existing callers.
        /// </summary>
        public static void SetGridCurrentCell(this DependencyObject control)
        {
        }

        /// <summary>
        /// Get all parent DependencyObjects of a control
        /// </summary>
        /// <param name="depObj">The control to search for parents</param>
        /// <returns>An enumerable of all parent DependencyObjects</returns>
        public static IEnumerable<DependencyObject> GetAllParents(this DependencyObject depObj)
        {
            // The starting object is yielded first, so the sequence runs from the control up to
            // the root.
            if (depObj == null) yield break;

            // Ascend the visual tree
            while (depObj != null)
            {
                yield return depObj;
                depObj = VisualTreeHelper.GetParent(depObj);
            }
        }

        /// <summary>
        /// Get the first parent of the specified type from a control
        /// </summary>
        /// <typeparam name="T">The type of parent to find</typeparam>
        /// <param name="depObj">The control to search for parents</param>
        /// <returns>The first parent of the specified type, or null if not found</returns>
        public static DependencyObject GetParentOfType<T>(this DependencyObject depObj)
        {
            // The start object is tested too, so a control of type T returns itself.
            while (depObj != null)
            {
                if (depObj is T)
                {
                    return depObj;
                }
                depObj = VisualTreeHelper.GetParent(depObj);
            }
            return null;
        }

        /// <summary>
        /// Get the name representation of a control, including class name and generic type parameters
        /// </summary>
        /// <param name="depObj">The control to get the name for</param>
        /// <returns>A formatted string representing the control name</returns>
        public static string GetName(this DependencyObject depObj)
        {
            Type type = depObj.GetType();
            StringBuilder sb = new StringBuilder();
            // Every segment starts with a space, so a List<String> gives " List`1<String>"
            // (type.Name keeps the arity suffix).
            sb.Append($" {type.Name}");

            if (type.IsGenericType)
            {
                var names = type.GetGenericArguments().Select(t => t.Name);
                sb.Append($"<{string.Join(",", names)}>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get the path representation of a control from root to the control itself
        /// </summary>
        /// <param name="depObj">The control to get the path for</param>
        /// <returns>A forward-slash separated string representing the control path</returns>
        public static string GetPath(this DependencyObject depObj)
        {
            var parents = depObj.GetAllParents().ToList();
            StringBuilder sb = new StringBuilder();

            // Parents are listed control-first, so iterating backwards writes root first; e.g.
            // Window, Grid, Button gives " Window/ Grid/ Button".
            for (int i = parents.Count - 1; i >= 0; i--)
            {
                DependencyObject parent = parents[i];
                if (i == parents.Count - 1)
                {
                    sb.Append(parent.GetName());
                }
                else
                {
                    sb.Append("/" + parent.GetName());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Add a message to the log with the name of the owning view
        /// </summary>
        /// <param name="depObj">The control for context</param>
        /// <param name="text">The message to log</param>
        public static void AddToLog(this DependencyObject depObj, string text)
        {
            // If no BaseView ancestor exists the view name part is empty and only the text plus a
            // trailing space is logged.
            DependencyObject view = depObj.GetParentOfType<BaseView>();
            string description = text + " " + view?.GetName();
            Logging.Info(description);
        }
    }
}
