/*
 * Displays items as rows of cells under a shared set of column definitions. Rows are AdvGridRow
 * containers, and AdvGridItemContainerManager fills each one with a cell per column plus a row
 * header. Columns come either from ColumnDefinitions or are generated from the data: a DataView's
 * table columns, or the public properties of the first item. Generation runs when the template is
 * applied or ItemsSource changes. When a column collection is attached, each grid-level setting is
 * bound to its counterpart on the collection, in the direction chosen by which side already has a
 * value. Row headers are refreshed when numbering settings or items change, and are widened during
 * measure while RowHeaderWidth is NaN.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Microsoft.Win32; 

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a data grid user interface object.
    /// </summary>
    [DesignTimeVisible(false)]
    public class AdvGrid : AdvTabularControl
    {
        #region Style Keys

        /// <summary>
        /// Unlike the other keys, this one uses AdvTabularControl as its owner type, so a resource
        /// lookup matches entries keyed on that type rather than on AdvGrid.
        /// </summary>
        public static readonly ComponentResourceKey DataInitializingMessageStringKey = new ComponentResourceKey(typeof(AdvTabularControl), "DataInitializingMessageStringKey");
        public static ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(AdvGrid), "BorderBrushKey");
        public static ComponentResourceKey BackgroundKey = new ComponentResourceKey(typeof(AdvGrid), "BackgroundKey");
        public static ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvGrid), "PaddingKey");
        public static readonly ComponentResourceKey ScrollViewerStyleKey = new ComponentResourceKey(typeof(AdvGrid), "ScrollViewerStyleKey");
        public static readonly ComponentResourceKey ColumnHeaderDropAdornerTemplateKey = new ComponentResourceKey(typeof(AdvGrid), "ColumnHeaderDropAdornerTemplateKey");
        public static readonly ComponentResourceKey ColumnHeaderDragAdornerTemplateKey = new ComponentResourceKey(typeof(AdvGrid), "ColumnHeaderDragAdornerTemplateKey");
        public static readonly ComponentResourceKey GridLineBrushKey = new ComponentResourceKey(typeof(AdvGrid), "GridLineBrushKey");
        public static readonly ComponentResourceKey HeaderCornerBackgroundKey = new ComponentResourceKey(typeof(AdvGrid), "HeaderCornerBackgroundKey");
        public static readonly ComponentResourceKey HeaderCornerGlyphBrushKey = new ComponentResourceKey(typeof(AdvGrid), "HeaderCornerGlyphBrushKey");

        #endregion

        #region Constructor

        static AdvGrid()
        {
            // Overriding the default style key makes the theme look up the style keyed on AdvGrid
            // instead of the base control's style; ShowHorizontalGridLines defaults to true only
            // for this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGrid), new FrameworkPropertyMetadata(typeof(AdvGrid)));
            ShowHorizontalGridLinesProperty.OverrideMetadata(typeof(AdvGrid), new UIPropertyMetadata(true));
        }

        public AdvGrid()
        {
            // The manager keeps a reference back to this grid so it can read ColumnDefinitions
            // when it prepares each row.
            _ItemContainerManager = new AdvGridItemContainerManager(this);
        }

        #endregion


        #region Internal properties

        /// <summary>
        /// Assigned in OnApplyTemplate, so it stays null before the template is applied, and also
        /// when neither the named part nor any descendant of that type exists.
        /// </summary>
        public AdvGridHeaderCorner HeaderCorner { get; private set; }

        public override ItemContainerManager ItemContainerManager { get { return _ItemContainerManager; } }

        /// <summary>
        /// Every generated row is an AdvGridRow; UpdateRowHeaders, AutoSetRowHeaderWidth and the
        /// container manager cast to that type, so a different container type would make those
        /// casts throw.
        /// </summary>
        protected override AdvRowControl GetContainerForItemOverride()
        {
            return new AdvGridRow(this);
        }



        #endregion


        #region Private variables

        private AdvGridItemContainerManager _ItemContainerManager = null;

        #endregion


        #region Public Static

        #region AllowColumnReorder

        /// <summary>
        /// Identifies the AllowColumnReorder dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowColumnReorderProperty =
            ColumnDefinitionCollection.AllowColumnReorderProperty.AddOwner(typeof(AdvGrid));

        /// <summary>
        /// Determines whether the user is able to reorder columns using drag and drop.
        /// </summary>
        [Category("Behavior"), Description("Determines whether the user is able to reorder columns using drag and drop."), Browsable(true)]
        public bool AllowColumnReorder
        {
            // The property is shared with ColumnDefinitionCollection through AddOwner, and
            // EnsureDefaultValues links the two. SetCurrentValue in the setter changes the value
            // without replacing a binding on the property, such as one that EnsureDefaultValues
            // installed.
            get { return (bool)GetValue(AllowColumnReorderProperty); }
            set { SetCurrentValue(AllowColumnReorderProperty, value); }
        }

        #endregion
        #region AutoGenerateColumns

        /// <summary>
        /// Identifies the AutoGenerateColumns dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Determines whether columns are automatically generated from the data. Applies only when ColumnDefinitions is null.
        /// </summary>
        [Category("Behavior"), Description("Determines whether columns are automatically generated from the data. Applies only when ColumnDefinitions is null."), Browsable(true)]
        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            // Unlike most setters here, this uses SetValue, which writes a local value. The grid
            // itself sets it to false whenever ColumnDefinitions is assigned, and back to true
            // after generating columns.
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        #endregion
        #region ColumnAlternationCount

        /// <summary>
        /// Identifies the ColumnAlternationCount dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnAlternationCountProperty =
            DependencyProperty.Register("ColumnAlternationCount", typeof(int), typeof(AdvGrid),
                new UIPropertyMetadata(0));

        /// <summary>
        /// Used to enable alternating column backgrounds.
        /// </summary>
        [Category("Behavior"), Description("Used to enable alternating column backgrounds."), Browsable(true)]
        public int ColumnAlternationCount
        {
            get { return (int)GetValue(ColumnAlternationCountProperty); }
            // Stays 0 unless set; EnsureDefaultValues binds it to the column collection's
            // AlternationCount.
            set { SetCurrentValue(ColumnAlternationCountProperty, value); }
        }

        #endregion
        #region ColumnHeaderClickBehavior

        /// <summary>
        /// Identifies the ColumnHeaderClickBehavior dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderClickBehaviorProperty =
            DependencyProperty.Register("ColumnHeaderClickBehavior", typeof(ColumnHeaderClickBehavior), typeof(AdvGrid));

        /// <summary>
        /// Determines what happens when a column header is clicked.
        /// </summary>
        [Category("Behavior"), Description("Determines what happens when a column header is clicked."), Browsable(true)]
        public ColumnHeaderClickBehavior ColumnHeaderClickBehavior
        {
            // Registered without metadata, so the default is the enum member whose value is 0.
            // EnsureDefaultValues binds it to the column collection's HeaderClickBehavior.
            get { return (ColumnHeaderClickBehavior)GetValue(ColumnHeaderClickBehaviorProperty); }
            set { SetCurrentValue(ColumnHeaderClickBehaviorProperty, value); }
        }

        #endregion
        #region ColumnHeaderClickMode

        /// <summary>
        /// Identifies the ColumnHeaderClickMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderClickModeProperty =
            DependencyProperty.Register("ColumnHeaderClickMode", typeof(ClickMode), typeof(AdvGrid),
                new UIPropertyMetadata(ClickMode.Press));

        /// <summary>
        /// Determines whether click event is raised on mouse press or release.
        /// Default value is Press.
        /// </summary>
        [Category("Behavior"), Description("Determines whether click event is raised on mouse press or release."), Browsable(true)]
        public ClickMode ColumnHeaderClickMode
        {
            get { return (ClickMode)GetValue(ColumnHeaderClickModeProperty); }
            set { SetCurrentValue(ColumnHeaderClickModeProperty, value); }
        }

        #endregion
        #region FirstRowNumber

        /// <summary>
        /// Identifies the FirstRowNumber dependency property.
        /// </summary>
        public static readonly DependencyProperty FirstRowNumberProperty =
            DependencyProperty.Register("FirstRowNumber", typeof(int), typeof(AdvGrid),
                new UIPropertyMetadata(1, (s, e) => ((AdvGrid)s).UpdateRowHeaders()));

        /// <summary>
        /// The number displayed in the row header for the first row.
        /// </summary>
        [Category("View"), Description("The number displayed in the row header for the first row."), Browsable(true)]
        public int FirstRowNumber
        {
            // The change callback calls UpdateRowHeaders. Only realized rows are refreshed at
            // once; other rows pick up the new number when the container manager prepares their
            // header.
            get { return (int)GetValue(FirstRowNumberProperty); }
            set { SetCurrentValue(FirstRowNumberProperty, value); }
        }

        #endregion
        #region HighlightSelectedCellRowHeader

        /// <summary>
        /// Identifies the HighlightSelectedCellRowHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightSelectedCellRowHeaderProperty =
            DependencyProperty.Register("HighlightSelectedCellRowHeader", typeof(bool), typeof(AdvGrid));

        /// <summary>
        /// Determines whether the header of a row containing a selected cell should be highlighted.
        /// </summary>
        [Category("View"), Description("Determines whether the header of a row containing a selected cell should be highlighted."), Browsable(true)]
        public bool HighlightSelectedCellRowHeader
        {
            // Registered without metadata, so it defaults to false.
            get { return (bool)GetValue(HighlightSelectedCellRowHeaderProperty); }
            set { SetCurrentValue(HighlightSelectedCellRowHeaderProperty, value); }
        }

        #endregion
        #region IsContextMenuEnabled

        /// <summary>
        /// Identifies the IsContextMenuEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsContextMenuEnabledProperty =
            ColumnDefinitionCollection.IsContextMenuEnabledProperty.AddOwner(typeof(AdvGrid));

        /// <summary>
        /// Determines whether the built-in column header context menu is enabled.
        /// </summary>
        [Category("Behavior"), Description("Determines whether the built-in column header context menu is enabled."), Browsable(true)]
        public bool IsContextMenuEnabled
        {
            get { return (bool)GetValue(IsContextMenuEnabledProperty); }
            set { SetCurrentValue(IsContextMenuEnabledProperty, value); }
        }

        #endregion
        #region LockRowHeaderWidth

        /// <summary>
        /// Identifies the LockRowHeaderWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty LockRowHeaderWidthProperty =
            DependencyProperty.Register("LockRowHeaderWidth", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Determines whether the user can change the width of the row headers.
        /// </summary>
        [Category("Behavior"), Description("Determines whether the user can change the width of the row headers."), Browsable(true)]
        public bool LockRowHeaderWidth
        {
            get { return (bool)GetValue(LockRowHeaderWidthProperty); }
            set { SetCurrentValue(LockRowHeaderWidthProperty, value); }
        }

        #endregion
        #region LockRowHeights

        /// <summary>
        /// Identifies the LockRowHeights dependency property.
        /// </summary>
        public static readonly DependencyProperty LockRowHeightsProperty =
            DependencyProperty.Register("LockRowHeights", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Determines whether the user can change row heights.
        /// </summary>
        [Category("Behavior"), Description("Determines whether the user can change row heights."), Browsable(true)]
        public bool LockRowHeights
        {
            get { return (bool)GetValue(LockRowHeightsProperty); }
            set { SetCurrentValue(LockRowHeightsProperty, value); }
        }

        #endregion
        #region RowHeaderWidth

        /// <summary>
        /// Identifies the RowHeaderWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty RowHeaderWidthProperty =
            DependencyProperty.Register("RowHeaderWidth", typeof(double), typeof(AdvGrid),
                new UIPropertyMetadata(double.NaN));

        /// <summary>
        /// Specifies the width of the row headers.
        /// The default vaule of NaN results in auto-sizing.
        /// </summary>
        [Category("View"), Description("Specifies the width of the row headers. The default vaule of NaN results in auto-sizing."), Browsable(true)]
        public double RowHeaderWidth
        {
            // While this is NaN, MeasureOverride calls AutoSetRowHeaderWidth, which writes a
            // concrete width through this setter. Once one pass finds a header wider than 0, later
            // measures keep that width unless the value is set back to NaN.
            get { return (double)GetValue(RowHeaderWidthProperty); }
            set { SetCurrentValue(RowHeaderWidthProperty, value); }
        }

        #endregion
        #region SelectionUnit

        /// <summary>
        /// Identifies the SelectionUnit dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionUnitProperty =
            DependencyProperty.Register("SelectionUnit", typeof(AdvGridSelectionUnit), typeof(AdvGrid),
                new PropertyMetadata(AdvGridSelectionUnit.CellOrRowHeader, (s, e) => ((AdvTabularControl)s).ClearSelection()));

        /// <summary>
        /// Determines whether cells or rows or both are selectable.
        /// Default value is CellOrRowHeader.
        /// </summary>
        [Category("Behavior"), Description("Determines whether cells or rows or both are selectable."), Browsable(true)]
        public AdvGridSelectionUnit SelectionUnit
        {
            // Uses SetValue, and the change callback clears the current selection, so switching
            // units never leaves cells or rows selected under the old rule.
            get { return (AdvGridSelectionUnit)GetValue(SelectionUnitProperty); }
            set { SetValue(SelectionUnitProperty, value); }
        }

        #endregion
        #region ShowColumnHeader

        /// <summary>
        /// Identifies the ShowColumnHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowColumnHeaderProperty =
            DependencyProperty.Register("ShowColumnHeader", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Determines whether colum headers are shown.
        /// </summary>
        [Category("View"), Description("Determines whether colum headers are shown."), Browsable(true)]
        public bool ShowColumnHeader
        {
            get { return (bool)GetValue(ShowColumnHeaderProperty); }
            set { SetCurrentValue(ShowColumnHeaderProperty, value); }
        }

        #endregion
        #region ShowRowHeaders

        /// <summary>
        /// Identifies the ShowRowHeaders dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRowHeadersProperty =
            DependencyProperty.Register("ShowRowHeaders", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(true, (s, e) =>
                {
                    // Nothing happens before an AdvGridPanel items host exists. Otherwise the
                    // panel recomputes its horizontal scroll data once the row header column is
                    // shown or hidden.
                    AdvGridPanel itemsHost = (s as AdvGrid).ItemsHost as AdvGridPanel;
                    if (itemsHost == null)
                        return;
                    itemsHost.InvalidateHorizontalScrollData(false);
                }));

        /// <summary>
        /// Determines whether the row headers are shown.
        /// </summary>
        [Category("View"), Description("Determines whether the row headers are shown."), Browsable(true)]
        public bool ShowRowHeaders
        {
            get { return (bool)GetValue(ShowRowHeadersProperty); }
            set { SetCurrentValue(ShowRowHeadersProperty, value); }
        }

        #endregion
        #region ShowRowNumbers

        /// <summary>
        /// Identifies the ShowRowNumbers dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRowNumbersProperty =
            DependencyProperty.Register("ShowRowNumbers", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(true, (s, e) => ((AdvGrid)s).UpdateRowHeaders()));

        /// <summary>
        /// Determines whether default row header content should contain the row's index.
        /// </summary>
        [Category("View"), Description("Determines whether default row header content should contain the row's index."), Browsable(true)]
        public bool ShowRowNumbers
        {
            // The change callback calls UpdateRowHeaders, so default header content on realized
            // rows is rebuilt with or without the row index.
            get { return (bool)GetValue(ShowRowNumbersProperty); }
            set { SetCurrentValue(ShowRowNumbersProperty, value); }
        }

        #endregion
        #region ShowVerticalGridLines

        /// <summary>
        /// Identifies the ShowVerticalGridLines dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowVerticalGridLinesProperty =
            DependencyProperty.Register("ShowVerticalGridLines", typeof(bool), typeof(AdvGrid),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Determines whether vertical grid lines are shown.
        /// </summary>
        [Category("View"), Description("Determines whether vertical grid lines are shown."), Browsable(true)]
        public bool ShowVerticalGridLines
        {
            get { return (bool)GetValue(ShowVerticalGridLinesProperty); }
            set { SetCurrentValue(ShowVerticalGridLinesProperty, value); }
        }

        #endregion
        #region VerticalGridLineBrush

        /// <summary>
        /// Identifies the VerticalGridLineBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalGridLineBrushProperty =
            DependencyProperty.Register("VerticalGridLineBrush", typeof(Brush), typeof(AdvGrid),
                new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Specifies the brush used to draw vertical grid lines.
        /// </summary>
        [Category("View"), Description("Specifies the brush used to draw vertical grid lines."), Browsable(true)]
        public Brush VerticalGridLineBrush
        {
            // Defaults to null; EnsureDefaultValues binds it to the column collection's
            // GridLineBrush.
            get { return (Brush)GetValue(VerticalGridLineBrushProperty); }
            set { SetCurrentValue(VerticalGridLineBrushProperty, value); }
        }

        #endregion

        #endregion


        #region Public Overrides and Methods

        protected internal override bool CellSelectInternal
        {
            // True for both CellOrRowHeader and Cell, so only the remaining units turn cell
            // selection off.
            get { return SelectionUnit == AdvGridSelectionUnit.CellOrRowHeader || SelectionUnit == AdvGridSelectionUnit.Cell; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template part named HeaderCorner is preferred; otherwise the first
            // AdvGridHeaderCorner anywhere in the visual tree is used.
            HeaderCorner = GetTemplateChild("HeaderCorner") as AdvGridHeaderCorner;

            if (HeaderCorner == null)
            {
                HeaderCorner = VisualTreeExtensions.GetFirstDescendent<AdvGridHeaderCorner>(this, null);
            }

            // Columns assigned explicitly before the template is applied turn off generation.
            // Otherwise, items already present are turned into columns here, because ItemsSource
            // changes made before the template was applied were skipped by OnPropertyChanged.
            if (ColumnDefinitions != null)
            {
                AutoGenerateColumns = false;
            }
            else if (HasItems && AutoGenerateColumns)
            {
                GenerateColumnsFromData();
            }
        }

        #endregion

        
        #region Protected Overrides and Methods


        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure runs first, so each row header's DesiredSize is current before
            // AutoSetRowHeaderWidth reads it.
            Size size = base.MeasureOverride(constraint);
            if (double.IsNaN(RowHeaderWidth))
            {
                AutoSetRowHeaderWidth();
            }
            return size;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Columns are regenerated on an ItemsSource change only once the template is applied;
            // before that, OnApplyTemplate handles generation.
            if (e.Property == ItemsSourceProperty)
            {
                if (_IsTemplateApplied && AutoGenerateColumns)
                    GenerateColumnsFromData();
            }
            else if (e.Property == AdvTabularControl.ColumnDefinitionsProperty)
            {
                // Any assignment of ColumnDefinitions lands here, including the one made by
                // generation. For example, a new ItemsSource leads to GenerateColumnsFromData,
                // which assigns ColumnDefinitions and so sets this to false; the method then sets
                // it back to true, and the next ItemsSource change regenerates again.
                AutoGenerateColumns = false;
            }
        }

        protected override void PrepareColumnDefinitions(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
        {
            base.PrepareColumnDefinitions(oldCollection, newCollection);
            // A null new collection skips linking, so the grid's settings are left as they are.
            if (newCollection != null)
                EnsureDefaultValues(newCollection);
        }

        protected override void OnItemsChanged(ItemsChangedRoutedEventArgs args)
        {
            base.OnItemsChanged(args);
            // Renumbering is skipped until the grid is loaded; rows realized later get their
            // header content when the container manager prepares them.
            if (!IsLoaded)
                return;

            UpdateRowHeaders();
        }

        #endregion



        #region Private Stuff

        private void GenerateColumnsFromData()
        {
            // A DataView takes precedence and is read through its table schema, so columns appear
            // even when it has no rows. Any other source needs at least one item. With neither, no
            // columns are built and the previous ColumnDefinitions stay in place.
            if (ItemsSource is System.Data.DataView)
                GenerateColumnsFromData((System.Data.DataView)ItemsSource);
            else if (Items.HasItems)
                GenerateColumnsFromFirstRowData(Items[0]);

            // Restores the flag after the ColumnDefinitions assignment has cleared it in
            // OnPropertyChanged, so the next ItemsSource change regenerates.
            AutoGenerateColumns = true;
        }

        private void GenerateColumnsFromFirstRowData(object firstRow)
        {
            ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

            // Reflection reads the runtime type of the first item only, so properties that exist
            // only on later items' types get no column. Type.GetProperties does not guarantee an
            // order, so column order follows whatever order reflection returns.
            foreach (var property in firstRow.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                string displayName = GetDisplayName(property);
                // A property is skipped only when GetDisplayName returns null.
                if (displayName != null)
                {
                    // A generated column is editable only when its property carries an
                    // EditorSettings attribute; that same attribute instance becomes the column's
                    // editor settings.
                    bool cellIsEditable = false;
                    EditorSettings settings = property.GetCustomAttributes(typeof(EditorSettings), true).FirstOrDefault() as EditorSettings;
                    if (settings != null)
                    {
                        cellIsEditable = true;
                    }
                    ColumnDefinition def = new ColumnDefinition()
                    {
                        ParentCollection = columns,
                        Header = displayName,
                        BindingMemberPath = property.Name,
                        CellIsEditable = cellIsEditable,
                        EditorSettings = settings
                    };
                    columns.Add(def);
                }
            }
            // A type with no usable properties produces an empty collection, which is not
            // assigned, so the earlier columns remain.
            if (columns.Count > 0)
                ColumnDefinitions = columns;
        }

        private static string GetDisplayName(PropertyInfo property)
        {
            // Attributes inherited from base members count too. For example, a property UnitPrice
            // marked [DisplayName("Price")] gets the header "Price"; without the attribute the
            // header is "UnitPrice".
            var displayNameAttribute = property.GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault() as DisplayNameAttribute;
            if (displayNameAttribute == null)
            {
                return property.Name;
            }
            return displayNameAttribute.DisplayName;
        }


        private void GenerateColumnsFromData(System.Data.DataView dataView)
        {
            ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

            // With no table there are no columns, and the existing ColumnDefinitions are kept.
            if(dataView.Table != null)
            {
                foreach (System.Data.DataColumn column in dataView.Table.Columns)
                {
                    // The header is the column's Caption (DataColumn falls back to ColumnName when
                    // no caption is set), while binding always uses ColumnName. The editor is
                    // picked by the column's data type, and CellIsEditable is left at the
                    // ColumnDefinition default.
                    ColumnDefinition def = new ColumnDefinition()
                    {
                        ParentCollection = columns,
                        Header = column.Caption,
                        BindingMemberPath = column.ColumnName,
                        EditorSettings = EditorSettingsFactory.GetSettings(column.DataType)
                    };
                    columns.Add(def);
                }
            }
            if (columns.Count > 0)
                ColumnDefinitions = columns;
        }

        private void UpdateRowHeaders()
        {
            // Only containers that currently exist are touched, so the cost scales with visible
            // rows rather than with item count.
            foreach (FrameworkElement child in ItemContainerManager.RealizedContainers)
                ((AdvGridRow)child).SetDefaultHeaderContent();
        }

        private void AutoSetRowHeaderWidth()
        {
            // Before the template supplies an items host there are no rows to measure, so
            // RowHeaderWidth stays NaN and the next measure tries again.
            if (ItemsHost == null)
                return;

            double width = 0.0;
            // Only the current children of the items host are measured, so the width fits the
            // widest header among realized rows, not among all items.
            foreach (AdvGridRow container in ItemsHost.Children)
            {
                if (container.HeaderControl != null)
                    width = Math.Max(width, container.HeaderControl.DesiredSize.Width);
            }

            // When no header has a positive desired width, RowHeaderWidth stays NaN so a later
            // measure can retry.
            if (width <= 0.0)
                return;

            // Adds 5 to the widest header. For example, header widths of 22 and 31 give 31 + 5 =
            // 36.
            RowHeaderWidth = width + 5;
        }

        /// <summary>
        /// For each pair of settings, if the collection has no value of its own it is bound to the
        /// grid's property; otherwise the grid's property is bound to the collection's. A value set
        /// on the collection therefore wins, and grid settings flow into collections that set
        /// nothing.
        /// </summary>
        private void EnsureDefaultValues(ColumnDefinitionCollection newCollection)
        {
            // This first pair tests the negated condition with its branches swapped, so it follows
            // the same rule as the pairs below it.
            if (!DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.AlternationCountProperty, newCollection, true))
                this.Bind(ColumnAlternationCountProperty, newCollection, ColumnDefinitionCollection.AlternationCountProperty);
            else
                newCollection.Bind(ColumnDefinitionCollection.AlternationCountProperty, this, ColumnAlternationCountProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.ShowHeaderProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.ShowHeaderProperty, this, ShowColumnHeaderProperty);
            else
                this.Bind(ShowColumnHeaderProperty, newCollection, ColumnDefinitionCollection.ShowHeaderProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.ShowGridLinesProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.ShowGridLinesProperty, this, ShowVerticalGridLinesProperty);
            else
                this.Bind(ShowVerticalGridLinesProperty, newCollection, ColumnDefinitionCollection.ShowGridLinesProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.GridLineBrushProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.GridLineBrushProperty, this, VerticalGridLineBrushProperty);
            else
                this.Bind(VerticalGridLineBrushProperty, newCollection, ColumnDefinitionCollection.GridLineBrushProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.HeaderClickBehaviorProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.HeaderClickBehaviorProperty, this, ColumnHeaderClickBehaviorProperty);
            else
                this.Bind(ColumnHeaderClickBehaviorProperty, newCollection, ColumnDefinitionCollection.HeaderClickBehaviorProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.HeaderClickModeProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.HeaderClickModeProperty, this, ColumnHeaderClickModeProperty);
            else
                this.Bind(ColumnHeaderClickModeProperty, newCollection, ColumnDefinitionCollection.HeaderClickModeProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.AllowColumnReorderProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.AllowColumnReorderProperty, this, AllowColumnReorderProperty);
            else
                this.Bind(AllowColumnReorderProperty, newCollection, ColumnDefinitionCollection.AllowColumnReorderProperty);

            if (DependencyExtensions.IsUnsetValue(ColumnDefinitionCollection.IsContextMenuEnabledProperty, newCollection, true))
                newCollection.Bind(ColumnDefinitionCollection.IsContextMenuEnabledProperty, this, IsContextMenuEnabledProperty);
            else
                this.Bind(IsContextMenuEnabledProperty, newCollection, ColumnDefinitionCollection.IsContextMenuEnabledProperty);
        }



        
        
        #endregion

    }
}
