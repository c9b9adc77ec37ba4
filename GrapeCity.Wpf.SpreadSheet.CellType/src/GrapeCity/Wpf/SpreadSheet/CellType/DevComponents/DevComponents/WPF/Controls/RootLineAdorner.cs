/*
 * Draws tree connector lines for a node in an adorner layered over that node. The constructor
 * builds frozen pens and defers Attach through the dispatcher. Attach adds the adorner to the
 * node's adorner layer and subscribes to the parent table's scroll viewer, so that scrolling
 * triggers a redraw; Detatch undoes both. OnRender draws one horizontal segment per visible child
 * that has a nonzero width. It then draws a vertical segment from just below the expander down to
 * the last drawn child, or to the node's bottom edge when more items follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides root lines for a given tree node
    /// </summary>
    [DesignTimeVisible(false)]
    public class RootLineAdorner : Adorner, IRootLineAdorner
    {
        /// <summary>
        /// Identifies the VerticalPen dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalPenProperty =
            DependencyProperty.Register("VerticalPen", typeof(Pen),
            typeof(RootLineAdorner),
            new UIPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Identifies the HorizontalPen dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalPenProperty =
            DependencyProperty.Register("HorizontalPen", typeof(Pen),
            typeof(RootLineAdorner),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        readonly AdvTreeNode _Node;
        AdornerLayer _AdornerLayer;

        /// <summary>
        /// Creates root line adorner for given node.
        /// </summary>
        /// <param name="adornedNode">Node to create of node.</param>
        public RootLineAdorner(AdvTreeNode adornedNode)
            : base(adornedNode)
        {
            // The lines are decorative, so the adorner is not hit-testable and mouse input goes to
            // the node underneath.
            IsHitTestVisible = false;
            _Node = adornedNode;
            CreatePens();
            // The adorner layer may not be reachable while the node is still being built, so
            // attaching is queued at Input priority instead of run here.
            Dispatcher.BeginInvoke(new Action(Attach), DispatcherPriority.Input);
        }

        /// <summary>
        /// Gets or sets the vertical pen used to draw the vertical root line.
        /// </summary>
        public Pen VerticalPen
        {
            get { return (Pen)GetValue(VerticalPenProperty); }
            // SetCurrentValue changes the effective value without replacing a binding or style
            // setter on the property.
            set { SetCurrentValue(VerticalPenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the horizontal pen used to draw the horizontal root line.
        /// </summary>
        public Pen HorizontalPen
        {
            get { return (Pen)GetValue(HorizontalPenProperty); }
            set { SetCurrentValue(HorizontalPenProperty, value); }
        }

        /// <summary>
        /// Creates the pens to be used for drawing. This method
        /// uses resources registered with the TreeNode to create the pens. Override 
        /// to provide custom pens used for drawing.
        /// </summary>
        protected virtual void CreatePens()
        {
            // A missing resource, or one that is not a Pen, falls back to a 1-unit black pen.
            VerticalPen = _Node.TryFindResource(AdvTreeNode.HorizontalRootLinePenKey) as Pen;
            if (VerticalPen == null)
            {
                VerticalPen = new Pen(Brushes.Black, 1);
            }
            HorizontalPen = _Node.TryFindResource(AdvTreeNode.VerticalRootLinePenKey) as Pen;
            if (HorizontalPen == null)
            {
                HorizontalPen = new Pen(Brushes.Black, 1);
            }
            // Frozen pens are immutable; Freeze throws if a resource pen cannot be frozen.
            VerticalPen.Freeze();
            HorizontalPen.Freeze();
        }
        public virtual void Attach()
        {
            // The null check makes repeated Attach calls add the adorner and subscribe only once,
            // while still forcing a redraw each time.
            if (_AdornerLayer == null)
            {
                _AdornerLayer = AdornerLayer.GetAdornerLayer(_Node);
                // GetAdornerLayer returns null when no ancestor supplies a layer; nothing is added
                // then, and a later Attach call can try again.
                if (_AdornerLayer != null)
                {
                    _AdornerLayer.Add(this);
                    _Node.ParentTable.ScrollViewer.ScrollChanged += HandleParentScrollViewerScrollChanged;
                }
            }
            InvalidateVisual();
        }
        public virtual void Detatch()
        {
            if (_AdornerLayer != null)
            {
                _AdornerLayer.Remove(this);
                _Node.ParentTable.ScrollViewer.ScrollChanged -= HandleParentScrollViewerScrollChanged;
                // Clearing the field lets a later Attach add the adorner and subscribe again.
                _AdornerLayer = null;
            }
        }

        public virtual void Refresh()
        {
            InvalidateVisual();
        }
        /// <summary>
        /// Renders the root lines for the node
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn for a hidden node or a node without an expander part.
            if (_Node.IsVisible == false || _Node.Expander == null)
                return;

            // The line starts at the horizontal center of the expander, 2 units below its bottom,
            // in node coordinates; for example, a 16x16 expander at (4,2) gives (12,20).
            Point parentCenter = _Node.Expander.TranslatePoint(new Point(_Node.Expander.ActualWidth / 2, _Node.Expander.ActualHeight + 2), _Node);

            // If no child is drawn, `to` keeps this value and the vertical line runs to the node's
            // bottom edge.
            Point to = new Point(0, _Node.ActualHeight);
            AdvTreeNode lastNode = null;
            GuidelineSet guidelines = new GuidelineSet();
            foreach (AdvTreeNode child in _Node.ItemContainerManager.VisibleContainers)
            {
                // Zero-width containers are skipped; VirtualizingTreePanel arranges its hidden
                // containers with zero width.
                if (child.ActualWidth == 0)
                    continue;
                Point from;
                // Children with items connect at the left middle of their expander; other children
                // connect at their header's vertical middle, shifted right by Indent.
                if (child.HasItems && child.Expander != null)
                {
                    from = child.Expander.TranslatePoint(new Point(0, child.Expander.ActualHeight / 2), _Node);
                }
                else
                {
                    from = child.TranslatePoint(new Point(0, child.HeaderHeight / 2), _Node);
                }
                to = from;

                Point fromp = new Point((child.HasItems ? from.X : from.X + child.Indent), from.Y);
                Point top = new Point(parentCenter.X, from.Y);
                // The guideline at half the pen thickness snaps the line to device pixels; the
                // same set accumulates entries across children.
                guidelines.GuidelinesY.Add(fromp.Y + HorizontalPen.Thickness / 2);
                drawingContext.PushGuidelineSet(guidelines);
                drawingContext.DrawLine(HorizontalPen, fromp, top);
                drawingContext.Pop();
                lastNode = child;
            }
            // If the last drawn child sits above the bottom and is not the final item, the line
            // extends to the bottom edge. For example, with 10 items and the last visible child at
            // index 6, it reaches ActualHeight.
            if (lastNode != null && to.Y < _Node.ActualHeight)
            {
                if (_Node.ItemContainerManager.IndexFromContainer(lastNode) < _Node.ItemContainerManager.ItemCount - 1)
                    to = new Point(parentCenter.X, _Node.ActualHeight);
            }
            Point toc = new Point(parentCenter.X, to.Y);
            guidelines.GuidelinesX.Add(parentCenter.X + VerticalPen.Thickness / 2);
            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawLine(VerticalPen, parentCenter, toc);
            drawingContext.Pop();
        }

        private void HandleParentScrollViewerScrollChanged(object sender, RoutedEventArgs e)
        {
            // The redraw is queued at Render priority instead of invalidating immediately.
            Dispatcher.BeginInvoke(new Action(InvalidateVisual), DispatcherPriority.Render);
        }
    }
}
