/*
 * Panel carrying an integer index that gives every child the full constraint when measuring and
 * the same full rectangle when arranging, so children overlap instead of stacking. Wrap builds a
 * presenter around a single element in one call.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class IndexedControlPresenter : Panel, IIndexedControlPresenter
    {
        private int _index;

        public IndexedControlPresenter(int index)
        {
            _index = index;
        }

        public static IndexedControlPresenter Wrap(UIElement child, int index)
        {
            var presenter = new IndexedControlPresenter(index);
            presenter.ChildrenAdd(child);
            return presenter;
        }

        public void ChildrenAdd(UIElement child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Reports the constraint itself as its desired size, whatever the children ask for.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var children = Children;
            for (int i = 0, count = children.Count; i < count; ++i)
            {
                children[i].Measure(constraint);
            }
            return constraint; // We do not want it to grow, to show only viewport
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var rect = new Rect(new Point(), finalSize);
            var children = Children;
            for (int i = 0, count = children.Count; i < count; ++i)
            {
                children[i].Arrange(rect);
            }
            return finalSize;
        }

        public int Index => _index;

        /// <summary>
        /// Only replaces the stored index; no re-layout is requested here.
        /// </summary>
        public virtual void SetIndex(int index)
        {
            _index = index;
        }
    }
}
