/*
 * Minimal UIElement that hosts a single visual child, clips it to its own bounds and exposes a
 * settable index through IIndexedControlPresenter. Measuring returns the available size unchanged,
 * and arranging stretches the child over the full final size at the local origin.
 */
using System.Windows;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal sealed class IndexedControlWrapper : UIElement, IIndexedControlPresenter
    {
        internal UIElement CellPresenter;

        public IndexedControlWrapper(UIElement cellContent)
        {
            AddVisualChild(CellPresenter = cellContent);
            ClipToBounds = true;
        }

        public IndexedControlWrapper(UIElement cellContent, int index) : this(cellContent)
        {
            Index = index;
        }

        /// <summary>
        /// The child count is fixed at 1, and GetVisualChild returns CellPresenter whatever index
        /// it is given.
        /// </summary>
        protected sealed override int VisualChildrenCount => 1;

        public int Index { get; private set; }

        public void SetIndex(int index)
        {
            Index = index;
        }

        protected sealed override Visual GetVisualChild(int index) => CellPresenter;
        protected sealed override Size MeasureCore(Size availableSize)
        {
            CellPresenter.Measure(availableSize);
            return availableSize;
        }

        protected sealed override void ArrangeCore(Rect finalRect)
        {
            // The child is placed at (0,0) because its coordinates are relative to this wrapper;
            // the base call then records the wrapper's own rectangle.
            CellPresenter.Arrange(new Rect(0, 0, finalRect.Width, finalRect.Height));
            base.ArrangeCore(finalRect);
        }
    }
}
