/*
 * Implements the default value editor for a property grid row. It binds Value and ValueString to
 * the PropertyGridProperty in its DataContext with explicit update triggers, so an edit stays
 * pending until CommitPendingChanges pushes it to the source or ClearPendingChanges reloads it
 * from the source. Which templates are set (drop-down, in-row, dialog window type), together with
 * IsInCellEditingEnabled, decide an EditorMode. That mode picks the visual states, whether the
 * toggle button is three-state, and whether the popup follows the button. OnApplyTemplate must run
 * first: it finds the parent PropertyGridItem, wires the template parts and builds the bindings,
 * and most state methods do nothing until then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Custom PropertyGridEditor is used when DataTemplateSelector does not return any value for the PropertyGridItem.EditorTemplate.
    /// </summary>
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "ParentSelected")]
    [TemplateVisualState(GroupName = "EditorModeStates", Name = "FullEditBox")]
    [TemplateVisualState(GroupName = "EditorModeStates", Name = "EditBoxWithToggleButton")]
    [TemplateVisualState(GroupName = "EditorModeStates", Name = "FullToggleButton")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "NormalState")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "DroppedDown")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "DroppedDownUnpinned")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "InRow")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "InRowPinned")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "InCategory")]
    [TemplatePart(Name = "ToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    [DesignTimeVisible(false)]
    public class PropertyGridEditor : Control
	{
		#region Public Static Foelds

		//------------------------------------
		// 
		// Public Static Foelds
		// 
		//------------------------------------

        public static readonly ComponentResourceKey DefaultValueTypeEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultValueTypeEditorStyleKey");
        /// <summary>
        /// Style keys that themes can define for editors of particular kinds of value. A resource
        /// lookup matches each key by this owner type and its string id, not by the field name.
        /// </summary>
        public static readonly ComponentResourceKey DefaultEnumEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultEnumEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBooleanEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultBooleanEditorStyleKey");
        public static readonly ComponentResourceKey DefaultSelectorEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultSelectorEditorStyleKey");
        public static readonly ComponentResourceKey DefaultNumericEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultNumericEditorStyleKey");
        public static readonly ComponentResourceKey DefaultStaticMemberEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultStaticMemberEditorStyleKey");
        public static readonly ComponentResourceKey DefaultPrimitiveTypeCollectionEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultPrimitiveTypeCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultCollectionEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBrushEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultBrushEditorStyleKey");
        public static readonly ComponentResourceKey DefaultColorEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultColorEditorStyleKey");

        /// <summary>
        /// Keys for brushes, corner radius and styles used inside the editor's own template.
        /// Resources must be keyed with this type and the same string id to be found.
        /// </summary>
        public static readonly ComponentResourceKey ButtonCornerRadiusKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ButtonCornerRadiusKey");
        public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxStyleKey");
        public static readonly ComponentResourceKey TextBoxMouseOverBorderBrushKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxMouseOverBorderBrushKey");
        public static readonly ComponentResourceKey TextBoxFocusedBorderBrushKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxFocusedBorderBrushKey");
        public static readonly ComponentResourceKey TextBoxBackgroundKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxBackgroundKey");

        public static readonly ComponentResourceKey ToggleButtonUncheckedGlyphStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ToggleButtonUncheckedGlyphStyleKey");
        /// <summary>
        /// For this key and the checked-glyph key below, the string id differs from the field name.
        /// Theme resources must use the string shown here to match.
        /// </summary>
        public static readonly ComponentResourceKey ToggleButtonIndeterminantGlyphStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "InRowPinnedGlyphStyleKey");
        public static readonly ComponentResourceKey ToggleButtonCheckedGlyphStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DroppedDownUnpinnedGlyphStyleKey");
        public static readonly ComponentResourceKey ToggleButtonGlyphBrushKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ToggleButtonGlyphBrushKey");
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ToggleButtonStyleKey");
        #endregion

        #region Internal Shared fields
        /// <summary>
        /// Row that hosts this editor, found in OnApplyTemplate by walking up the visual tree. Many
        /// methods dereference it, so they assume the template has already been applied.
        /// </summary>
        PropertyGridItem _ParentItem;
        /// <summary>
        /// Set when Value changes after loading, and cleared by commit or clear.
        /// CommitPendingChanges only pushes to the source while this is true.
        /// </summary>
        bool _ValueDirty;
        /// <summary>
        /// Host control now showing InRowTemplate. It can belong to another row when content is
        /// placed at the category end. It is kept so the previous host can be emptied and collapsed
        /// when the target moves or the content hides.
        /// </summary>
        ContentControl _InRowContentControlHost;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes static members of the PropertyGridEditor class.
        /// </summary>
        static PropertyGridEditor()
        {
            // Makes the control look up its default style by this type, so the theme's template
            // with its ToggleButton and Popup parts is applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridEditor), new FrameworkPropertyMetadata(typeof(PropertyGridEditor)));
        }
		/// <summary>
        /// Initializes a new instance of the PropertyGridEditor class.
		/// </summary>
        public PropertyGridEditor()
		{
            // Moves the ValueChanged subscription from the old property wrapper to the new one.
            // Changes to the source then raise PropertyValueChanged, and no handler is left on a
            // wrapper the editor no longer shows.
            this.DataContextChanged += (s, e) =>
                {
                    PropertyGridProperty newProperty = e.NewValue as PropertyGridProperty;
                    if (newProperty != null)
                        newProperty.ValueChanged += HandlePropertyValueChanged;
                    PropertyGridProperty oldProperty = e.OldValue as PropertyGridProperty;
                    if (oldProperty != null)
                        oldProperty.ValueChanged -= HandlePropertyValueChanged;
                };
		}
		#endregion

        /// <summary>
        /// Discards edits when ClearPendingChanges set the flag before moving focus out; otherwise
        /// commits them. OnLostKeyboardFocus makes the same choice inline on the dispatcher.
        /// </summary>
        private void ApplyPendingChangesOnLostFocus()
        {
            if (_ClearPendingChangesOnLostFocus)
            {
                ClearPendingChanges();
            }
            else
            {
                CommitPendingChanges();
            }
        }

        #region PropertyValueChanged Event
        /// <summary>
        /// Occurs after value has been modified and changes have been committed to the underlying object property.
        /// </summary>
        public event RoutedEventHandler PropertyValueChanged
        {
            add { AddHandler(PropertyValueChangedEvent, value); }
            remove { RemoveHandler(PropertyValueChangedEvent, value); }
        }

        /// <summary>
        /// Identifies PropertyValueChanged routed event.
        /// </summary>
        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent("PropertyValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridEditor));
        #endregion

        #region PropertyValueChanging Event
        /// <summary>
        /// Occurs before the value has been modified and changes have been committed to the underlying object property. This event can be handled to cancel comitting of the values.
        /// </summary>
        public event RoutedEventHandler PropertyValueChanging
        {
            add { AddHandler(PropertyValueChangingEvent, value); }
            remove { RemoveHandler(PropertyValueChangingEvent, value); }
        }

        /// <summary>
        /// Identifies PropertyValueChanging routed event.
        /// </summary>
        public static readonly RoutedEvent PropertyValueChangingEvent = EventManager.RegisterRoutedEvent("PropertyValueChanging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridEditor));
        #endregion

        #region EditEscaped Event
        /// <summary>
        /// Occurs when escape key has been pressed while in edit mode. This event allows you to handle the escape for custom editors.
        /// </summary>
        public event RoutedEventHandler EditEscaped
        {
            add { AddHandler(EditEscapedEvent, value); }
            remove { RemoveHandler(EditEscapedEvent, value); }
        }

        /// <summary>
        /// Identifies EditEscaped routed event.
        /// </summary>
        public static readonly RoutedEvent EditEscapedEvent = EventManager.RegisterRoutedEvent("EditEscaped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridEditor));
        #endregion

		#region CommitOnValueChanged Property
		/// <summary>
		/// Gets or sets whether value is committed to the bound object when <see cref="PropertyGridEditor.Value" /> property is changed. Default value is false.
		/// </summary>
		public bool CommitOnValueChanged
		{
			get { return (bool)GetValue(CommitOnValueChangedProperty); }
			// SetCurrentValue keeps any binding or style setter on the property in place instead
			// of replacing it with a local value. The other setters in this class that use it
			// behave the same way.
			set { SetCurrentValue(CommitOnValueChangedProperty, value); }
		}
        /// <summary>
        /// Identifies CommitOnValueChanged dependency property.
        /// </summary>
        public static readonly DependencyProperty CommitOnValueChangedProperty =
            DependencyProperty.Register("CommitOnValueChanged", typeof(bool), typeof(PropertyGridEditor), new UIPropertyMetadata(false));
        #endregion

        #region Property
        /// <summary>
        /// Gets the observable property wrapper around the underlying object property.
        /// </summary>
        public PropertyGridProperty Property
        {
            // Null when DataContext is not a PropertyGridProperty. Callers such as
            // EqualsUnderlyingProperty, InvalidateValue and InvalidateValueString check for that.
            get { return DataContext as PropertyGridProperty; }
        }
        #endregion

        #region AlwaysShowInCellTemplate
        /// <summary>
        /// Gets or sets whether the InCell template is shown even if property is not selected.
        /// </summary>
        public bool AlwaysShowInCellTemplate { get; set; }
        #endregion

        #region ErrorNotification
        /// <summary>
        /// Gets or sets value notification type when validation error has occured in the binding. 
        /// </summary>
        public ValidationErrorNotificationType ErrorNotification
        {
            get { return (ValidationErrorNotificationType)GetValue(ErrorNotificationProperty); }
            set { SetCurrentValue(ErrorNotificationProperty, value); }
        }
        /// <summary>
        /// Identifies ErrorNotification dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorNotificationProperty =
            DependencyProperty.Register("ErrorNotification", typeof(ValidationErrorNotificationType), typeof(PropertyGridEditor),
            new PropertyMetadata(ValidationErrorNotificationType.None, (s, e) => ((PropertyGridEditor)s).HandleErrorHandlingChanged()));

        /// <summary>
        /// Both bindings are rebuilt because the validation flags are fixed into each Binding when
        /// it is created. Changing the notification type also switches the MessageBox handler and
        /// the error template.
        /// </summary>
        private void HandleErrorHandlingChanged()
        {
            SetupValueBinding();
        }
        #endregion

        #region ClickMode
        /// <summary>
        /// Gets or sets clickmode for the dropdown button.
        /// </summary>
        public ClickMode ClickMode
        {
            // OnPreviewMouseLeftButtonDown reads the press-or-release choice to decide how the
            // popup's StaysOpen is held during a toggle button click.
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetCurrentValue(ClickModeProperty, value); }
        }
        /// <summary>
        /// Identifies ClickMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ClickModeProperty =
            ButtonBase.ClickModeProperty.AddOwner(typeof(PropertyGridEditor), new UIPropertyMetadata(ClickMode.Press));
        #endregion

        #region DialogWindowType
        /// <summary>
        /// Type of Window created when the editor is in dialog mode. It needs a parameterless
        /// constructor for Activator.CreateInstance. An instance that is not a Window is dropped
        /// and nothing opens.
        /// </summary>
        public Type DialogWindowType
        {
            get { return (Type)GetValue(DialogWindowTypeProperty); }
            set { SetValue(DialogWindowTypeProperty, value); }
        }
        public static readonly DependencyProperty DialogWindowTypeProperty =
            DependencyProperty.Register("DialogWindowType", typeof(Type), typeof(PropertyGridEditor), new PropertyMetadata(null));


        //IsDialogWindowOpenProperty
        public bool IsDialogWindowOpen
        {
            // Setting this to true opens the dialog through the change callback.
            // SetupForToggleButtonIsChecked sets it true in dialog mode, and it is reset to false
            // after the dialog closes.
            get { return (bool)GetValue(IsDialogWindowOpenProperty); }
            set { SetValue(IsDialogWindowOpenProperty, value); }
        }
        public static readonly DependencyProperty IsDialogWindowOpenProperty =
            DependencyProperty.Register("IsDialogWindowOpen", typeof(bool), typeof(PropertyGridEditor), 
            new PropertyMetadata(false, (s, e) => ((PropertyGridEditor)s).HandleIsDialogWindowOpenChanged((bool)e.NewValue)));

        /// <summary>
        /// Only a change to true, with a dialog type set, opens a window. The change back to false
        /// does nothing, so the reset after closing cannot reopen the dialog.
        /// </summary>
        private void HandleIsDialogWindowOpenChanged(bool isDialogOpen)
        {
            if (!isDialogOpen || DialogWindowType == null)
                return;

            OpenDialogWindow();
        }

        private void OpenDialogWindow()
        {
            // A new window is created for each opening, so each dialog starts from a fresh
            // instance.
            Window window = Activator.CreateInstance(DialogWindowType) as Window;
            if (window == null)
                return;

            VisualStylesDictionary dic;
            // Merges the grid's effective visual style dictionary so the dialog matches the grid.
            // When the style type is None, the window keeps only its own resources.
            if (VisualStyleManager.GetEffectiveVisualStyle(_ParentItem.ParentPropertyGrid, out dic) != VisualStyleType.None)
            {
                window.Resources.MergedDictionaries.Add(dic);
            }

            // The window edits the same PropertyGridProperty wrapper. Setting Owner to the
            // editor's window keeps the dialog in front of that window.
            window.DataContext = Property;
            window.Owner = Window.GetWindow(this);
            // ShowDialog blocks until the window closes, so the reset below runs only afterwards.
            window.ShowDialog();

            // Deferred to ContextIdle so the reset runs after pending input and layout work.
            // Unchecking the toggle button lets the next click check it again, which opens the
            // dialog again.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsDialogWindowOpen = false;
                    if (_ToggleButtton == null || !_ToggleButtton.IsChecked.GetValueOrDefault())
                        return;

                    _ToggleButtton.IsChecked = false;
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        #endregion

        #region DropDownClosesOnClick
        /// <summary>
        /// Gets or sets whether dropdown is closed when user clicks on the content within dropdown.
        /// </summary>
        public bool DropDownClosesOnClick
		{
			get { return (bool)GetValue(DropDownClosesOnClickProperty); }
			set { SetCurrentValue(DropDownClosesOnClickProperty, value); }
		}
        /// <summary>
        /// Identifies DropDownClosesOnClick dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownClosesOnClickProperty =
            DependencyProperty.Register("DropDownClosesOnClick", typeof(bool), typeof(PropertyGridEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// Any Button-based click inside the drop-down closes it. The popup wiring calls this only
        /// while DropDownClosesOnClick is true.
        /// </summary>
        private void HandlePopupChildClick(object sender, RoutedEventArgs e)
        {
            _Popup.IsOpen = false;
        }

        /// <summary>
        /// Receives mouse-up events even when they are already handled. A handled mouse-up closes
        /// the popup. Otherwise the popup closes only when the release was inside a ListBoxItem, so
        /// releases elsewhere in the drop-down keep it open.
        /// </summary>
        private void HandlePopupChildMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (e.Handled)
            {
                _Popup.IsOpen = false;
                return;
            }

            ListBoxItem listBoxItem = ((DependencyObject)e.OriginalSource).GetVisualParent<ListBoxItem>(null, true);

            if (listBoxItem == null)
                return;

            _Popup.IsOpen = false;
        }
        #endregion

        #region DropDownTemplate
        /// <summary>
        /// Gets or sets dropdown template that is shown when IsDropDownOpen is set to true.
        /// </summary>
        public ControlTemplate DropDownTemplate
		{
			get { return (ControlTemplate)GetValue(DropDownTemplateProperty); }
			set { SetCurrentValue(DropDownTemplateProperty, value); }
		}
        /// <summary>
        /// Identifies DropDownTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownTemplateProperty =
            DependencyProperty.Register("DropDownTemplate", typeof(ControlTemplate), typeof(PropertyGridEditor),
            new PropertyMetadata(null));
        #endregion

        #region InCellTemplate
        /// <summary>
        /// Gets or sets inrow template that is shown when property is selected and IsInRowContentVisible is set to true.
        /// </summary>
        public ControlTemplate InCellTemplate
        {
            get { return (ControlTemplate)GetValue(InCellTemplateProperty); }
            set { SetCurrentValue(InCellTemplateProperty, value); }
        }
        /// <summary>
        /// Identifies InCellTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty InCellTemplateProperty =
            DependencyProperty.Register("InCellTemplate", typeof(ControlTemplate), typeof(PropertyGridEditor),
            new PropertyMetadata(null));
        #endregion

        #region InRowTemplate
        /// <summary>
        /// Gets or sets inrow template that is shown when property is selected and InRowContentVisible is set to true.
        /// </summary>
        public ControlTemplate InRowTemplate
		{
			// Setting this turns on the in-row modes in GetEditorMode. SetupInRowContent applies
			// it as the Template of the host ContentControl, whose Content is bound to Value.
			get { return (ControlTemplate)GetValue(InRowTemplateProperty); }
			set { SetCurrentValue(InRowTemplateProperty, value); }
		}
        /// <summary>
        /// Identifies InRowTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty InRowTemplateProperty =
            DependencyProperty.Register("InRowTemplate", typeof(ControlTemplate), typeof(PropertyGridEditor),
            new PropertyMetadata(null));
        #endregion

        #region InRowRelativePosition
        /// <summary>
        /// Gets or sets position where inrow content is shown, when InRowTemplate is not null. If category settings is seto to be show PropertyGridControl.ShowInRowToCategories and InRowRelativePosition is set to CategoryEnd then inrow content is shown on last property of the category. The default value is InRowContentRelativePosition.BelowProperty.
        /// </summary>
        public InRowContentRelativePosition InRowRelativePosition
        {
            // CategoryEnd takes effect only while the parent grid shows categories; otherwise the
            // content is hosted by this row itself.
            get { return (InRowContentRelativePosition)GetValue(InRowRelativePositionProperty); }
            set { SetCurrentValue(InRowRelativePositionProperty, value); }
        }
        /// <summary>
        /// Identifies InRowRelativePosition dependency property.
        /// </summary>
        public static readonly DependencyProperty InRowRelativePositionProperty =
            DependencyProperty.Register("InRowRelativePosition", typeof(InRowContentRelativePosition), typeof(PropertyGridEditor), new PropertyMetadata(InRowContentRelativePosition.BelowProperty));
        #endregion

        #region IsInCellEditingEnabled
        /// <summary>
        /// Gets or sets whether the Editor is enabled for inline editing.
        /// </summary>
        public bool IsInCellEditingEnabled
        {
            // When false, the ValueString binding, if it is created at all, is one-way. Text
            // changes are not parsed back into Value. GetEditorMode then picks the read-only or
            // content-only variant of each mode.
            get { return (bool)GetValue(IsInCellEditingEnabledProperty); }
            set { SetCurrentValue(IsInCellEditingEnabledProperty, value); }
        }
        /// <summary>
        /// Identifies IsInCellEditingEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInCellEditingEnabledProperty =
            DependencyProperty.Register("IsInCellEditingEnabled", typeof(bool), typeof(PropertyGridEditor),
            new PropertyMetadata(true));
        #endregion

        #region IsDropDownOpen
        /// <summary>
        /// Gets whether dropdown is open.
        /// </summary>
        public bool IsDropDownOpen
		{
            // Read-only to callers. The popup's Opened handler sets it true; it becomes false in
            // the Closed handler, or when the toggle unchecks while it is still set.
            get { return (bool)GetValue(IsDropDownOpenProperty); }
			private set { SetValue(IsDropDownOpenPropertyKey, value); }
		}
        private static readonly DependencyPropertyKey IsDropDownOpenPropertyKey =
            DependencyProperty.RegisterReadOnly("IsDropDownOpen", typeof(bool), typeof(PropertyGridEditor),
            new PropertyMetadata(false));
        /// <summary>
        /// Identifies IsDropDownOpen dependency property key.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = IsDropDownOpenPropertyKey.DependencyProperty;
        #endregion

        #region IsInRowContentVisible
        /// <summary>
        /// Gets whether inrow content is visible. Inrow content is not visible when property is not selected.
        /// </summary>
        public bool IsInRowContentVisible
        {
            // Written only by SetupInRowContent. While it is true, HandleValueChanged commits each
            // change at once, and GetEditorState chooses among the in-row states.
            get { return (bool)GetValue(IsInRowContentVisibleProperty); }
            private set { SetValue(IsInRowContentVisiblePropertyKey, value); }
        }
        private static readonly DependencyPropertyKey IsInRowContentVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsInRowContentVisible", typeof(bool), typeof(PropertyGridEditor),
            new PropertyMetadata(false));
        /// <summary>
        /// Identifies IsInRowContentVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInRowContentVisibleProperty = IsInRowContentVisiblePropertyKey.DependencyProperty;
        #endregion

        #region ToggleButtonIsChecked
        /// <summary>
        /// Gets or sets state of the ToggleButton, when IsThreeState property is false. IsChecked = true means that dropdown is open. IsChecked = false means that dropdown is closed. Opening of the dropdowm and closing of the dropdown can be 
        /// vetoed by handling ChangingToChecked and ChangingToUnchecked events. IsChecked = null means that inrow editing mode is on. In the inrow editing mode, inrow content is shown and in addition if text based editing is enabled it is enabled also, unless IsCheckedCanvasVisible is set to true.
        /// </summary>
        public bool? ToggleButtonIsChecked
        {
            get { return (bool?)GetValue(ToggleButtonIsCheckedProperty); }
            set { SetCurrentValue(ToggleButtonIsCheckedProperty, value); }
        }
        /// <summary>
        /// Identifies ToggleButtonIsChecked dependency property.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonIsCheckedProperty =
            DependencyProperty.Register("ToggleButtonIsChecked", typeof(bool?), typeof(PropertyGridEditor),
            new UIPropertyMetadata(false));
        #endregion

        #region ToggleButtonVisibility
        /// <summary>
        /// Gets or sets ToggleButton visibility.
        /// </summary>
        public Visibility ToggleButtonVisibility
        {
            get { return (Visibility)GetValue(ToggleButtonVisibilityProperty); }
            set { SetCurrentValue(ToggleButtonVisibilityProperty, value); }
        }
        /// <summary>
        /// Identifies ToggleButtonVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonVisibilityProperty =
            DependencyProperty.Register("ToggleButtonVisibility", typeof(Visibility), typeof(PropertyGridEditor),
            new UIPropertyMetadata(Visibility.Visible));
        #endregion

        #region Value
        /// <summary>
        /// Gets or sets value of the object property in the bound object as object.
        /// </summary>
        public object Value
		{
			// Holds the pending typed value. Its binding to the wrapper's Value uses an explicit
			// trigger, so assignments stay local until CommitPendingChanges calls UpdateSource.
			get { return GetValue(ValueProperty); }
            set { SetCurrentValue(ValueProperty, value); }
		}
        /// <summary>
        /// Identifies Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyGridEditor),
            new PropertyMetadata(null, (s, e) => ((PropertyGridEditor)s).HandleValueChanged(e.OldValue, e.NewValue)));

        /// <summary>
        /// Ignored before the control is loaded, so the first transfer from the binding does not
        /// mark the editor dirty. The == test compares references, so two separately boxed equal
        /// numbers still get past it; EqualsUnderlyingProperty then catches them before an
        /// automatic commit.
        /// </summary>
        private void HandleValueChanged(object oldValue, object newValue)
        {
            if (!IsLoaded || oldValue == newValue)
                return;

            // Marks the edit as pending for CommitPendingChanges or ClearPendingChanges.
            _ValueDirty = true;

            // Skipped when InvalidateValue produced this Value from the text, so the text being
            // typed is not reformatted while it is entered.
            if (!_UpdatingValueInternal)
                InvalidateValueString();

            // An immediate commit happens when CommitOnValueChanged is set, or while in-row
            // content is shown, because that content is bound to Value.
            if (CommitOnValueChanged || IsInRowContentVisible)
            {
                // A value already equal to the source is not pushed. This avoids a
                // PropertyValueChanging event for values that came from the source itself;
                // _ValueDirty stays set in that case.
                if (EqualsUnderlyingProperty(newValue))
                    return;

                CommitPendingChanges();
            }
        }

        /// <summary>
        /// Uses the test value's Equals, so boxed values compare by content: an int 5 against a
        /// source int 5 gives true. Null matches only a null source value. With no wrapper the
        /// result is false, so the caller goes on to commit.
        /// </summary>
        private bool EqualsUnderlyingProperty(object valueToTest)
        {
            PropertyGridProperty p = this.Property;
            if (p == null) return false;

            return (valueToTest == null) ? p.Value == null : valueToTest.Equals(p.Value);
        }
        #endregion

        #region ValueString
        /// <summary>
        /// Gets or sets value of the object property in the bound object as string.
        /// </summary>
        public string ValueString
		{
			get { return (string)GetValue(ValueStringProperty); }
            // Text form of Value shown in the edit box. When the wrapper has an editor descriptor,
            // its binding goes through that descriptor's ToStringValueConverter.
            set { SetCurrentValue(ValueStringProperty, value); }
		}
        /// <summary>
        /// Identifies ValueString dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueStringProperty =
            DependencyProperty.Register("ValueString", typeof(string), typeof(PropertyGridEditor),
            new PropertyMetadata(null, (s, e) => ((PropertyGridEditor)s).HandleValueStringChanged((string)e.OldValue, (string)e.NewValue)));

        /// <summary>
        /// Text produced by InvalidateValueString is ignored through the flag, so only text from
        /// the user or from the binding flows back into Value.
        /// </summary>
        private void HandleValueStringChanged(string oldValue, string newValue)
        {
            if (!IsLoaded || _UpdatingValueStringInternal)
                return;

            if (IsInCellEditingEnabled && oldValue != newValue)
            {
                // Parses the text into Value. If both end up empty, the text is rebuilt from the
                // null Value: with a descriptor, the converter's text for null is shown; without
                // one, the text stays null.
                InvalidateValue();
                if (Value == null && String.IsNullOrEmpty(newValue))
                    InvalidateValueString();
            }
        }
        #endregion

        #region HandleValidationErrorEvent
        /// <summary>
        /// Acts only in MessageBox mode, and only when an error is added, not removed. After the
        /// message, ClearPendingChanges reloads Value and ValueString from the source, which
        /// discards the rejected input.
        /// </summary>
        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            if (ErrorNotification != ValidationErrorNotificationType.MessageBox || e.Action != ValidationErrorEventAction.Added)
                return;

            MessageBox.Show(Window.GetWindow(this), e.Error.ErrorContent.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            ClearPendingChanges();
        }
        #endregion

        #region FirePropertyValueChanging
        // Returns true if event has been canceled.
        private bool FirePropertyValueChanging()
        {
            // The event is raised synchronously, so every handler has run by the time Handled is
            // read. Any handler that sets Handled cancels the commit.
            RoutedEventArgs args = new RoutedEventArgs(PropertyValueChangingEvent, this);
            OnPropertyValueChanging(args);
            return args.Handled;
        }
        #endregion

        #region HandlePropertyValueChanged
        /// <summary>
        /// Forwards the wrapper's own ValueChanged. PropertyValueChanged therefore fires when the
        /// source property actually changes, whether through this editor's commit or through other
        /// code.
        /// </summary>
        private void HandlePropertyValueChanged(object sender, EventArgs e)
        {
            OnPropertyValueChanged();
        }
        #endregion

        #region SetupValueBinding
        /// <summary>
        /// Needs both the parent row and a PropertyGridProperty DataContext. Before OnApplyTemplate
        /// it returns without binding. It runs again whenever ErrorNotification changes.
        /// </summary>
        void SetupValueBinding()
        {
            PropertyGridProperty p;
            if (_ParentItem == null || (p = this.DataContext as PropertyGridProperty) == null)
                return;

            var validationEnabled = ErrorNotification;

            Binding valueStringBinding = null;
            // The text binding is created when editing in the cell is enabled, or when
            // DependencyExtensions.IsUnsetValue reports ValueString as unset on this editor.
            // Otherwise any existing ValueString is left as it is.
            if (IsInCellEditingEnabled || DependencyExtensions.IsUnsetValue(ValueStringProperty, this, true))
            {
                // Binds to the same source Value as the value binding. The descriptor's converter,
                // given the wrapper as its parameter, turns the value into display text and back.
                // The explicit trigger means typing never writes straight to the source.
                valueStringBinding = new Binding("Value")
                {
                    Source = p,
                    Mode = (IsInCellEditingEnabled ? BindingMode.TwoWay : BindingMode.OneWay),
                    Converter = (p.EditorDescriptor != null ? p.EditorDescriptor.ToStringValueConverter : null),
                    ConverterParameter = (p.EditorDescriptor == null ? null : p),
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                    ValidatesOnDataErrors = validationEnabled != ValidationErrorNotificationType.None,
                    ValidatesOnExceptions = validationEnabled != ValidationErrorNotificationType.None,
                    NotifyOnValidationError = true,
                    NotifyOnSourceUpdated = true,
                    NotifyOnTargetUpdated = true
                };
            }

            // Two-way but explicit: target changes wait for UpdateSource in CommitPendingChanges,
            // while source changes still flow into Value. Validation on data errors and exceptions
            // is on unless ErrorNotification is None.
            Binding valueBinding = new Binding("Value")
            {
                Source = p,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                ValidatesOnDataErrors = validationEnabled != ValidationErrorNotificationType.None,
                ValidatesOnExceptions = validationEnabled != ValidationErrorNotificationType.None,
                NotifyOnValidationError = true,
                NotifyOnSourceUpdated = true,
                NotifyOnTargetUpdated = true
            };

            // The definition's rules are added to both bindings, so the text and the typed value
            // are validated by the same rules.
            if (p.PropertyDefinition != null && p.PropertyDefinition.ValidationRules != null)
            {
                foreach (ValidationRule validationRule in p.PropertyDefinition.ValidationRules)
                {
                    valueBinding.ValidationRules.Add(validationRule);
                    if (valueStringBinding != null)
                        valueStringBinding.ValidationRules.Add(validationRule);
                }
            }

            // Setting a binding replaces any earlier one on the same property, so repeated calls
            // do not stack bindings.
            SetBinding(ValueProperty, valueBinding);

            if (valueStringBinding != null)
            {
                SetBinding(ValueStringProperty, valueStringBinding);
            }

            // Error handling is refreshed here because it depends on the same ErrorNotification
            // value used for the bindings.
            SetupErrorHandling();
        }

        /// <summary>
        /// In MessageBox mode, errors go to a message box and the error template is removed. In
        /// other modes the handler is detached, and the error template comes from the property
        /// definition when it sets one; otherwise the default applies.
        /// </summary>
        void SetupErrorHandling()
        {
            if (ErrorNotification == ValidationErrorNotificationType.MessageBox)
            {
                AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
                Validation.SetErrorTemplate(this, null);
            }
            else
            {
                // A new delegate removes the earlier one because delegates compare equal by target
                // and method.
                RemoveHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
                this.ClearValue(Validation.ErrorTemplateProperty);
                PropertyGridProperty p = this.DataContext as PropertyGridProperty;
                if (p != null && p.PropertyDefinition != null && !DependencyExtensions.IsUnsetValue(PropertyDefinition.ValidationErrorTemplateProperty, p.PropertyDefinition, true))
                    Validation.SetErrorTemplate(this, p.PropertyDefinition.ValidationErrorTemplate);
            }
        }
        #endregion

        #region SetPopupPosition
        /// <summary>
        /// Runs after the popup has opened and been laid out. If the content is wider than the
        /// editor, the popup shifts left by the excess. Example: editor 150 wide and content 220
        /// wide gives a HorizontalOffset of -70.
        /// </summary>
        private void SetPopupPosition()
        {
            FrameworkElement popupChild = _Popup.Child as FrameworkElement;
            if (popupChild == null)
                return;

            // MinWidth is set to the editor width only when the template has not set it, so the
            // drop-down is at least as wide as the editor.
            if (DependencyExtensions.IsUnsetValue(FrameworkElement.MinWidthProperty, _Popup, true))
                _Popup.MinWidth = ActualWidth;

            if (popupChild.ActualWidth > ActualWidth)
            {
                _Popup.HorizontalOffset = ActualWidth - popupChild.ActualWidth;
            }
        }
        #endregion

        #region Template Handling

        #region Private fields

        /// <summary>
        /// Guards the visual-state methods, which need the parts and the parent row found in
        /// OnApplyTemplate.
        /// </summary>
        bool _IsTemplateApplied;
		ToggleButton _ToggleButtton;
		Popup _Popup;

        #endregion

        #region OnApplyTemplate
        /// <summary>
        /// Invoked whenever application Code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. Override this method to influence the default post-template logic of a class.
        /// </summary>
        public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_IsTemplateApplied=true;
            // The editor must sit inside a PropertyGridItem. That item's Selected and Unselected
            // events drive the common state and the in-row content.
            _ParentItem = this.GetVisualParent<PropertyGridItem>(null, true);
            _ParentItem.Selected += HandleParentIsSelectedChanaged;
            _ParentItem.Unselected += HandleParentIsSelectedChanaged;

            // Each of the toggle button's three states goes to SetupForToggleButtonIsChecked. Null
            // shows in-row content, false hides it or closes the drop-down, and true opens in-row
            // content or the dialog, depending on the templates.
            _ToggleButtton = GetTemplateChild("ToggleButton") as ToggleButton;
			if(_ToggleButtton != null)
			{
                _ToggleButtton.Indeterminate += (_param1, _param2) =>
                    {
                        SetupForToggleButtonIsChecked(null);
                    };

                _ToggleButtton.Unchecked += (_param1, _param2) =>
                    {
                        SetupForToggleButtonIsChecked(false);
                    };

                _ToggleButtton.Checked += (_param1, _param2) =>
                    {
                        SetupForToggleButtonIsChecked(true);
                    };
			}

			_Popup =	GetTemplateChild("Popup") as Popup;

			// Popup wiring requires a child, since the focus and sizing code works on it.
			if(_Popup != null && _Popup.Child != null)
			{
                _Popup.Opened += (_param1, _param2) =>
                    {
                        IsDropDownOpen = true;
                        
                        // Deferred to ContextIdle so the popup content exists and has been laid
                        // out before focus moves and widths are measured.
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                FrameworkElement fe = _Popup.Child as FrameworkElement;
                                if (!fe.IsKeyboardFocusWithin)
                                {
                                    // When focus is not already inside the popup, it moves to the
                                    // element predicted below the popup child.
                                    UIElement predictedElement = fe.PredictFocus(FocusNavigationDirection.Down) as UIElement;
                                    if (predictedElement != null)
                                    {
                                        // StaysOpen is held true while Focus runs so the focus
                                        // change does not close the popup, then set back to its
                                        // earlier value.
                                        bool lastStaysOpen = _Popup.StaysOpen;
                                        _Popup.StaysOpen = true;
                                        predictedElement.Focus();
                                        if (!lastStaysOpen)
                                        {
                                            _Popup.StaysOpen = false;
                                        }
                                    }
                                }
                                SetPopupPosition();
                            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                        GoToEditorState();
                    };

                // Both handlers sit on the popup child so clicks inside the drop-down can close it
                // when DropDownClosesOnClick is set. The mouse-up handler passes true so it also
                // sees events already handled by child controls.
                _Popup.Child.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
                    {
                        if (DropDownClosesOnClick)
                            HandlePopupChildClick(s, e);
                    }));
                _Popup.Child.AddHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler((s, e) =>
                    {
                        if (DropDownClosesOnClick)
                            HandlePopupChildMouseLeftButtonUp(s, e);
                    }), true);

                // On close, the states are updated and focus returns to the row, so keyboard
                // navigation continues from the grid.
                _Popup.Closed += (_param1, _param2) =>
                    {
                        IsDropDownOpen = false;
                        GoToEditorState();
                        _ParentItem.Focus();
                    };
			}

            // Bindings are made here because SetupValueBinding needs _ParentItem, which was just
            // found.
            SetupValueBinding();

			// The order matters: the mode state sets IsThreeState and the popup link, and the
			// editor state computed next reads IsThreeState.
			GoToCommonState();
			GoToEditorModeState();
			if(_ToggleButtton!=null)
			{
				GoToEditorState();
			}
            EnsureInRowContent();
		}
        #endregion

        #region Model State Handling

        /// <summary>
        /// Derived from which templates are set and from IsInCellEditingEnabled. The modes whose
        /// names contain StringEdit keep the text box.
        /// </summary>
        enum EditorMode
        {
            ReadOnly,
            StringEdit,
            StringEditWithDropDown,
            StringEditWithInRowContent,
            StringEditWithDropDownAndInRowContent,
            StringEditWithInCategoryContent,
            DropDownOnly,
            InRowContentOnly,
            DropDownAndInRowContent,
            InCategoryContentOnly,
            DialogWindowOnly,
        }

        /// <summary>
        /// Names match the EditorStates visual states, because GoToEditorState passes ToString() to
        /// the VisualStateManager.
        /// </summary>
        enum EditorState
        {
            NormalState,
            DroppedDownUnpinned,
            DroppedDown,
            InCategory,
            InRowPinned,
            InRow
        }

        /// <summary>
        /// The first match wins. Category-end placement, with categories shown, beats every other
        /// combination, and a dialog type counts only when neither template is set. Example: both
        /// templates set, BelowProperty, editing on gives StringEditWithDropDownAndInRowContent.
        /// </summary>
        EditorMode GetEditorMode()
        {
            if (InRowTemplate != null && InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories)
            {
                return IsInCellEditingEnabled ? EditorMode.StringEditWithInCategoryContent : EditorMode.InCategoryContentOnly;
            }
            else if (InRowTemplate != null && DropDownTemplate == null)
            {
                return IsInCellEditingEnabled ? EditorMode.StringEditWithInRowContent : EditorMode.InRowContentOnly;
            }
            else if (DropDownTemplate != null && InRowTemplate == null)
            {
                return IsInCellEditingEnabled ? EditorMode.StringEditWithDropDown : EditorMode.DropDownOnly;
            }
            else if (DropDownTemplate != null && InRowTemplate != null)
            {
                return IsInCellEditingEnabled ? EditorMode.StringEditWithDropDownAndInRowContent : EditorMode.DropDownAndInRowContent;
            }
            else if (DialogWindowType != null)
            {
                return EditorMode.DialogWindowOnly;
            }
            else
            {
                return IsInCellEditingEnabled ? EditorMode.StringEdit : EditorMode.ReadOnly;
            }
        }

        /// <summary>
        /// Maps the mode to an EditorModeStates state, sets whether the toggle button is
        /// three-state, and links the popup's IsOpen to the button or clears that link.
        /// </summary>
        private void GoToEditorModeState()
        {
            if (!_IsTemplateApplied)
                return;

            bool hasThreeState = false;
            bool showPopup = true;
            String state;
            var editorMode = GetEditorMode();
            switch (editorMode)
            {
                // ReadOnly and StringEdit share the FullEditBox state; they differ only in how the
                // text binding was set up.
                case EditorMode.ReadOnly:
                case EditorMode.StringEdit:
                    state = "FullEditBox";
                    break;
                case EditorMode.StringEditWithDropDown:
                case EditorMode.DialogWindowOnly:
                    state = "EditBoxWithToggleButton";
                    break;
                case EditorMode.StringEditWithInRowContent:
                    // No popup in this mode. A checked toggle shows in-row content instead of a
                    // drop-down, so the popup's IsOpen link is cleared below.
                    showPopup = false;
                    state = "EditBoxWithToggleButton";
                    break;
                case EditorMode.StringEditWithDropDownAndInRowContent:
                    state = "EditBoxWithToggleButton";
                    // Three-state lets the toggle pass through open (true), closed (false) and
                    // in-row (null). GetEditorState reports an open popup in this setup as
                    // DroppedDownUnpinned.
                    hasThreeState = true;
                    break;
                case EditorMode.StringEditWithInCategoryContent:
                    state = "FullEditBox";
                    break;
                case EditorMode.DropDownOnly:
                    // AlwaysShowInCellTemplate keeps the edit area visible beside the button
                    // instead of showing a full-width button.
                    state = (AlwaysShowInCellTemplate) ? "EditBoxWithToggleButton" : "FullToggleButton";
                    break;
                case EditorMode.InRowContentOnly:
                    state = "FullEditBox";
                    break;
                case EditorMode.DropDownAndInRowContent:
                    hasThreeState = true;
                    state = (AlwaysShowInCellTemplate) ? "EditBoxWithToggleButton" : "FullToggleButton";
                    break;
                case EditorMode.InCategoryContentOnly:
                    state = "FullEditBox";
                    break;
                default:
                    state = "FullEditBox";
                    break;
            }

            if (_ToggleButtton != null)
                _ToggleButtton.IsThreeState = hasThreeState;

            if (_Popup != null)
            {
                if (!showPopup)
                {
                    // Clearing both the binding and any local value returns IsOpen to its default,
                    // so the toggle no longer drives the popup.
                    BindingOperations.ClearBinding(_Popup, Popup.IsOpenProperty);
                    _Popup.ClearValue(Popup.IsOpenProperty);
                }
                else if (_ToggleButtton != null)
                    _Popup.Bind(Popup.IsOpenProperty, _ToggleButtton, ToggleButton.IsCheckedProperty, BindingMode.TwoWay);
            }

            VisualStateManager.GoToState(this, state, true);
        }

        /// <summary>
        /// An open popup wins. Otherwise, visible in-row content gives InCategory for category-end
        /// placement, or InRowPinned when the toggle is indeterminate or cell editing is on, and
        /// InRow in other cases. With neither, the state is NormalState.
        /// </summary>
        private EditorState GetEditorState()
        {
            EditorState state = EditorState.NormalState;
            bool showingPopup = _Popup != null && _Popup.IsOpen;
            if (showingPopup)
                state = (_ToggleButtton != null && _ToggleButtton.IsThreeState) ? EditorState.DroppedDownUnpinned : EditorState.DroppedDown;
            else if (IsInRowContentVisible)
            {
                if (InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories)
                    state = EditorState.InCategory;
                else
                    state = ((_ToggleButtton != null && _ToggleButtton.IsChecked == null) || IsInCellEditingEnabled) ? EditorState.InRowPinned : EditorState.InRow;
            }
            return state;
        }

        private void GoToEditorState()
        {
            if (!_IsTemplateApplied)
                return;

            EditorState state = GetEditorState();

            VisualStateManager.GoToState(this, state.ToString(), true);
        }

        /// <summary>
        /// Selection takes priority over mouse-over. The mouse enter and leave overrides and the
        /// selection handler call this method.
        /// </summary>
        private void GoToCommonState()
        {
            if (!_IsTemplateApplied)
                return;

            String state = "Normal";
            if (_ParentItem.IsSelected)
			{
				state="ParentSelected";
			}
			else if(IsMouseOver)
			{
				state="MouseOver";
			}

            VisualStateManager.GoToState(this, state, true);
        }
        #endregion

        #endregion

        #region HandleParentIsSelectedChanaged&EnsureInRowContent
        /// <summary>
        /// For the in-row-only mode and the two category modes, selecting the row shows the content
        /// and unselecting hides it. Other modes leave in-row display to the toggle button.
        /// </summary>
        void HandleParentIsSelectedChanaged(object sender, RoutedEventArgs e)
        {
            if (!_IsTemplateApplied)
                return;

            GoToCommonState();
            if (_ParentItem.IsSelected)
            {
                switch (GetEditorMode())
                {
                    case EditorMode.InRowContentOnly:
                    case EditorMode.InCategoryContentOnly:
                    case EditorMode.StringEditWithInCategoryContent:
                        SetupInRowContent(true);
                        break;
                }
            }
            else
            {
                switch (GetEditorMode())
                {
                    case EditorMode.InRowContentOnly:
                    case EditorMode.InCategoryContentOnly:
                    case EditorMode.StringEditWithInCategoryContent:
                        SetupInRowContent(false);
                        break;
                }
            }
        }

        /// <summary>
        /// False first hides in-row content if it is shown; only otherwise does it mark the
        /// drop-down closed. True with only an in-row template shows that content; with no
        /// templates but a dialog type, it opens the dialog.
        /// </summary>
        private void SetupForToggleButtonIsChecked(bool? isChecked)
        {
            if (isChecked == null)
            {
                SetupInRowContent(true);
                return;
            }
            else if (isChecked == false)
            {
                if (IsInRowContentVisible)
                {
                    SetupInRowContent(false);
                    return;
                }
                if (IsDropDownOpen)
                {
                    IsDropDownOpen = false;
                }
                return;
            }

            if (this.InRowTemplate != null && this.DropDownTemplate == null)
            {
                SetupInRowContent(true);
            }
            else if (this.InRowTemplate == null && this.DropDownTemplate == null && this.DialogWindowType != null)
            {
                IsDialogWindowOpen = true;
            }
        }

        /// <summary>
        /// Sets up the first in-row display after the template is applied. A selected row gets
        /// content for category-end placement with categories shown, or for in-row-only editing
        /// without text editing. An unselected row keeps content only if it was already visible. In
        /// every other case, the toggle's current state is replayed.
        /// </summary>
        private void EnsureInRowContent()
        {
            if (this.InRowTemplate == null)
                return;

            bool show = false;
            bool focus = false;
            if (_ParentItem.IsSelected)
            {
                if (InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories
                    || (DropDownTemplate == null && !IsInCellEditingEnabled))
                {
                    show = true;
                    focus = true;
                }
            }
            else if (IsInRowContentVisible)
            {
                show = true;
                focus = false;
            }

            if(show)
            {
                // Posted to the dispatcher so the work runs after the current template pass has
                // finished. The focus flag is the argument passed here.
                Dispatcher.BeginInvoke(new Action<bool>(SetupInRowContent), focus);
            }
            else if(_ToggleButtton !=null)
            {
                Dispatcher.BeginInvoke(new Action<bool?>(SetupForToggleButtonIsChecked), _ToggleButtton.IsChecked);
            }
        }
        #endregion

        #region SetupInRowContent
        /// <summary>
        /// Picks the host row: this row, or the last item of the category for category-end
        /// placement while categories are shown. The previous host is emptied and collapsed when
        /// hiding or when the host changes. The new host then gets InRowTemplate with Content bound
        /// to Value.
        /// </summary>
        private void SetupInRowContent(bool show)
		{
            if (_ParentItem == null)
                return;

            PropertyGridItem parent = null;
            if (show)
            {
                parent = (InRowRelativePosition != InRowContentRelativePosition.CategoryEnd || !_ParentItem.ParentPropertyGrid.ShowCategories) ? _ParentItem : _ParentItem.ParentPropertyGrid.GetLastItemInCategory(_ParentItem);
            }

            ContentControl lastChild = _InRowContentControlHost;
            _InRowContentControlHost = (parent == null) ? null : parent.InRowEditControlHost;

            if (lastChild != null)
            {
                // A host that stays the same is reused instead of being cleared and filled again.
                if (!show || lastChild != _InRowContentControlHost)
                {
                    lastChild.ClearValue(ContentControl.ContentProperty);
                    lastChild.ClearValue(ContentControl.TemplateProperty);
                    lastChild.Visibility = Visibility.Collapsed;
                }
            }

            if (_InRowContentControlHost != null)
			{
				_InRowContentControlHost.Template = this.InRowTemplate;
				_InRowContentControlHost.Bind(ContentControl.ContentProperty, this, PropertyGridEditor.ValueProperty);
                _InRowContentControlHost.Visibility = System.Windows.Visibility.Visible;
                // Marks mouse-down in the host as handled, so clicks in the in-row content are not
                // passed on to ordinary handlers further up.
                _InRowContentControlHost.MouseDown += (s, e) => { e.Handled = true; };
            }

			// Set after the host swap so that GoToEditorState sees the new visibility.
			IsInRowContentVisible = show;
            GoToEditorState();
		}
        #endregion

        #region Input event handling

        #region OnKeyDown
        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
		{
            base.OnKeyDown(e);
            // Escape and Enter close any open drop-down first. Escape then discards the edit and
            // raises EditEscaped, and Enter commits. Both keys are marked handled so the grid does
            // not act on them as well.
            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                if (_Popup != null && _Popup.IsOpen)
                    _Popup.IsOpen = false;
                if (e.Key == Key.Escape)
                {
                    ClearPendingChanges();
                    OnEditEscaped();
                }
                else
                    CommitPendingChanges();

                e.Handled = true;
            }
            else if (e.Key == Key.Tab && (_Popup == null || !_Popup.IsOpen))
            {
                // Tab with no open drop-down is taken over to move to the next row. The grid's
                // AlwaysTabIntoEditor setting is passed along.
                e.Handled = true;
                _ParentItem.FocusNext(_ParentItem.ParentPropertyGrid.AlwaysTabIntoEditor);
            }
        }
        #endregion
        #region OnMouseEnter
        /// <summary>
        /// Raises the MouseEnter event.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            GoToCommonState();
        }
        #endregion
        #region OnMouseLeave
        /// <summary>
        /// Raises the MouseLeave event.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			GoToCommonState();
		}
        #endregion
        #region OnGotKeyboardFocus
        /// <summary>
        /// Called before the GotFocus event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focusing the editor selects its row, which in turn fires the selection handlers.
            if (!_ParentItem.IsSelected)
                _ParentItem.IsSelected = true;
        }
        #endregion
        #region OnLostKeyboardFocus
        /// <summary>
        /// Set by ClearPendingChanges just before it moves focus out with nothing dirty, so the
        /// lost-focus handler clears instead of committing. ClearPendingChanges resets it on entry.
        /// </summary>
        bool _ClearPendingChangesOnLostFocus = false;
        /// <summary>
        /// Called before the LostFocus event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Ignores focus moves between elements inside the editor, and events already handled.
            if (IsKeyboardFocusWithin || e.Handled)
                return;

            // Deferred to Background priority, so the commit or clear runs after input and focus
            // work already queued at higher priority.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_ClearPendingChangesOnLostFocus)
                    ClearPendingChanges();
                else
                    CommitPendingChanges();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion
        
        #region OnPreviewMouseLeftButtonDown
        /// <summary>
        /// Called before the PreviewMouseLeftButtonDown event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // For a press on the toggle button, StaysOpen is held true until the next mouse-up.
            // The popup then does not close by itself during the click, and the toggle button
            // alone decides whether it opens or closes.
            if (_ToggleButtton == null || _Popup == null)
                return;

            // With the position taken relative to the button, InputHitTest returns null when the
            // press is outside it.
            if (_ToggleButtton.InputHitTest(e.GetPosition(_ToggleButtton)) == null)
                return;

            // Press mode acts only when StaysOpen is false. Release mode acts only when the popup
            // is already open, and registers for handled events too, since the button's own
            // release handling can mark the mouse-up handled.
            if (ClickMode == ClickMode.Press)
            {
                if (_Popup.StaysOpen)
                    return;
                _Popup.StaysOpen = true;

                AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
            }
            else if (ClickMode == ClickMode.Release)
            {
                if (!_Popup.IsOpen)
                    return;
                _Popup.StaysOpen = true;
                AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen), true);
            }
        }

        private void HandleButtonUpToResetPopupStaysOpen(object sender, MouseButtonEventArgs e)
        {
            // Removes itself so it runs once per press, then sets StaysOpen back to false.
            RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
            _Popup.StaysOpen = false;
        }
        #endregion

        #endregion

        #region CommitPendingChanges
        /// <summary>
        /// Commits pending changes from the inline editing controls  to the bound object.
        /// </summary>
        public void CommitPendingChanges()
        {
            // With a pending edit, it raises PropertyValueChanging and stops if a handler set
            // Handled, leaving the edit pending. Otherwise it clears the dirty flag and pushes
            // Value to the source. Either way focus moves from the editor to its row, and on to
            // the grid if focus is still inside.
            if (_ValueDirty)
            {
                // Fire PropertyValueChanging an if canceled then return.
                if (FirePropertyValueChanging())
                    return;

                _ValueDirty = false;
                // Only the Value binding is pushed. ValueString was already parsed into Value by
                // InvalidateValue as the text changed.
                BindingExpression exp = GetBindingExpression(PropertyGridEditor.ValueProperty);
                if (exp != null) exp.UpdateSource();

                // Focus leaves the editor after a commit, so the next lost-focus pass finds
                // nothing dirty.
                if (IsKeyboardFocusWithin)
				{
					Keyboard.Focus(_ParentItem);
				}
            }
            else if(IsKeyboardFocusWithin)
            {
                Keyboard.Focus(_ParentItem);
                if (IsKeyboardFocusWithin)
                {
                    Keyboard.Focus(_ParentItem.ParentPropertyGrid);
                }
			}
        }
        #endregion

        #region ClearPendingChanges
        /// <summary>
        /// Clears the changes that have not been committed to the source.
        /// </summary>
        public void ClearPendingChanges()
        {
            // With a pending edit, UpdateTarget reloads both Value and ValueString from the
            // source, discarding the edit, and focus returns to the row. Without one, focus is
            // still moved out, and the flag makes the resulting lost-focus handling clear rather
            // than commit.
            _ClearPendingChangesOnLostFocus = false;
            if (_ValueDirty)
            {
                _ValueDirty = false;
                BindingExpression valueExpression = GetBindingExpression(PropertyGridEditor.ValueProperty);
                if (valueExpression != null) valueExpression.UpdateTarget();
                BindingExpression valueStringExpression = GetBindingExpression(PropertyGridEditor.ValueStringProperty);
                if (valueStringExpression != null) valueStringExpression.UpdateTarget();

                if (IsKeyboardFocusWithin)
				{
					Keyboard.Focus(_ParentItem);
				}
            }
            else if (IsKeyboardFocusWithin)
			{
                _ClearPendingChangesOnLostFocus = true;
				Keyboard.Focus(_ParentItem);
				if(IsKeyboardFocusWithin)
				{
					Keyboard.Focus(_ParentItem.ParentPropertyGrid);
				}
			}
        }
        #endregion

        #region InvalidateValue
        /// <summary>
        /// Turns the text into Value. Without a descriptor, the string itself becomes Value. With
        /// one, the converter's ConvertBack parses it for the property type; if that throws, the
        /// raw string is stored instead.
        /// </summary>
        internal void InvalidateValue()
        {
            PropertyGridProperty p = this.Property;
            if (p == null || p.EditorDescriptor == null)
            {
                this.Value = ValueString;
            }
            else
            {
                // The flag stops HandleValueChanged from rebuilding ValueString from the parsed
                // value while the user types. If a converter parses 007 to 7, the box keeps 007.
                _UpdatingValueInternal = true;
                try
                {
                    this.Value = p.EditorDescriptor.ToStringValueConverter.ConvertBack(ValueString, p.PropertyType, p, null);
                }
                catch
                {
                    this.Value = ValueString;
                }
                finally { _UpdatingValueInternal = false; }
            }
        }
        #endregion

        #region InvalidateValueString

        /// <summary>
        /// Guards HandleValueStringChanged so generated text is not fed back into Value.
        /// </summary>
        bool _UpdatingValueStringInternal;
        /// <summary>
        /// Formats Value as text. Without a descriptor it uses ToString, and null stays null. With
        /// one, it uses the descriptor's converter with the current UI culture.
        /// </summary>
        internal void InvalidateValueString()
        {
            PropertyGridProperty p = this.Property;
            if(p == null || p.EditorDescriptor == null)
            {
                _UpdatingValueStringInternal = true;
                try
                {
                    this.ValueString = (Value == null) ? null : Value.ToString();
                }
                finally { _UpdatingValueStringInternal = false; }
            }
            else
            {
                _UpdatingValueStringInternal = true;
                try
                {
                    // There is no catch here, unlike InvalidateValue: a converter exception
                    // propagates, and finally still resets the flag.
                    this.ValueString = (string)p.EditorDescriptor.ToStringValueConverter.Convert(Value, typeof(string), p, System.Globalization.CultureInfo.CurrentUICulture);
                }
                finally { _UpdatingValueStringInternal = false; }
            }
        }
        #endregion

        #region FireEvents

        /// <summary>
        /// Set by InvalidateValue while it assigns Value, and read by HandleValueChanged.
        /// </summary>
        bool _UpdatingValueInternal;

        /// <summary>
        /// Raises the <see cref="PropertyValueChanged" /> event.
        /// </summary>
        protected virtual void OnPropertyValueChanged()
        {
            // Bubbles up from this editor, so handlers on an ancestor such as the grid can listen
            // for every row.
            RaiseEvent(new RoutedEventArgs(PropertyValueChangedEvent, this));
        }

        /// <summary>
        /// Raises the <see cref="EditEscaped" /> event.
        /// </summary>
        protected virtual void OnEditEscaped()
        {
            RaiseEvent(new RoutedEventArgs(EditEscapedEvent, this));
        }

        /// <summary>
        /// Raises the <see cref="PropertyValueChanging" /> event.
        /// </summary>
        protected virtual void OnPropertyValueChanging(RoutedEventArgs args)
        {
            // The caller's args object is raised, so FirePropertyValueChanging can read Handled
            // afterwards.
            RaiseEvent(args);
        }
        #endregion
    }
}
