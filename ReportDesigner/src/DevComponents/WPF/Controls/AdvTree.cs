using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevComponents.WPF.Controls {
/// <summary>
    /// Represents advanced tree control with built-in support for columns, grouping, sorting, cell-level selections and more.
    /// </summary>
    [ContentProperty("Items")]
    [DesignTimeVisible(false)]    
    public class AdvTree : AdvTabularControl
    {
        /// <summary>
        /// ComponentResourceKey that can be used to access the BorderBrush from the Explorer ResourceSet.
        /// </summary>
        public static ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(AdvTree), "BorderBrushKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the Background from the Explorer ResourceSet.
        /// </summary>
        public static ComponentResourceKey BackgroundKey = new ComponentResourceKey(typeof(AdvTree), "BackgroundKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the Padding from the Explorer ResourceSet.
        /// </summary>
        public static ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvTree), "PaddingKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the ScrollViewer Style from the Explorer ResourceSet.
        /// </summary> 
        public static readonly ComponentResourceKey ScrollViewerStyleKey = new ComponentResourceKey(typeof(AdvTree), "ScrollViewerStyleKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the ColumnHeader DropAdornerTemplate from the Explorer ResourceSet.
        /// </summary> 
        public static readonly ComponentResourceKey ColumnHeaderDropAdornerTemplateKey = new ComponentResourceKey(typeof(AdvTree), "ColumnHeaderDropAdornerTemplateKey");
        
        /// <summary>
        /// ComponentResourceKey that can be used to access the ColumnHeader DragAdornerTemplate from the Explorer ResourceSet.
        /// </summary> 
        public static readonly ComponentResourceKey ColumnHeaderDragAdornerTemplateKey = new ComponentResourceKey(typeof(AdvTree), "ColumnHeaderDragAdornerTemplateKey");
        
        /// <summary>
        /// ComponentResourceKey that can be used to access the ColumnHeader Background from the Explorer ResourceSet.
        /// </summary> 
        public static readonly ComponentResourceKey ColumnHeaderBackgroundKey = new ComponentResourceKey(typeof(AdvTree), "ColumnHeaderBackgroundKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the Column Padding from the Explorer ResourceSet.
        /// </summary> 
        public static readonly ComponentResourceKey ColumnPaddingKey = new ComponentResourceKey(typeof(AdvTree), "ColumnPaddingKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the Column Padding ForegroundBrush from the Explorer ResourceSet.
        /// </summary> 
        public static readonly ComponentResourceKey ColumnForegroundKey = new ComponentResourceKey(typeof(AdvTree), "ColumnForegroundKey");

        /// <summary>
        /// ComponentResourceKey that can be used to access the GridLineBrush from the Lookup ResourceSet.
        /// </summary>
        public static readonly ComponentResourceKey GridLineBrushKey = new ComponentResourceKey(typeof(AdvTree), "GridLineBrushKey");

        static AdvTree()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvTree), new FrameworkPropertyMetadata(typeof(AdvTree)));
            // The tree turns off header highlighting for the selected cell's column by default.
            HighlightSelectedCellColumnHeaderProperty.OverrideMetadata(typeof(AdvTree), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Hierarchy level of the current selection anchor, which the SameLevel multi-select rule
        /// compares against. It is -1 while nothing is selected, and no node has that level.
        /// </summary>
        private int _CurrentSelectionHierarchyLevel;
        /// <summary>
        /// Parent item of the current selection anchor, which the SameParent rule compares against.
        /// It holds the tree itself when the anchor is a root node, and null when nothing is
        /// selected.
        /// </summary>
        private object _CurrentSelectionParentItem;

        private AdvTreeItemContainerManager _ItemContainerManager;

        #region Abstract Implementation

        public override ItemContainerManager ItemContainerManager
        {
            get
            {
                if ( _ItemContainerManager == null )
                {
                    // Created lazily on first access and then reused for the life of the tree.
                    _ItemContainerManager = new AdvTreeItemContainerManager( this );
                }

                return _ItemContainerManager;
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns a new <see cref="AdvRowControl"/> to serve as an item container for tree view.
        /// </summary>
        /// <returns>
        /// A new <see cref="AdvTreeNode"/> to serve as an item container.
        /// </returns>
        protected override AdvRowControl GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        internal VirtualizingTreePanel TreePanel
        {
            get { return this.ItemsHost as VirtualizingTreePanel; }
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.IEnumerable"/> of the existing nodes in the tree
        /// </summary>
        public IEnumerable<AdvTreeNode> ExistingNodes
        {
            get
            {
                if ( this.Items.HasItems )
                {
                    // If items exist but the manager is not the tree's own type, an empty sequence
                    // is returned.
                    var aicManager = this.ItemContainerManager as AdvTreeItemContainerManager;
                   
                    if ( aicManager != null )
                        return aicManager.VisibleTreeNodes;
                }

                return Enumerable.Empty<AdvTreeNode>();
            }
        }

        /// <summary>
        /// Gets the index of the first node that is visible in the vertical scroll host.
        /// </summary>

        [Browsable( false )]
        public int FirstVisibleNodeIndex
        {
            get
            {
                // With no realized children there is no visible node, so -1 is returned.
                if ( ItemsHost.Children.Count == 0 )
                    return -1;

                if ( this.ScrollViewer != null && ScrollMode != AdvTabularScrollingMode.None )
                {
                    // In row scrolling mode the vertical offset counts rows, so its floor is the
                    // index of the top row.
                    return (int)Math.Floor( this.ScrollViewer.VerticalOffset );
                }

                // This hit tests a point 5 pixels inside the top-left of the items host, past any
                // margin and the horizontal scroll. Nodes nest, so the last hit is the deepest
                // node there.
                double xOffset = 5 + (this.ScrollViewer != null ? this.ScrollViewer.HorizontalOffset : 0) + ItemsHost.Margin.Left;
                double yOffset = 5 + ItemsHost.Margin.Top;
                var items = (this.ScrollViewer ?? (UIElement)ItemsHost).HitTestForAll<AdvTreeNode>( new Point( xOffset, yOffset ) );
                var item = items.LastOrDefault();

                if ( item == null )
                    return -1;

                return this.IndexFromContainer( item );
            }
        }

        /// <summary>
        /// Gets the index of the last node that is visible in the vertical scroll host.
        /// </summary>
        [Browsable( false )]
        public int LastVisibleNodeIndex
        {
            get
            {
                if ( ItemsHost.Children.Count == 0 )
                    return -1;

                // With no scroll viewer, the whole extent is treated as visible.
                if ( this.ScrollViewer == null )
                    return LogicalExtent;

                if ( this.ScrollMode != AdvTabularScrollingMode.None )
                {
                    // For example, an offset of 10.3 and a viewport of 20 give ceil(30.3) - 1 =
                    // 30.
                    return (int)Math.Ceiling( this.ScrollViewer.VerticalOffset + this.ScrollViewer.ViewportHeight ) - 1;
                }
               
                // This walks down from the first visible row until a row is unrealized or starts
                // below the usable height. The row before that one is the last visible row.
                for ( int i = this.FirstVisibleNodeIndex + 1; i < this.LogicalExtent; i++ )
                {
                    AdvRowControl node = this.ContainerFromIndex( i );

                    if ( node != null && node.TranslatePoint(new Point(0,0),this.ScrollViewer).Y <= this.ScrollViewer.UsableActualHeight() )
                        continue;

                    return i - 1;
                }

                return this.LogicalExtent - 1;
            }
        }

        /// <summary>
        /// Gets the maximum number of logically visible nodes.
        /// </summary>
        public override int LogicalExtent
        {
            get
            {
                return ( (AdvTreeItemContainerManager)this.ItemContainerManager ).GetLogicalExtent();
            }
        }
        #endregion //Abstract Implementation

        #region Properties


        #region CalculateFullExtentOnload
        /// <summary>
        /// Identifies the <see cref="CalculateFullExtentOnLoad"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CalculateFullExtentOnLoadProperty = DependencyProperty.Register("CalculateFullExtentOnLoad", typeof(bool), typeof(AdvTree),
             new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether the full extent is calculated when the tree loads.
        /// </summary>
        [Description("Get or Set whether cell selection is enabled. Ignored if no CellDefinitions are defined.")]
        [Category("Behavior")]
        [Browsable(true)]
        public bool CalculateFullExtentOnLoad
        {
            get
            {
                return (bool)GetValue(CalculateFullExtentOnLoadProperty);
            }
            set
            {
                SetCurrentValue(CalculateFullExtentOnLoadProperty, value);
            }
        }
        #endregion //CalculateFullExtentOnload

        #region CellSelect
        /// <summary>
        /// Identifies the <see cref="CellSelect"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CellSelectProperty = DependencyProperty.Register("CellSelect", typeof(bool), typeof(AdvTree),
             new UIPropertyMetadata(false, (s, e) =>
             {
                 ((AdvTree)s).HandleCellSelectChanged((bool)e.NewValue);
             }));

        /// <summary>
        /// Get or Set whether cell selection is enabled.  Ignored if no CellDefinitions are defined.
        /// </summary>
        [Description("Get or Set whether cell selection is enabled. Ignored if no CellDefinitions are defined.")]
        [Category("Behavior")]
        [Browsable(true)]
        public bool CellSelect
        {
            get
            {
                return (bool)GetValue(CellSelectProperty);
            }
            set
            {
                SetValue(CellSelectProperty, value);
            }
        }
        #endregion //CellSelect

        #region DoubleClickToggled
        /// <summary>
        /// Identifies the <see cref="DoubleClickExpandsNode"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DoubleClickExpandsNodeProperty = DependencyProperty.Register("DoubleClickExpandsNode", typeof(bool), typeof(AdvTree),
             new UIPropertyMetadata(true));

        /// <summary>
        /// Determines whether double clicking on a node toggles its IsExpanded state.
        /// </summary>
        [Description("Determines whether double clicking on a node toggles its IsExpanded state.")]
        [Category("Behavior")]
        [Browsable(true)]
        public bool DoubleClickExpandsNode
        {
            get
            {
                return (bool)GetValue(DoubleClickExpandsNodeProperty);
            }
            set
            {
                SetValue(DoubleClickExpandsNodeProperty, value);
            }
        }
        #endregion //DoubleClickToggled

        #region ItemTemplate
        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AdvTree),
             new UIPropertyMetadata(null));

        /// <summary>
        /// DataTemplate for 
        /// </summary>
        [Description("DataTemplate for")]
        [Category("View")]
        [Browsable(true)]
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetCurrentValue(ItemTemplateProperty, value);
            }
        }
        #endregion //ItemTemplate

        #region ItemTemplateSelector
        /// <summary>
        /// Identifies the <see cref="ItemTemplateSelector"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(AdvTree),
             new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the DataTemplateSelector object that determines which DataTemplate to use for each item
        /// </summary>
        [Browsable(false)]
        public DataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty);
            }
            set
            {
                SetCurrentValue(ItemTemplateSelectorProperty, value);
            }
        }
        #endregion //ItemTemplateSelector

        #region MultiSelectRule
        /// <summary>
        /// Identifies the <see cref="MultiSelectRule"/> dependency property
        /// </summary>
        public static readonly DependencyProperty MultiSelectRuleProperty = DependencyProperty.Register("MultiSelectRule", typeof(AdvTreeMultiSelectRule), typeof(AdvTree),
             new UIPropertyMetadata(AdvTreeMultiSelectRule.AnyNode, (s, e) =>
             {
                 ((AdvTree)s).HandleMultiSelectRuleChanged((AdvTreeMultiSelectRule)e.OldValue, (AdvTreeMultiSelectRule)e.NewValue);
             }));

        /// <summary>
        /// Determines what nodes can be selected together when SelectionMode is either Multiple or Extended
        /// </summary>
        [Category("AdvTree")]
        [Description("Determines what nodes can be selected together when SelectionMode is either Multiple or Extended")]
        [Browsable(true)]
        public AdvTreeMultiSelectRule MultiSelectRule
        {
            get
            {
                return (AdvTreeMultiSelectRule)GetValue(MultiSelectRuleProperty);
            }
            set
            {
                SetValue(MultiSelectRuleProperty, value);
            }
        }
        #endregion //MultiSelectRule

        #region SelectionBoxType
        /// <summary>
        /// Identifies the <see cref="SelectionBoxType"/> dependency property
        /// </summary>
        public static readonly DependencyProperty SelectionBoxTypeProperty = DependencyProperty.RegisterAttached("SelectionBoxType", typeof(AdvTreeSelectionBoxType), typeof(AdvTree),
            new FrameworkPropertyMetadata(AdvTreeSelectionBoxType.Contained));

        /// <summary>
        /// Determines how selected items are highlighted.
        /// </summary>
        [Category("AdvTree")]
        [Description("Determines how selected items are highlighted.")]
        [Browsable(true)]
        public AdvTreeSelectionBoxType SelectionBoxType
        {
            get { return (AdvTreeSelectionBoxType)GetValue(SelectionBoxTypeProperty); }
            set { SetValue(SelectionBoxTypeProperty, value); }
        }
        #endregion //SelectionBoxType

        #region ShowRootLines
        /// <summary>
        /// Identifies the <see cref="ShowRootLines"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ShowRootLinesProperty = DependencyProperty.Register("ShowRootLines", typeof(bool), typeof(AdvTree),
             new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Determines whether connecting lines between parent and child nodes are drawn.
        /// </summary>
        [Category("AdvTree")]
        [Description("Determines whether connecting lines between parent and child nodes are drawn.")]
        [Browsable(true)]
        public bool ShowRootLines
        {
            get
            {
                return (bool)GetValue(ShowRootLinesProperty);
            }
            set
            {
                SetValue(ShowRootLinesProperty, value);
            }
        }
        #endregion //ShowRootLines

        #endregion //Properties

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Called before the KeyDown event occurs. 
        /// </summary>
        /// <param name="e">The event data for the System.Windows.Input.Keyboard.KeyDown event.</param>
        protected override void OnKeyDown( KeyEventArgs e )
        {
            if ( this.ScrollViewer == null )
                return;

            if ( e.Key == Key.PageDown )
            {
                e.Handled = true;

                var corner = this.ScrollViewer.VerticalOffset + this.ScrollViewer.ViewportHeight;
                double offset;

                // if NOT virtualized
                if ( this.ScrollViewer.CanContentScroll == false )
                {
                    // Without virtualization, offsets are in pixels, so the ratio is pixels per
                    // logical row. For example, ExtentHeight 2000 over a full extent of 100 rows
                    // gives 20. With VerticalOffset 100 and ViewportHeight 400, the corner is 500
                    // and the new offset is 480. The last visible row stays on screen.
                    double ratio = this.ScrollViewer.ExtentHeight / ( (AdvTreeItemContainerManager)this.ItemContainerManager ).GetFullExtent(null);
                    offset = corner - ratio;
                }
                else
                {
                    // With content scrolling, offsets count rows. Backing off one row keeps the
                    // last visible row as the new top row.
                    offset = corner - 1;
                }

                // Clamp so the viewport never scrolls past the end of the extent.
                if ( offset > this.ScrollViewer.ExtentHeight - this.ScrollViewer.ViewportHeight )
                    offset = this.ScrollViewer.ExtentHeight - this.ScrollViewer.ViewportHeight;

                this.ScrollViewer.ScrollToVerticalOffset( offset );
            }
            else if ( e.Key == Key.PageUp )
            {
                e.Handled = true;

                var corner = this.ScrollViewer.VerticalOffset - this.ScrollViewer.ViewportHeight;
                double offset;

                // if NOT virtualized
                if ( this.ScrollViewer.CanContentScroll == false )
                {
                    double ratio = this.ScrollViewer.ExtentHeight / ( (AdvTreeItemContainerManager)this.ItemContainerManager ).GetFullExtent(null);
                    // This mirrors PageDown: one row of overlap, measured in pixels through the
                    // same ratio.
                    offset = corner + ratio;
                }
                else
                {
                    offset = corner + 1;
                }

                // A page up near the top would give a negative offset, so it is clamped to the
                // start.
                if ( offset < 0 )
                    offset = 0;

                this.ScrollViewer.ScrollToVerticalOffset( offset );
            }
            else if ( e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.Control )
            {
                e.Handled = true;

                this.ScrollViewer.ScrollToHome();

                // select node afterwards
                this.Dispatcher.BeginInvoke( new Action( () =>
                {
                    var node = this.GetNodeAt( 0, false );
                    if ( node == null )
                        return;
                    node.IsSelected = true;
                    node.Focus();
                } ), System.Windows.Threading.DispatcherPriority.ContextIdle );
            }
            else if ( e.Key == Key.End && Keyboard.Modifiers == ModifierKeys.Control )
            {
                e.Handled = true;

                this.ScrollViewer.ScrollToEnd();

                // select node afterwards
                this.Dispatcher.BeginInvoke( new Action( () =>
                {
                    // This assumes the extent counts rows, as with content scrolling, so the last
                    // index is ExtentHeight - 1.
                    var node = this.GetNodeAt( (int)this.ScrollViewer.ExtentHeight - 1, false );
                    if ( node == null )
                        return;
                    node.IsSelected = true;
                    node.Focus();
                } ), System.Windows.Threading.DispatcherPriority.ContextIdle );
            }

            if ( e.Handled )
                return;
            
            base.OnKeyDown( e );
        }

        /// <summary>
        /// Returns index for specified item.
        /// </summary>
        /// <param name="item">Item to look for.</param>
        /// <returns>Item index for specified item.</returns>
        public override int IndexFromItem( object item )
        {
            var node = this.FindNode( item, AdvTreeNodeSearchMethod.NodeTraversal, true );

            if ( node == null )
                return -1;

            return this.IndexFromContainer( node );
        }

        /// <summary>
        /// Returns the index for the specified container.
        /// </summary>
        /// <param name="node">Element for which index is being requested.</param>
        /// <returns>Index of specified item.</returns>
        public override int IndexFromContainer( AdvRowControl node )
        {
            return this.IndexOf( (AdvTreeNode)node );
        }

        /// <summary>
        /// Gets the tree node that is realized in the host and belongs to the item at the specified position in the tree.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="create">if set to <c>true</c> create such a container if one does not exist.</param>
        public override AdvRowControl ContainerFromIndex( int index, bool create = false )
        {
            return ( (AdvTreeItemContainerManager)this.ItemContainerManager ).GetNodeAtFlattenedIndex( index, create );
        }
        #endregion //Overrides

        #region Internal implementation
        protected internal override bool CellSelectInternal
        {
            get
            {
                return this.CellSelect;
            }
        }

        protected internal override IEnumerable<AdvRowControl> ExistingRows
        {
            get
            {
                return this.ExistingNodes;
            }
        }

        protected override bool HandlesScrolling
        {
            get
            {
                return true;
            }
        }

        protected override bool CanAddtoCurrentSelection( AdvRowControl selectedRow )
        {
            if ( !base.CanAddtoCurrentSelection( selectedRow ) )
                return false;

            AdvTreeNode node = (AdvTreeNode)selectedRow;
            object item = selectedRow.Item;
            object selectedItem = this.SelectedItem;
            bool isAllowed = true;

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameParent ) == AdvTreeMultiSelectRule.SameParent )
            {
                // Root nodes have no parent node, so they match only when the anchor was also a
                // root, which is recorded as the tree itself. Any node is allowed when nothing is
                // selected yet.
                isAllowed = selectedItem == null || ( ( node.ParentNode != null && node.ParentNode.Item == _CurrentSelectionParentItem ) || ( node.ParentNode == null && _CurrentSelectionParentItem == this ) );
            }

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameLevel ) == AdvTreeMultiSelectRule.SameLevel )
            {
                isAllowed = selectedItem == null || node.HierarchyLevel == _CurrentSelectionHierarchyLevel;
            }

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameType ) == AdvTreeMultiSelectRule.SameType )
            {
                // IsAssignableFrom lets a node join when its item type is the selected item's type
                // or derives from it. The check is one-sided, so a base-type item cannot join a
                // selection anchored on a derived type.
                isAllowed = selectedItem == null || selectedItem.GetType().IsAssignableFrom( item.GetType() );
            }

            return isAllowed;
        }

        protected override bool CanAddtoCurrentSelection(AdvCellControl selectedCell)
        {
            if ( !base.CanAddtoCurrentSelection( selectedCell ) )
                return false;

            AdvCellSelectionData currSelCellData = this.SelectedCell;
            AdvTreeNode node = (AdvTreeNode)selectedCell.ParentRow;

            bool isAllowed = true;

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameParent ) == AdvTreeMultiSelectRule.SameParent )
            {
                // This uses the same root sentinel as the row rule. The anchor comes from the last
                // selected cell through OnSelectedCellChanged.
                isAllowed = ( currSelCellData == null || // no selection yet
                            ( node.ParentNode != null && node.ParentNode.Item == _CurrentSelectionParentItem ) ||
                            ( node.ParentNode == null && _CurrentSelectionParentItem == this ) );
            }

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameLevel ) == AdvTreeMultiSelectRule.SameLevel )
            {
                isAllowed = currSelCellData == null || // no selection yet
                    node.HierarchyLevel == _CurrentSelectionHierarchyLevel;
            }

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameType ) == AdvTreeMultiSelectRule.SameType )
            {
                Debug.Assert( currSelCellData == null || currSelCellData.RowItem != null );

                // With SameType set, the check compares against the row item of the current cell
                // selection, not against SelectedItem.
                isAllowed = currSelCellData == null || // no selection yet
                    currSelCellData.RowItem.GetType().IsAssignableFrom( node.Item.GetType() );
            }

            if ( isAllowed && ( this.MultiSelectRule & AdvTreeMultiSelectRule.SameColumn ) == AdvTreeMultiSelectRule.SameColumn )
            {
                // SameColumn applies only to cells, so the row overload has no counterpart. A cell
                // joins only when it has the same definition as the current selected cell.
                isAllowed = currSelCellData == null || // no selection yet
                    currSelCellData.Definition == selectedCell.CellDefinition;
            }

            return isAllowed;
        }

        protected override void OnSelectedItemChanged( object oldSelectedItem, object newSelectedItem, AdvRowControl selectedRow )
        {
            base.OnSelectedItemChanged( oldSelectedItem, newSelectedItem, selectedRow );

            AdvTreeNode node = (AdvTreeNode)selectedRow;

            if ( node != null )
            {
                _CurrentSelectionHierarchyLevel = node.HierarchyLevel;
                // Root nodes record the tree itself rather than null, so a null parent item can
                // still mean "no selection".
                _CurrentSelectionParentItem = node.ParentNode != null ? node.ParentNode.Item : this;
            }
            else
            {
                // Reset so that the rule checks treat the next selection as the first one.
                _CurrentSelectionHierarchyLevel = -1;
                _CurrentSelectionParentItem = null;
            }
        }

        protected override void OnSelectedCellChanged( AdvCellSelectionData oldSelectedCellData, AdvCellSelectionData newSelectedCellData, AdvCellControl selectedCell )
        {
            base.OnSelectedCellChanged( oldSelectedCellData, newSelectedCellData, selectedCell );

            AdvTreeCell cell = (AdvTreeCell)selectedCell;

            if ( cell != null )
            {
                _CurrentSelectionHierarchyLevel = cell.ParentNode.HierarchyLevel;
                // The cell's row is the node, and that row's parent supplies the anchor. This
                // mirrors OnSelectedItemChanged.
                _CurrentSelectionParentItem = cell.ParentNode.ParentNode != null ? cell.ParentNode.ParentNode.Item : this;
            }
            else
            {
                _CurrentSelectionHierarchyLevel = -1;
                _CurrentSelectionParentItem = null;
            }
        }

        
        protected override void VerifySelection()
        {
            if ( this.SelectionMode != SelectionMode.Single )
            {
                // remove any remaining items from the selection
                for ( int i = this.SelectedItems.Count - 1; i >= 0; i-- )
                {
                    // if no longer exists
                    if ( this.Items.Contains( this.SelectedItems[i] ) == false &&
                        null == this.ContainerFromItem( this.SelectedItems[i], true ) )
                    {
                        // Clear SelectedItem before removing it, so the single selection never
                        // points at an item missing from SelectedItems.
                        if ( this.SelectedItem == this.SelectedItems[i] )
                            this.SelectedItem = null;

                        this.SelectedItems.RemoveAt( i );
                    }
                }

                for ( int i = this.SelectedCells.Count - 1; i >= 0; i-- )
                {
                    // if no longer exists
                    if ( null == this.ContainerFromItem( this.SelectedCells[i].RowItem, true ) &&
                        this.Items.Contains( this.SelectedCells[i].RowItem ) == false )
                    {
                        if ( object.ReferenceEquals( this.SelectedCell, this.SelectedCells[i] ) )
                            this.SelectedCell = null;

                        this.SelectedCells.RemoveAt( i );
                    }
                }

            }

            // This runs in every selection mode, including Single, where the loops above are
            // skipped.
            if ( this.SelectedItem != null )
            {
                // if it no longer exists
                if ( this.Items.Contains( this.SelectedItem ) == false  && null == this.ContainerFromItem( this.SelectedItem, true ) )
                {
                    this.SelectedItem = null;
                }
            }

            if ( this.SelectedCell != null )
            {
                if ( this.Items.Contains( this.SelectedCell.RowItem ) == false && null == this.ContainerFromItem( this.SelectedCell.RowItem, true ) )
                {
                    this.SelectedCell = null;
                }
            }
        }

        protected override void PrepareColumnDefinitions( ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection )
        {
            base.PrepareColumnDefinitions( oldCollection, newCollection );

            // The binding is made only when the collection has no local grid line brush, so an
            // explicit value is kept.
            if ( newCollection != null && ColumnDefinitionCollection.GridLineBrushProperty.IsUnsetValue( newCollection, true ) )
            {
                newCollection.Bind( ColumnDefinitionCollection.GridLineBrushProperty, this, HorizontalGridLineBrushProperty, BindingMode.TwoWay, null, null );
            }
        }
        #endregion //Internal implementation

        #region Public Methods

        /// <summary>
        /// 	Brings the specified node into view, optionally including all descendant nodes.
        /// </summary>
        /// <param name="node">The node to include.</param>
        /// <param name="includeExpandedChildNodes">True to also bring the expanded child nodes into view.</param>
        /// <returns>Distance in pixels that scrolling was required for the range display. If specified node is not found in the collection returns -1.</returns>
        public double BringIntoView( AdvTreeNode node, bool includeExpandedChildNodes )
        {
            double distance = 0;
            int index = this.IndexFromContainer( node );

            // A child count past the node's index is brought into view first, then the node
            // itself. The returned value is the sum of both scroll distances.
            if ( includeExpandedChildNodes && node.IsExpanded )
                distance = this.BringIntoView( index + node.ItemContainerManager.ItemCount );

            return distance + this.BringIntoView( index );
        }

        /// <summary>
        /// Removes the specified node.
        /// </summary>
        /// <param name="node">Node to remove.</param>
        public void Remove( AdvTreeNode node )
        {
            if ( null == node )
                throw new ArgumentNullException( "node" );

            if ( node.ParentNode != null )
            {
                // Removal goes through the items collection, so a source that is not a list is
                // left unchanged, without any error.
                if ( false == node.ParentNode.Items.IsList )
                    return;

                // The index comes from the parent's own container manager, because the child lives
                // in the parent's item collection.
                node.ParentNode.Items.RemoveAt( node.ParentNode.ItemContainerManager.IndexFromContainer( node ) );

                return;
            }

            if ( false == this.Items.IsList )
                return;

            this.Items.RemoveAt( this.ItemContainerManager.IndexFromContainer( node ) );
        }

        /// <summary>
        /// Collapses all nodes.
        /// </summary>
        /// <param name="deep">If true, nested child nodes are also collapsed.</param>
        public void CollapseAll( bool deep )
        {
            var icm = this.ItemContainerManager as AdvTreeItemContainerManager;

            if ( null == icm )
                return;

            // Layout is suspended while many nodes change, so the host updates once when
            // ResumeLayout is called.
            icm.SuspendLayout();

            // Only root-level expanded nodes are enumerated here. Nested collapsing depends on the
            // deep argument.
            foreach ( var node in icm.GetExpandedNodes( null, true ) )
            {
                node.Collapse( deep );
            }

            icm.ResumeLayout();
        }

        /// <summary>
        /// Expands to the specified level. This method will realize all containers as necessary 
        /// to make sure they are expanded to the specified level.
        /// </summary>
        /// <param name="level">The level to expand to.</param>
        public void ExpandToLevel( int level = 0 )
        {
            var icm = this.ItemContainerManager as AdvTreeItemContainerManager;

            if ( null == icm )
                return;

            // A wait cursor is set because expanding to a level can realize many containers. It is
            // then cleared back to the window's default.
            var window = Window.GetWindow( this );

            if ( window != null )
                window.Cursor = Cursors.Wait;

            icm.SuspendLayout();

            // AllContainers creates containers as needed, so every root is expanded, not just the
            // realized ones.
            foreach ( AdvTreeNode node in icm.AllContainers )
            {
                node.ExpandToLevel( level );
            }

            icm.ResumeLayout();

            if ( window != null )
                window.ClearValue( Window.CursorProperty );
        }

        /// <summary>
        /// Ensures the item is visible within the tree.
        /// </summary>
        /// <param name="item">Item to expand to.</param>
        /// <param name="method">Node search method.</param>
        /// <param name="select">True to select the node.</param>
        /// <returns>Returns the node for the corresponding item.</returns>
        public AdvTreeNode ExpandToItem( object item, AdvTreeNodeSearchMethod method, bool select )
        {
            return this.ExpandToItem<object>( p => p.Equals( item ), method, select );
        }

        /// <summary>
        /// Ensures the item is visible within the tree.
        /// </summary>
        /// <typeparam name="T">Type of context for the predicate.</typeparam>
        /// <param name="itemMatch">Predicate to use for matching.</param>
        /// <param name="method">Node search method.</param>
        /// <param name="select">True to select the node.</param>
        /// <returns>Returns the node for the corresponding item.</returns>
        public AdvTreeNode ExpandToItem<T>( Predicate<T> itemMatch, AdvTreeNodeSearchMethod method, bool select )
        {
            var node = this.FindNode( itemMatch, method );

            if ( node == null )
                return null;

            if ( select )
                node.IsSelected = true;

            for ( var parent = node.ParentNode; parent != null; parent = parent.ParentNode )
            {
                parent.IsExpanded = true;
            }

            // let tree update before we calculate positions
            DispatcherHelper.WaitForPriority( System.Windows.Threading.DispatcherPriority.Render );

            // The flattened index is taken after the ancestors are expanded.
            int index = this.IndexFromContainer( node );

            this.BringIntoView( index );

            return node;
        }

        /// <summary>
        /// Returns the node corresponding to the specified item within the tree.
        /// </summary>
        /// <param name="item">Item for which tree node is being returned.</param>
        /// <param name="method">Node search method.</param>
        /// <param name="createIfUnrealized">True to realize the container for the item. If false the method only checks currently realize nodes.</param>
        /// <returns>Node corresponding to the specified item.</returns>
        public AdvTreeNode FindNode( object item, AdvTreeNodeSearchMethod method, bool createIfUnrealized = true )
        {
            // NodeTraversal with a plain item uses the container lookup directly, with no
            // predicate scan.
            if ( method == AdvTreeNodeSearchMethod.NodeTraversal )
                return this.ContainerFromItem( item, createIfUnrealized ) as AdvTreeNode;

            return this.FindNode<object>( p => p.Equals( item ), method, createIfUnrealized );
        }

        /// <summary>
        /// Returns the node for the item that matches the specified predicate.
        /// </summary>
        /// <typeparam name="T">Type of context for the predicate.</typeparam>
        /// <param name="itemMatch">Predicate to use for matching</param>
        /// <param name="method">Node find method.</param>
        /// <param name="createIfUnrealized">True to realize the container for the item. If false the method only checks currently realize nodes.</param>
        /// <returns>Node matching the specified predicate.</returns>
        public AdvTreeNode FindNode<T>( Predicate<T> itemMatch, AdvTreeNodeSearchMethod method, bool createIfUnrealized = true )
        {
            AdvTreeNode node = null;

            switch ( method )
            {
                case AdvTreeNodeSearchMethod.DataTraversal:
                    node = this.FindNodeByDataTraversal( itemMatch, createIfUnrealized );
                    break;
                case AdvTreeNodeSearchMethod.NodeTraversal:
                    node = this.FindNodeByNodeTraversal( itemMatch, createIfUnrealized );
                    break;
            }

            return node;
        }

        /// <summary>
        /// Returns true if the specified item is selected.
        /// </summary>
        /// <param name="item">Item for which selection state is being returned.</param>
        public bool IsItemSelected( object item )
        {
            // In Single mode only SelectedItem is used, and SelectedItems is not consulted.
            if ( this.SelectionMode == SelectionMode.Single )
                return this.SelectedItem == item;

            return this.SelectedItems != null && this.SelectedItems.Contains( item );
        }

        /// <summary>
        /// Returns the deepest nested node that contains the specified point.
        /// </summary>
        /// <param name="position">Point relative to the tree for which node is being returned.</param>
        /// <returns>The node that encompasses the specified point.</returns>
        public AdvTreeNode GetNodeAt( Point position )
        {
            var items = this.HitTestForAll<AdvTreeNode>( position );
            // Hit results run from outer to inner, so the last one is the innermost node.
            var item = items.LastOrDefault();

            return item;
        }

        /// <summary>
        /// Returns the node that corresponds to the visible item at the specified index. If on is not already realized, this method will create one if instructed to.
        /// </summary>
        /// <param name="index">Visual index of the node being requested.</param>
        /// <param name="create">True to realize the container if one does not already exist.</param>
        /// <returns>Node corresponding to the visible item at the specified index.</returns>
        public AdvTreeNode GetNodeAt( int index, bool create = false )
        {
            if ( null == this.TreePanel )
                return null;

            return ( (AdvTreeItemContainerManager)this.ItemContainerManager ).GetNodeAtFlattenedIndex( index, create );
        }

        /// <summary>
        /// Returns the visual index of the node at the specified position.
        /// </summary>
        /// <param name="node">Node for which index is being returned.</param>
        /// <returns>Visual or flattened index of the specified visible node. If node is not visible returns -1.</returns>
        public int IndexOf( AdvTreeNode node )
        {
            if ( null == this.TreePanel )
                return -1;

            return ( (AdvTreeItemContainerManager)this.ItemContainerManager ).GetFlattenedIndexOf( node );
        }
        #endregion //Public Methods

        #region Private Methods
        internal void AddLogicalChildInternal(object child)
        {
            this.AddLogicalChild(child);
        }

		private AdvTreeCell GetCellFromCellData(AdvCellSelectionData data)
		{
            var node = this.FindNode(data.RowItem, AdvTreeNodeSearchMethod.NodeTraversal);

            if ( node == null )
                return null;

			return node.Cells.Where(c => c.CellDefinition == data.Definition).FirstOrDefault() as AdvTreeCell;
        }

        private bool ShouldSortItemsByColumn()
        {
            if ( !this.HasItems || this.Items.CanSort == false )
                return false;

            // Only realized containers are examined. Any one of them that takes the tree's columns
            // is enough.
            foreach ( var node in this.ItemContainerManager.VisibleContainers.Cast<AdvTreeNode>() )
            {
                // check for case when no columns are specified and no cell definitions in a node
                if ( node.InheritsColumns == AdvTreeNodeInheritsColumnsMode.Always || ( node.InheritsColumns == AdvTreeNodeInheritsColumnsMode.WhenNoCellDefinitions && node.VerifyHasCellData( this.ColumnDefinitions ) ) )
                    return true;
            }

            return false;
        }

        private AdvTreeNode FindNodeByNodeTraversal<T>( Predicate<T> itemMatch, bool createUnrealizedNodes = false, AdvTreeNode parent = null )
        {
            // At the top call with realization on, the search first covers only realized
            // containers. This avoids creating containers when the match is already realized.
            if ( createUnrealizedNodes && parent == null )
            {
                var node = this.FindNodeByNodeTraversal( itemMatch, false );
                if ( node != null )
                    return node;
            }

            var items = parent != null ? parent.Items : this.Items;
            var itemHasher = parent != null ? parent.ItemContainerManager : this.ItemContainerManager;

            // Siblings are checked before descending, so a match nearer the top level wins over a
            // deeper one that appears earlier.
            foreach ( var item in items )
            {
                // if item is of the type we're checking and matches the predicate
                if ( item is T && itemMatch( (T)item ) )
                    return itemHasher.ContainerFromItem( item, createUnrealizedNodes ) as AdvTreeNode;
            }

            // Only nodes that have a container, realized or created here, are descended into.
            // Without realization, unrealized subtrees are skipped.
            foreach ( var item in items )
            {
                var node = itemHasher.ContainerFromItem( item, createUnrealizedNodes ) as AdvTreeNode;

                if ( node != null && node.HasItems )
                {
                    var result = this.FindNodeByNodeTraversal<T>( itemMatch, createUnrealizedNodes, node );

                    if ( result != null )
                        return result;
                }
            }

            return null;
        }

        private AdvTreeNode FindNodeByDataTraversal<T>( Predicate<T> itemMatch, bool createUnrealizedNodes = true )
        {
            // we need to find the parent of the item actually matched and then work our way down the tree
            var stack = new Stack();

            // get the stack 
            var item = new TreeDataTraversalHelper().FindItemInTree( this.Items, itemMatch, ref stack );

            if ( item == null )
                return null;

            ItemContainerManager icm = this.ItemContainerManager;
            AdvTreeNode targetNode = null;
            AdvTreeNode node = null;

            // The helper leaves the path on the stack with the root at the top. Each pop realizes
            // one level and moves into that node's container manager, stopping at the matched
            // item.
            while ( stack.Count > 0 && icm != null )
            {
                var parentItem = stack.Pop();

                var stackNode = icm.ContainerFromItem( parentItem, true ) as AdvTreeNode;

                if ( stackNode == null )
                    // something is wrong so just stop
                    break;

                node = stackNode;

                // Equals is used instead of reference equality because the helper returns the
                // matched item itself.
                if ( parentItem.Equals( item ) )
                {
                    targetNode = node;
                    break;
                }

                // initialize for the next iteration
                icm = node.ItemContainerManager;
            }

            return targetNode;
        }

        private void HandleMultiSelectRuleChanged( AdvTreeMultiSelectRule oldRule, AdvTreeMultiSelectRule newRule )
        {
            // The allowed combinations change with the rule, so the existing selection is dropped
            // instead of being checked again.
            this.ClearSelection();
        }

        private void HandleCellSelectChanged( bool p )
        {
            // Row and cell selection are kept separately, so switching modes clears both.
            this.ClearSelection();
        }
        #endregion //Private Methods

        #region VisualStyle

        /// <summary>
        /// An abstract method that must be overridden to update the UI on 
        /// the tree according to the effective <see cref="VisualStyleManager.VisualStyleProperty">Visual Style</see>.
        /// </summary>
        protected override void UpdateVisualStyle()
        {
            VisualStylesDictionary dictionary;

            VisualStyle style = VisualStyleManager.GetEffectiveVisualStyle(this, out dictionary);

            if (style == VisualStyle.Default || dictionary == null)
                return;

            // SingleOrDefault throws if more than one tree style dictionary is merged. Each branch
            // below keeps at most one.
            var asExisting = dictionary.MergedDictionaries.OfType<AdvTreeVisualStyleDictionary>().SingleOrDefault();

            Office2010SkinColor office2010 = VisualStyleManager.GetOffice2010SkinColor(style);

            if (office2010 != Office2010SkinColor.None)
            {
                if (null != asExisting)
                {
                    // destroy if invalid type
                    if (!(asExisting is AdvTreeOffice2010Style))
                    {
                        dictionary.MergedDictionaries.Remove(asExisting);
                        asExisting = null;
                    }
                }

                if (null == asExisting)
                {
                    // A dictionary of the right type is reused, and only its skin color is
                    // updated.
                    AdvTreeVisualStyleDictionary ods = new AdvTreeOffice2010Style(office2010, false);
                    dictionary.MergedDictionaries.Add(ods);
                }
                else
                {
                    ((AdvTreeOffice2010Style)asExisting).SkinColor = office2010;
                }
            }
            else if (style == VisualStyle.WindowsExplorer)
            {
                if (null != asExisting)
                {
                    // destroy if invalid type
                    if (!(asExisting is AdvTreeWindowsExplorerStyle))
                    {
                        dictionary.MergedDictionaries.Remove(asExisting);
                        asExisting = null;
                    }
                }

                if (null == asExisting)
                {
                    AdvTreeVisualStyleDictionary wes = new AdvTreeWindowsExplorerStyle(false);
                    dictionary.MergedDictionaries.Add(wes);
                }
            }
            else
            {
                // Other styles fall back to the default resources by removing the tree style
                // dictionary.
                if (null != asExisting)
                    dictionary.MergedDictionaries.Remove(asExisting);
            }

            // we need to update all rows since those style rows that aren't visible don't have visual properties
            // updated
            foreach (var row in this.ExistingRows)
            {
                // Force the UI to invalidate the row layout when the item is scrolled off the user interface.
                (row as AdvTreeNode).InvalidateSelectionBoxState();
            }
        }
        #endregion
    }
}
