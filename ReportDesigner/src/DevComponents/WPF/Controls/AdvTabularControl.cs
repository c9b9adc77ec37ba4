using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a control that presented tabular data.
    /// </summary>
    [DesignTimeVisible(false)]
    public abstract class AdvTabularControl : Control, IItemsControl, IColumnsOwner
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of AdvTabularControl.
        /// </summary>
        public AdvTabularControl()
        {
            // Handlers are registered with handledEventsToo set to true, so selection is tracked
            // even after a row, cell or column marks its event handled.
            AddHandler(AdvRowControl.SelectedEvent, new RoutedEventHandler(HandleRowSelected), true);
            AddHandler(AdvRowControl.UnselectedEvent, new RoutedEventHandler(HandleRowUnselected), true);
            AddHandler(AdvCellControl.SelectedEvent, new RoutedEventHandler(HandleCellSelected), true);
            AddHandler(AdvCellControl.UnselectedEvent, new RoutedEventHandler(HandleCellUnselected), true);
            AddHandler(ColumnPresenter.SelectedEvent, new RoutedEventHandler(HandleColumnSelected), true);
            AddHandler(ColumnPresenter.UnselectedEvent, new RoutedEventHandler(HandleColumnUnselected), true);
            // A weak handler lets the static style manager avoid keeping this control alive after
            // it leaves the tree.
            VisualStyleManager.VisualStyleChanged.AddHandler(new WeakEventHandler<EventArgs>(VisualStyleManager_VisualStyleChanged));
        }

        #endregion

        #region Abstract Members

        /// <summary>
        /// Gets the manager of the item containers.
        /// </summary>
        [Browsable(false)]
        public abstract ItemContainerManager ItemContainerManager { get; }

        /// <summary>
        /// Gets whether cells can be selected.
        /// </summary>
        protected internal abstract bool CellSelectInternal { get; }

        #endregion

        //>>> Routed Events

        #region SortByColumnRequestedEvent

        /// <summary>
        /// Identifies the SortByColumnRequested routed event.
        /// </summary>
        public static readonly RoutedEvent SortByColumnRequestedEvent = EventManager.RegisterRoutedEvent("SortByColumnRequested", RoutingStrategy.Bubble, typeof(SortByColumnRequestedEventHandler), typeof(AdvTabularControl));

        /// <summary>
        /// Occurs when a request to sort data by a specific column is encounltered.
        /// </summary>
        public event SortByColumnRequestedEventHandler SortByColumnRequested
        {
            add { AddHandler(SortByColumnRequestedEvent, value); }
            remove { RemoveHandler(SortByColumnRequestedEvent, value); }
        }

        #endregion

        #region SelectionChangedEvent

        /// <summary>
        /// Identifies the SelectionChanged routed event.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTabularControl));

        /// <summary>
        /// Occurs when the row or cell selection of an AdvTabularControl changes to SelectedItem for selected row, SelectedCell for selected cell or row/cell from SelectedItems.
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        #endregion

        #region ItemsChangedEvent

        /// <summary>
        /// Identifies the ItemsChanged routed event.
        /// </summary>
        public static readonly RoutedEvent ItemsChangedEvent = EventManager.RegisterRoutedEvent("ItemsChanged", RoutingStrategy.Bubble, typeof(ItemsChangedRoutedEventHandler), typeof(AdvTabularControl));

        /// <summary>
        /// Occurs when ItemsSource is set or when items are added/removed.
        /// </summary>
        public event ItemsChangedRoutedEventHandler ItemsChanged
        {
            add { AddHandler(ItemsChangedEvent, value); }
            remove { RemoveHandler(ItemsChangedEvent, value); }
        }

        #endregion

        internal event DependencyPropertyChangedEventHandler ColumnDefinitionsChanged;

        //>>> Routed Event handlers for item, column and cell

        #region Container Management

        /// <summary>
        /// Determines whether the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if the item is (or is eligible to be) its own container; otherwise, false.</returns>
        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AdvRowControl;
        }

        /// <summary>
        /// Creates or identifies the element used to display the given item.
        /// </summary>
        /// <returns>The element that is used to display the given item.</returns>
        protected virtual AdvRowControl GetContainerForItemOverride()
        {
            return new AdvRowControl();
        }

        /// <summary>
        /// Undoes the effects of the PrepareContainerForItemOverride method.
        /// </summary>
        /// <param name="container">The container element.</param>
        /// <param name="item">The item.</param>
        protected virtual void ClearContainerForItemOverride(AdvRowControl container, object item)
        {
            // Disconnect receives false here; the row releases the item it was connected to.
            container.Disconnect(false);
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="container">The record that is used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        protected virtual void PrepareContainerForItemOverride(AdvRowControl container, object item)
        {
            container.Connect(this, item);
        }

        /// <summary>
        /// Called from <see cref="M:System.Windows.Controls.ItemContainerGenerator.IsItemItsOwnContainer(System.Object)" /> to determine whether the item is (or is eligible to be) its own container.
        /// </summary>
        /// item
        /// <returns>true if the item is (or is eligible to be) its own container; otherwise, false.</returns>
        public bool IsItemItsOwnContainer(object item)
        {
            // An element that is its own container is detached from this control's logical tree
            // before the generator uses it.
            var result = IsItemItsOwnContainerOverride(item);
            if(result)
            {
                var child = item as DependencyObject;
                if(child != null && LogicalTreeHelper.GetParent(child) == this)
                {
                    RemoveLogicalChild(child);
                }
            }
            return result;
        }

        /// <summary>
        /// Called from ItemContainerGenerator.Generate(System.Object) to create the element
        /// that is used to display the specified item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        public FrameworkElement GetContainerForItem(object item)
        {
            var fe = item as FrameworkElement;
            if(fe != null)
            {
                // If the item is syntatically a FrameworkElement, it may be
                // part of the logical tree of the application. If that is the
                // case, we should remove it from the parent's logical tree
                // and use it as a container for itself.
                RemoveLogicalChild(item);

                // Only AdvTreeNode elements serve as their own container. Any other element gets a
                // new row.
                var node = item as AdvTreeNode;
                if(node != null)
                {
                    return node;
                }
            }
            return GetContainerForItemOverride();
        }

        /// <summary>
        /// Called from ItemContainerGenerator.ClearItemContainer(DependencyObject) to undo
        /// the effects of the PrepareContainerForItemOverride(DependencyObject, Object) method.
        /// </summary>
        /// <param name="container">The container element.</param>
        public void ClearContainer(FrameworkElement container)
        {
            // The container must be an AdvRowControl. Any other type throws an
            // InvalidCastException.
            var row = (AdvRowControl)container;
            ClearContainerForItemOverride(row, row.Item);
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="container">The element that's used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        public void PrepareContainer(FrameworkElement container, object item)
        {
            PrepareContainerForItemOverride((AdvRowControl)container, item);
        }

        /// <summary>
        /// Gets the collection used to generate the content of the control.
        /// </summary>
        /// <value>The content of AdvTabularControl.</value>
        public ItemsCollection Items
        {
            get
            {
                if(_Items == null)
                {
                    _Items = new ItemsCollection(this);
                    _Items.CollectionChanged += HandleItemsChanged;
                }
                return _Items;
            }
        }
        private ItemsCollection _Items;

        #endregion

        #region ScrollViewer

        /// <summary>
        /// Gets the ScrollViewer for the control.
        /// </summary>
        /// <remarks>Derived controls shouldn't depend on mutability of this property
        /// which isn't guaranteed due to template switching.</remarks>
        [Browsable(false)]
        public ScrollViewer ScrollViewer { get; private set; }

        #endregion

        #region ColumnsPresenter

        /// <summary>
        /// Gets the ColumnsPresenter.
        /// </summary>
        /// <remarks>Derived controls shouldn't depend on mutability of this property
        /// which isn't guaranteed due to template switching.</remarks>
        [Browsable(false)]
        public ColumnsPresenter ColumnsPresenter { get; private set; }

        #endregion

        #region ItemsHost

        /// <summary>
        /// Gets the panel used to host the items within an AdvTabularControl.
        /// </summary>
        [Browsable(false)]
        public Panel ItemsHost { get; internal set; }

        #endregion

        #region SelectedColumns

        /// <summary>
        /// Gets the collection of selected columns.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<ColumnDefinition> SelectedColumns
        {
            get
            {
                if(ColumnDefinitions == null)
                {
                    return Enumerable.Empty<ColumnDefinition>();
                }
                return ColumnDefinitions.Where(c => c.IsSelected);
            }
        }

        #endregion

        #region AllSelected

        /// <summary>
        /// Gets whether all rows (not items) are selected.
        /// </summary>
        public bool AllSelected
        {
            // This is true when every column is selected, whether or not it is selectable. It is
            // false when there are no definitions at all.
            get { return ColumnDefinitions != null && !ColumnDefinitions.Where(c => !c.IsSelected).HasItems(); }
        }

        #endregion

        #region LogicalExtent

        /// <summary>
        /// Gets the logical size of the ItemsHost.
        /// </summary>
        public virtual int LogicalExtent
        {
            get
            {
                // Without content scrolling, the extent is the item count. With it, the extent
                // height is in logical rows.
                if(ScrollViewer == null || !ScrollViewer.CanContentScroll) return Items.Count;
                return (int)ScrollViewer.ExtentHeight;
            }
        }

        #endregion

        #region SuppressCellVirtualization

        /// <summary>
        /// Gets or sets whether cell virtualization is suppressed.
        /// </summary>
        public bool SuppressCellVirtualization { get; set; }

        #endregion

        #region IsDataInitializing

        internal bool IsDataInitializing { get; private set; }

        #endregion

        #region Properties

        #region ActiveItem

        private static readonly DependencyPropertyKey ActiveItemPropertyKey =
            DependencyProperty.RegisterReadOnly("ActiveItem", typeof(object), typeof(AdvTabularControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the ActiveItem dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveItemProperty = ActiveItemPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets the active item.
        /// </summary>
        public object ActiveItem { get { return GetValue(ActiveItemProperty); } set { SetValue(ActiveItemPropertyKey, value); } }

        #endregion

        #region AlternationCount

        /// <summary>
        /// Identifies the AlternationCount dependency property.
        /// </summary>
        public static readonly DependencyProperty AlternationCountProperty =
            DependencyProperty.Register("AlternationCount", typeof(int), typeof(AdvTabularControl),
                new UIPropertyMetadata(0, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    // A new alternation count re-lays out containers from index 0 so that every
                    // row's AlternationIndex is recomputed.
                    var t = (AdvTabularControl)s;
                    ((TabularControlItemContainerManager)t.ItemContainerManager).UpdateLayout(0);
                }));

        /// <summary>
        /// Gets or sets the repeating count for setting AlternationIndex on items.
        /// </summary>
        [Category("View")]
        [Description("Determines repeating count for setting AlternationIndex on nodes.")]
        [Browsable(true)]
        public int AlternationCount
        {
            get { return (int)GetValue(AlternationCountProperty); }
            set { SetValue(AlternationCountProperty, value); }
        }

        #endregion

        #region ColumnDefinitions

        /// <summary>
        /// Identifies the ColumnDefinitions dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionsProperty =
            DependencyProperty.Register("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(AdvTabularControl),
                new PropertyMetadata((s, e) =>
                {
                    var t = (AdvTabularControl)s;
                    t.HandleColumnDefinitionsChanged((ColumnDefinitionCollection)e.OldValue, (ColumnDefinitionCollection)e.NewValue);
                }));

        /// <summary>
        /// Gets or sets the column definitions which define whether and how columns are presented.
        /// </summary>
        [Category("View")]
        [Description("Get or Set the column definitions which define whether and how columns are presented.")]
        [Browsable(true)]
        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); }
            set { SetValue(ColumnDefinitionsProperty, value); }
        }

        #endregion

        #region HasItems

        /// <summary>
        /// Identifies the HasItems dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey HasItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("HasItems", typeof(bool), typeof(AdvTabularControl),
                new UIPropertyMetadata(false, (s, e) =>
                {
                    var t = (AdvTabularControl)s;
                    t.GoToHasItemsState();
                }));

        /// <summary>
        /// Identifies the HasItems dependency property.
        /// </summary>
        public static readonly DependencyProperty HasItemsProperty = HasItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets whether items exist.
        /// </summary>
        [Browsable(false)]
        public bool HasItems { get { return (bool)GetValue(HasItemsProperty); } private set { SetValue(HasItemsPropertyKey, value); } }

        #endregion

        #region HighlightSelectedCellColumnHeader

        /// <summary>
        /// Identifies the HighlightSelectedCellColumnHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightSelectedCellColumnHeaderProperty =
            DependencyProperty.Register("HighlightSelectedCellColumnHeader", typeof(bool), typeof(AdvTabularControl),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether the column headers of selected cells are highlighted.
        /// </summary>
        [Category("View")]
        [Description("Determines whether the column headers of selected cells are highlighted.")]
        [Browsable(true)]
        public bool HighlightSelectedCellColumnHeader { get { return (bool)GetValue(HighlightSelectedCellColumnHeaderProperty); } set { SetCurrentValue(HighlightSelectedCellColumnHeaderProperty, value); } }

        #endregion

        #region HorizontalGridLineBrush

        /// <summary>
        /// Identifies the HorizontalGridLineBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalGridLineBrushProperty =
            DependencyProperty.Register("HorizontalGridLineBrush", typeof(Brush), typeof(AdvTabularControl));

        /// <summary>
        /// Gets or sets the Brush used for horizontal grid line.
        /// </summary>
        [Category("View")]
        [Description("The brush used for horizontal grid line.")]
        [Browsable(true)]
        public Brush HorizontalGridLineBrush { get { return (Brush)GetValue(HorizontalGridLineBrushProperty); } set { SetValue(HorizontalGridLineBrushProperty, value); } }

        #endregion

        #region HorizontalGridLineHeight

        /// <summary>
        /// Identifies the HorizontalGridLineHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalGridLineHeightProperty =
            DependencyProperty.Register("HorizontalGridLineHeight", typeof(double), typeof(AdvTabularControl),
                new PropertyMetadata(1.0));

        /// <summary>
        /// Gets or sets the height of the horizontal grid line.
        /// </summary>
        /// <value>The height of the horizontal grid line.</value>
        [Category("View")]
        [Description("The height of the horizontal grid line.")]
        [Browsable(true)]
        public double HorizontalGridLineHeight { get { return (double)GetValue(HorizontalGridLineHeightProperty); } set { SetValue(HorizontalGridLineHeightProperty, value); } }

        #endregion

        #region HotTrack

        /// <summary>
        /// Identifies the HotTrack dependency property.
        /// </summary>
        public static readonly DependencyProperty HotTrackProperty =
            DependencyProperty.Register("HotTrack", typeof(bool), typeof(AdvTabularControl),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether the Row with mouse over is highlighted.
        /// </summary>
        [Category("Behavior")]
        [Description("Determines whether the Row with mouse over is highlighted.")]
        [Browsable(true)]
        public bool HotTrack { get { return (bool)GetValue(HotTrackProperty); } set { SetValue(HotTrackProperty, value); } }

        #endregion

        #region IsDragDropEnabled

        /// <summary>
        /// Identifies the IsDragDropEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDragDropEnabledProperty =
            DependencyProperty.Register("IsDragDropEnabled", typeof(bool), typeof(AdvTabularControl),
                new UIPropertyMetadata(false, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    var uie = (UIElement)s;
                    var newValue = (bool)e.NewValue;
                    // AllowDrop and both drag roles always follow the single flag together.
                    uie.AllowDrop = newValue;
                    DragDrop.SetIsDragSource(uie, newValue);
                    DragDrop.SetIsDropTarget(uie, newValue);
                }));

        /// <summary>
        /// Gets or sets whether drag and drop is enabled.
        /// </summary>
        public bool IsDragDropEnabled { get { return (bool)GetValue(IsDragDropEnabledProperty); } set { SetCurrentValue(IsDragDropEnabledProperty, value); } }

        #endregion

        #region IsSelectionFocusAware

        /// <summary>
        /// Identifies the IsSelectionFocusAware dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectionFocusAwareProperty =
            DependencyProperty.Register("IsSelectionFocusAware", typeof(bool), typeof(AdvTabularControl),
                new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether highlighted item is grayed when the AdvTree does not have input focus.
        /// </summary>
        [Category("Behavior")]
        [Description("Determines whether highlighted item is grayed when the AdvTree control does not have input focus.")]
        [Browsable(true)]
        public bool IsSelectionFocusAware { get { return (bool)GetValue(IsSelectionFocusAwareProperty); } set { SetValue(IsSelectionFocusAwareProperty, value); } }

        #endregion

        #region ItemsSource

        /// <summary>
        /// Identifies the ItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AdvTabularControl),
                new UIPropertyMetadata(null, (s, e) =>
                {
                    var atc = (AdvTabularControl)s;
                    atc.HandleItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
                }));

        /// <summary>
        /// Gets or sets the source for the items which populate the Items collection.
        /// </summary>
        [Category("Behavior")]
        [Description("The source for the items which populate the Items collection.")]
        [Browsable(true)]
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetCurrentValue(ItemsSourceProperty, value); } }

        #endregion

        #region ItemContainerStyle

        /// <summary>
        /// Identifies the ItemContainerStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(AdvTabularControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the style for item containers.
        /// </summary>
        [Category("View")]
        [Description("The Style for item containers.")]
        [Browsable(true)]
        public Style ItemContainerStyle { get { return (Style)GetValue(ItemContainerStyleProperty); } set { SetCurrentValue(ItemContainerStyleProperty, value); } }

        #endregion

        #region ItemContainerStyleSelector

        /// <summary>
        /// Identifies the ItemContainerStyleSelector dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleSelectorProperty =
            DependencyProperty.Register("ItemContainerStyleSelector", typeof(StyleSelector), typeof(AdvTabularControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the custom style selector for item containers.
        /// </summary>
        [Browsable(false)]
        public StyleSelector ItemContainerStyleSelector { get { return (StyleSelector)GetValue(ItemContainerStyleSelectorProperty); } set { SetCurrentValue(ItemContainerStyleSelectorProperty, value); } }

        #endregion

        #region ScrollMode

        /// <summary>
        /// Identifies the ScrollMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ScrollModeProperty =
            DependencyProperty.Register("ScrollMode", typeof(ScrollMode), typeof(AdvTabularControl),
                new UIPropertyMetadata(ScrollMode.Normal));

        /// <summary>
        /// Gets or sets the scroll mode.
        /// </summary>
        public ScrollMode ScrollMode { get { return (ScrollMode)GetValue(ScrollModeProperty); } set { SetCurrentValue(ScrollModeProperty, value); } }

        #endregion

        #region SelectedCell

        /// <summary>
        /// Identifies the SelectedCell dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedCellProperty =
            DependencyProperty.Register("SelectedCell", typeof(AdvCellSelectionData), typeof(AdvTabularControl),
                new UIPropertyMetadata(null, (s, e) =>
                {
                    var t = (AdvTabularControl)s;
                    t.HandleSelectedCellChanged((AdvCellSelectionData)e.OldValue, (AdvCellSelectionData)e.NewValue);
                }));

        /// <summary>
        /// Gets or sets the selected cell.
        /// </summary>
        [Browsable(false)]
        public AdvCellSelectionData SelectedCell { get { return (AdvCellSelectionData)GetValue(SelectedCellProperty); } set { SetValue(SelectedCellProperty, value); } }

        #endregion

        #region SelectedCells

        /// <summary>
        /// Identifies the SelectedCells dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedCellsPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedCells", typeof(AdvCellSelectionDataCollection), typeof(AdvTabularControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the SelectedCells dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedCellsProperty = SelectedCellsPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the collection of selected cells.
        /// </summary>
        [Browsable(false)]
        public AdvCellSelectionDataCollection SelectedCells { get { return EnsureSelectedCells(); } }

        #endregion

        #region SelectedItem

        /// <summary>
        /// Identifies the SelectedItem dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(AdvTabularControl),
                new UIPropertyMetadata(null, (s, e) =>
                {
                    var t = (AdvTabularControl)s;
                    t.HandleSelectedItemChanged(e.OldValue, e.NewValue);
                }));

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        [Browsable(false)]
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        #endregion

        #region SelectedItems

        /// <summary>
        /// Identifies the SelectedItems dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedItems", typeof(IList), typeof(AdvTabularControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the SelectedItems dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = SelectedItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the list of selected items.
        /// </summary>
        [Browsable(false)]
        public IList SelectedItems
        {
            get { return EnsureSelectedItems(); }
        }

        #endregion

        #region SelectionMode

        /// <summary>
        /// Identifies the SelectionMode dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(AdvTabularControl),
                new UIPropertyMetadata(SelectionMode.Single, (s, e) =>
                {
                    var t = (AdvTabularControl)s;
                    t.HandleSelectionModeChanged((SelectionMode)e.OldValue, (SelectionMode)e.NewValue);
                }));

        /// <summary>
        /// Gets or sets whether multiple items can be selected.
        /// </summary>
        [Category("Behavior")]
        [Description("Determines whether multiple items can be selected.")]
        [Browsable(true)]
        public SelectionMode SelectionMode { get { return (SelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }

        #endregion

        #region ShowHorizontalGridLines

        /// <summary>
        /// Identifies the ShowHorizontalGridLines dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHorizontalGridLinesProperty =
            DependencyProperty.Register("ShowHorizontalGridLines", typeof(bool), typeof(AdvTabularControl),
                new UIPropertyMetadata(false, (s, e) =>
                {
                    var t = (AdvTabularControl)s;
                    t.EnsureHorizontalGridLineBrush();
                }));

        /// <summary>
        /// Gets or sets whether horizontal grid lines are shown.
        /// </summary>
        /// <value>Whether horizontal grid lines are shown.</value>
        [Category("View")]
        [Description("Determines whether horizontal grid lines are shown.")]
        [Browsable(true)]
        public bool ShowHorizontalGridLines { get { return (bool)GetValue(ShowHorizontalGridLinesProperty); } set { SetValue(ShowHorizontalGridLinesProperty, value); } }

        #endregion

        #region VirtualizingMode

        /// <summary>
        /// Identifies the VirtualizingMode dependency property.
        /// </summary>
        public static readonly DependencyProperty VirtualizingModeProperty =
            DependencyProperty.Register("VirtualizingMode", typeof(VirtualizingMode), typeof(AdvTabularControl),
                new UIPropertyMetadata(VirtualizingMode.None, (s, e) =>
                {
                    var atc = (AdvTabularControl)s;
                    // Recycling needs logical scrolling, so content scrolling is turned on when a
                    // scroll viewer exists. If the template is not applied yet, nothing is changed
                    // here.
                    if((VirtualizingMode)e.NewValue == VirtualizingMode.Recycling)
                    {
                        if(atc.ScrollViewer != null && !atc.ScrollViewer.CanContentScroll)
                        {
                            atc.ScrollViewer.CanContentScroll = true;
                        }
                    }
                }));

        /// <summary>
        /// Gets or sets whether virtualization is enabled.
        /// </summary>
        [Category("Performance")]
        [Description("Determines whether virtualization is enabled.")]
        [Browsable(true)]
        public VirtualizingMode VirtualizingMode { get { return (VirtualizingMode)GetValue(VirtualizingModeProperty); } set { SetValue(VirtualizingModeProperty, value); } }

        #endregion

        #region VisualStyle

        /// <summary>
        /// Identifies the VisualStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStyleProperty =
            DependencyProperty.Register("VisualStyle", typeof(VisualStyle), typeof(AdvTabularControl),
                new PropertyMetadata(VisualStyle.Default, (s, e) =>
                {
                    VisualStyleManager.SetVisualStyle(s, (VisualStyle)e.NewValue);
                }));

        /// <summary>
        /// Gets or sets the visual style.
        /// </summary>
        [Category("View")]
        [Description("Sets one of the built-in visual styles.")]
        [Browsable(true)]
        public VisualStyle VisualStyle { get { return (VisualStyle)GetValue(VisualStyleProperty); } set { SetValue(VisualStyleProperty, value); } }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Find template parts.
            base.OnApplyTemplate();
            _IsTemplateApplied = true;
            // A host assigned earlier, for example by the panel itself, is kept. Only a missing
            // one is looked up by name.
            if(ItemsHost == null)
            {
                ItemsHost = GetTemplateChild("ItemsHost") as AdvTabularControlPanel;
            }
            ScrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;

            if(ScrollViewer == null)
            {
                // A template without a named ScrollViewer falls back to the first one found among
                // its descendants.
                ScrollViewer = this.GetFirstDescendent<ScrollViewer>(null);
            }

            // The presenter is wired only when both the template part and ColumnDefinitions exist.
            // PrepareColumnDefinitions calls this again for a collection set later.
            EnsureColumnsPresenter();

            if(IsDataInitializing)
            {
                VisualStateManager.GoToState(this, "DataInitializing", true);
            }

            UpdateVisualStyle();
        }

        /// <summary>
        /// Called before the PreviewGotKeyboardFocus event occurs.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            var row = e.OriginalSource as AdvRowControl;
            if(row == null)
            {
                // Focus inside a cell or editor is traced up to its row. ActiveItem becomes null
                // when the focus is outside any row.
                row = ((DependencyObject)e.OriginalSource).GetVisualParent<AdvRowControl>(null, true);
            }
            ActiveItem = row == null ? null : row.Item;
            base.OnPreviewGotKeyboardFocus(e);
        }

        /// <summary>
        /// Returns the index for a given item
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>items index</returns>
        public virtual int IndexFromItem(object item)
        {
            return ItemContainerManager.IndexFromItem(item);
        }

        /// <summary>
        /// Returns the index of the item contained in the element.
        /// </summary>
        /// <param name="row">row</param>
        /// <returns>items index</returns>
        public virtual int IndexFromContainer(AdvRowControl row)
        {
            return ItemContainerManager.IndexFromContainer(row);
        }

        /// <summary>
        /// Get the container at the given index
        /// </summary>
        /// <param name="index">Index of container</param>
        /// <param name="create">Create container if not realized</param>
        /// <returns>Container Row</returns>
        public virtual AdvRowControl ContainerFromIndex(int index, bool create = false)
        {
            return ItemContainerManager.ContainerFromIndex(index, create) as AdvRowControl;
        }

        /// <summary>
        /// Get the container for the given item
        /// </summary>
        /// <param name="item">Item Object</param>
        /// <param name="create">Create container if not realized</param>
        /// <returns>Container Row</returns>
        public virtual AdvRowControl ContainerFromItem(object item, bool create = false)
        {
            return ItemContainerManager.ContainerFromItem(item, create) as AdvRowControl;
        }

        /// <summary>
        /// Scrolls a container into view given its index.
        /// </summary>
        /// <param name="index">target index</param>
        public double BringIntoView(int index)
        {
            var panel = ItemsHost as AdvTabularControlPanel;
            if(panel == null) return 0d;
            return panel.BringIntoView(index);
        }

        /// <summary>
        /// Scrolls a container into view given item.
        /// </summary>
        /// <param name="item">target item</param>
        public double BringIntoView(object item)
        {
            return BringIntoView(IndexFromItem(item));
        }

        /// <summary>
        /// Scrolls a container into view given row.
        /// </summary>
        /// <param name="container">target row</param>
        public double BringIntoView(AdvRowControl container)
        {
            return BringIntoView(IndexFromContainer(container));
        }

        /// <summary>
        /// Scrolls into view the row starting at the given column.
        /// </summary>
        /// <param name="column">column</param>
        /// <returns></returns>
        public double BringIntoView(ColumnDefinition column)
        {
            var panel = ItemsHost as AdvTabularControlPanel;
            if(panel == null) return 0d;
            return panel.BringIntoView(column);
        }

        /// <summary>
        /// Pins an item so it is always visible.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="pin"></param>
        public void PinItem(object item, RowPin pin)
        {
            if(ItemsHost == null)
            {
                // With no items host yet, the template has not been applied, so the pin is retried
                // at ContextIdle. The retry repeats until a host exists.
                Dispatcher.BeginInvoke(new Action<object, RowPin>(PinItem), DispatcherPriority.ContextIdle, item, pin);
                return;
            }
            // The container is created when it is not realized, so an off-screen item can still be
            // pinned.
            var row = (AdvRowControl)ItemContainerManager.ContainerFromItem(item, true);
            if(row == null) return;
            row.Pin = pin;
        }

        /// <summary>
        /// Sorts by a column, optionally adding it to existing sort.
        /// </summary>
        /// <param name="column">The column to sort.</param>
        /// <param name="direction">The direction to sort.</param>
        public virtual void SortByColumn(ColumnDefinition column, ListSortDirection direction)
        {
            if(ColumnDefinitions == null)
            {
                throw new InvalidOperationException("Cannot sort by column because ColumnDefinitions is null");
            }
            // Unsortable columns are ignored. When an external handler handles the request, the
            // column's own sort state is not touched.
            if(column.ColumnSort == ColumnSort.Unsortable || RaiseSortByColumnRequested(column, column.GetPropertyNameForSortDescription(), direction)) return;

            // Priority 1 makes this column the primary sort key.
            column.ColumnSort = direction == ListSortDirection.Ascending ? ColumnSort.Ascending : ColumnSort.Descending;
            column.SortPriorityLevel = 1;
        }

        /// <summary>
        /// Clears the selection and selected items of their selection data.
        /// </summary>
        public void ClearSelection()
        {
            ClearSelection(true, true, true);
        }

        /// <summary>
        /// Clears the selection and selected items of their selection data.
        /// </summary>
        /// <param name="includeItems">includes items and rows</param>
        /// <param name="includeCells">includes cells</param>
        /// <param name="includeColumns">includes columns</param>
        private void ClearSelection(bool includeItems, bool includeCells, bool includeColumns)
        {
            if(includeItems)
            {
                SelectedItem = null;
                // Raw property values are read so that clearing does not create empty selection
                // collections.
                var si = GetValue(SelectedItemsProperty) as IList;
                if(si != null) si.Clear();
            }
            if(includeCells)
            {
                SelectedCell = null;
                var sc = GetValue(SelectedCellsProperty) as IList;
                if(sc != null) sc.Clear();
            }
            if(includeColumns)
            {
                // SelectedColumns is a live filter over the definitions. It is read again as each
                // column is unselected, so a flag change made inside the loop changes what later
                // steps see.
                foreach(var c in SelectedColumns)
                {
                    c.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Selects all rows.
        /// </summary>
        public void SelectAll()
        {
            var changed = false;
            // The flag is held while columns are flagged, so each column's Selected event does not
            // clear row and cell selection or raise its own SelectionChanged.
            _UpdatingSelection = true;
            foreach(var c in ColumnDefinitions)
            {
                if(!c.IsSelectable || c.IsSelected) continue;

                c.IsSelected = true;
                changed = true;
            }
            _UpdatingSelection = false;

            // SelectionChanged is raised once, and only if at least one selectable column changed.
            // ColumnDefinitions must not be null here.
            if(!changed) return;

            OnSelectionChanged();
        }

        /// <summary>
        /// Performs internal operations when the handler for VisualStyleChanged event is executed.
        /// </summary>
        protected virtual void UpdateVisualStyle()
        {
        }

        /// <summary>
        /// Whether the control template has been applied.
        /// </summary>
        protected bool _IsTemplateApplied;
        private bool _UpdatingSelection;

        /// <summary>
        /// Gets the existing rows.
        /// </summary>
        protected internal virtual IEnumerable<AdvRowControl> ExistingRows
        {
            get
            {
                return Items.HasItems && ItemContainerManager != null
                    ? ItemContainerManager.RealizedContainers.Cast<AdvRowControl>()
                    : Enumerable.Empty<AdvRowControl>();
            }
        }

        /// <summary>
        /// Whether the specified cell can be added to the selected cell set.
        /// </summary>
        /// <param name="selectedCell">The cell that is the candidate to add to the set.</param>
        /// <returns>true to allow it.</returns>
        protected virtual bool CanAddtoCurrentSelection(AdvCellControl selectedCell)
        {
            return selectedCell.IsSelectable;
        }

        /// <summary>
        /// Whether the specified row can be added to the selected rows.
        /// </summary>
        /// <param name="selectedRow">The row that is the candidate to add to the selection.</param>
        /// <returns>true to allow it.</returns>
        protected virtual bool CanAddtoCurrentSelection(AdvRowControl selectedRow)
        {
            return true;
        }

        /// <summary>
        /// Extends the selection from the current selected row to the specified row.
        /// </summary>
        /// <param name="selectedRow">The row to which to extend selection.</param>
        protected internal virtual void DoExtendedSelection(AdvRowControl selectedRow)
        {
            // The flag stays raised for the whole range walk. Setting IsSelected on each realized
            // row raises AdvRowControl.SelectedEvent, and HandleRowSelected would otherwise clear
            // the cell and column selection and reset SelectedItems to a single row on every step.
            // SelectionChanged is raised once, from UpdateSelectedItems.
            _UpdatingSelection = true;
            var rowIndex = IndexFromContainer(selectedRow);
            // With no anchor yet, the clicked row becomes the anchor, so the range below holds
            // just that row. Because the flag is raised, HandleSelectedItemChanged does not raise
            // SelectionChanged here.
            if(SelectedItem == null)
            {
                SelectedItem = selectedRow.Item;
            }
            // The anchor is SelectedItem, not the most recently clicked row. Repeated extensions
            // therefore always grow or shrink from the same starting item.
            var selectedItemIndex = IndexFromItem(SelectedItem);
            var newSelection = new List<object>();
            // The new selection is ordered from the lower index to the higher. For example, an
            // anchor at 7 and a click at 3 gives items 3, 4, 5, 6, 7. Both endpoints are added
            // explicitly, and the loop covers only the rows strictly between them.
            if(rowIndex < selectedItemIndex)
            {
                newSelection.Add(selectedRow.Item);
                for(var i = rowIndex + 1; i < selectedItemIndex; i++)
                {
                    // Rows between the endpoints are looked up without creating containers. A
                    // virtualized row that has no container is still added by item, so it shows as
                    // selected once it is realized and checked against SelectedItems.
                    var je = ContainerFromIndex(i, false);
                    if(je != null)
                    {
                        je.IsSelected = true;
                        newSelection.Add(je.Item);
                    }
                    else
                    {
                        newSelection.Add(ItemContainerManager.ItemFromIndex(i));
                    }
                }
                newSelection.Add(SelectedItem);
            }
            else if(rowIndex > selectedItemIndex)
            {
                // The mirror case: anchor at 3 and click at 7 gives 3, 4, 5, 6, 7, anchor first.
                newSelection.Add(SelectedItem);
                for(var i = selectedItemIndex + 1; i < rowIndex; i++)
                {
                    var je = ContainerFromIndex(i, false);
                    if(je != null)
                    {
                        je.IsSelected = true;
                        newSelection.Add(je.Item);
                    }
                    else
                    {
                        newSelection.Add(ItemContainerManager.ItemFromIndex(i));
                    }
                }
                newSelection.Add(selectedRow.Item);
            }
            else
            {
                // Extending onto the anchor row itself leaves a one-item selection.
                newSelection.Add(selectedRow.Item);
            }

            // This updates SelectedItems by difference, so items already selected raise no
            // Remove/Add pair. It raises SelectionChanged once before the flag is lowered.
            UpdateSelectedItems(newSelection);
            _UpdatingSelection = false;
        }

        /// <summary>
        /// Extends the selection to include the specified cell replacing selected cells between the current selected cell and the specified cell.
        /// </summary>
        /// <param name="extendTo">The row to which to extend selection.</param>
        protected internal virtual void DoExtendedSelection(AdvCellControl extendTo)
        {
            // The flag is raised for the same reason as in the row overload: each cell.IsSelected
            // change would otherwise reach HandleCellSelected and collapse the selection to that
            // one cell.
            _UpdatingSelection = true;
            var newSelection = new AdvCellSelectionDataCollection();
            var currentSelection = SelectedCells;

            var extendToData = new AdvCellSelectionData(extendTo);
            // The first extension with no anchor makes the target cell the anchor.
            if(SelectedCell == null)
            {
                SelectedCell = extendToData;
            }

            // Only an existing multi-cell selection produces a rectangle. With an empty
            // SelectedCells, the result is just the target cell, added below.
            if(currentSelection.Count > 0)
            {
                // Get the start/end indexes for extended selection.
                var currentRowIndex = IndexFromItem(SelectedCell.RowItem);
                // Column positions come from the definitions' IndexInParent, while rows come from
                // item indexes. The rectangle spans anchor column to target column and anchor row
                // to target row, in either direction.
                var currentCellIndex = SelectedCell.Definition.IndexInParent;
                var rowIndex = IndexFromContainer(extendTo.ParentRow);
                var cellIndex = extendTo.CellDefinition.IndexInParent;
                var rowIndexForExtension = currentRowIndex;
                // Rows are walked from the anchor row toward the target row, including both. For
                // example, anchor row 5 and target row 2 visits 5, 4, 3, 2. Containers are created
                // when missing so that every row can supply its cells.
                do
                {
                    var row = ContainerFromIndex(rowIndexForExtension, true);
                    // A row that cannot be produced ends the walk early. Rows beyond it are left
                    // out of the rectangle.
                    if(row == null) break;

                    foreach(var cell in row.Cells)
                    {
                        // IsInbetween is inclusive at both ends. For example, columns 4 and 1
                        // select cell indexes 1 through 4.
                        if(IsInbetween(cell.IndexInRow, currentCellIndex, cellIndex) && CanAddtoCurrentSelection(cell))
                        {
                            cell.IsSelected = true;
                            newSelection.Add(new AdvCellSelectionData(cell));
                        }
                    }

                    // The walk direction is fixed by comparing the anchor row with the target row.
                    // When they are equal, the else branch decrements once and stops, so a single
                    // row is visited.
                    if(currentRowIndex < rowIndex)
                    {
                        rowIndexForExtension++;
                        if(rowIndexForExtension > rowIndex) break;
                    }
                    else
                    {
                        rowIndexForExtension--;
                        if(rowIndexForExtension < rowIndex) break;
                    }
                } while(true);
            }

            // The target cell is always added last, even when it is not selectable or its row was
            // never reached.
            newSelection.Add(extendToData);

            UpdateSelectedCells(newSelection);
            _UpdatingSelection = false;
        }

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        /// <summary>
        /// Raises the ItemsChangedEvent event.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnItemsChanged(ItemsChangedRoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Called in response to the change of SelectedItem.
        /// </summary>
        /// <param name="oldSelectedItem">The previous selected item.</param>
        /// <param name="newSelectedItem">The current selected item.</param>
        /// <param name="selectedRow">The current selected row.</param>
        protected virtual void OnSelectedItemChanged(object oldSelectedItem, object newSelectedItem, AdvRowControl selectedRow)
        {

        }

        /// <summary>
        /// Called in response to the change of SelectedCell.
        /// </summary>
        /// <param name="oldSelectedCellData">The previous selected cell.</param>
        /// <param name="newSelectedCellData">The current selected cell.</param>
        /// <param name="selectedCell">The current selected cell.</param>
        protected virtual void OnSelectedCellChanged(AdvCellSelectionData oldSelectedCellData, AdvCellSelectionData newSelectedCellData, AdvCellControl selectedCell)
        {
        }

        /// <summary>
        /// Makes sure current selection candidates are still valid.  Clears them if not valid.
        /// </summary>
        protected virtual void VerifySelection()
        {
            if(SelectionMode != SelectionMode.Single)
            {
                // In multi-select modes, the lists are walked backwards so that RemoveAt does not
                // shift entries still to be checked. An anchor that is removed is also cleared.
                for(var i = SelectedItems.Count - 1; i >= 0; i--)
                {
                    if(!Items.Contains(SelectedItems[i]))
                    {
                        if(SelectedItem == SelectedItems[i])
                        {
                            SelectedItem = null;
                        }
                        SelectedItems.RemoveAt(i);
                    }
                }

                for(var i = SelectedCells.Count - 1; i >= 0; i--)
                {
                    var sc = SelectedCells[i];
                    if(!Items.Contains(sc.RowItem))
                    {
                        // Remove selection values from selected cell and cell in selected cells.
                        if(ReferenceEquals(SelectedCell, sc))
                        {
                            SelectedCell = null;
                        }
                        SelectedCells.RemoveAt(i);
                    }
                }
            }

            // This applies in every mode: an anchor whose row item is gone is dropped.
            if(SelectedItem != null && !Items.Contains(SelectedItem))
            {
                SelectedItem = null;
            }

            if(SelectedCell != null && !Items.Contains(SelectedCell.RowItem))
            {
                SelectedCell = null;
            }
        }

        /// <summary>
        /// Prepares a column definition collection.
        /// </summary>
        /// <param name="oldCollection">The previous collection.</param>
        /// <param name="newCollection">The current collection.</param>
        protected virtual void PrepareColumnDefinitions(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
        {
            if(oldCollection != null)
            {
                // Old collection may be generated so there's no need to keep it in logical tree.
                RemoveLogicalChild(oldCollection);
                oldCollection.ClearValue(FrameworkContentElement.DataContextProperty);
            }
            if(newCollection != null)
            {
                AddLogicalChild(newCollection);

                // DataContext is bound only when the collection has none of its own, so an
                // explicitly set context wins.
                if(DependencyExtensions.IsUnsetValue(FrameworkContentElement.DataContextProperty, newCollection, true))
                {
                    newCollection.Bind(FrameworkContentElement.DataContextProperty, this, DataContextProperty, BindingMode.OneWay);
                }

                newCollection.SelectionMode = SelectionMode;

                // The control's border brush flows into the columns only when the control has one
                // and the collection does not.
                if(!DependencyExtensions.IsUnsetValue(BorderBrushProperty, this, true) && DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.BorderBrushProperty, newCollection, true))
                {
                    // Restore the brush from definition if needed.
                    newCollection.Bind(ColumnDefinitionCollection.BorderBrushProperty, this, BorderBrushProperty, BindingMode.OneWay);
                }

                // Sorting of Items follows the collection's sort descriptions. Removing the
                // columns removes the effective sort.
                Items.SetEffectiveSortDescriptions(newCollection.SortDescriptions);
                EnsureColumnsPresenter();
            }
            else
            {
                Items.SetEffectiveSortDescriptions(null);
            }
        }

        internal bool IsRowVisible(AdvRowControl row)
        {
            // A row counts as visible when its top-left corner, translated into the scroll viewer,
            // falls within this control.
            return this.IsPointWithin(row.TranslatePoint(new Point(), ScrollViewer), null);
        }

        internal bool RaiseSortByColumnRequested(ColumnDefinition column, string path, ListSortDirection direction)
        {
            var arg = new SortByColumnRequestedEventArgs(SortByColumnRequestedEvent, column, path, direction, this);
            RaiseEvent(arg);
            // A handler that marks the event handled takes over sorting. The caller then leaves
            // the column sort state unchanged.
            return arg.Handled;
        }

        /// <summary>Returns the row sibling to the <paramref name="currentRow"/>, using the given keyboard navigation mode.</summary>
        /// <returns>The item sibling to the given item.</returns>
        /// <param name="currentRow">The starting row from which to find the next.</param>
        /// <param name="direction">The direction of navigation.</param>
        /// <param name="navigationMode">The keyboard navigation mode.</param>
        protected internal virtual AdvRowControl GetNextRowForKeyboardNavigation(AdvRowControl currentRow, NavigationDirection direction, KeyboardNavigationMode navigationMode)
        {
            // Only Down moves forward. Every other direction is treated as up.
            var index = IndexFromContainer(currentRow);
            var nextIndex = direction == NavigationDirection.Down ? index + 1 : index - 1;
            var extent = LogicalExtent;
            // Past either end, the keyboard navigation mode decides: Once stays on the row, Cycle
            // and Contained wrap to the opposite end, and other modes hand focus to the next
            // element in the window.
            if(nextIndex < 0 || nextIndex >= extent)
            {
                switch(navigationMode)
                {
                    case KeyboardNavigationMode.Once:
                        return currentRow;
                    case KeyboardNavigationMode.Cycle:
                    case KeyboardNavigationMode.Contained:
                        // The wrap target uses the extent, which is in rows only when content
                        // scrolling is on. Otherwise it is the item count.
                        nextIndex = direction == NavigationDirection.Down ? 0 : LogicalExtent - 1;
                        break;
                    default:
                        ((UIElement)this.GetVisualRoot()).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        return null;
                }
            }

            // The control scrolls only when the current row is on screen. If the scroll actually
            // moved, the dispatcher is pumped to ContextIdle so that the target container is laid
            // out before it is fetched.
            if(IsRowVisible(currentRow))
            {
                if(BringIntoView(nextIndex) != 0d)
                {
                    DispatcherHelper.WaitForPriority(DispatcherPriority.ContextIdle);
                }
            }
            // The container is created if needed, so navigation into unrealized rows returns a
            // row.
            return ContainerFromIndex(nextIndex, true);
        }

        internal bool ShouldCellBeSelected(AdvCellControl cell)
        {
            // Cells never show as selected when the derived control disables cell selection,
            // whatever the selection data says.
            if(!CellSelectInternal) return false;

            if(SelectionMode == SelectionMode.Single)
            {
                return SelectedCell != null && SelectedCell.IsEqual(cell);
            }
            // Reading the raw property value avoids creating the collection during container
            // preparation.
            var selectedCells = (AdvCellSelectionDataCollection)GetValue(SelectedCellsProperty);
            return selectedCells != null && selectedCells.Contains(cell);
        }

        internal bool ShouldRowBeSelected(AdvRowControl row)
        {
            if(SelectionMode == SelectionMode.Single)
            {
                var selectedItem = SelectedItem;
                return selectedItem != null && row.Item == selectedItem;
            }
            // The raw value is read so that an untouched SelectedItems is not created. Rows
            // compare by reference to the item.
            var selectedItems = (ObservableCollection<object>)GetValue(SelectedItemsProperty);
            if(selectedItems != null && selectedItems.Count > 0)
            {
                foreach(var si in selectedItems)
                {
                    if(row.Item == si) return true;
                }
            }
            return false;
        }

        #endregion

        //>>> Helpers and Event Handlers

        #region General

        void VisualStyleManager_VisualStyleChanged(object sender, EventArgs e)
        {
            UpdateVisualStyle();
        }

        private static bool IsInbetween(int value, int a, int b)
        {
            // The test is inclusive on both bounds and does not depend on argument order. For
            // example, (3, 5, 1) and (3, 1, 5) are both true, and 5 with bounds 1 and 5 is also
            // true.
            if(a < b) return value >= a && !(value > b);
            return value >= b && !(value > a);
        }

        #endregion

        #region Sources and containers

        /// <summary>
        /// Clears current and selected items.
        /// </summary>
        protected virtual void HandleItemsSourceChanged(IEnumerable oldList, IEnumerable newList)
        {
            // A new source makes any previous selection meaningless, so it is cleared before the
            // items are swapped.
            ClearSelection();
            Items.SetSourceCollection(newList);
            var virtualizing = newList as VirtualizingCollection;
            // While a virtualizing source is still loading, the control shows the DataInitializing
            // state. It also subscribes until the source reports IsInitializing, and that handler
            // unsubscribes itself.
            if(virtualizing != null && virtualizing.IsInitializing)
            {
                virtualizing.PropertyChanged += HandleVirtualizingCollectionPropertyChanged;
                IsDataInitializing = true;
                // Before the template is applied, the state change is deferred. OnApplyTemplate
                // checks IsDataInitializing and enters the state then.
                if(_IsTemplateApplied)
                {
                    VisualStateManager.GoToState(this, "DataInitializing", true);
                }
            }
            // A synthetic Reset updates HasItems, raises ItemsChanged and schedules selection
            // verification, as for any collection change.
            HandleItemsChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            // Horizontal scroll data is recomputed only when no column has a user-set pixel width.
            // Auto-sized columns depend on the new data. The recomputation is deferred to
            // ContextIdle so that layout of the new rows runs first.
            if(ColumnDefinitions != null && !ColumnDefinitions.Items.Where(c => c.HasUserSetPixelWidth).HasItems())
            {
                var panel = ItemsHost as AdvTabularControlPanel;
                if(panel != null)
                {
                    Dispatcher.BeginInvoke(new Action<bool>(panel.InvalidateHorizontalScrollData), DispatcherPriority.ContextIdle, true);
                }
            }
        }

        private void HandleVirtualizingCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsInitializing change ends the loading state. Other property changes are
            // ignored, and the subscription stays in place until that change arrives.
            if(e.PropertyName != "IsInitializing") return;

            IsDataInitializing = false;

            var items = (VirtualizingCollection)sender;
            items.PropertyChanged -= HandleVirtualizingCollectionPropertyChanged;
            VisualStateManager.GoToState(this, "DataInitialized", true);
        }

        private void HandleItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Elements added directly to Items, rather than through ItemsSource, become logical
            // children so that they inherit resources and DataContext.
            if(Items.UsingInternalCollection && e.Action == NotifyCollectionChangedAction.Add)
            {
                var newElements = e.NewItems.OfType<FrameworkElement>();
                foreach(var fe in newElements)
                {
                    AddLogicalChild(fe);
                }
            }
            HasItems = Items.HasItems;
            var args = new ItemsChangedRoutedEventArgs(ItemsChangedEvent, e, this);
            // ItemsChanged is posted at Send priority rather than raised inline, so handlers run
            // after the collection change notification has finished.
            Dispatcher.BeginInvoke(new Action<ItemsChangedRoutedEventArgs>(OnItemsChanged), DispatcherPriority.Send, args);
            // Verification is deferred to ApplicationIdle. A burst of changes settles first, and
            // an item that is removed and then re-added keeps its selection.
            Dispatcher.BeginInvoke(new Action(VerifySelection), DispatcherPriority.ApplicationIdle);
        }

        #endregion

        #region SelectedItems
        /// <summary>
        /// Replaces the current selection with the new selection, only altering what differs between the two.
        /// </summary>
        /// <param name="newSelectedItems">The new items to add to the selection.</param>
        private void UpdateSelectedItems(IList newSelectedItems)
        {
            var selection = SelectedItems;
            // Removals walk backwards so that indexes stay valid. Additions keep the order of the
            // new list, and items already present are not re-added, so they raise no notification.
            for(var i = selection.Count - 1; i >= 0; i--)
            {
                if(!newSelectedItems.Contains(selection[i]))
                {
                    selection.RemoveAt(i);
                }
            }
            foreach(var item in newSelectedItems)
            {
                if(!selection.Contains(item))
                {
                    selection.Add(item);
                }
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Replaces the current selected cells collection with the new collection, only altering what differs between the two.
        /// </summary>
        /// <param name="newSelectedCells">The new cells data to add to the selected cells.</param>
        private void UpdateSelectedCells(AdvCellSelectionDataCollection newSelectedCells)
        {
            // The flag is held around the diff so that the Add and Remove notifications mark cells
            // without each one raising SelectionChanged. The single event is raised at the end.
            _UpdatingSelection = true;
            var selection = SelectedCells;
            for(var i = selection.Count - 1; i >= 0; i--)
            {
                if(!newSelectedCells.Contains(selection[i]))
                {
                    selection.RemoveAt(i);
                }
            }
            foreach(var celldata in newSelectedCells)
            {
                if(!selection.Contains(celldata))
                {
                    selection.Add(celldata);
                }
            }
            OnSelectionChanged();
            _UpdatingSelection = false;
        }

        /// <summary>
        /// Finds exising cell or null.
        /// </summary>
        /// <returns>The existing cell or null.</returns>
        /// <param name="cellData"></param>
        private AdvCellControl FindExistingCell(AdvCellSelectionData cellData)
        {
            // Only realized rows are searched. An unrealized cell yields null, and the row's own
            // preparation applies its state later.
            var row = ItemContainerManager.ContainerFromItem(cellData.RowItem, false) as AdvRowControl;
            return row == null ? null : row.GetCell(cellData.Definition);
        }

        #endregion

        #region RoutedEvent handlers

        /// <summary>
        /// Handles selection/deselection sequence for AdvRowControl TryToggle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleRowSelected(object sender, RoutedEventArgs e)
        {
            // Events caused by the control's own updates are ignored, so only a user or external
            // toggle of a row drives the selection state.
            if(_UpdatingSelection) return;

            var row = (AdvRowControl)e.OriginalSource;
            // The handler is registered with handledEventsToo, so rows of a nested table also
            // bubble up here. Only rows owned by this table are processed.
            if(row.ParentTable != this) return;

            // Row, cell and column selection are mutually exclusive. Selecting a row drops any
            // cell and column selection, but keeps the item selection.
            ClearSelection(false, true, true);

            // In Multiple mode, SelectedItem keeps its first item once set. In Single and Extended
            // modes, it follows the last row selected.
            if(SelectedItem == null || SelectionMode == SelectionMode.Single || SelectionMode == SelectionMode.Extended)
            {
                if(SelectedItem != row.Item)
                {
                    SelectedItem = row.Item;
                }
            }

            // A plain row select in Extended mode restarts the range from this row. Range growth
            // goes through DoExtendedSelection instead.
            if(SelectionMode == SelectionMode.Extended)
            {
                SelectedItems.Clear();
                SelectedItems.Add(row.Item);
            }
            else if(SelectionMode == SelectionMode.Multiple)
            {
                var si = SelectedItems;
                // Multiple mode appends. A derived rule from CanAddtoCurrentSelection can force a
                // fresh selection. The base rule always allows appending, so this clear runs only
                // in overrides.
                if(si.Count > 0 && !CanAddtoCurrentSelection(row))
                {
                    si.Clear();
                }
                si.Add(row.Item);
            }
        }

        private void HandleRowUnselected(object sender, RoutedEventArgs e)
        {
            if(_UpdatingSelection) return;

            var row = (AdvRowControl)e.OriginalSource;
            if(row.ParentTable != this) return;

            // Single mode keeps no list. Unselecting any row other than the current one is
            // ignored.
            if(SelectionMode == SelectionMode.Single)
            {
                if(SelectedItem != row.Item) return;
                SelectedItem = null;
                return;
            }

            var si = SelectedItems;
            if(!si.Contains(row.Item)) return;

            si.Remove(row.Item);
            // When the removed row was the anchor, the first remaining item takes over.
            // SelectedItem becomes null only when nothing is left.
            if(SelectedItem != row.Item) return;

            if(si.Count > 0)
            {
                SelectedItem = si[0];
                return;
            }
            SelectedItem = null;
        }

        private void HandleCellSelected(object sender, RoutedEventArgs e)
        {
            if(_UpdatingSelection) return;

            var cell = (AdvCellControl)e.OriginalSource;
            // Only cells whose row belongs to this table are handled, because nested tables bubble
            // through the same handler.
            if(cell.ParentRow.ParentTable != this) return;

            // Selecting a cell drops row and column selection but keeps the other selected cells.
            ClearSelection(true, false, true);

            var data = new AdvCellSelectionData(cell);
            if(SelectedCell == null || SelectionMode == SelectionMode.Single || SelectionMode == SelectionMode.Extended)
            {
                // Selection data is compared by value through IsEqual, so reselecting the same
                // cell does not replace SelectedCell or fire its change handler.
                if(SelectedCell == null || !SelectedCell.IsEqual(cell))
                {
                    SelectedCell = data;
                }
            }

            if(SelectionMode == SelectionMode.Extended)
            {
                SelectedCells.Clear();
                SelectedCells.Add(data);
            }
            else if(SelectionMode == SelectionMode.Multiple)
            {
                var sc = SelectedCells;
                // This mirrors the row case: a derived rule can refuse to extend, and the set
                // restarts with this cell. The base rule refuses cells that are not selectable.
                if(sc.Count > 0 && !CanAddtoCurrentSelection(cell))
                {
                    sc.Clear();
                }
                sc.Add(data);
            }
        }

        private void HandleCellUnselected(object sender, RoutedEventArgs e)
        {
            if(_UpdatingSelection) return;

            var cell = (AdvCellControl)e.OriginalSource;
            if(cell.ParentRow.ParentTable != this) return;

            // SelectedCell is cleared in every mode. In Single mode nothing else is tracked.
            if(SelectedCell != null && SelectedCell.IsEqual(cell))
            {
                SelectedCell = null;
            }

            if(SelectionMode == SelectionMode.Single) return;

            var sc = SelectedCells;
            // Entries are located by IsEqual rather than by reference, because each selection
            // creates a new data object.
            var data = sc.Where(c => c.IsEqual(cell)).FirstOrDefault();
            if(data == null) return;

            sc.Remove(data);
        }

        private void HandleColumnSelected(object sender, RoutedEventArgs e)
        {
            if(_UpdatingSelection) return;

            // Selecting a column drops row and cell selection. SelectionChanged is raised
            // directly, because column state lives on the definitions and is not held in a
            // collection here.
            ClearSelection(true, true, false);

            OnSelectionChanged();
        }

        private void HandleColumnUnselected(object sender, RoutedEventArgs e)
        {
            if(_UpdatingSelection) return;

            OnSelectionChanged();
        }

        #endregion

        #region Property Handlers

        private void HandleSelectedItemChanged(object oldSelectedItem, object newSelectedItem)
        {
            // The previous flag value is saved so that a change made from inside a bulk update,
            // such as DoExtendedSelection or a SelectedItems Reset, does not raise
            // SelectionChanged on its own. Only the outermost change raises it.
            var wasUpdatingSelection = _UpdatingSelection;
            _UpdatingSelection = true;
            AdvRowControl newRow = null;

            if(oldSelectedItem != null)
            {
                // The old row is looked up without creating it. An unrealized row has no visual
                // state to clear.
                var oldRow = ItemContainerManager.ContainerFromItem(oldSelectedItem, false) as AdvRowControl;
                if(oldRow != null)
                {
                    oldRow.IsSelected = false;
                }
            }
            if(newSelectedItem != null)
            {
                // ContainerFromItem defaults to create: false here too, so the new row is marked
                // only if it is already realized. Otherwise ShouldRowBeSelected applies the state
                // when the container is prepared.
                newRow = ContainerFromItem(newSelectedItem);
                if(newRow != null && !newRow.IsSelected)
                {
                    newRow.IsSelected = true;
                }
            }

            OnSelectedItemChanged(oldSelectedItem, newSelectedItem, newRow);

            // Nested calls return with the flag still raised. The outer caller lowers it and
            // raises the event.
            if(wasUpdatingSelection) return;
            _UpdatingSelection = false;
            OnSelectionChanged();
        }

        private ObservableCollection<object> EnsureSelectedItems()
        {
            var selectedItems = (ObservableCollection<object>)GetValue(SelectedItemsProperty);
            if(selectedItems == null)
            {
                selectedItems = new ObservableCollection<object>();
                selectedItems.CollectionChanged += HandleSelectedItemsCollectionChanged;
                SetValue(SelectedItemsPropertyKey, selectedItems);
            }
            return selectedItems;
        }

        private void HandleSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The same save-and-restore pattern as HandleSelectedItemChanged. Row IsSelected
            // changes made below must not re-enter the row handlers and edit this collection while
            // it is changing.
            var wasUpdatingSelection = _UpdatingSelection;
            _UpdatingSelection = true;

            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach(var item in e.NewItems)
                    {
                        var row = (AdvRowControl)ItemContainerManager.ContainerFromItem(item, false);
                        if(row != null)
                        {
                            row.IsSelected = true;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach(var item in e.OldItems)
                    {
                        var row = (AdvRowControl)ItemContainerManager.ContainerFromItem(item, false);
                        if(row != null)
                        {
                            row.IsSelected = false;
                        }
                    }
                    break;

                // Reset carries no item lists, so existing rows are reconciled against the whole
                // collection. Stale rows are unselected first, and then rows for the current items
                // are marked selected.
                case NotifyCollectionChangedAction.Reset:
                    var newItems = SelectedItems;

                    foreach(var row in ExistingRows)
                    {
                        if(row.IsSelected && !newItems.Contains(row.Item))
                        {
                            row.IsSelected = false;
                        }
                    }

                    foreach(var item in newItems)
                    {
                        var row = ItemContainerManager.ContainerFromItem(item, false) as AdvRowControl;
                        if(row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }

                    break;
            }
            // This keeps the invariant that a non-empty SelectedItems always has a SelectedItem,
            // using the first entry.
            if(SelectedItem == null && SelectedItems.Count > 0)
            {
                SelectedItem = SelectedItems[0];
            }

            if(wasUpdatingSelection) return;
            _UpdatingSelection = false;
            OnSelectionChanged();
        }

        private void HandleSelectedCellChanged(AdvCellSelectionData oldSelectedCellData, AdvCellSelectionData newSelectedCellData)
        {
            // Unlike the item handler, nothing happens at all while a selection update is running.
            // Cells are marked by the bulk operation itself, and OnSelectedCellChanged is not
            // called for those changes.
            if(!_UpdatingSelection)
            {
                var wasUpdatingSelection = _UpdatingSelection;
                _UpdatingSelection = true;
                AdvCellControl newCell = null;

                if(oldSelectedCellData != null)
                {
                    var oldCell = FindExistingCell(oldSelectedCellData);
                    if(oldCell != null)
                    {
                        oldCell.IsSelected = false;
                    }
                }
                if(newSelectedCellData != null)
                {
                    newCell = FindExistingCell(newSelectedCellData);
                    if(newCell != null && !newCell.IsSelected)
                    {
                        newCell.IsSelected = true;
                    }
                }

                OnSelectedCellChanged(oldSelectedCellData, newSelectedCellData, newCell);

                // The flag was false on entry here, so this early return is never taken.
                if(wasUpdatingSelection) return;
                _UpdatingSelection = false;
                OnSelectionChanged();
            }
        }

        private AdvCellSelectionDataCollection EnsureSelectedCells()
        {
            var selectedCells = (AdvCellSelectionDataCollection)GetValue(SelectedCellsProperty);
            if(selectedCells == null)
            {
                selectedCells = new AdvCellSelectionDataCollection();
                selectedCells.CollectionChanged += HandleSelectedCellsCollectionChanged;
                SetValue(SelectedCellsPropertyKey, selectedCells);
            }
            return selectedCells;
        }

        private void HandleSelectedCellsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The same pattern as for SelectedItems: cell IsSelected changes made here must not
            // feed back through HandleCellSelected or HandleCellUnselected.
            var wasUpdatingSelection = _UpdatingSelection;
            _UpdatingSelection = true;

            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach(AdvCellSelectionData csd in e.NewItems)
                    {
                        var cell = FindExistingCell(csd);
                        if(cell != null)
                        {
                            cell.IsSelected = true;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach(AdvCellSelectionData csd in e.OldItems)
                    {
                        var cell = FindExistingCell(csd);
                        if(cell != null)
                        {
                            cell.IsSelected = false;
                        }
                    }
                    break;

                // The collection's Contains accepts a cell control. Realized cells are unselected
                // when no entry matches them, and then cells for the remaining entries are marked
                // selected.
                case NotifyCollectionChangedAction.Reset:
                    var newDatas = SelectedCells;

                    foreach(var row in ExistingRows)
                    {
                        foreach(var cell in row.Cells)
                        {
                            if(cell.IsSelected && !newDatas.Contains(cell))
                            {
                                cell.IsSelected = false;
                            }
                        }
                    }

                    foreach(var cellData in newDatas)
                    {
                        var cell = FindExistingCell(cellData);
                        if(cell != null && !cell.IsSelected)
                        {
                            cell.IsSelected = true;
                        }
                    }

                    break;
            }
            // This keeps the invariant that a non-empty SelectedCells always has a SelectedCell,
            // using the first entry.
            if(SelectedCells.Count > 0 && SelectedCell == null)
            {
                SelectedCell = SelectedCells[0];
            }
            if(wasUpdatingSelection) return;
            _UpdatingSelection = false;
            OnSelectionChanged();
        }

        private void HandleSelectionModeChanged(SelectionMode oldSelectionMode, SelectionMode newSelectionMode)
        {
            if(ColumnDefinitions != null)
            {
                ColumnDefinitions.SelectionMode = newSelectionMode;
            }

            // Switching to Single mode discards every selection rather than trimming a list down
            // to one entry.
            if(newSelectionMode == SelectionMode.Single)
            {
                ClearSelection();
                return;
            }
            // Entering a multi-select mode copies the single selected item into SelectedItems.
            // SelectedItem stays set, as the first entry of the list. Between Multiple and
            // Extended the item is in the list already and is not added twice.
            if(SelectedItem == null || SelectedItems.Contains(SelectedItem)) return;
            SelectedItems.Add(SelectedItem);
        }

        private void HandleColumnDefinitionsChanged(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
        {
            PrepareColumnDefinitions(oldCollection, newCollection);
            // The delegate is copied before the call, so a handler that unsubscribes during the
            // call does not null it mid-invoke.
            var cd = ColumnDefinitionsChanged;
            if(cd != null)
            {
                cd(this, new DependencyPropertyChangedEventArgs(ColumnDefinitionsProperty, oldCollection, newCollection));
            }
        }

        #endregion

        #region Template support for named parts

        /// <summary>
        /// Find ColumnsPresenter and, if set not as DefaultStyleKey property but within 
        /// control template, hooks it up with this.
        /// </summary>
        private void EnsureColumnsPresenter()
        {
            // This runs once per presenter. It also needs ColumnDefinitions, because the presenter
            // is given this control as its columns owner.
            if(ColumnsPresenter != null || ColumnDefinitions == null) return;
            ColumnsPresenter = GetTemplateChild("ColumnsPresenter") as ColumnsPresenter;
            if(ColumnsPresenter == null) return;
            ColumnsPresenter.ColumnsOwner = this;
            EnsureHorizontalGridLineBrush();
        }

        private void EnsureHorizontalGridLineBrush()
        {
            // The grid-line brush is bound to the columns' brush only when no value was set
            // locally or by style.
            if(!DependencyExtensions.IsUnsetValue(HorizontalGridLineBrushProperty, this, true) || ColumnDefinitions == null) return;
            this.Bind(HorizontalGridLineBrushProperty, ColumnDefinitions, ColumnDefinitionCollection.GridLineBrushProperty, BindingMode.OneWay);
        }

        private void GoToHasItemsState()
        {
            VisualStateManager.GoToState(this, HasItems ? "HasItems" : "NoItems", false);
        }

        #endregion
    }
}
