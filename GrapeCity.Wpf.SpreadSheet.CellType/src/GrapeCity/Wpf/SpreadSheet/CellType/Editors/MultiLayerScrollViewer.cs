/*
 * Extends ScrollViewer so that, once its template is applied, overlay elements for ellipsis,
 * selection, watermark, recommended value and grid lines are placed in the Grid that holds the
 * ScrollContentPresenter. Each overlay gets the presenter's row, column and spans, so it covers
 * the same cells. It is stacked above or below every existing child by z-index, depending on its
 * AboveContent flag. OnApplyTemplate first tears down what the previous template received, meaning
 * the overlays and the editor's SizeChanged handler, and then rebuilds both. The Editor setter
 * moves that handler from the old editor to the new one, and the static tree-walk helpers locate
 * the presenter and the text box.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class MultiLayerScrollViewer : ScrollViewer
    {
        /// <summary>
        /// The decorator fields are filled by CreateDecorators and reset to null by
        /// DetachDecorators, so they stay null until a template with a usable Grid and text box has
        /// been applied.
        /// </summary>
        private GrapeCity.Windows.InputMan.Internal.EllipsisDecorator _ellipsisDecorator;

        private GrapeCity.Windows.InputMan.Internal.GridLineDecorator _gridLineDecorator;

        private GrapeCity.Windows.InputMan.Internal.SelectionDecorator _selectionDecorator;

        private GrapeCity.Windows.InputMan.Internal.WatermarkDecorator _watermarkDecorator;

        private GrapeCity.Windows.InputMan.Internal.RecommendedValueDecorator _recommendedValueDecorator;

        internal static Thickness ContentMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Cache for the ContentPresenter getter; OnApplyTemplate clears it so the next read
        /// searches the new template instead of returning the old presenter.
        /// </summary>
        private ScrollContentPresenter _contentPresenter;

        private GrapeCity.Windows.Views.TextEditor _editor;
        public GrapeCity.Windows.InputMan.Internal.EllipsisDecorator EllipsisDecorator
        {
            get { return _ellipsisDecorator;  }
            private set { _ellipsisDecorator = value; }
        }

        public GrapeCity.Windows.InputMan.Internal.GridLineDecorator GridLineDecorator
        {
            get { return _gridLineDecorator; }
            private set { _gridLineDecorator = value; }
        }

        public GrapeCity.Windows.InputMan.Internal.SelectionDecorator SelectionDecorator
        {
            get { return _selectionDecorator; }
            private set { _selectionDecorator = value; }
        }

        public GrapeCity.Windows.InputMan.Internal.WatermarkDecorator WatermarkDecorator
        {
            get { return _watermarkDecorator; }
            private set { _watermarkDecorator = value; }
        }

        public GrapeCity.Windows.InputMan.Internal.RecommendedValueDecorator RecommendedValueDecorator
        {
            get { return _recommendedValueDecorator; }
            private set { _recommendedValueDecorator = value; }
        }

        /// <summary>
        /// Tries the named template part first, then falls back to a depth-first search of the
        /// visual tree. A null result is not cached, so every read retries the lookup until
        /// something is found.
        /// </summary>
        public ScrollContentPresenter ContentPresenter
        {
            get
            {
                if (_contentPresenter == null)
                {
                    _contentPresenter = GetTemplateChild("PART_ScrollContentPresenter") as ScrollContentPresenter;
                }
                if (_contentPresenter == null)
                {
                    _contentPresenter = FindVisualChild<ScrollContentPresenter>(this);
                }
                return _contentPresenter;
            }
        }

        internal GrapeCity.Windows.Views.TextEditor Editor
        {
            get { return _editor; }
            set
            {
                // The presenter is read before _editor changes, so the old editor's handler is
                // removed from the same presenter it was added to. If no presenter exists yet, no
                // handler is attached here; OnApplyTemplate attaches it once a template provides
                // one.
                var contentPresenter = ContentPresenter;
                if (_editor != null && contentPresenter != null)
                {
                    contentPresenter.SizeChanged -= _editor.OnContentSizeChanged;
                }
                _editor = value;
                if (value != null && contentPresenter != null)
                {
                    contentPresenter.SizeChanged += _editor.OnContentSizeChanged;
                }
            }
        }

        /// <summary>
        /// Set true only after CreateDecorators has attached all five decorators; it is reset to
        /// false on every template application, and it stays false when creation bails out early.
        /// </summary>
        internal bool DecoratorsInitialized { get; private set; }

        public override void OnApplyTemplate()
        {
            // This runs before base.OnApplyTemplate and before the cache is cleared, so
            // ContentPresenter here still refers to the presenter of the previous template, and
            // that is the one whose handler and overlays are removed.
            if (ContentPresenter != null && Editor != null)
            {
                ContentPresenter.SizeChanged -= Editor.OnContentSizeChanged;
                DetachDecorators();
            }
            base.OnApplyTemplate();
            DecoratorsInitialized = false;
            // Without clearing the cache, the checks below would reuse the old presenter and the
            // decorators would be attached to the old Grid.
            _contentPresenter = null;
            if (ContentPresenter == null)
            {
                return;
            }

            if (ContentPresenter != null)
            {
                if (Editor != null)
                {
                    ContentPresenter.SizeChanged += Editor.OnContentSizeChanged;
                }

                CreateDecorators();
            }
        }

        /// <summary>
        /// Removes every child of the presenter's Grid that implements IDecorator, not just the
        /// ones recorded in the properties. The loop runs from the last index down so that RemoveAt
        /// does not shift children that have not been checked yet.
        /// </summary>
        private void DetachDecorators()
        {
            var grid = VisualTreeHelper.GetParent(ContentPresenter) as Grid;
            if (grid != null)
            {
                for (int i = grid.Children.Count - 1; i >= 0; i--)
                {
                    var decorator = grid.Children[i] as IDecorator;
                    if (decorator != null)
                    {
                        grid.Children.RemoveAt(i);
                    }
                }
            }

            this.EllipsisDecorator = null;
            this.GridLineDecorator = null;
            this.SelectionDecorator = null;
            this.WatermarkDecorator = null;
            this.RecommendedValueDecorator = null;
        }

        private void CreateDecorators()
        {
            // The decorators draw for a GcTextBox: the attached editor's TextBox when there is
            // one, otherwise the nearest GcTextBox ancestor of this viewer.
            GcTextBox formattedTextBox = null;
            if (Editor != null)
            {
                formattedTextBox = Editor.TextBox;
            }
            else
            {
                formattedTextBox = FindVisualParent<GcTextBox>(this);
            }

            // The decorators become siblings of the presenter inside its parent Grid. Without a
            // text box, or if the presenter's parent is not a Grid that contains it, nothing is
            // created and DecoratorsInitialized stays false.
            var parent = ContentPresenter.Parent as Grid;

            if (formattedTextBox == null || parent == null || ContentPresenter == null)
                return;

            if (!parent.Children.Contains(ContentPresenter))
                return;

            // The presenter's grid placement is copied onto each decorator; a presenter at row 1,
            // column 0 with a column span of 2 gives every decorator that same row 1, column 0,
            // span 2.
            int row = (int)ContentPresenter.GetValue(Grid.RowProperty);
            int col = (int)ContentPresenter.GetValue(Grid.ColumnProperty);
            int rowSpan = (int)ContentPresenter.GetValue(Grid.RowSpanProperty);
            int colSpan = (int)ContentPresenter.GetValue(Grid.ColumnSpanProperty);

            // Creation order decides stacking. AttachDecorator measures the children present at
            // each call, earlier decorators included, so each later above-content decorator goes
            // over the earlier ones and each later below-content decorator goes under them.
            this.EllipsisDecorator = new GrapeCity.Windows.InputMan.Internal.EllipsisDecorator(formattedTextBox);
            AttachDecorator(parent, EllipsisDecorator);
            EllipsisDecorator.SetValue(Grid.RowProperty, row);
            EllipsisDecorator.SetValue(Grid.ColumnProperty, col);
            EllipsisDecorator.SetValue(Grid.RowSpanProperty, rowSpan);
            EllipsisDecorator.SetValue(Grid.ColumnSpanProperty, colSpan);

            SelectionDecorator = new GrapeCity.Windows.InputMan.Internal.SelectionDecorator(formattedTextBox);
            AttachDecorator(parent, SelectionDecorator);
            SelectionDecorator.SetValue(Grid.RowProperty, row);
            SelectionDecorator.SetValue(Grid.ColumnProperty, col);
            SelectionDecorator.SetValue(Grid.RowSpanProperty, rowSpan);
            SelectionDecorator.SetValue(Grid.ColumnSpanProperty, colSpan);

            WatermarkDecorator = new GrapeCity.Windows.InputMan.Internal.WatermarkDecorator(formattedTextBox);
            AttachDecorator(parent, WatermarkDecorator);
            WatermarkDecorator.SetValue(Grid.RowProperty, row);
            WatermarkDecorator.SetValue(Grid.ColumnProperty, col);
            WatermarkDecorator.SetValue(Grid.RowSpanProperty, rowSpan);
            WatermarkDecorator.SetValue(Grid.ColumnSpanProperty, colSpan);

            RecommendedValueDecorator = new GrapeCity.Windows.InputMan.Internal.RecommendedValueDecorator(formattedTextBox);
            AttachDecorator(parent, RecommendedValueDecorator);
            RecommendedValueDecorator.SetValue(Grid.RowProperty, row);
            RecommendedValueDecorator.SetValue(Grid.ColumnProperty, col);
            RecommendedValueDecorator.SetValue(Grid.RowSpanProperty, rowSpan);
            RecommendedValueDecorator.SetValue(Grid.ColumnSpanProperty, colSpan);

            GridLineDecorator = new GrapeCity.Windows.InputMan.Internal.GridLineDecorator(formattedTextBox);
            AttachDecorator(parent, GridLineDecorator);
            GridLineDecorator.SetValue(Grid.RowProperty, row);
            GridLineDecorator.SetValue(Grid.ColumnProperty, col);
            GridLineDecorator.SetValue(Grid.RowSpanProperty, rowSpan);
            GridLineDecorator.SetValue(Grid.ColumnSpanProperty, colSpan);

            this.DecoratorsInitialized = true;
        }

        /// <summary>
        /// Places the decorator one step outside the current z-index range of the container: one
        /// above the highest value, or one below the lowest.
        /// </summary>
        private void AttachDecorator(Panel container, IDecorator decorator)
        {
            if (decorator.AboveContent)
            {
                // Create a ZIndex that is above content.
                int maxZIndex = int.MinValue;
                // Children with z-indices 0, 0 and 3 give a maximum of 3, so the decorator gets 4;
                // in an empty container the maximum stays int.MinValue and the decorator gets
                // int.MinValue + 1.
                for (int i = 0; i < container.Children.Count; i++)
                {
                    maxZIndex = Math.Max(maxZIndex, (int)container.Children[i].GetValue(Panel.ZIndexProperty));
                }

                // At int.MaxValue, adding 1 would wrap around to int.MinValue in unchecked
                // arithmetic and put the decorator at the bottom. Shifting every child down by one
                // keeps their relative order and frees the top slot.
                if (maxZIndex == int.MaxValue)
                {
                    // The highest z-index is int.MaxValue.
                    // We will decrease all indices in the container, to prevent exceeding index boundary.
                    for (int i = 0; i < container.Children.Count; i++)
                    {
                        container.Children[i].SetValue(
                            Panel.ZIndexProperty,
                            (int)container.Children[i].GetValue(Panel.ZIndexProperty) - 1);
                    }

                    maxZIndex--;
                }

                var e = decorator as UIElement;
                container.Children.Add(e);
                // The z-index is set after Add. Both the decorator and the shifted children keep
                // these values, so the shifts build up over repeated template applications.
                e.SetValue(Panel.ZIndexProperty, maxZIndex + 1);
            }
            else
            {
                // Create a ZIndex that is below content.
                int minZIndex = int.MaxValue;
                // Children with z-indices 0 and 2 give a minimum of 0, so the decorator gets -1
                // and is drawn beneath the content.
                for (int i = 0; i < container.Children.Count; i++)
                {
                    minZIndex = Math.Min(minZIndex, (int)container.Children[i].GetValue(Panel.ZIndexProperty));
                }

                // Mirrors the upper case: when the minimum is int.MinValue, subtracting 1 would
                // wrap, so every child is raised by one first.
                if (minZIndex == int.MinValue)
                {
                    // The lowest z-index is int.MinValue.
                    // We will increase all indices in the container, to prevent exceeding index boundary.
                    for (int i = 0; i < container.Children.Count; i++)
                    {
                        container.Children[i].SetValue(
                            Panel.ZIndexProperty,
                            (int)container.Children[i].GetValue(Panel.ZIndexProperty) + 1);
                    }

                    minZIndex++;
                }

                var e = decorator as UIElement;
                container.Children.Add(e);
                e.SetValue(Panel.ZIndexProperty, minZIndex - 1);
            }
        }

        // This method returns the first parent of obj of type T.
        internal static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            // obj itself is never tested, only its ancestors. The recursion climbs one level per
            // call and returns null once VisualTreeHelper reports no parent.
            DependencyObject parent = VisualTreeHelper.GetParent(obj);

            T result = parent as T;
            if (result != null)
            {
                return result;
            }
            else
            {
                if (parent != null)
                    return FindVisualParent<T>(parent);
                else
                    return default(T);
            }
        }

        // This method return the first child of type T in obj.
        internal static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // The search is depth-first pre-order: a child is tested, then its whole subtree,
            // before the next sibling. A deep match under an earlier child therefore wins over a
            // shallow match in a later sibling, and obj itself is never tested.
            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);

            // Iterate through all children.
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject currentChild = VisualTreeHelper.GetChild(obj, i);

                // Check if the current child is of the same type as specified.
                T result = currentChild as T;
                if (result != null)
                {
                    return result;
                }
                else
                {
                    result = FindVisualChild<T>(currentChild);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            // If no children are found, return null.
            return default(T);
        }
    }
}
