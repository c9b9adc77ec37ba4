using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class ColumnsPresenter : ItemsControl
    {
        static ColumnsPresenter()
        {
            // The default style is looked up by this type, so the theme must provide a style keyed
            // to ColumnsPresenter.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnsPresenter), new FrameworkPropertyMetadata(typeof(ColumnsPresenter)));
        }

        /// <summary>
        /// Gets reference to ColumnDefinitionCollection used as the ItemsSource for current ColumnsPresenter
        /// </summary>
        public ColumnDefinitionCollection ColumnDefinitions
        {
            get
            {
                return this.ItemsSource as ColumnDefinitionCollection;
            }
        }

        /// <summary>
        /// This yields only the containers that have already been generated. Items without a
        /// container are skipped, so the result can be shorter than Items, or empty before
        /// generation.
        /// </summary>
        public IEnumerable<ColumnPresenter> ColumnPresenters
        {
            get
            {
                foreach (var item in this.Items)
                {
                    // ContainerFromItem looks containers up by item. If the same item appears
                    // twice in the list, the same container may be returned for both.
                    var container = this.ItemContainerGenerator.ContainerFromItem(item) as ColumnPresenter;
                    if(container!=null)
                        yield return container;
                }
            }
        }

        
        internal ScrollViewer ColumnScroll
        {
            // This is null whenever no owner has been set.
            get { return ColumnsOwner == null ? null : ColumnsOwner.ScrollViewer; }
        }

        internal IColumnsOwner ColumnsOwner { get; set; }

        /// <summary>
        /// Gets or sets whether user is allowed to reorder the columns. Default value is true.
        /// </summary>
        public bool AllowColumnReorder
        {
            get { return (bool)GetValue(AllowColumnReorderProperty); }
            set { SetValue(AllowColumnReorderProperty, value); }
        }
        public static readonly DependencyProperty AllowColumnReorderProperty =
            ColumnDefinitionCollection.AllowColumnReorderProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets whether user is allowed to resize the columns. Default value is true.
        /// </summary>
        public bool AllowColumnResize
        {
            get { return (bool)GetValue(AllowColumnResizeProperty); }
            // SetCurrentValue is used here, so a binding set up by SetPropertyFromDefinition
            // survives a write through this property. The setters that call SetValue replace such
            // a binding instead.
            set { SetCurrentValue(AllowColumnResizeProperty, value); }
        }
        /// <summary>
        /// Identifies the AllowColumnResize dependency property
        /// </summary>
        public static readonly DependencyProperty AllowColumnResizeProperty =
            ColumnDefinitionCollection.AllowColumnResizeProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets Brush used to draw the column grid-lines. Grid-lines are rendered if the ShowGridLines property is set to true. Default value is Black.
        /// </summary>
        public Brush GridLineBrush
        {
            get { return (Brush)GetValue(GridLineBrushProperty); }
            set { SetCurrentValue(GridLineBrushProperty, value); }
        }
        public static readonly DependencyProperty GridLineBrushProperty =
            ColumnDefinitionCollection.GridLineBrushProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets the Brush used as a background for the Header area. Default value is Gainsboro.
        /// </summary>
        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
        public static readonly DependencyProperty HeaderBackgroundProperty =
            ColumnDefinitionCollection.HeaderBackgroundProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets the Border Thickness for the header area.
        /// </summary>
        public Thickness HeaderBorderThickness
        {
            get { return (Thickness)GetValue(HeaderBorderThicknessProperty); }
            set { SetCurrentValue(HeaderBorderThicknessProperty, value); }
        }
        public static readonly DependencyProperty HeaderBorderThicknessProperty =
            DependencyProperty.Register("HeaderBorderThickness", typeof(Thickness), typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets the column header click behavior. When value is set to None the header will not act as normal button and view will not scroll
        /// to column dynamically when column is selected. When set to other values Header will have button behavior and will scroll input owner to selected 
        /// column when column is selected.
        /// </summary>
        public ColumnHeaderClickBehavior HeaderClickBehavior
        {
            get { return (ColumnHeaderClickBehavior)GetValue(HeaderClickBehaviorProperty); }
            set { SetCurrentValue(HeaderClickBehaviorProperty, value); }
        }
        /// <summary>
        /// Identifies the HeaderClickBehavior dependency property
        /// </summary>
        public static readonly DependencyProperty HeaderClickBehaviorProperty = ColumnDefinitionCollection.HeaderClickBehaviorProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets the ClickMode for the header when header acts as button.
        /// </summary>
        public ClickMode HeaderClickMode
        {
            get { return (ClickMode)GetValue(HeaderClickModeProperty); }
            set { SetCurrentValue(HeaderClickModeProperty, value); }
        }
        /// <summary>
        /// Identifies the HeaderClickMode dependency property
        /// </summary>
        public static readonly DependencyProperty HeaderClickModeProperty =
            ColumnDefinitionCollection.HeaderClickModeProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Identifies the HeaderHeight dependency property key
        /// </summary>
        public static readonly DependencyPropertyKey HeaderHeightPropertyKey = DependencyProperty.RegisterReadOnly("HeaderHeight", typeof(double), typeof(ColumnsPresenter),
            new PropertyMetadata((s, e) => ((ColumnsPresenter)s).OnHeaderHeightChanged()));
        /// <summary>
        /// Gets the column header height.
        /// </summary>
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            internal set { SetValue(HeaderHeightPropertyKey, value); }
        }
        /// <summary>
        /// Identifies the HeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = HeaderHeightPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets object that is displayed on the header. Object can be anything.
        /// </summary>
        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetCurrentValue(LabelProperty, value); }
        }
        /// <summary>
        /// Identifies the Label dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(object), typeof(ColumnsPresenter),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Gets the actual height of the Label control.
        /// </summary>
        internal double LabelHeight
        {
            get
            {
                // This returns 0 until a template containing an element named "Label" has been
                // applied.
                var label = GetTemplateChild("Label") as FrameworkElement;
                if (label != null) return label.ActualHeight;
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate for the Header Label area.
        /// </summary>
        public DataTemplate LabelTemplate
        {
            get { return (DataTemplate)GetValue(LabelTemplateProperty); }
            set { SetCurrentValue(LabelTemplateProperty, value); }
        }
        public static readonly DependencyProperty LabelTemplateProperty =
            DependencyProperty.Register("LabelTemplate", typeof(DataTemplate), typeof(ColumnsPresenter),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets whether column grid-lines are rendered.
        /// </summary>
        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }
        /// <summary>
        /// Identifies the ShowGridLines dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowGridLinesProperty =
            ColumnDefinitionCollection.ShowGridLinesProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Gets or sets whether column header is visible. Default value is true.
        /// </summary>
        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
        /// <summary>
        /// Identifies the ShowHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty =
            ColumnDefinitionCollection.ShowHeaderProperty.AddOwner(typeof(ColumnsPresenter));

        /// <summary>
        /// Occurs when HeaderHeight property has changed.
        /// </summary>
        internal event EventHandler HeaderHeightChanged;

        /// <summary>
        /// ComponentResourceKey used to create dynamic resource reference to the Background that is applied in column header.
        /// See the control generic.xaml file for values used by default.
        /// </summary>
        public static readonly ComponentResourceKey HeaderBackgroundKey = new ComponentResourceKey(typeof(ColumnsPresenter), "HeaderBackgroundKey");
        /// <summary>
        /// ComponentResourceKey used to create dynamic resource reference to the BorderBrush that is applied in column header.
        /// See the control generic.xaml file for values used by default.
        /// </summary>
        public static readonly ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(ColumnsPresenter), "BorderBrushKey");
        /// <summary>
        /// ComponentResourceKey used to create dynamic resource reference to the Padding that is applied in column header.
        /// See the control generic.xaml file for values used by default.
        /// </summary>
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(ColumnsPresenter), "PaddingKey");
        /// <summary>
        /// ComponentResourceKey used to create dynamic resource reference to the ContextMenu ItemContainerStyle that is applied to the Context Menu when 
        /// user right-clicks on the header to get a list of columns.
        /// See the control generic.xaml file for values used by default.
        /// </summary>
        public static readonly ComponentResourceKey ContextMenuItemStyleKey = new ComponentResourceKey(typeof(ColumnsPresenter), "ContextMenuItemStyleKey");

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // An owner that was assigned earlier is kept. Only when none exists is the nearest
            // AdvTabularControl ancestor adopted. If no such ancestor is found, ColumnsOwner stays
            // null, and so does ColumnScroll.
            if (ColumnsOwner == null) 
            {
                var owner = VisualTreeExtensions.GetVisualParent<AdvTabularControl>(this);
                if (owner != null)
                    ColumnsOwner = owner;
            }

            // When ItemsSource is null or not yet set, nothing is copied here. It is applied once
            // a collection is assigned after loading.
            if (ColumnDefinitions != null) SetPropertiesFromDefinition(ColumnDefinitions);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            var definitions = newValue as ColumnDefinitionCollection;
            // Only a ColumnDefinitionCollection, or null, is accepted. Anything else throws before
            // base.OnItemsSourceChanged runs, so an invalid source never reaches the items.
            if (newValue != null && definitions == null)
                throw new InvalidOperationException("ItemsSource for ColumnsPresenter must be an instance of ColumnDefinitionCollection");

            // Before the control is loaded, nothing is done here. OnApplyTemplate picks up the
            // definitions at that point instead. A null source leaves the existing bindings in
            // place.
            if (this.IsLoaded && definitions != null)
            {
                SetPropertiesFromDefinition(definitions);
                // The items panel is told about both the old and the new collection. The old one
                // is passed as null when it was not a ColumnDefinitionCollection.
                if (this.GetItemsHost() is ColumnsPresenterPanel panel) panel.NotifyColumnDefinitionsChanged(oldValue as ColumnDefinitionCollection, definitions);
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every item gets a new ColumnPresenter as its container. ColumnPresenters depends on
            // this type to find them.
            return new ColumnPresenter();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var presenter = (ColumnPresenter)element;
            // Each container gets a back-reference to this presenter so that it can read the
            // shared header settings.
            presenter.ParentColumns = this;
        }

        /// <summary>
        /// The handler is copied into a local first, so that a subscriber removed between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void OnHeaderHeightChanged()
        {
            EventHandler handler = HeaderHeightChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        /// <summary>
        /// This copies the collection's look and behaviour onto the presenter. Style comes first so
        /// that the remaining properties are applied with the new style already in effect. It runs
        /// from OnApplyTemplate and also whenever ItemsSource changes after loading.
        /// </summary>
        private void SetPropertiesFromDefinition(ColumnDefinitionCollection definitions)
        {
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.ColumnsPresenterStyleProperty, FrameworkElement.StyleProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.ColumnStyleProperty, ItemContainerStyleProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.ShowGridLinesProperty, ShowGridLinesProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.GridLineBrushProperty, GridLineBrushProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.ShowHeaderProperty, ShowHeaderProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.HeaderBackgroundProperty, HeaderBackgroundProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.BorderBrushProperty, BorderBrushProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.BorderThicknessProperty, BorderThicknessProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.PaddingProperty, PaddingProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.MarginProperty, MarginProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.HorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.AllowColumnReorderProperty, AllowColumnReorderProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.AllowColumnResizeProperty, AllowColumnResizeProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.HorizontalAlignmentProperty, HorizontalAlignmentProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.HeaderClickBehaviorProperty, HeaderClickBehaviorProperty);
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.HeaderClickModeProperty, HeaderClickModeProperty);

            // This runs after the loop because the loop clears GridLineBrush before rebinding it.
            // If neither the collection nor the style supplies a brush, grid lines fall back to
            // this presenter's own BorderBrush through a one-way binding.
            if (GridLineBrushProperty.IsUnsetValue(this))
                this.Bind(GridLineBrushProperty, this, nameof(Control.BorderBrush), BindingMode.OneWay);
        }

        /// <summary>
        /// Each property is shared in one direction only. If the collection holds its own value,
        /// this presenter's property is bound to it. Otherwise the collection's property is bound
        /// back to the presenter, so a value coming from the presenter's style or template flows
        /// out to the collection.
        /// </summary>
        private void SetPropertyFromDefinition(ColumnDefinitionCollection definitions, DependencyProperty definitionProperty, DependencyProperty propertyToSet)
        {
            // The property is cleared first so that a value or binding left over from a previous
            // collection cannot hide the new one, and so that the unset check afterwards starts
            // from a clean state.
            ClearValue(propertyToSet);
            if (!definitionProperty.IsUnsetValue(definitions))
                this.Bind(propertyToSet, definitions, definitionProperty);
            else
                definitions.Bind(definitionProperty, this, propertyToSet);
        }

        public object GetItemsHost() => default!;
        public T GetVisualParent<T>() => default!;
    }
}
