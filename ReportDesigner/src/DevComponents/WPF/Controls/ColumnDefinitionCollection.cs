/*
 * Holds a grid's column definitions and acts as the owner of their shared settings. It wraps an
 * ObservableCollection: each added column gets a property-change subscription, a parent link, a
 * logical-child link and bindings to the collection's own dependency properties, and removed
 * columns lose these before the change event is passed on. Settings that apply to every column,
 * such as cell style, padding, grid lines and alignments, reach the columns through one-way
 * bindings, both when a column arrives and when the collection's property changes later.
 * Star-sized column widths are recomputed when the viewport changes or a column is shown or
 * hidden. Sort state exists twice, as each column's SortPriorityLevel and ColumnSort and as a
 * SortDescriptionCollection, and each side is rebuilt from the other under the _UpdatingSort
 * guard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// ContentProperty makes columns written as XAML child elements go into Items, so they pass
    /// through the same attach logic as columns added in code.
    /// </summary>
    [ContentProperty("Items")]
    public class ColumnDefinitionCollection:FrameworkContentElement, INotifyCollectionChanged, IList<ColumnDefinition>
    {
        /// <summary>
        /// Raised from OnColumnPropertyChanged with the changed column as sender, not the
        /// collection, for every property change reported by any attached column.
        /// </summary>
        public event DependencyPropertyChangedEventHandler ColumnPropertyChanged;
        /// <summary>
        /// Raised after the base handling of any dependency property change on the collection
        /// itself, once the matching column bindings have been refreshed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;   

        /// <summary>
        /// True only inside Move, so that its RemoveAt/Insert pair is neither reported nor allowed
        /// to detach and reattach the moving column.
        /// </summary>
        private bool _SuspendCollectionChanged;
        private bool _ColumnPixelWidthChangePending;
        private bool _ColumnIsVirtualizedChangedPending;
        /// <summary>
        /// While true, NotifyIsColumnVirtualizedChanged and NotifyColumnPixelWidthChanged only
        /// record a pending flag, and ResumeColumnChangedNotification replays them.
        /// </summary>
        private bool _SuspendColumnChangeNotification;
        /// <summary>
        /// Reentrancy guard shared by the two sort-sync directions, so that writing column sort
        /// values does not re-run the sync from SortDescriptions, and the reverse.
        /// </summary>
        private bool _UpdatingSort;
     
        public ColumnDefinitionCollection()
        {
            this.Items = new ObservableCollection<ColumnDefinition>();
            // The columns' inherited bindings are set up before OnCollectionChanged attaches them
            // and tells listeners, so handlers already see the collection-level values on new
            // columns.
            this.Items.CollectionChanged += (s, e) =>
                                                {
                                                    if (e.NewItems != null && e.NewItems.Count > 0)
                                                    {
                                                        foreach(ColumnDefinition item in e.NewItems)
                                                        {
                                                            this.EnsureInheritedProperties(item);
                                                        }
                                                    }

                                                    this.OnCollectionChanged(e);
                                                };

            // Sort priority levels run from 1 to this value; level 0 means unsorted, and
            // AdjustSortPriorities and UpdateColumnSortsFromSortDescriptions drop anything above
            // it.
            this.MaximumSortPriorityLevel = 4;
        }

        #region Public Properties

        public int MaximumSortPriorityLevel { get; set; }
        public IEnumerable<ColumnDefinition> SelectedColumns
        {
            get
            {
                // Lazily filtered, so each enumeration reflects the columns' current IsSelected
                // values.
                return this.Where(c => c.IsSelected);
            }
        }
        public bool HasSelectedColumns
        {
            get
            {
                return this.SelectedColumns.HasItems();
            }
        }
        internal SortDescriptionCollection SortDescriptions
        {
            get
            {
                // The collection is created on first access, and the handler is subscribed once at
                // that moment, so any later edit of it re-syncs the column sort values.
                if (_SortDescriptions == null)
                {
                    _SortDescriptions = new SortDescriptionCollection();
                    ((INotifyCollectionChanged)_SortDescriptions).CollectionChanged += this.HandleSortDescriptionsCollectionChanged;
                }

                return _SortDescriptions;
            }
        }
        private SortDescriptionCollection _SortDescriptions;
        internal ColumnDefinition FocusedColumn { get; set; }
        internal double LeftPinSeparatorWidth { get; set; }
        internal double RightPinSeparatorWidth { get; set; }
        internal System.Windows.Controls.SelectionMode SelectionMode { get; set; }
        internal double EffectiveVirtualizingOffset { get; set; }

        #endregion

        #region IList<ColumnDefinition> Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;        
        /// <summary>
        /// Edits made directly on Items go through the constructor's handler as well, so they are
        /// attached and detached just like edits made through this class's IList members.
        /// </summary>
        public ObservableCollection<ColumnDefinition> Items { get; private set; }

        public ColumnDefinition this[int index]
        {
            get
            {
                return this.Items[index];
            }
            // Assigning here produces a Replace event, which detaches the old column and attaches
            // the new one in OnCollectionChanged.
            set
            {
                this.Items[index] = value;
            }
        }
        public void Add(ColumnDefinition item)
        {
            this.Items.Add(item);
        }
        public int IndexOf(ColumnDefinition item)
        {
            return this.Items.IndexOf(item);
        }
        public int Count
        {
            get
            {
                return this.Items.Count;
            }
        }
        IEnumerator<ColumnDefinition> IEnumerable<ColumnDefinition>.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }
        public void Insert(int index, ColumnDefinition item)
        {
            this.Items.Insert(index, item);
        }
        public void RemoveAt(int index)
        {
            this.Items.RemoveAt(index);
        }
        /// <summary>
        /// ObservableCollection.Clear raises a Reset event with no OldItems, so OnCollectionChanged
        /// cannot detach the removed columns; this loop does that before the clear.
        /// </summary>
        public void Clear()
        {
            foreach (ColumnDefinition item in this.Items)
            {
                item.PropertyChanged -= this.HandleColumnDefinitionPropertyChanged;
                item.ParentCollection = null;
                this.RemoveLogicalChild(item);
            }

            this.Items.Clear();
        }
        public bool Contains(ColumnDefinition item)
        {
            return this.Items.Contains(item);
        }
        public void CopyTo(ColumnDefinition[] array, int arrayIndex)
        {
            this.Items.CopyTo(array, arrayIndex);
        }
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }        
        public bool Remove(ColumnDefinition item)
        {
            return this.Items.Remove(item);
        }

        #endregion

        #region DependencyProperty RegisterProperty Handlers

        public bool AllowColumnReorder
        {
            get
            {
                return (bool)this.GetValue(AllowColumnReorderProperty);
            }
            set
            {
                this.SetValue(AllowColumnReorderProperty, value);
            }
        }
        public bool AllowColumnResize
        {
            get
            {
                return (bool)this.GetValue(AllowColumnResizeProperty);
            }
            set
            {
                this.SetValue(AllowColumnResizeProperty, value);
            }
        }
        public int AlternationCount
        {
            get
            {
                return (int)this.GetValue(AlternationCountProperty);
            }
            set
            {
                // SetCurrentValue changes the effective value without replacing a binding or style
                // setter on the property; CellPadding, HeaderClickBehavior and HeaderClickMode are
                // set the same way.
                this.SetCurrentValue(AlternationCountProperty, value);
            }
        }        
        public Brush BorderBrush
        {
            get
            {
                return (Brush)this.GetValue(BorderBrushProperty);
            }
            set
            {
                this.SetValue(BorderBrushProperty, value);
            }
        }
        public Thickness BorderThickness
        {
            get
            {
                return (Thickness)this.GetValue(BorderThicknessProperty);
            }
            set
            {
                this.SetValue(BorderThicknessProperty, value);
            }
        }
        public Thickness CellPadding
        {
            get
            {
                return (Thickness)this.GetValue(CellPaddingProperty);
            }
            set
            {
                this.SetCurrentValue(CellPaddingProperty, value);
            }
        }
        public Style CellStyle
        {
            get
            {
                return (Style)this.GetValue(CellStyleProperty);
            }
            set
            {
                this.SetValue(CellStyleProperty, value);
            }
        }
        public Style ColumnStyle
        {
            get
            {
                return (Style)this.GetValue(ColumnStyleProperty);
            }
            set
            {
                this.SetValue(ColumnStyleProperty, value);
            }
        }
        public Style ColumnsPresenterStyle
        {
            get
            {
                return (Style)this.GetValue(ColumnsPresenterStyleProperty);
            }
            set
            {
                this.SetValue(ColumnsPresenterStyleProperty, value);
            }
        }
        public Brush GridLineBrush
        {
            get
            {
                return (Brush)this.GetValue(GridLineBrushProperty);
            }
            set
            {
                this.SetValue(GridLineBrushProperty, value);
            }
        }
        public double GridLineWidth
        {
            get
            {
                return (double)this.GetValue(GridLineWidthProperty);
            }
            set
            {
                this.SetValue(GridLineWidthProperty, value);
            }
        }
        public Brush HeaderBackground
        {
            get
            {
                return (Brush)this.GetValue(HeaderBackgroundProperty);
            }
            set
            {
                this.SetValue(HeaderBackgroundProperty, value);
            }
        }
        public ColumnHeaderClickBehavior HeaderClickBehavior
        {
            get
            {
                return (ColumnHeaderClickBehavior)this.GetValue(HeaderClickBehaviorProperty);
            }
            set
            {
                this.SetCurrentValue(HeaderClickBehaviorProperty, value);
            }
        }
        public ClickMode HeaderClickMode
        {
            get
            {
                return (ClickMode)this.GetValue(HeaderClickModeProperty);
            }
            set
            {
                this.SetCurrentValue(HeaderClickModeProperty, value);
            }
        }
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)this.GetValue(HorizontalAlignmentProperty);
            }
            set
            {
                this.SetValue(HorizontalAlignmentProperty, value);
            }
        }
        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return (HorizontalAlignment)this.GetValue(HorizontalContentAlignmentProperty);
            }
            set
            {
                this.SetValue(HorizontalContentAlignmentProperty, value);
            }
        }
        public bool IsContextMenuEnabled
        {
            get
            {
                return (bool)this.GetValue(IsContextMenuEnabledProperty);
            }
            set
            {
                this.SetValue(IsContextMenuEnabledProperty, value);
            }
        }
        /// <summary>
        /// Kept in step with HeaderClickBehavior by the change callbacks registered below: true
        /// means SortByColumn.
        /// </summary>
        [Obsolete]
        public bool IsUserSortByColumnEnabled
        {
            get
            {
                return (bool)this.GetValue(IsUserSortByColumnEnabledProperty);
            }
            set
            {
                this.SetValue(IsUserSortByColumnEnabledProperty, value);
            }
        }
        public Thickness Margin
        {
            get
            {
                return (Thickness)this.GetValue(MarginProperty);
            }
            set
            {
                this.SetValue(MarginProperty, value);
            }
        }
        public Thickness Padding
        {
            get
            {
                return (Thickness)this.GetValue(PaddingProperty);
            }
            set
            {
                this.SetValue(PaddingProperty, value);
            }
        }
        public bool ShowGridLines
        {
            get
            {
                return (bool)this.GetValue(ShowGridLinesProperty);
            }
            set
            {
                this.SetValue(ShowGridLinesProperty, value);
            }
        }
        public bool ShowHeader
        {
            get
            {
                return (bool)this.GetValue(ShowHeaderProperty);
            }
            set
            {
                this.SetValue(ShowHeaderProperty, value);
            }
        }
        public VerticalAlignment VerticalContentAlignment
        {
            get
            {
                return (VerticalAlignment)this.GetValue(VerticalContentAlignmentProperty);
            }
            set
            {
                this.SetValue(VerticalContentAlignmentProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Moves a column as one step and reports a single Move event in place of a Remove and an
        /// Add.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
            {
                return;
            }

            // Only the upper bound is checked here; a negative index reaches Items.RemoveAt or
            // Items.Insert, which raise their own exception.
            if (oldIndex >= this.Items.Count)
            {
                throw new IndexOutOfRangeException("oldIndex");
            }
            if (newIndex >= this.Items.Count)
            {
                throw new IndexOutOfRangeException("newIndex");
            }

            ColumnDefinition movingColumn = this.Items[oldIndex];

            // With the flag set, the inner Remove and Add events skip detach and attach, so the
            // moving column keeps its subscription, parent link and logical-child status
            // throughout.
            this._SuspendCollectionChanged = true;

            this.Items.RemoveAt(oldIndex);
            this.Items.Insert(newIndex, movingColumn);
            this._SuspendCollectionChanged = false;

            // OnCollectionChanged neither attaches nor detaches for a Move action; it only
            // forwards this event, which carries the new and old indexes.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, movingColumn, newIndex, oldIndex));

        }
        /// <summary>
        /// Resizes the star columns toward a target width and returns true when at least one star
        /// weight was found, meaning PixelWidth values were rewritten. With reset, every visible
        /// star column is sized by its star share of the viewport. Otherwise only unpinned columns
        /// take part, and the target follows the viewport change only while content and viewport
        /// are on the matching side of each other.
        /// </summary>
        internal bool UpdateStarredColumnWidths(double viewPortWidth, double extentWidth, double viewPortWidthChange, bool reset)
        {
            double targetWidth = -1;

            if (reset)
            {
                targetWidth = viewPortWidth;
            }
            else if (viewPortWidthChange > 0 && extentWidth <= viewPortWidth)
            {
                // The viewport grew and the content fits, so the star columns may grow by the
                // change but no wider than the viewport. Example: viewport 500, extent 450, change
                // +50 gives a target of min(500, 500) = 500.
                targetWidth = Math.Min(viewPortWidth, extentWidth + viewPortWidthChange);                
            }
            else if(viewPortWidthChange < 0 && extentWidth >= viewPortWidth)
            {
                // The viewport shrank and the content fills or overflows it, so the star columns
                // shrink by the change but not below the viewport width.
                targetWidth = Math.Max(viewPortWidth, extentWidth + viewPortWidthChange);                
            }

            bool update = false;

            if (targetWidth >= 0)
            {
                double allColumnsWidth = 0;
                double starColumnsWidthSum = 0;

                foreach (ColumnDefinition column in this.Items)
                {
                    if ((column.Visibility != Visibility.Collapsed) &&
                        (column.Pin == ColumnPin.NotPinned | reset))
                    {
                        // Columns that are neither auto nor absolute are summed as star columns;
                        // the others' widths are taken off the target, which leaves the space the
                        // star columns share.
                        if (!column.Width.IsAuto && !column.Width.IsAbsolute)
                        {
                            allColumnsWidth += column.PixelWidth;
                            starColumnsWidthSum += column.Width.Value;
                        }
                        else
                        {
                            if (!Double.IsNaN(targetWidth))
                            {
                                targetWidth -= column.PixelWidth;
                            }
                        }
                    }
                }

                if (starColumnsWidthSum > 0)
                {
                    update = true;

                    // Fixed columns wider than the target leave zero for the star columns rather
                    // than a negative width.
                    if (targetWidth < 0)
                        targetWidth = 0;

                    if(double.IsNaN(allColumnsWidth))
                    {
                        allColumnsWidth = 0;
                    }

                    foreach (ColumnDefinition column in this.Items)
                    {
                        if ((column.Visibility != Visibility.Collapsed) &&
                           (column.Width.IsStar && (column.Pin == ColumnPin.NotPinned | reset)))
                        {
                            // Reset example: target 500 with a fixed 100px column leaves 400, and
                            // stars 1* and 3* (sum 4) get 100 and 300.
                            if (reset)
                            {
                                column.PixelWidth = targetWidth * column.Width.Value / starColumnsWidthSum;
                            }
                            else
                            {
                                // Without reset, the current pixel proportions are kept: star
                                // columns at 100 and 250 (sum 350) with a target of 400 become
                                // about 114.3 and 285.7.
                                column.PixelWidth = targetWidth * (column.PixelWidth / allColumnsWidth);
                            }
                        }
                    }
                }
            }

            return update;
        }
        /// <summary>
        /// The star widths are rebalanced first, so ColumnVisibilityChanged handlers see the new
        /// widths.
        /// </summary>
        internal void NotifyColumnVisibilityChanged(ColumnDefinition changedColumn)
        {
            this.HandleColumnVisibilityChanged(changedColumn);

            var handler = this.ColumnVisibilityChanged;
            if (handler != null)
            {
                handler(this, new ColumnEventArgs(changedColumn));
            }
        }

        internal void SuspendColumnChangedNotification()
        {
        }
        internal void ResumeColumnChangedNotification()
        {       
            // Pending notices are coalesced into flags, so they are replayed with a null column;
            // virtualization is replayed before pixel width.
            this._SuspendColumnChangeNotification = false;
            if (_ColumnIsVirtualizedChangedPending)
            {
                this.NotifyIsColumnVirtualizedChanged(null);
            }

            if (_ColumnPixelWidthChangePending)
            {
                this.NotifyColumnPixelWidthChanged(null);
            }
        }
        
        internal void NotifyIsColumnVirtualizedChanged(ColumnDefinition column)
        {
            if (this._SuspendColumnChangeNotification)
            {
                _ColumnIsVirtualizedChangedPending = true;
            }
            else
            {
                // The pending flag is cleared before raising, so a notice recorded during
                // suspension is not replayed again later.
                _ColumnIsVirtualizedChangedPending = false;

                if (this.ColumnIsVirtualizedChanged != null)
                {
                    this.ColumnIsVirtualizedChanged(this, new ColumnEventArgs(column));
                }
            }
        }
        internal void NotifyColumnPixelWidthChanged(ColumnDefinition column)
        {
            if (this._SuspendColumnChangeNotification)
            {
                _ColumnPixelWidthChangePending = true;
            }
            else
            {
                var handler = this.ColumnPixelWidthChanged;
                if (handler != null)
                {
                    handler(this, new ColumnEventArgs(column));
                }
            }
        }

        internal event ColumnEventHandler ColumnPixelWidthChanged;
        internal event ColumnEventHandler ColumnIsVirtualizedChanged;
        internal event ColumnEventHandler ColumnVisibilityChanged;
        
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only the properties listed in the single-argument EnsureInheritedProperties overload
            // cause a rebinding; any other property simply falls through to the event.
            this.EnsureInheritedProperties(e.Property);

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Set only during Move, whose own Move event is raised once the flag is cleared.
            if (_SuspendCollectionChanged)
            {
                return;
            }

            // Old columns lose the property subscription, parent link and logical-child link; for
            // a Reset from Items.Clear, OldItems is null, which is why Clear detaches them first.
            if ((e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace) && e.OldItems != null)
            {
                foreach (ColumnDefinition item in e.OldItems)
                {
                    item.PropertyChanged -= this.HandleColumnDefinitionPropertyChanged;
                    item.ParentCollection = null;
                    this.RemoveLogicalChild(item);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.NewItems != null)
                {
                    // Each new column is subscribed so that sort-related changes reach
                    // HandleColumnDefinitionPropertyChanged, and it is made a logical child so it
                    // shares this element's logical tree.
                    foreach (ColumnDefinition item in e.NewItems)
                    {
                        item.PropertyChanged += this.HandleColumnDefinitionPropertyChanged;
                        item.ParentCollection = this;
                        this.AddLogicalChild(item);
                    }
                }
            }

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, e);
            }
        }
        protected virtual void OnColumnPropertyChanged(ColumnDefinition column, DependencyPropertyChangedEventArgs e)
        {
            if (this.ColumnPropertyChanged != null)
            {
                this.ColumnPropertyChanged(column, e);
            }
        }
        protected virtual void EnsureInheritedProperties(ColumnDefinition columnDefinition)
        {
            // The DataContext link is made for every column, whatever it has set, through Bind in
            // OneWay mode.
            columnDefinition.Bind(FrameworkContentElement.DataContextProperty, this, FrameworkContentElement.DataContextProperty, BindingMode.OneWay);

            // Each of these binds the column property to the collection's only when the column
            // lacks its own value and the collection has one, as decided in
            // EnsureInheritedProperty.
            this.EnsureInheritedProperty(CellStyleProperty, ColumnDefinition.CellStyleProperty, columnDefinition);
            this.EnsureInheritedProperty(HeaderClickBehaviorProperty, ColumnDefinition.HeaderClickBehaviorProperty, columnDefinition);
            this.EnsureInheritedProperty(HeaderClickModeProperty, ColumnDefinition.HeaderClickModeProperty, columnDefinition);
            this.EnsureInheritedProperty(CellPaddingProperty, ColumnDefinition.CellPaddingProperty, columnDefinition);
            this.EnsureInheritedProperty(GridLineBrushProperty, ColumnDefinition.GridLineBrushProperty, columnDefinition);
            this.EnsureInheritedProperty(GridLineWidthProperty, ColumnDefinition.GridLineWidthProperty, columnDefinition);
            this.EnsureInheritedProperty(ShowHeaderProperty, ColumnDefinition.ShowHeaderProperty, columnDefinition);
            this.EnsureInheritedProperty(HorizontalContentAlignmentProperty, ColumnDefinition.HorizontalContentAlignmentProperty, columnDefinition);
            // The collection's horizontal and vertical content alignments each feed two column
            // properties, the header one and the cell one.
            this.EnsureInheritedProperty(HorizontalContentAlignmentProperty, ColumnDefinition.CellHorizontalContentAlignmentProperty, columnDefinition);
            this.EnsureInheritedProperty(VerticalContentAlignmentProperty, ColumnDefinition.VerticalContentAlignmentProperty, columnDefinition);
            this.EnsureInheritedProperty(VerticalContentAlignmentProperty, ColumnDefinition.CellVerticalContentAlignmentProperty, columnDefinition);
            this.EnsureInheritedProperty(AllowColumnResizeProperty, ColumnDefinition.AllowColumnResizeProperty, columnDefinition);

            // ShowGridLines is turned into the column's GridLineVisibility through the shared
            // BooleanToVisibilityConverter, true to Visible and false to Collapsed.
            columnDefinition.Bind(ColumnDefinition.GridLineVisibilityProperty, this, ColumnDefinitionCollection.ShowGridLinesProperty, BindingMode.OneWay, _BoolToVisibilityConverter);
        }

        /// <summary>
        /// Rebalances the visible star columns after changedColumn was shown or collapsed. Each
        /// one's pixel width is turned into a weight on the star scale, and the total star width is
        /// shared out by those weights. When a collapse leaves more width than the host can show,
        /// the total is cut back.
        /// </summary>
        private void HandleColumnVisibilityChanged(ColumnDefinition changedColumn)
        {
            double totalStarredColumnWidth = 0.0;
            double totalStarValue = 0.0;
            double nonStarredColumnsWidth = 0.0;

            foreach (ColumnDefinition column in this)
            {
                // The totals count only Visible columns other than changedColumn; a collapsed star
                // changedColumn is added back just below, so the space it freed goes to the
                // others.
                if (column.Visibility == Visibility.Visible && (column != changedColumn))
                {
                    if (column.Width.IsStar)
                    {
                        totalStarredColumnWidth += column.PixelWidth;
                        totalStarValue += column.Width.Value;
                    }
                    else
                    {
                        nonStarredColumnsWidth += column.PixelWidth;
                    }

                }
            }

            if (changedColumn.Visibility == Visibility.Collapsed)
            {
                if (changedColumn.Width.IsStar)
                {
                    totalStarredColumnWidth += changedColumn.PixelWidth;
                    totalStarValue += changedColumn.Width.Value;
                }
            }

            // This list also takes in Hidden star columns, while the totals above count only
            // Visible ones.
            List<ColumnDefinition> visibleStaredColumns = this.Where(d => d.Width.IsStar && d.Visibility != Visibility.Collapsed).ToList();

            double[] computedWidths = new double[visibleStaredColumns.Count];
            double totalComputedWidth = 0.0;
            for (int i = 0; i < visibleStaredColumns.Count; i++)
            {
                ColumnDefinition column = visibleStaredColumns[i];

                if (column != changedColumn)
                {
                    // Converts pixels to weights: with 200px spread over 2 stars, a 100px column
                    // gets weight 1.
                    computedWidths[i] = column.PixelWidth * totalStarValue / totalStarredColumnWidth;
                    totalComputedWidth += computedWidths[i];
                }
                else
                {
                    // A column that has never been laid out has a NaN pixel width, so its declared
                    // star value is used as its weight.
                    if((double.IsNaN(column.PixelWidth)))
                    {
                        computedWidths[i] = column.Width.Value;
                    }
                    else
                    {
                        computedWidths[i] = column.PixelWidth * totalStarValue / (totalStarredColumnWidth - column.PixelWidth);
                    }
                    
                    totalComputedWidth += computedWidths[i];
                }
            }

            if (changedColumn.Visibility == Visibility.Collapsed)
            {
                // Example collapse: A 1* 100px, B 1* 100px being collapsed, C fixed 50px gives a
                // star total of 200 and a non-star total of 50. If the host offers 300, nothing is
                // cut and A gets the full 200.
                double extraSpaceAvailable = this.GetAvailableWidth(this.Parent as UIElement);
                if (extraSpaceAvailable < totalStarredColumnWidth + nonStarredColumnsWidth)
                {
                    // With 180 available, the total first drops to 200 - 100 = 100, but 180 > 150,
                    // so the star total is raised to 180 - 50 = 130 to fill the space.
                    double newTotalStaredcolumnWidth = totalStarredColumnWidth - changedColumn.PixelWidth;

                    if (extraSpaceAvailable > (newTotalStaredcolumnWidth + nonStarredColumnsWidth))
                    {
                        newTotalStaredcolumnWidth = extraSpaceAvailable - nonStarredColumnsWidth;
                    }

                    if (changedColumn.Width.IsStar)
                    {
                        // The collapsed column's own stored width is scaled by the same cut: 100 -
                        // 100 * (200 - 130) / 200 = 65.
                        changedColumn.PixelWidth -= changedColumn.PixelWidth * (totalStarredColumnWidth - newTotalStaredcolumnWidth) / totalStarredColumnWidth;
                    }

                    totalStarredColumnWidth = newTotalStaredcolumnWidth;
                }
            }

            for (int i = 0; i < visibleStaredColumns.Count; i++)
            {
                // Shares the star total by weight: in the example above, A is the only visible
                // star column and gets all 130.
                visibleStaredColumns[i].PixelWidth = totalStarredColumnWidth * computedWidths[i] / totalComputedWidth;
            }
        }
        private void EnsureInheritedProperty(DependencyProperty collectionProperty, DependencyProperty definitionProperty, ColumnDefinition definition)
        {
            // Returns without binding when IsUnsetValue reports the column's property as set or
            // the collection's as unset, so a value the column sets for itself always wins.
            if (!definitionProperty.IsUnsetValue(definition) || collectionProperty.IsUnsetValue(this))
            {
                return;
            }

            definition.Bind(definitionProperty, this, collectionProperty, BindingMode.OneWay);
        }
        /// <summary>
        /// Maps a collection property to the column property it feeds. These are the same
        /// DependencyProperty instances because the collection's fields come from AddOwner on the
        /// column's properties.
        /// </summary>
        private void EnsureInheritedProperties(DependencyProperty collectionProperty)
        {
            DependencyProperty definitionProperty = null;

            if (collectionProperty == CellStyleProperty)
            {
                definitionProperty = ColumnDefinition.CellStyleProperty;
            }
            else if (collectionProperty == HeaderClickBehaviorProperty)
            {
                definitionProperty = ColumnDefinition.HeaderClickBehaviorProperty;
            }
            else if (collectionProperty == HeaderClickModeProperty)
            {
                definitionProperty = ColumnDefinition.HeaderClickModeProperty;
            }
            else if (collectionProperty == CellPaddingProperty)
            {
                definitionProperty = ColumnDefinition.CellPaddingProperty;
            }
            else if (collectionProperty == GridLineBrushProperty)
            {
                definitionProperty = ColumnDefinition.GridLineBrushProperty;
            }
            else if (collectionProperty == GridLineWidthProperty)
            {
                definitionProperty = ColumnDefinition.GridLineWidthProperty;
            }
            else if (collectionProperty == ShowHeaderProperty)
            {
                definitionProperty = ColumnDefinition.ShowHeaderProperty;
            }
            else if (collectionProperty == HorizontalContentAlignmentProperty)
            {
                definitionProperty = ColumnDefinition.HorizontalContentAlignmentProperty;
            }
            else if (collectionProperty == VerticalContentAlignmentProperty)
            {
                definitionProperty = ColumnDefinition.VerticalContentAlignmentProperty;
            }
            else if (collectionProperty == AllowColumnResizeProperty)
            {
                definitionProperty = ColumnDefinition.AllowColumnResizeProperty;
            }

            // Properties that are not inherited, and those bound by other means (DataContext,
            // ShowGridLines), stop here.
            if (definitionProperty == null)
            {
                return;
            }

            foreach (ColumnDefinition columnDefinition in this)
            {
                this.EnsureInheritedProperty(collectionProperty, definitionProperty, columnDefinition);
            }
        }
        private void EnsureInheritedProperties()
        {
            foreach (ColumnDefinition columnDefinition in this)
            {
                this.EnsureInheritedProperties(columnDefinition);
            }
        }
        /// <summary>
        /// Returns the width of the host's template part named ItemsHost plus its horizontal
        /// margins, falling back to the host's RenderSize width when that part is missing or gives
        /// zero.
        /// </summary>
        private double GetAvailableWidth(UIElement columnsHost)
        {
            double availableWidth = 0.0;

            ItemsControl itemsHost = columnsHost as ItemsControl;
            if (itemsHost != null)
            {
                ItemsPresenter presenter = itemsHost.Template.FindName("ItemsHost", itemsHost) as ItemsPresenter;
                if (presenter != null)
                {
                    availableWidth = presenter.ActualWidth + presenter.Margin.Left + presenter.Margin.Right;
                }
            }
            if (availableWidth == 0.0)
            {
                availableWidth = columnsHost.RenderSize.Width;
            }

            return availableWidth;
        }
        private void HandleColumnDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The guard stays set while AdjustSortPriorities runs, so the level changes it makes
            // on other columns come back here without starting another adjustment.
            if (e.Property == ColumnDefinition.SortPriorityLevelProperty && !this._UpdatingSort)
            {
                this._UpdatingSort = true;
                this.AdjustSortPriorities((ColumnDefinition)sender, (int)e.OldValue, (int)e.NewValue);
                this._UpdatingSort = false;
            }
            else if(e.Property == ColumnDefinition.ColumnSortProperty)
            {
                // A direction change on a sorted column rewrites SortDescriptions.
                this.UpdateSortDescriptions();
            }

            this.OnColumnPropertyChanged((ColumnDefinition)sender, e);
        }
        private void HandleSortDescriptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Edits made by UpdateSortDescriptions arrive here with the guard set and are ignored,
            // so only outside edits flow back to the columns.
            if (this._UpdatingSort)
            {
                return;
            }

            this._UpdatingSort = true;
            this.UpdateColumnSortsFromSortDescriptions();
            this._UpdatingSort = false;
        }
        /// <summary>
        /// Shifts the other sorted columns so the levels stay in sequence around changedColumn.
        /// Example: A=1, B=2, C=3 with C moved to 1 gives A=2, B=3. Columns pushed past
        /// MaximumSortPriorityLevel are then unsorted, and SortDescriptions is rebuilt.
        /// </summary>
        private void AdjustSortPriorities(ColumnDefinition changedColumn, int oldPriority, int newPriority)
        {
            foreach (ColumnDefinition column in this.Where(c => c.SortPriorityLevel > 0))
            {
                if (column != changedColumn)
                {
                    if (newPriority == 0)
                    {
                        // A column left the sort: columns at or above its old level close the gap
                        // by moving down one.
                        if (column.SortPriorityLevel >= oldPriority)
                        {
                            column.SortPriorityLevel--;
                        }
                    }
                    else if (oldPriority == 0)
                    {
                        // A column joined at newPriority: columns at or above it make room by
                        // moving up one.
                        if (column.SortPriorityLevel >= newPriority)
                        {
                            column.SortPriorityLevel++;
                        }
                    }
                    else if (newPriority < oldPriority)
                    {
                        if (column.SortPriorityLevel >= newPriority && column.SortPriorityLevel <= oldPriority)
                        {
                            column.SortPriorityLevel++;
                        }
                    }
                    else
                    {
                        if (column.SortPriorityLevel <= newPriority && column.SortPriorityLevel >= oldPriority)
                        {
                            column.SortPriorityLevel--;
                        }
                    }
                }
            }

            // With four columns at levels 1 to 4 and a new column at 1, the former level 4 becomes
            // 5 and is reset to 0 here; a changed column set above the maximum is reset too.
            foreach (var column in this.Where(c => c.SortPriorityLevel > this.MaximumSortPriorityLevel))
            {
                column.SortPriorityLevel = 0;
            }

            this.UpdateSortDescriptions();
        }
        /// <summary>
        /// Rebuilds SortDescriptions so that entry i matches the sorted column with the i-th lowest
        /// level, reusing an existing entry with the same property and direction when there is one.
        /// Each of these columns must have ColumnSort set to Ascending or Descending, or the
        /// conversion below throws.
        /// </summary>
        private void UpdateSortDescriptions()
        {

            List<ColumnDefinition> columns = this.Where(c => c.SortPriorityLevel > 0).OrderBy(c => c.SortPriorityLevel).ToList();

            int count = columns.Count;
            for (int i = 0; i < count; i++)
            {
                ColumnDefinition column = columns[i];

                string propertyName = column.GetPropertyNameForSortDescription();
                ListSortDirection direction = this.ColumnSortToListSortDirection(column.ColumnSort);

                SortDescription state = new SortDescription();

                if (this.SortDescriptions.Count > i)
                {
                    // SortDescription is a struct, so when nothing matches, FirstOrDefault returns
                    // a default whose PropertyName is null, and that null marks "not found".
                    state = this.SortDescriptions.Where(d => d.PropertyName == propertyName && d.Direction == direction).FirstOrDefault();
                    if (state.PropertyName != null && this.SortDescriptions.IndexOf(state) != i)
                    {
                        this.SortDescriptions.Remove(state);
                        this.SortDescriptions.Insert(i, state);
                    }
                }

                if (state.PropertyName == null)
                {
                    state = new SortDescription()
                    {
                        Direction = this.ColumnSortToListSortDirection(column.ColumnSort),
                        PropertyName = propertyName
                    };

                    // Inserting at i pushes stale entries toward the end, where the loop below
                    // trims them.
                    this.SortDescriptions.Insert(i, state);
                }
            }

            if (this.SortDescriptions.Count > count)
            {
                for (int i = this.SortDescriptions.Count - 1; i >= count; i--)
                {
                    this.SortDescriptions.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Rebuilds the column sort values from SortDescriptions, giving levels 1, 2 and so on in
        /// list order. Entries beyond the maximum level, entries matching no column and second
        /// entries for the same column are removed from SortDescriptions. Sorted columns that no
        /// entry claims are unsorted at the end.
        /// </summary>
        private void UpdateColumnSortsFromSortDescriptions()
        {
            bool[] columnStatuses = new bool[this.Count];
            // A snapshot is taken, so removing entries from SortDescriptions during the loop does
            // not disturb the iteration.
            List<SortDescription> sorts = this.SortDescriptions.ToList();

            int sortsCount = sorts.Count;
            int sortPriorityLevel = 1;
            for (int i = 0; i < sortsCount; i++)
            {
                var sortDescription = sorts[i];

                // The level counts only accepted entries, so with a maximum of 4, every entry
                // after the fourth accepted one is removed.
                if (sortPriorityLevel > this.MaximumSortPriorityLevel)
                {
                    this.SortDescriptions.Remove(sortDescription);
                    continue;
                }

                ColumnDefinition column = this.Where(c => c.GetPropertyNameForSortDescription() == sortDescription.PropertyName).FirstOrDefault();
                if (column == null)
                {
                    this.SortDescriptions.Remove(sortDescription);
                    continue;
                }

                // IndexInParent is used as this column's position in the collection, indexing an
                // array sized to Count.
                int columnIndex = column.IndexInParent;

                if (columnStatuses[columnIndex])
                {
                    this.SortDescriptions.Remove(sortDescription);
                    continue;
                }
                else
                {
                    columnStatuses[columnIndex] = true;
                }

                column.ColumnSort = this.ListSortDirectionToColumnSort(sortDescription.Direction);
                column.SortPriorityLevel = sortPriorityLevel++;

            }

            for (int i = 0; i < columnStatuses.Length; i++)
            {
                if (!columnStatuses[i] && this[i].SortPriorityLevel > 0)
                {
                    this[i].SortPriorityLevel = 0;
                    // Clearing the local ColumnSort value, rather than setting one, lets the
                    // property fall back to whatever value it has from elsewhere.
                    this[i].ClearValue(ColumnDefinition.ColumnSortProperty);
                }
            }
        }
        private ColumnSort ListSortDirectionToColumnSort(ListSortDirection direction)
        {
            // Any direction other than Ascending maps to Descending.
            return (direction == ListSortDirection.Ascending ? ColumnSort.Ascending : ColumnSort.Descending);
        }
        private ListSortDirection ColumnSortToListSortDirection(ColumnSort sort)
        {
            switch (sort)
            {
                case ColumnSort.Ascending:
                    return ListSortDirection.Ascending;
                case ColumnSort.Descending:
                    return ListSortDirection.Descending;
                default:
                    throw new InvalidOperationException("Cannot convert ColumnSort value of " + sort.ToString() + " to ListSortDirection");
            }
        }

        #region Static Properties

        public static readonly DependencyProperty AllowColumnReorderProperty =
            DependencyProperty.Register("AllowColumnReorder", typeof(bool), typeof(ColumnDefinitionCollection), new UIPropertyMetadata(false));

        /// <summary>
        /// AddOwner shares the column's property identity, which is what lets
        /// EnsureInheritedProperties compare and bind them; the other AddOwner fields below work
        /// the same way.
        /// </summary>
        public static readonly DependencyProperty AllowColumnResizeProperty = ColumnDefinition.AllowColumnResizeProperty.AddOwner(typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty AlternationCountProperty =
            DependencyProperty.Register("AlternationCount", typeof(int), typeof(ColumnDefinitionCollection), new UIPropertyMetadata(0));        

        public static readonly DependencyProperty BorderBrushProperty = Control.BorderBrushProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty BorderThicknessProperty = Control.BorderThicknessProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty CellPaddingProperty = ColumnDefinition.CellPaddingProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty CellStyleProperty = ColumnDefinition.CellStyleProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty ColumnStyleProperty =
            DependencyProperty.Register("ColumnStyle", typeof(Style), typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty ColumnsPresenterStyleProperty =
           DependencyProperty.Register("ColumnsPresenterStyle", typeof(Style), typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty GridLineBrushProperty = ColumnDefinition.GridLineBrushProperty.AddOwner(typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty GridLineWidthProperty = ColumnDefinition.GridLineWidthProperty.AddOwner(typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty HeaderBackgroundProperty = ColumnDefinition.HeaderBackgroundProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        /// <summary>
        /// Keeps the obsolete IsUserSortByColumnEnabled in step: it becomes true exactly when the
        /// behavior is SortByColumn. The two callbacks do not loop forever, because a callback runs
        /// only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty HeaderClickBehaviorProperty = ColumnDefinition.HeaderClickBehaviorProperty.AddOwner(typeof(ColumnDefinitionCollection), new UIPropertyMetadata(
            delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                if ((ColumnHeaderClickBehavior)e.NewValue == ColumnHeaderClickBehavior.SortByColumn)
                {
                    s.SetValue(ColumnDefinitionCollection.IsUserSortByColumnEnabledProperty, true);
                }
                else
                {
                    s.SetValue(ColumnDefinitionCollection.IsUserSortByColumnEnabledProperty, false);
                }
            }
        ));

        public static readonly DependencyProperty HeaderClickModeProperty = ColumnDefinition.HeaderClickModeProperty.AddOwner(typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty HorizontalAlignmentProperty = FrameworkElement.HorizontalAlignmentProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = Control.HorizontalContentAlignmentProperty.AddOwner(typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty IsContextMenuEnabledProperty =
            DependencyProperty.Register("IsContextMenuEnabled", typeof(bool), typeof(ColumnDefinitionCollection));

        public static readonly DependencyProperty IsUserSortByColumnEnabledProperty =
            DependencyProperty.Register("IsUserSortByColumnEnabled", typeof(bool), typeof(ColumnDefinitionCollection), new UIPropertyMetadata(
                false,
                delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    ColumnDefinitionCollection collection = (ColumnDefinitionCollection)s;
                    if ((bool)e.NewValue)
                    {
                        // Turning the flag on forces SortByColumn. Turning it off resets the
                        // behavior to Nothing only when the behavior was SortByColumn, so another
                        // chosen behavior is left alone.
                        collection.HeaderClickBehavior = ColumnHeaderClickBehavior.SortByColumn;
                        return;
                    }
                    else if (collection.HeaderClickBehavior != ColumnHeaderClickBehavior.SortByColumn)
                    {
                        return;
                    }

                    collection.HeaderClickBehavior = ColumnHeaderClickBehavior.Nothing;
                }
            ));

        public static readonly DependencyProperty MarginProperty = FrameworkElement.MarginProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty PaddingProperty = Control.PaddingProperty.AddOwner(typeof(ColumnDefinitionCollection));
                
        public static readonly DependencyProperty ShowGridLinesProperty =
            DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(ColumnDefinitionCollection), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowHeaderProperty = ColumnDefinition.ShowHeaderProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        public static readonly DependencyProperty VerticalContentAlignmentProperty = ColumnDefinition.VerticalContentAlignmentProperty.AddOwner(typeof(ColumnDefinitionCollection));
        
        /// <summary>
        /// A single converter instance serves the GridLineVisibility binding of every column.
        /// </summary>
        private static readonly BooleanToVisibilityConverter _BoolToVisibilityConverter = new BooleanToVisibilityConverter();
        #endregion
    }
}
