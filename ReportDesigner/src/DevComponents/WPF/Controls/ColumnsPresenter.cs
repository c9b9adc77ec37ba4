namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Custom <see cref="ItemsControl"/> for the <see cref="ColumnDefinitionCollection"/>
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class ColumnsPresenter : ItemsControl
    {
        #region ComponentResourceKeys

        /// <summary>Resource key for the default header background brush.</summary>
        public static readonly ComponentResourceKey HeaderBackgroundKey;
        /// <summary>Resource key for the default BorderBrush (also used for the grid lines).</summary>
        public static readonly System.Windows.ComponentResourceKey BorderBrushKey;
        /// <summary>Resource key for the default padding.</summary>
        public static readonly ComponentResourceKey PaddingKey;
        /// <summary>Resource key for the MenuItem style in the context menu.</summary>
        public static readonly System.Windows.ComponentResourceKey ContextMenuItemStyleKey;

        #endregion

        #region DependencyProperty Definitions

        /// <summary><see cref="DependencyProperty"/> for <see cref="AllowColumnReorder"/></summary>
        public static readonly DependencyProperty AllowColumnReorderProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="AllowColumnResize"/></summary>
        public static readonly DependencyProperty AllowColumnResizeProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="GridLineBrush"/></summary>
        public static readonly DependencyProperty GridLineBrushProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="HeaderBackground"/></summary>
        public static readonly DependencyProperty HeaderBackgroundProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="HeaderBorderThickness"/></summary>
        public static readonly DependencyProperty HeaderBorderThicknessProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="HeaderClickBehavior"/></summary>
        public static readonly DependencyProperty HeaderClickBehaviorProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="HeaderClickMode"/></summary>
        public static readonly DependencyProperty HeaderClickModeProperty;
        /// <summary><see cref="DependencyProperty"/> key for <see cref="HeaderHeight"/></summary>
        public static readonly DependencyPropertyKey HeaderHeightPropertyKey;
        /// <summary><see cref="DependencyProperty"/> for <see cref="HeaderHeight"/></summary>
        public static readonly DependencyProperty HeaderHeightProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="Label"/></summary>
        public static readonly DependencyProperty LabelProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="LabelTemplate"/></summary>
        public static readonly DependencyProperty LabelTemplateProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="ShowGridLines"/></summary>
        public static readonly DependencyProperty ShowGridLinesProperty;
        /// <summary><see cref="DependencyProperty"/> for <see cref="ShowHeader"/></summary>
        public static readonly DependencyProperty ShowHeaderProperty;

        #endregion

        #region Constructors

        static ColumnsPresenter()
        {
            #region ComponentResourceKey Instantiations

            HeaderBackgroundKey = new ComponentResourceKey(typeof(ColumnsPresenter), "HeaderBackgroundKey");
            BorderBrushKey = new ComponentResourceKey(typeof(ColumnsPresenter), "BorderBrushKey");
            PaddingKey = new ComponentResourceKey(typeof(ColumnsPresenter), "PaddingKey");
            ContextMenuItemStyleKey = new System.Windows.ComponentResourceKey(typeof(ColumnsPresenter), "ContextMenuItemStyleKey");

            #endregion

            #region DependencyProperty Instantiations and Registrations

            AllowColumnReorderProperty = ColumnDefinitionCollection.AllowColumnReorderProperty.AddOwner(typeof(ColumnsPresenter));
            AllowColumnResizeProperty = ColumnDefinitionCollection.AllowColumnResizeProperty.AddOwner(typeof(ColumnsPresenter));
            GridLineBrushProperty = ColumnDefinitionCollection.GridLineBrushProperty.AddOwner(typeof(ColumnsPresenter));
            HeaderBackgroundProperty = ColumnDefinitionCollection.HeaderBackgroundProperty.AddOwner(typeof(ColumnsPresenter));
            HeaderBorderThicknessProperty = DependencyProperty.Register("HeaderBorderThickness", typeof(Thickness), typeof(ColumnsPresenter));
            HeaderClickBehaviorProperty = ColumnDefinitionCollection.HeaderClickBehaviorProperty.AddOwner(typeof(ColumnsPresenter));
            HeaderClickModeProperty = ColumnDefinitionCollection.HeaderClickModeProperty.AddOwner(typeof(ColumnsPresenter));
            // HeaderHeight is read-only to callers; every change raises HeaderHeightChanged
            // through the metadata callback.
            HeaderHeightPropertyKey = DependencyProperty.RegisterReadOnly("HeaderHeight", typeof(double), typeof(ColumnsPresenter), new PropertyMetadata((s, e) => ((ColumnsPresenter)s).OnHeaderHeightChanged()));
            HeaderHeightProperty = HeaderHeightPropertyKey.DependencyProperty;
            LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(ColumnsPresenter), new UIPropertyMetadata());
            LabelTemplateProperty = DependencyProperty.Register("LabelTemplate", typeof(DataTemplate), typeof(ColumnsPresenter), new UIPropertyMetadata());
            ShowGridLinesProperty = ColumnDefinitionCollection.ShowGridLinesProperty.AddOwner(typeof(ColumnsPresenter));
            ShowHeaderProperty = ColumnDefinitionCollection.ShowHeaderProperty.AddOwner(typeof(ColumnsPresenter));

            #endregion

            #region Style Override

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnsPresenter), new FrameworkPropertyMetadata(typeof(ColumnsPresenter)));

            #endregion
        }

        #endregion

        #region Internal Events

        internal event EventHandler HeaderHeightChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="ColumnDefinitionCollection"/> that is providing content or contains data templates used to prepare 
        /// the content of the <see cref="ColumnsPresenter"/>. 
        /// </summary>
        public ColumnDefinitionCollection ColumnDefinitions => ItemsSource as ColumnDefinitionCollection;

        /// <summary>
        /// Gets an <see cref="IEnumerable&lt;ColumnPresenter&gt;"/> for all <see cref="ColumnPresenter"/> controls
        /// contained in this <see cref="ColumnsPresenter"/>.
        /// </summary>
        public IEnumerable<ColumnPresenter> ColumnPresenters
        {
            get
            {
                foreach (var item in Items)
                {
                    // Items whose containers have not been generated, for example under
                    // virtualization, are skipped, so this can yield fewer presenters than Items
                    // holds.
                    if (ItemContainerGenerator.ContainerFromItem(item) is ColumnPresenter cp)
                        yield return cp;
                }
            }
        }

        /// <summary>Gets the scroll viewer of the owner, if any.</summary>
        internal ScrollViewer ColumnScroll => ColumnsOwner?.ScrollViewer;
        /// <summary>Gets or sets an instance of the owner.</summary>
        internal IColumnsOwner ColumnsOwner { get; set; }
        /// <summary>Gets the height of the visual representation of the label (if any).</summary>
        internal double LabelHeight
        {
            get
            {
                // Returns 0 when the template has no element named Label, or when that element is
                // not a FrameworkElement.
                if (GetTemplateChild("Label") is not FrameworkElement fe)
                    return 0.0;
                return fe.ActualHeight;
            }
        }

        #region DependencyProperty Accessors

        /// <summary>
        /// Gets or sets if the columns can be reordered by the user
        /// </summary>
        public bool AllowColumnReorder
        {
            get => (bool)GetValue(AllowColumnReorderProperty);
            // AllowColumnReorder, HeaderBackground, ShowGridLines and ShowHeader use SetValue,
            // which replaces a binding made by SetPropertyFromDefinition; the other setters use
            // SetCurrentValue, which keeps the binding.
            set => SetValue(AllowColumnReorderProperty, value);
        }
        /// <summary>
        /// Gets or sets if the columns can be resized by the user.
        /// </summary>
        public bool AllowColumnResize
        {
            get => (bool)GetValue(AllowColumnResizeProperty);
            set => SetCurrentValue(AllowColumnResizeProperty, value);
        }
        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used when drawing the grid lines.
        /// </summary>
        public Brush GridLineBrush
        {
            get => (Brush)GetValue(GridLineBrushProperty);
            set => SetCurrentValue(GridLineBrushProperty, value);
        }
        /// <summary>
        /// Gets or sets the Brush that will be painted in the background of the header.
        /// </summary>
        public Brush HeaderBackground
        {
            get => (Brush)GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }
        /// <summary>
        /// Gets or sets the border thickness of the top header
        /// </summary>
        public Thickness HeaderBorderThickness
        {
            get => (Thickness)GetValue(HeaderBorderThicknessProperty);
            set => SetCurrentValue(HeaderBorderThicknessProperty, value);
        }
        /// <summary>
        /// Gets or sets the behavior when a column header is clicked
        /// </summary>
        public ColumnHeaderClickBehavior HeaderClickBehavior
        {
            get => (ColumnHeaderClickBehavior)GetValue(HeaderClickBehaviorProperty);
            set => SetCurrentValue(HeaderClickBehaviorProperty, value);
        }
        /// <summary>
        /// Gets or sets a value that indicates when the Click event occurs in relationship to the MouseClick event.
        /// </summary>
        public ClickMode HeaderClickMode
        {
            get => (ClickMode)GetValue(HeaderClickModeProperty);
            set => SetCurrentValue(HeaderClickModeProperty, value);
        }
        /// <summary>Gets the height of the header.</summary>
        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            internal set => SetValue(HeaderHeightPropertyKey, value);
        }
        /// <summary>Gets or sets a object with label that will be shown as top header.</summary>
        public object Label
        {
            get => GetValue(LabelProperty);
            set => SetCurrentValue(LabelProperty, value);
        }
        /// <summary>
        /// Gets or sets the header label template.
        /// </summary>
        public DataTemplate LabelTemplate
        {
            get => (DataTemplate)GetValue(LabelTemplateProperty);
            set => SetCurrentValue(LabelTemplateProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not the grid lines are shown.
        /// </summary>
        public bool ShowGridLines
        {
            get => (bool)GetValue(ShowGridLinesProperty);
            set => SetValue(ShowGridLinesProperty, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the header is shown or not.
        /// </summary>
        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        #endregion

        #endregion

        #region Base Overload and Event Handlers

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or 
        /// internal processes (such as a rebuilding layout pass) call <see cref="Control.ApplyTemplate"/>. 
        /// Derived classes can override this method to execute code that 
        /// uses the template-generated elements.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // An owner assigned from outside is kept; only when none was set is the nearest
            // AdvTabularControl ancestor looked up, which may yield null if there is none.
            if (ColumnsOwner == null)
                ColumnsOwner = this.GetVisualParent<AdvTabularControl>();

            // With no definitions, the properties keep their own values and nothing is bound.
            if (ColumnDefinitions == null)
                return;
            SetPropertiesFromDefinition(ColumnDefinitions);
        }

        /// <summary>
        /// Called when the current <see cref="ItemsControl.ItemsSource"/> has changed.
        /// </summary>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            var newDefinitions = newValue as ColumnDefinitionCollection;
            // Any non-null source that is not a ColumnDefinitionCollection is rejected before the
            // base class generates containers for it; null is allowed and clears the items.
            if (newValue != null && newDefinitions == null)
                throw new InvalidOperationException("ItemsSource for ColumnsPresenter must be an instance of ColumnDefinitionCollection");

            // Before the control is loaded, OnApplyTemplate applies the definitions instead, so
            // this path only handles a swap on a live control; a null new source leaves the
            // existing bindings in place.
            if (IsLoaded && newDefinitions != null)
            {
                SetPropertiesFromDefinition(newDefinitions);

                // The panel is told about the old and new sets so it can react to the swap;
                // without a ColumnsPresenterPanel as items host this step is skipped.
                if (ItemsControlExtensions.GetItemsHost(this) is ColumnsPresenterPanel panel)
                    panel.NotifyColumnDefinitionsChanged(oldValue as ColumnDefinitionCollection, newDefinitions);
            }

            // The base call comes last, so the new definitions are already bound when the items
            // are regenerated.
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Creates a <see cref="ColumnPresenter"/> as the container for an item
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() => new ColumnPresenter();

        /// <summary>
        /// Prepares the container for an item and sets this presenter as its parent
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The parent link is set after the base preparation so the container can find this
            // presenter's settings.
            base.PrepareContainerForItemOverride(element, item);

            ((ColumnPresenter)element).ParentColumns = this;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when the <see cref="HeaderHeight"/> has changed
        /// </summary>
        private void OnHeaderHeightChanged()
        {
            HeaderHeightChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Sets all appropriate properties on this <see cref="ColumnsPresenter"/> according
        /// to the provided <see cref="ColumnDefinitionCollection"/>
        /// </summary>
        private void SetPropertiesFromDefinition(ColumnDefinitionCollection definitions)
        {
            SetPropertyFromDefinition(definitions, ColumnDefinitionCollection.ColumnsPresenterStyleProperty, StyleProperty);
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

            // Runs after the definition bindings are made, so only a brush that neither the
            // definitions nor this control supplied falls back to following BorderBrush one way.
            if (GridLineBrushProperty.IsUnsetValue(this, true))
                this.Bind(GridLineBrushProperty, this, "BorderBrush", BindingMode.OneWay);
        }

        /// <summary>
        /// Sets a property on this <see cref="ColumnsPresenter"/> according
        /// to the provided <see cref="ColumnDefinitionCollection"/>
        /// </summary>
        /// <param name="definitions">      The <see cref="ColumnDefinitionCollection"/> to retrieve the value from </param>
        /// <param name="definitionProperty">The property on the definition</param>
        /// <param name="propertyToSet">     The property to set</param>
        private void SetPropertyFromDefinition(
            ColumnDefinitionCollection definitions, 
            DependencyProperty definitionProperty, 
            DependencyProperty propertyToSet)
        {
            // Clearing first drops any binding or local value left from a previous definition set,
            // so each call starts from a clean slate before a new two-way binding is made.
            ClearValue(propertyToSet);

            // The direction depends on who holds a value: if the definitions set it, this control
            // binds to them; otherwise the definitions bind to this control, so a value coming
            // from the style or template flows back into the shared set.
            if (!definitionProperty.IsUnsetValue(definitions, true))
                this.Bind(propertyToSet, definitions, definitionProperty, BindingMode.TwoWay);
            else
                definitions.Bind(definitionProperty, this, propertyToSet, BindingMode.TwoWay);
        }

        #endregion
    }
}
