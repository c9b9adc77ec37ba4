/*
 * Draws tree connector lines over a node: a vertical line down from beneath the node's expander
 * and a horizontal line from each visible child container across to it. The constructor loads
 * frozen pens and then queues Attach on the dispatcher. Attach adds the adorner to the node's
 * adorner layer and hooks the parent table's scroll viewer, and Detatch undoes both, using the
 * stored layer as the attached flag. OnRender recomputes every line from the current layout, and
 * each scroll queues a redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Root line adorner.
    /// </summary>
    [DesignTimeVisible(false)]
    public class RootLineAdorner : Adorner, IRootLineAdorner
    {
        #region Public Dependent Properties

        /// <summary>Identifies the <see cref="VerticalPen"/> dependency property.</summary>
        public static readonly DependencyProperty VerticalPenProperty = DependencyProperty.Register("VerticalPen", typeof(Pen), typeof(RootLineAdorner), new UIPropertyMetadata(null));
        
        /// <summary>Identifies the <see cref="HorizontalPen"/> dependency property.</summary>
        public static readonly DependencyProperty HorizontalPenProperty = DependencyProperty.Register("HorizontalPen", typeof(Pen), typeof(RootLineAdorner), new UIPropertyMetadata(null));
        #endregion

        #region Private Variables

        /// <summary>
        /// The node whose lines are drawn; it also supplies the pen resources, expander, visible
        /// containers and scroll viewer.
        /// </summary>
        private readonly AdvTreeNode _Node;
        /// <summary>
        /// Non-null only while attached; Attach and Detatch check it so the layer add and the
        /// scroll subscription happen at most once.
        /// </summary>
        private AdornerLayer _AdornerLayer;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes new instance of the <see cref="RootLineAdorner"/> class.
        /// </summary>
        /// <param name="adornedNode">Adorned node.</param>
        public RootLineAdorner(AdvTreeNode adornedNode)
            : base(adornedNode)
        {
            // The lines are decoration only, so mouse input passes through to the node beneath.
            this.IsHitTestVisible = false;

            _Node = adornedNode;
            CreatePens();

            // Attaching is queued at Input priority rather than done now, since GetAdornerLayer
            // returns null until an AdornerLayer exists among the node's ancestors.
            this.Dispatcher.BeginInvoke(new Action(this.Attach), DispatcherPriority.Input);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the pen used to render vertical lines.
        /// </summary>
        public Pen VerticalPen
        {
            get { return (Pen)GetValue(VerticalPenProperty); }
            set { SetCurrentValue(VerticalPenProperty, value); }
        }
        /// <summary>
        /// Gets or sets the pen used to render horizontal lines.
        /// </summary>
        public Pen HorizontalPen
        {
            get { return (Pen)GetValue(HorizontalPenProperty); }
            set { SetCurrentValue(HorizontalPenProperty, value); }
        }
        #endregion

        #region Protected Implementation

        /// <summary>
        /// Function called to create VerticalPen and HorizontalPen objects used for drawing expander adornment.
        /// </summary>
        protected virtual void CreatePens()
        {
            // Each pen falls back to a 1-unit black pen when its resource is missing.
            VerticalPen = _Node.TryFindResource(AdvTreeNode.HorizontalRootLinePenKey) as Pen;
            if (VerticalPen == null)
                VerticalPen = new Pen(Brushes.Black, 1);
            HorizontalPen = _Node.TryFindResource(AdvTreeNode.VerticalRootLinePenKey) as Pen;
            if (HorizontalPen == null)
                HorizontalPen = new Pen(Brushes.Black, 1);
            // Frozen pens cannot be modified afterwards and render without change tracking.
            VerticalPen.Freeze();
            HorizontalPen.Freeze();
        }
        
        /// <summary>
        /// Attaches adorner to the node.
        /// </summary>
        public virtual void Attach()
        {
            if (_AdornerLayer == null)
            {
                // If no layer is found, nothing is added or subscribed, and a later Attach call
                // tries again.
                _AdornerLayer = AdornerLayer.GetAdornerLayer(_Node);
                if (_AdornerLayer != null)
                {
                    _AdornerLayer.Add(this);
                    _Node.ParentTable.ScrollViewer.ScrollChanged += HandleParentScrollViewerScrollChanged;
                }
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Detaches adorner from the node.
        /// </summary>
        public virtual void Detatch()
        {
            // Returns early when not attached, so repeated calls do nothing.
            if (_AdornerLayer == null)
                return;
            _AdornerLayer.Remove(this);
            _Node.ParentTable.ScrollViewer.ScrollChanged -= HandleParentScrollViewerScrollChanged;
            _AdornerLayer = null;
        }

        /// <summary>
        /// Refreshes the root lines.
        /// </summary>
        public virtual void Refresh()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Draws adornment.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn for a hidden node or one without an expander, because the vertical
            // line hangs from the expander.
            if (!_Node.IsVisible || _Node.Expander == null)
                return;
            
            // Top of the vertical line, in the node's coordinates: the expander's horizontal
            // center, 2 units below its bottom; a 16x16 expander gives (8,18) before translation.
            Point rootPoint = _Node.Expander.TranslatePoint(new Point(_Node.Expander.ActualWidth / 2, _Node.Expander.ActualHeight + 2), _Node);
            
            Point currentPoint = new Point(0, _Node.ActualHeight);
            AdvTreeNode lastVisibleNode = null;
            GuidelineSet gs = new GuidelineSet();
            // One horizontal line is drawn per visible child container; containers with zero width
            // are not yet laid out and are skipped.
            foreach (AdvTreeNode node in _Node.ItemContainerManager.VisibleContainers)
            {
                if (node.ActualWidth == 0)
                    continue;
                // Children without items or without an expander anchor at half their header
                // height; the others anchor at the vertical middle of their expander.
                if (!node.HasItems || node.Expander == null)
                {
                    currentPoint = node.TranslatePoint(new Point(0, node.HeaderHeight / 2), _Node);
                }
                else
                {
                    currentPoint = node.Expander.TranslatePoint(new Point(0, node.Expander.ActualHeight / 2), _Node);
                }

                // For children without items the line starts Indent further right; for example, X
                // 40 with Indent 19 starts at 59.
                Point expanderCenterStart = new Point(node.HasItems ? currentPoint.X : currentPoint.X + node.Indent, currentPoint.Y);
                Point expanderCenterEnd = new Point(rootPoint.X, currentPoint.Y);

                // A guideline offset by half the pen thickness snaps the line to device pixels;
                // the shared set gains one Y per drawn child.
                gs.GuidelinesY.Add(expanderCenterStart.Y + this.HorizontalPen.Thickness / 2);
                drawingContext.PushGuidelineSet(gs);
                drawingContext.DrawLine(HorizontalPen, expanderCenterStart, expanderCenterEnd);
                drawingContext.Pop();

                lastVisibleNode = node;
            }

            if (lastVisibleNode != null)
            {
                // If the last drawn child sits above the node's bottom and more items follow it,
                // the vertical line runs to the bottom to show that the content continues.
                if (currentPoint.Y < _Node.ActualHeight && _Node.ItemContainerManager.IndexFromContainer(lastVisibleNode) < _Node.ItemContainerManager.ItemCount - 1)
                {
                    currentPoint = new Point(rootPoint.X, _Node.ActualHeight);
                }
            }


            // Otherwise the vertical line ends at the last child's connector Y, or at the node's
            // height when no child was drawn.
            Point endPoint = new Point(rootPoint.X, currentPoint.Y);

            gs.GuidelinesX.Add(rootPoint.X + this.VerticalPen.Thickness / 2);
            drawingContext.PushGuidelineSet(gs);
            drawingContext.DrawLine(VerticalPen, rootPoint, endPoint);
            drawingContext.Pop();
        }

        private void HandleParentScrollViewerScrollChanged(object sender, RoutedEventArgs e)
        {
            // The redraw is queued at Render priority so the lines are recomputed from the
            // containers' positions after scrolling.
            this.Dispatcher.BeginInvoke(new Action(this.InvalidateVisual), DispatcherPriority.Render);
        }

        #endregion

    }
}
