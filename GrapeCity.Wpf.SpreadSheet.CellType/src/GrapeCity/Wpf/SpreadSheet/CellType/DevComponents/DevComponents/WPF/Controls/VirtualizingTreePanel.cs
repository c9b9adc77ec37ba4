/*
 * Arranges a tree's visible item containers as a vertical stack and defers to the tabular base
 * panel whenever ColumnDefinitions is set. Horizontal scroll and the starting vertical position
 * come from internal properties. BringIntoView works out a horizontal scroll offset for columns of
 * nested column presenters before calling the base overload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Renders items vertically and supports UI Virtualization
    /// </summary>
    [DesignTimeVisible(false)]
    public class VirtualizingTreePanel : AdvTabularControlPanel
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (ColumnDefinitions != null)
            {
                return base.ArrangeOverride(finalSize);
            }

            // Each child gets a full-width slot at its desired height, shifted left by
            // HorizontalOffset; for example, a start of 0 with heights 20 and 24 places the
            // children at y 0 and 20.
            Rect slot = new Rect(-HorizontalOffset, LayoutVerticalOffset, finalSize.Width, 0);
            foreach (FrameworkElement child in Host.ItemContainerManager.VisibleContainers)
            {
                slot.Height = child.DesiredSize.Height;
                child.Arrange(slot);
                slot.Y += slot.Height;
            }

            // Hidden containers are still arranged, but with zero width and the height of the last
            // visible slot, at the position after the stack.
            slot.Width = 0;
            foreach (FrameworkElement child in Host.ItemContainerManager.HiddenContainers)
            {
                child.Arrange(slot);
            }

            return finalSize;
        }
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            Rect rect = new Rect(layoutSlotSize);
            Thickness padding = Margin;
            // The clip extends into the left and right margins, but keeps the layout slot's
            // height.
            rect.X = -padding.Left;
            rect.Width += padding.Left + padding.Right;

            RectangleGeometry geometry = new RectangleGeometry
            {
                Rect = rect
            };
            return geometry;
        }

        protected internal override double BringIntoView(ColumnDefinition column)
        {
            AdvTree host = (AdvTree)Host;
            if (column.ParentCollection == host.ColumnDefinitions)
            {
                // Columns belonging to the tree's own definitions use the tabular base logic.
                return base.BringIntoView(column);
            }

            // Pinned columns do not scroll, so no offset is needed.
            if (column.Pin != ColumnPin.Unpinned)
                return 0;

            ScrollViewer scroller = ((AdvTabularControl)Host).ScrollViewer;
            if (scroller == null)
                scroller = ScrollOwner;
            if (scroller == null)
                return 0;
            double offset = 0;
            ColumnsPresenter presenter = host.GetFirstDescendent<ColumnsPresenter>(c => c.ColumnDefinitions == column.ParentCollection);
            if (presenter != null)
            {
                // If the host's origin lies at X -120 in the presenter, the base offset becomes
                // HorizontalOffset + 120.
                offset = host.TranslatePoint(new Point(0, 0), presenter).X;
                offset = scroller.HorizontalOffset - offset;
            }
            return BringIntoView(column, offset, scroller);
        }

        internal object ColumnDefinitions { get; set; }
        internal double HorizontalOffset { get; set; }
        internal double LayoutVerticalOffset { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IHost Host { get; set; }
        internal global::System.Windows.Controls.ScrollViewer ScrollOwner { get; set; }
    }
}
