/*
 * Provides a masked-input WPF control that keeps its dependency properties and a MaskFieldsEditor
 * in step, with data moving both ways. A change to Value goes through CoerceValueFromSegments,
 * which applies the text to the editor's segments inside a transaction. OnValuePropertyChanged
 * then passes the result to HandleDependencyPropertyChanged, which pushes it into
 * MaskEditor.Value. Edits made in the editor come back through SetValueFromEditor. The flags
 * IsSettingValue and IsCoercingValue, and the _valueChangedHandlers counter, stop these paths from
 * feeding each other endlessly. Initialize must run in every constructor, because most callbacks
 * use MaskEditor and DisplayHost, which it creates.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    using GrapeCity.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// The SpinButtonStates group declared here is the one UpdateSpinButtonStates drives through
    /// the constants below. VisualStateManager.GoToState does nothing when the template lacks a
    /// state of that name.
    /// </summary>
    [DesignTimeVisible(false)]
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    [StyleTypedProperty(Property="SpinButtonStyle", StyleTargetType=typeof(SpinButton)), 
    TemplateVisualState(Name="InsertState", GroupName="EditModeStates"), 
    TemplateVisualState(Name="OverwriteState", GroupName="EditModeStates"), 
    TemplateVisualState(Name="ActiveDropDown", GroupName="ActiveStates"), 
    TemplateVisualState(GroupName="SpinButtonStates", Name="SpinButtonCollapsed"), 
    TemplateVisualState(GroupName="SpinButtonStates", Name="SpinButtonVisible")]
    public class GcMask : FieldsEditorControl
    {
        /// <summary>
        /// Created once per control in Initialize and exposed through MaskEditor. Nearly every
        /// callback in the class reads or writes through it.
        /// </summary>
        private global::MaskFieldsEditor _maskEditor;
        /// <summary>
        /// Built in Initialize over MaskEditor. Its Null and p_ayc parts receive the watermark text
        /// and brushes from the OnWatermark* overrides.
        /// </summary>
        private global::MaskDisplayHost _innerCoreBridge;
        /// <summary>
        /// Counts nested ValueChanged raises, so it is above zero only while handlers run.
        /// HasPendingChanges reads it. For example, a handler that sets Value during the raise sees
        /// the counter at 1, so CoerceValueFromSegments still applies the new text to the segments.
        /// </summary>
        private int _valueChangedHandlers;
        /// <summary>
        /// Filled from the visual tree in ResolveTemplateParts. It stays null until the template is
        /// resolved, so the spin-style helpers do nothing before that.
        /// </summary>
        private List<SpinButton> _spinButtons;
        private const string SpinButtonStates = "SpinButtonStates";
        private const string SpinButtonStates_Visible = "SpinButtonVisible";
        private const string SpinButtonStates_Collapsed = "SpinButtonCollapsed";
        public static readonly DependencyProperty AutoConvertProperty;
        public static readonly DependencyProperty ExitOnLastCharProperty;
        public static readonly DependencyProperty HighlightTextProperty;
        public static readonly DependencyProperty FieldSetProperty;
        public static readonly DependencyProperty PromptCharProperty;
        public static readonly DependencyProperty TabActionProperty;
        public static readonly DependencyProperty ShowLiteralsProperty;
        public static readonly DependencyProperty SpinButtonVisibilityProperty;
        public static readonly DependencyProperty SpinButtonStyleProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty DefaultActiveFieldIndexProperty;
        /// <summary>
        /// Created lazily by the ApplyRecommendedValueCommand getter, not by the static
        /// constructor.
        /// </summary>
        private static RoutedUICommand applyRecommendedValueCommand;
        public static readonly RoutedEvent ValueChangedEvent;
        public static readonly DependencyProperty RecommendedValueProperty;
        public static readonly DependencyProperty ShowRecommendedValueProperty;

        static GcMask()
        {
            FieldsEditorControl.EnsureTypeInitialized();
            Type ownerType = typeof(GcMask);
            // Registered with Inherits, so the value flows down the element tree. The default is
            // true.
            AutoConvertProperty = DependencyProperty.Register("AutoConvert", typeof(bool), ownerType, new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(GcMask.OnAutoConvertPropertyChanged)));
            HighlightTextProperty = DependencyProperty.Register("HighlightText", typeof(HighlightText), ownerType, new PropertyMetadata(GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText.None, new PropertyChangedCallback(FieldsEditorControl.HandleHighlightTextChanged)), new ValidateValueCallback(FieldsEditorControl.IsValidHighlightText));
            // NotDataBindable. CoerceFieldSet replaces null with an empty set, so FieldSet never
            // keeps a null effective value. A change triggers the rebuild in
            // OnStructurePropertyChanged.
            FieldSetProperty = DependencyProperty.Register("FieldSet", typeof(MaskFieldSet), ownerType, new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.NotDataBindable, new PropertyChangedCallback(GcMask.OnStructurePropertyChanged), new CoerceValueCallback(GcMask.CoerceFieldSet)), new ValidateValueCallback(FieldsEditorControl.IsOrphanFieldSet));
            // These four properties reuse existing properties through AddOwner, so their defaults
            // and callbacks come from the original owner types.
            ExitOnLastCharProperty = GrapeCity.Windows.Views.TextEditorBase.ExitOnLastCharProperty.AddOwner(ownerType);
            PromptCharProperty = GrapeCity.Windows.Views.FieldsEditor.PromptCharProperty.AddOwner(ownerType);
            TabActionProperty = GrapeCity.Windows.Views.FieldsEditor.TabActionProperty.AddOwner(ownerType);
            ShowLiteralsProperty = GrapeCity.Windows.Views.FieldsEditor.ShowLiteralsProperty.AddOwner(ownerType);
            // Binds two-way by default, and a bound source is updated only on LostFocus, not on
            // every keystroke. The true argument blocks animation of the value. Every value passes
            // through CoerceValueProperty before it is stored.
            ValueProperty = DependencyProperty.Register("Value", typeof(string), ownerType, new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(GcMask.OnValuePropertyChanged), new CoerceValueCallback(GcMask.CoerceValueProperty), true, UpdateSourceTrigger.LostFocus));
            // The default of -1 selects no field. IsValidDefaultActiveFieldIndex rejects anything
            // below -1, and WPF throws ArgumentException for a value that fails validation.
            DefaultActiveFieldIndexProperty = DependencyProperty.Register("DefaultActiveFieldIndex", typeof(int), ownerType, new PropertyMetadata(-1, new PropertyChangedCallback(GcMask.OnDefaultActiveFieldIndexPropertyChanged)), new ValidateValueCallback(GcMask.IsValidDefaultActiveFieldIndex));
            ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), ownerType);
            // Makes the theme style keyed on GcMask apply to this control and its subclasses.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
            // The default NotShown leaves the spin buttons in the SpinButtonCollapsed state.
            SpinButtonVisibilityProperty = DependencyProperty.Register("SpinButtonVisibility", typeof(ButtonVisibility), ownerType, new PropertyMetadata(ButtonVisibility.NotShown, new PropertyChangedCallback(GcMask.OnSpinButtonVisibilityPropertyChanged)), new ValidateValueCallback(GcMask.IsValidButtonVisibilityValue));
            SpinButtonStyleProperty = DependencyProperty.Register("SpinButtonStyle", typeof(Style), ownerType, new FrameworkPropertyMetadata(null, new PropertyChangedCallback(GcMask.OnSpinButtonStylePropertyChanged)));
            // Validation rejects text containing newline characters. Coercion routes the text
            // through MaskEditor.MaskText, so the stored value is the editor's accepted form, and
            // null becomes the empty string.
            RecommendedValueProperty = DependencyProperty.Register("RecommendedValue", typeof(string), ownerType, new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(GcMask.OnRecommendedValueChanged), new CoerceValueCallback(GcMask.OnCoerceRecommendedValue)), new ValidateValueCallback(GcMask.OnValidateRecommendedValue));
            ShowRecommendedValueProperty = DependencyProperty.Register("ShowRecommendedValue", typeof(bool), ownerType, new UIPropertyMetadata(false, new PropertyChangedCallback(GcMask.OnShowRecommendedValuePropertyChanged)));
        }

        public GcMask()
        {
            // The public constructor validates the license before Initialize runs.
            SpreadLicenseProvider.ValidateLicense(this, base.GetType());
            this.Initialize();
        }

        internal GcMask(object owner)
        {
            // The internal constructor checks the base type assembly instead of validating the
            // license, then runs the same initialization.
            global::LicenseGuard.CheckBaseTypeAssembly(this, typeof(GcMask));
            this.Initialize();
        }

        private void Initialize()
        {
            // Runs on every construction, not once per type.
            global::MaskFieldsEditor.RegisterCommandBindings(typeof(GcMask));
            // The editor must exist before the display host on the next lines, because
            // MaskDisplayHost is built over MaskEditor.
            this._maskEditor = new global::MaskFieldsEditor(this);
            this.m_gqp(this._maskEditor);
            this._maskEditor.SpinUp += new EventHandler(this.MaskEditor_SpinUp);
            this._maskEditor.SpinDown += new EventHandler(this.MaskEditor_SpinDown);
            // These subscriptions turn editor events into the routed SpinUp, SpinDown and
            // ValueChanged events of this control.
            this._maskEditor.MaskValueChanged += new EventHandler(this.MaskEditor_ValueChanged);
            this._innerCoreBridge = new global::MaskDisplayHost(this.MaskEditor);
            this.IsInitializingFieldSet = true;
            // Coercing FieldSet here runs CoerceFieldSet on the null default, so the control gets
            // an empty non-expandable set. Because the effective value changes,
            // OnStructurePropertyChanged runs and attaches that set. IsInitializingFieldSet is
            // true only for this step.
            base.CoerceValue(FieldSetProperty);
            this.IsInitializingFieldSet = false;
            this.InnerEditor.UpdateInputStatus();
        }

        public bool ExitOnLastChar

        {
            get { return (bool)GetValue(ExitOnLastCharProperty); }
            set { SetValue(ExitOnLastCharProperty, value); }
        }

        public HighlightText HighlightText

        {
            get { return (HighlightText)GetValue(HighlightTextProperty); }
            set { SetValue(HighlightTextProperty, value); }
        }

        [RefreshProperties(RefreshProperties.All)]
        public virtual char PromptChar

        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        public ShowLiterals ShowLiterals

        {
            get { return (ShowLiterals)GetValue(ShowLiteralsProperty); }
            set { SetValue(ShowLiteralsProperty, value); }
        }

        public TabAction TabAction

        {
            get { return (TabAction)GetValue(TabActionProperty); }
            set { SetValue(TabActionProperty, value); }
        }

        public bool AutoConvert

        {
            get { return (bool) GetValue(AutoConvertProperty); }
            set { SetValue(AutoConvertProperty, value); }
        }

        [MergableProperty(false)]
        public MaskFieldSet FieldSet

        {
            get { return (MaskFieldSet)GetValue(FieldSetProperty); }
            set { SetValue(FieldSetProperty, value); }
        }

        public MaskField ActiveField
        {
            get
            {
                // Returns null when the editor's active field is not a MaskField.
                return this.MaskEditor.ActiveField as MaskField;
            }
        }

        public int DefaultActiveFieldIndex
        {
            get
            {
                return (int)GetValue(DefaultActiveFieldIndexProperty);
            }

            set
            {
                SetValue(DefaultActiveFieldIndexProperty, value);
            }
        }

        internal global::MaskFieldsEditor MaskEditor
        {
            get { return this._maskEditor; }
        }

        internal global::MaskDisplayHost DisplayHost
        {
            get { return this._innerCoreBridge; }
        }

        /// <summary>
        /// True only inside SetValueFromEditor. It tells OnValuePropertyChanged and
        /// CoerceValueFromSegments that the value came from the editor and must not be pushed back.
        /// </summary>
        internal bool IsSettingValue { get; private set; }
        private bool IsInitializingFieldSet { get; set; }
        /// <summary>
        /// True only inside CoerceValueGuarded. It blocks re-entry and makes the coercion and
        /// change paths skip the segment transaction.
        /// </summary>
        internal bool IsCoercingValue { get; private set; }

        internal override bool HasPendingChanges
        {
            get
            {
                // True while ValueChanged handlers are running, or whenever the base class reports
                // pending changes. When true, it forces the editor to be updated even during
                // coercion.
                return this._valueChangedHandlers > 0 || base.HasPendingChanges;
            }
        }
        
        internal override bool IsValueOrTextLocal
        {
            get
            {
                // True when IsSetValue reports either Text or Value as set. Unlike
                // IsTextLocalOnly, it does not look at the value source.
                return this.IsSetValue(EditBase.TextProperty) ||
                       this.IsSetValue(ValueProperty);
            }
        }


        public string RecommendedValue
        {
            get
            {
                return (string)GetValue(RecommendedValueProperty);
            }
            set
            {
                SetValue(RecommendedValueProperty, value);
            }
        }

        public bool ShowRecommendedValue
        {
            get
            {
                return (bool)GetValue(ShowRecommendedValueProperty);
            }
            set
            {
                SetValue(ShowRecommendedValueProperty, value);
            }
        }

        [Localizability(LocalizationCategory.Text)]
        public string Value

        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Called with text coming from the editor. Under the first condition Value is not
        /// assigned; a guarded coercion instead lets CoerceValueFromSegments read the current
        /// editor value.
        /// </summary>
        internal void SetValueFromEditor(string value) 
        {
            if (!this.p_dxx || this.p_dxy) 
            {
                this.CoerceValueGuarded();
            }
            else 
            {
                // IsSettingValue stops OnValuePropertyChanged from writing the same text back into
                // MaskEditor.
                this.IsSettingValue = true;
                try 
                {
                    if (DesignerProperties.GetIsInDesignMode(this)) 
                    {
                        // In the designer, SetCurrentValue changes the effective value without
                        // replacing the local value or binding that the designer holds.
                        SetCurrentValue(ValueProperty, value);
                    }
                    else 
                    {
                        Value = value;
                    }
                }
                finally 
                {
                    this.IsSettingValue = false;
                }
            }
        }

        /// <summary>
        /// Re-coerces Value at most one level deep. A coercion that arrives while one is already
        /// running returns at once instead of recursing.
        /// </summary>
        internal void CoerceValueGuarded() 
        {
            if (!this.IsCoercingValue) 
            {
                this.IsCoercingValue = true;
                try 
                {
                    base.CoerceValue(ValueProperty);
                }
                finally 
                {
                    this.IsCoercingValue = false;
                }
            }
        }

        /// <summary>
        /// Each editor event is raised again as a routed event with this control as its source, so
        /// handlers higher in the tree receive it.
        /// </summary>
        private void MaskEditor_ValueChanged(object sender, EventArgs e)
        {
            OnValueChanged(new RoutedEventArgs(ValueChangedEvent, this));
        }

        private void MaskEditor_SpinDown(object sender, EventArgs e)
        {
            OnSpinDown(new RoutedEventArgs(FieldsEditorControl.SpinDownEvent, this));
        }

        private void MaskEditor_SpinUp(object sender, EventArgs e)
        {
            OnSpinUp(new RoutedEventArgs(FieldsEditorControl.SpinUpEvent, this));
        }

        /// <summary>
        /// Copies Value into the editor only when IsSetValue reports it set and the two differ,
        /// before the base applies its display defaults.
        /// </summary>
        internal override void ApplyDisplayDefaults() 
        {
            if (this.IsSetValue(ValueProperty) && this.MaskEditor.Value != this.Value) 
            {
                this.MaskEditor.Value = this.Value;
            }
            base.ApplyDisplayDefaults();
        }

        /// <summary>
        /// Maps an index that counts only inputable fields to the field itself. For fields
        /// [literal, A, literal, B] and index 1, A sets the counter to 0 and B sets it to 1, which
        /// stops at B. An index above the last inputable position returns the last inputable field:
        /// index 5 also gives B. A negative index, a null FieldSet or no inputable fields gives
        /// null.
        /// </summary>
        internal MaskField GetInputableFieldAt(int index) 
        {
            MaskField item = null;
            if (index >= 0 && this.FieldSet != null) 
            {
                MaskFieldCollection fields = this.FieldSet.Fields;
                int inputableIndex = -1;
                for (int i = 0; i < fields.Count && inputableIndex <= index; i++) 
                {
                    MaskField field = fields[i];
                    if (field.IsInputable) 
                    {
                        item = field;
                        inputableIndex++;
                        if (inputableIndex == index) 
                        {
                            break;
                        }
                    }
                }
            }
            return item;
        }

        internal override void AttachFields() 
        {
            base.AttachFields();
            // RefreshRecommendedValue is queued at Background priority, so it runs after the work
            // already waiting on the dispatcher at higher priority.
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.RefreshRecommendedValue));
        }

        internal override void ResolveTemplateParts() 
        {
            base.ResolveTemplateParts();
            // The spin buttons are found in the applied template, so the style can only be applied
            // from here on.
            this._spinButtons = global::VisualTreeUtilities.FindDescendants<SpinButton>(this);
            if (this._spinButtons != null) 
            {
                this.ApplySpinButtonStyle();
            }
        }

        /// <summary>
        /// A non-null effective style is pushed onto every button. When the effective style is null
        /// but a local value exists, the button styles are cleared. When there is neither, the
        /// buttons are left untouched.
        /// </summary>
        private void ApplySpinButtonStyle() 
        {
            object localStyle = base.ReadLocalValue(SpinButtonStyleProperty);
            Style style = base.GetValue(SpinButtonStyleProperty) as Style;
            if (style != null) 
            {
                this.SetSpinButtonStyle(style);
            }
            else if (localStyle != DependencyProperty.UnsetValue) 
            {
                this.ClearSpinButtonStyle();
            }
        }

        internal override void ChangeVisualState(bool useTransitions) 
        {
            // The spin-button state is chosen before the base sets its own state groups.
            this.UpdateSpinButtonStates(useTransitions);
            base.ChangeVisualState(useTransitions);
        }

        /// <summary>
        /// Maps the visibility to a state: NotShown gives Collapsed, ShowAlways gives Visible, and
        /// ShowOnFocus gives Visible only while IsActive. Any other value leaves the state
        /// unchanged. A measure refresh is requested in every case, because showing or hiding the
        /// buttons changes the size.
        /// </summary>
        private void UpdateSpinButtonStates(bool useTransitions) 
        {
            ButtonVisibility spinButtonVisibility = SpinButtonVisibility;
            if (spinButtonVisibility != ButtonVisibility.NotShown) 
            {
                if (spinButtonVisibility != ButtonVisibility.ShowAlways) 
                {
                    if (spinButtonVisibility == ButtonVisibility.ShowOnFocus) 
                    {
                        if (base.IsActive) 
                        {
                            VisualStateManager.GoToState(this, SpinButtonStates_Visible, useTransitions);
                        }
                        else 
                        {
                            VisualStateManager.GoToState(this, SpinButtonStates_Collapsed, useTransitions);
                        }
                    }
                }
                else 
                {
                    VisualStateManager.GoToState(this, SpinButtonStates_Visible, useTransitions);
                }
            }
            else 
            {
                VisualStateManager.GoToState(this, SpinButtonStates_Collapsed, useTransitions);
            }
            RequestMeasureRefresh();
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            GcMask ctrl = d as GcMask;
            // Changes made by SetValueFromEditor are ignored, because the editor already holds
            // that value.
            if (ctrl != null && !ctrl.IsSettingValue) 
            {
                ctrl.m_bia();
                ctrl.HandleDependencyPropertyChanged(e);
            }
        }

        /// <summary>
        /// Syncs the mask editor after Value changes. While the first condition holds, the change
        /// is only recorded through StoreLocalValue, and not even that while a field-set transaction is
        /// ending.
        /// </summary>
        internal virtual void HandleDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) 
        {
            if (!this.p_dxx && this.p_dxy) 
            {
                if (!this.IsEndingFieldSetTransaction) 
                {
                    this.StoreLocalValue(e.Property, e.NewValue);
                }
            }
            else 
            {
                ValueSource valueSource = DependencyPropertyHelper.GetValueSource(this, e.Property);
                // A Value that is still an uncoerced default is coerced once, so it reflects the
                // segment content, unless the control is loading.
                if (valueSource.BaseValueSource == BaseValueSource.Default && !valueSource.IsCoerced && !this.IsLoading) 
                {
                    base.CoerceValue(e.Property);
                }
                string newValue = (string)e.NewValue;
                // The push happens only while e.NewValue is still the current Value, which a
                // coercion just above may have changed. It also needs either no coercion and p_gsc
                // false, or pending ValueChanged handlers.
                if (newValue == this.Value && (!this.p_gsc && !this.IsCoercingValue || this.HasPendingChanges)) 
                {
                    this.MaskEditor.Value = newValue;
                }
            }
        }

        /// <summary>
        /// Non-GcMask objects fall back to the base coercion EditBase.m_fcg.
        /// </summary>
        internal static object CoerceValueProperty(DependencyObject d, object value) 
        {
            GcMask ctrl = d as GcMask;
            if (ctrl != null) 
            {
                return ctrl.CoerceValueFromSegments(value);
            }
            return EditBase.m_fcg(d, value);
        }

        /// <summary>
        /// Returns the value Value should store. While the editor is syncing, that is the editor's
        /// own value. Under the deferred condition it is the base coercion. Otherwise the text is
        /// applied to the segments in a transaction, and the result decides what is kept.
        /// </summary>
        internal virtual object CoerceValueFromSegments(object value) 
        {
            PendingValueHolder holder = new PendingValueHolder();
            holder.PendingValue = value;
            // Returning the editor's value while it syncs keeps a sync that started in the editor
            // from being coerced into a different text.
            if (this.MaskEditor.IsSyncingValue) 
            {
                return this.MaskEditor.Value;
            }
            if (!this.p_dxx && this.p_dxy) 
            {
                return EditBase.m_fcg(this, holder.PendingValue);
            }
            if (!this.p_gsc && !this.IsCoercingValue && !this.IsSettingValue || this.HasPendingChanges) 
            {
                global::SegmentEditor segmentsActionExecutor = this.MaskEditor.SegmentsActionExecutor;
                GrapeCity.Windows.Text.OperationContext returnValue = segmentsActionExecutor.CreateContext(true, true, true);
                // Exceptions from the transaction are swallowed. Success or failure is read only
                // from the flags in the context.
                try 
                {
                    segmentsActionExecutor.ExecuteInTransaction(new global::OperationCallback(holder.ApplyPendingValue), returnValue);
                }
                catch 
                {
                }
                // If SetFormattedText reports Fail for the pending text, all segments are cleared
                // and Value coerces to the empty string. The clear callback then sets the result
                // to Success.
                if ((returnValue.OperationResult & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail) 
                {
                    segmentsActionExecutor.ExecuteInTransaction(ClearActionHolder.ClearAction ?? (ClearActionHolder.ClearAction = new global::OperationCallback(ClearActionHolder.Instance.ClearSegments)), returnValue);
                    holder.PendingValue = string.Empty;
                }
                // Unless the transaction was canceled, the pending text is returned with every
                // "\0" removed; for example "12\03" becomes "123". Null is returned unchanged.
                if (!returnValue.Canceled) 
                {
                    if (holder.PendingValue == null) {
                        return holder.PendingValue;
                    }
                    return ((string)holder.PendingValue).Replace("\0", string.Empty);
                }
                // On cancellation, execution falls through, so Value takes the editor's current
                // value and the requested text is dropped.
                this.InnerEditor.UpdateInputStatus();
            }
            // A MaskedTextBox segment host provides the value in preference to MaskEditor.Value.
            if (this.MaskEditor.Segments is global::MaskedTextBox) 
            {
                return (this.MaskEditor.Segments as global::MaskedTextBox).Value;
            }
            return this.MaskEditor.Value;
        }

        private static bool IsValidDefaultActiveFieldIndex(object value)
        {
            return ((int)value) >= -1;
        }

        private static void OnRecommendedValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null)
            {
                // The new text goes straight into the editor's MaskText. Coercion has already
                // passed the same text through MaskText once.
                ctrl.MaskEditor.MaskText = (string)e.NewValue;
            }
        }

        /// <summary>
        /// Null and empty text pass. Any newline character makes validation fail, so SetValue
        /// throws instead of storing the text.
        /// </summary>
        private static bool OnValidateRecommendedValue(object value)
        {
            string validValue = value as string;
            if (!string.IsNullOrEmpty(validValue) && (validValue.IndexOfAny(global::NewLineFilter.NewLineChars.ToArray()) != -1))
            {
                return false;
            }
            return true;
        }

        private static void OnShowRecommendedValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null)
            {
                // ShowPlaceholders is also the switch RefreshRecommendedValue checks before
                // re-coercing RecommendedValue.
                ctrl.MaskEditor.ShowPlaceholders = (bool)e.NewValue;
            }
        }

        private static void OnDefaultActiveFieldIndexPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null)
            {
                // The index counts inputable fields only (see GetInputableFieldAt). The value -1
                // clears the default active field.
                ctrl.MaskEditor.DefaultActiveField = ctrl.GetInputableFieldAt((int)e.NewValue);
            }
        }

        private static void OnStructurePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null)
            {
                // The editor's text and selection are captured in a context before the set is
                // swapped, so EndFieldSetTransaction can restore them onto the new fields.
                ctrl.InnerEditor.BeginFieldSetTransaction();
                GrapeCity.Windows.Text.OperationContext context = new GrapeCity.Windows.Text.OperationContext(ctrl.InnerEditor.Text, ctrl.InnerEditor.Segments.SelectionStart, ctrl.InnerEditor.Segments.SelectionEnd, false, true, false);
                MaskFieldSet old = e.OldValue as MaskFieldSet;
                if (old != null)
                {
                    // The old set is discarded before the new one is attached.
                    old.Discard();
                }

                MaskFieldSet fieldSet = e.NewValue as MaskFieldSet;
                if (fieldSet != null && ReferenceEquals(fieldSet.FieldsEditorControl, ctrl) == false)
                {
                    // A new set is bound to this control unless it already belongs to it.
                    fieldSet.FieldsEditorControl = ctrl;
                }
                else if (fieldSet == null)
                {
                    // Coercing again replaces null with an empty set through CoerceFieldSet, which
                    // runs this callback once more for that set.
                    ctrl.CoerceValue(GcMask.FieldSetProperty);
                }

                // IsEndingFieldSetTransaction stays true only while the transaction ends, which makes
                // HandleDependencyPropertyChanged skip recording changes caused by the rebuild.
                ctrl.IsEndingFieldSetTransaction = true;
                ctrl.InnerEditor.EndFieldSetTransaction(context);

                ctrl.IsEndingFieldSetTransaction = false;
                if (ctrl.MaskEditor != null)
                {
                    // The default active field is reset to null after the rebuild.
                    // DefaultActiveFieldIndex is not resolved again in this callback.
                    ctrl.MaskEditor.DefaultActiveField = null;
                    ctrl.MaskEditor.UpdateFieldVisibility();
                }

                // RecommendedValue is coerced again, so its text is applied to the new fields
                // through MaskText.
                ctrl.CoerceValue(RecommendedValueProperty);
            }
        }

        /// <summary>
        /// Null becomes an empty set that cannot expand. A set with a Format is replaced by a new
        /// set built from that format, which carries over IsExpandableCLR. So the instance that was
        /// passed in is not the one stored. Any other set is kept as given.
        /// </summary>
        internal static object CoerceFieldSet(DependencyObject d, object baseValue)
        {
            MaskFieldSet value = baseValue as MaskFieldSet;
            if (value == null)
            {
                return new MaskFieldSet { IsExpandable = false };
            }
            if (!string.IsNullOrEmpty(value.Format))
            {
                return new MaskFieldSet(value.Format) { IsExpandable = value.IsExpandableCLR };
            }
            return baseValue;
        }

        private static void OnAutoConvertPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null)
            {
                ctrl.ApplyAutoConvertChange(e);
            }
        }

        /// <summary>
        /// Does nothing unless the segments exist and their AutoConvert differs from the new value.
        /// The flag is applied through a segment operation, then inheritable fields are updated.
        /// </summary>
        internal virtual void ApplyAutoConvertChange(DependencyPropertyChangedEventArgs e)
        {
            if (this.MaskEditor != null && MaskEditor.Segments != null)
            {
                AutoConvertHolder holder = new AutoConvertHolder();
                holder.AutoConvertFlag = (bool)e.NewValue;
                if (this.MaskEditor.Segments.AutoConvert != holder.AutoConvertFlag)
                {
                    this.MaskEditor.SegmentsActionExecutor.Execute(new global::OperationCallback(holder.ApplyAutoConvert), false, true, false);
                    if (this.FieldSet != null)
                    {
                        foreach (MaskField field in this.FieldSet.Fields)
                        {
                            // Only inputable fields without a local AutoConvert are re-coerced,
                            // with p_gbr held true during the coercion. Fields that set their own
                            // AutoConvert keep it.
                            if (field.IsInputable && field.ReadLocalValue(AutoConvertProperty) == DependencyProperty.UnsetValue)
                            {
                                field.p_gbr = true;
                                field.CoerceValue(AutoConvertProperty);
                                field.p_gbr = false;
                            }
                        }
                        // MaskText is assigned again from RecommendedValue after the fields
                        // change.
                        this.MaskEditor.MaskText = this.RecommendedValue;
                    }
                }
            }
        }

        internal override void OnPromptCharChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPromptCharChanged(e);
            if (this.FieldSet != null)
            {
                foreach (MaskField field in this.FieldSet.Fields)
                {
                    // Only inputable fields without a local PromptChar are re-coerced, with p_gbr
                    // held true during the coercion.
                    if (field.IsInputable && field.ReadLocalValue(PromptCharProperty) == DependencyProperty.UnsetValue)
                    {
                        field.p_gbr = true;
                        field.CoerceValue(PromptCharProperty);
                        field.p_gbr = false;
                    }
                }
            }
        }

        private static object OnCoerceRecommendedValue(DependencyObject obj, object value)
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null)
            {
                // A null result from the instance coercion is stored as the empty string.
                object coerced = ctrl.OnCoerceRecommendedValue(value);
                if (coerced == null)
                {
                    return string.Empty;
                }
                return coerced;
            }
            return value;
        }

        /// <summary>
        /// Assigns the text to the editor and returns what the editor reports back. Without an
        /// editor the text is returned unchanged.
        /// </summary>
        private object OnCoerceRecommendedValue(object value)
        {
            if (this.MaskEditor != null)
            {
                this.MaskEditor.MaskText = (string)value;
                return this.MaskEditor.MaskText;
            }
            return value;
        }

        /// <summary>
        /// RecommendedValue is re-coerced and kbmji is called on every field only when placeholders
        /// are shown and fields exist. The editor is refreshed in every case.
        /// </summary>
        private void RefreshRecommendedValue()
        {
            if (this.MaskEditor.ShowPlaceholders && this.MaskEditor.HasFields)
            {
                base.CoerceValue(RecommendedValueProperty);
                foreach (Field field in this.MaskEditor.Fields)
                {
                    field.kbmji();
                }
            }
            this.MaskEditor.Refresh();
        }

        private static bool IsValidButtonVisibilityValue(object value)
        {
            // Rejects values that are not defined members of ButtonVisibility.
            return global::EnumHelper.IsValidEnum(typeof(ButtonVisibility), value);
        }

        public ButtonVisibility SpinButtonVisibility

        {
            get { return (ButtonVisibility)GetValue(SpinButtonVisibilityProperty); }
            set { SetValue(SpinButtonVisibilityProperty, value); }
        }

        private static void OnSpinButtonVisibilityPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) 
        {
            GcMask ctrl = obj as GcMask;
            if (ctrl != null) 
            {
                ctrl.OnSpinButtonVisibilityChanged();
            }
        }

        [Bindable(true)]
        public Style SpinButtonStyle

        {
            get { return (Style)GetValue(SpinButtonStyleProperty); }
            set { SetValue(SpinButtonStyleProperty, value); }
        }

        private static void OnSpinButtonStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            GcMask ctrl = d as GcMask;
            if (ctrl != null) 
            {
                ctrl.ApplySpinButtonStyleChange(e);
            }
        }

        /// <summary>
        /// A non-null style is set on every spin button. Null clears the local Style, so the
        /// buttons fall back to their default style.
        /// </summary>
        private void ApplySpinButtonStyleChange(DependencyPropertyChangedEventArgs e) 
        {
            if (e.Property == SpinButtonStyleProperty) 
            {
                if (e.NewValue != null) 
                {
                    this.SetSpinButtonStyle(e.NewValue as Style);
                    return;
                }
                this.ClearSpinButtonStyle();
            }
        }

        private void ClearSpinButtonStyle() 
        {
            if (this._spinButtons != null) 
            {
                foreach (SpinButton button in this._spinButtons) 
                {
                    button.ClearValue(FrameworkElement.StyleProperty);
                }
            }
        }

        private void SetSpinButtonStyle(Style style) 
        {
            if (this._spinButtons != null) 
            {
                foreach (SpinButton button in this._spinButtons) 
                {
                    button.SetValue(FrameworkElement.StyleProperty, style);
                }
            }
        }

        public static RoutedUICommand ApplyRecommendedValueCommand
        {
            get
            {
                // Created on first access and kept in the static field for all later calls.
                if (applyRecommendedValueCommand == null)
                {
                    return global::CommandBindingHelper.EnsureCommand(ref applyRecommendedValueCommand, SR.GetString("GcMask.ApplyRecommendedValueCommandText"), "ApplyRecommendedValueCommand", typeof(GcMask));
                }
                return applyRecommendedValueCommand;
            }
        }

        public event RoutedEventHandler ValueChanged
        {
            add
            {
                base.AddHandler(ValueChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(ValueChangedEvent, value);
            }
        }

        /// <summary>
        /// Not raised at all while p_dxy is true. The counter keeps HasPendingChanges true while
        /// handlers run, and the finally block lowers it again even if a handler throws.
        /// </summary>
        protected virtual void OnValueChanged(RoutedEventArgs e)
        {
            if (this.p_dxy)
            {
                return;
            }
            this._valueChangedHandlers++;
            try
            {
                base.RaiseEvent(e);
            }
            finally
            {
                this._valueChangedHandlers--;
            }
        }

        internal override bool IsTextLocalOnly
        {
            get
            {
                // True when Text or Value has any value source other than the default, such as a
                // local value, a binding or a style.
                if (DependencyPropertyHelper.GetValueSource(this, EditBase.TextProperty).BaseValueSource != BaseValueSource.Default)
                {
                    return true;
                }
                return (DependencyPropertyHelper.GetValueSource(this, ValueProperty).BaseValueSource != BaseValueSource.Default);
            }
        }

        internal override InputContainer CreateInputContainer()
        {
            // The input container wraps the same MaskEditor the control uses.
            return new MaskInputContainer(this.MaskEditor);
        }

        /// <summary>
        /// Re-applies Text and Value after the base restores the watermarks. Values recorded while
        /// changes were deferred are taken first: stored text goes through ResolveEditedValue, and
        /// a stored value goes through CoerceValueFromSegments, which also writes it into the
        /// segments.
        /// </summary>
        internal override void RestoreWatermarks()
        {
            base.RestoreWatermarks();
            object newText;
            object newValue;
            bool hasStored = false;
            hasStored = this.TryGetStoredValue(EditBase.TextProperty, out newText);
            if (!hasStored)
            {
                newText = this.Text;
            }
            else
            {
                newText = this.ResolveEditedValue(newText);
            }
            bool hasStoredValue = this.TryGetStoredValue(ValueProperty, out newValue);
            if (!hasStoredValue)
            {
                newValue = this.Value;
            }
            else
            {
                newValue = this.CoerceValueFromSegments(newValue);
            }
            hasStored |= hasStoredValue;
            // First case: Value or Text is set, or highlighting is pending and FieldSet is set.
            // Value takes priority over Text. Afterwards both are given values, so neither is left
            // unset.
            if (this.IsValueOrTextLocal || (this.HighlightPending && this.IsSetValue(GcMask.FieldSetProperty)))
            {
                if (this.IsSetValue(ValueProperty))
                {
                    if (this.Value != ((string)newValue))
                    {
                        base.SetValue(GcMask.ValueProperty, newValue);
                    }
                    else
                    {
                        // SetValue with an unchanged value raises no change callback, so the
                        // handler is called directly to push the value into the editor.
                        OnValuePropertyChanged(this, new DependencyPropertyChangedEventArgs(GcMask.ValueProperty, null, newValue));
                    }
                }
                else if (this.IsSetValue(EditBase.TextProperty))
                {
                    if (this.Text != ((string)newText))
                    {
                        base.SetValue(EditBase.TextProperty, newText);
                    }
                    else
                    {
                        this.OnTextPropertyChanged(new DependencyPropertyChangedEventArgs(EditBase.TextProperty, base.Editor.Text, newText));
                    }
                }
                if (!this.IsSetValue(GcMask.ValueProperty))
                {
                    base.SetValue(GcMask.ValueProperty, this.Value);
                }
                if (!this.IsSetValue(EditBase.TextProperty))
                {
                    base.SetValue(EditBase.TextProperty, base.Editor.Text);
                }
            }
            else if (hasStored)
            {
                if (DependencyPropertyHelper.GetValueSource(this, ValueProperty).BaseValueSource != BaseValueSource.Default)
                {
                    if (this.Value != ((string)newValue))
                    {
                        base.CoerceValue(GcMask.ValueProperty);
                    }
                    else
                    {
                        OnValuePropertyChanged(this, new DependencyPropertyChangedEventArgs(GcMask.ValueProperty, null, newValue));
                    }
                }
                else if (DependencyPropertyHelper.GetValueSource(this, EditBase.TextProperty).BaseValueSource != BaseValueSource.Default)
                {
                    if (this.Text != ((string)newText))
                    {
                        base.CoerceValue(EditBase.TextProperty);
                    }
                    else
                    {
                        this.OnTextPropertyChanged(new DependencyPropertyChangedEventArgs(EditBase.TextProperty, base.Editor.Text, newText));
                    }
                }
            }
            else
            {
                // Third case: nothing was stored or set. Value is synced from the segment host,
                // and Text from the editor text.
                global::MaskedTextBox segments = this.MaskEditor.Segments as global::MaskedTextBox;
                if ((segments != null) && (this.MaskEditor.Value != segments.Value))
                {
                    this.MaskEditor.Value = segments.Value;
                }
                if (this.Text != base.Editor.Text)
                {
                    this.SetTextFromEditor(base.Editor.Text);
                }
            }
        }

        /// <summary>
        /// Under the deferred condition the text is only recorded. Otherwise it goes to the display
        /// host's Null part and the editor is redrawn.
        /// </summary>
        internal override void OnWatermarkNullChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!this.p_dxx && this.p_dxy)
            {
                this.StoreLocalValue(e.Property, e.NewValue);
            }
            else
            {
                if (this.DisplayHost != null)
                {
                    this.DisplayHost.Null.Text = (string)e.NewValue;
                }
                this.MaskEditor.Refresh();
            }
        }

        internal override void OnWatermarkNullForegroundChanged(DependencyPropertyChangedEventArgs e)
        {
            // Unlike the text setting, the brush is applied at once under every condition. A value
            // that is not a Brush becomes null.
            if (this.DisplayHost != null)
            {
                this.DisplayHost.Null.ForeColor = e.NewValue as Brush;
            }
            this.MaskEditor.Refresh();
        }

        internal override void OnWatermarkDisplayNullChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!this.p_dxx && this.p_dxy)
            {
                this.StoreLocalValue(e.Property, e.NewValue);
            }
            else
            {
                if (this.DisplayHost != null)
                {
                    // The display-null text goes to the p_ayc part of the display host.
                    this.DisplayHost.p_ayc.Text = (string)e.NewValue;
                }
                this.MaskEditor.Refresh();
            }
        }

        internal override void OnWatermarkDisplayNullForegroundChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.DisplayHost != null)
            {
                this.DisplayHost.p_ayc.ForeColor = e.NewValue as Brush;
            }
            this.MaskEditor.Refresh();
        }

        internal override void OnSpinAllowWrapChanged(DependencyPropertyChangedEventArgs e)
        {
            // Each spin setting is copied onto the editor's Spin object when it changes. The cast
            // requires the value to be of the listed type.
            this.MaskEditor.Spin.p_axt = (bool)e.NewValue;
        }

        internal override void OnSpinIncrementChanged(DependencyPropertyChangedEventArgs e)
        {
            this.MaskEditor.Spin.p_axr = (int)e.NewValue;
        }

        internal override void OnSpinOnKeysChanged(DependencyPropertyChangedEventArgs e)
        {
            this.MaskEditor.Spin.p_axs = (bool)e.NewValue;
        }

        internal override void OnAllowSpinChanged(DependencyPropertyChangedEventArgs e)
        {
            this.MaskEditor.Spin.p_axq = (bool)e.NewValue;
        }

        /// <summary>
        /// Carries the new flag into the operation callback that Execute passes the segment target
        /// to.
        /// </summary>
        private sealed class AutoConvertHolder
        {
            public bool AutoConvertFlag;

            internal void ApplyAutoConvert(global::OperationTarget target, GrapeCity.Windows.Text.OperationContext context)
            {
                target.AutoConvert = this.AutoConvertFlag;
            }
        }

        /// <summary>
        /// Carries the text into the transaction callback. CoerceValueFromSegments may later
        /// replace it with the empty string after a failure.
        /// </summary>
        private sealed class PendingValueHolder
        {
            public object PendingValue;

            internal void ApplyPendingValue(global::OperationTarget target, GrapeCity.Windows.Text.OperationContext context)
            {
                global::MaskedTextBox segments = target as global::MaskedTextBox;
                if (segments != null)
                {
                    // The result is OR-ed into the context, so a Fail flag from SetFormattedText
                    // stays visible to the caller. A target that is not a MaskedTextBox leaves the
                    // context untouched.
                    context.OperationResult |= segments.SetFormattedText(this.PendingValue as string);
                }
            }
        }

        [Serializable]
        private sealed class ClearActionHolder
        {
            /// <summary>
            /// The delegate is created on first use in CoerceValueFromSegments and reused after
            /// that.
            /// </summary>
            public static global::OperationCallback ClearAction;
            public static readonly GcMask.ClearActionHolder Instance = new GcMask.ClearActionHolder();

            internal void ClearSegments(global::OperationTarget target, GrapeCity.Windows.Text.OperationContext context)
            {
                target.Clear();
                // The result is overwritten with Success, which replaces the Fail that led to the
                // clear.
                context.OperationResult = GrapeCity.Windows.Text.OperationResult.Success;
            }
        }

        internal void m_gqp(global::MaskFieldsEditor maskEditor) { }
        public void m_bia() { }
        public bool IsEndingFieldSetTransaction { get; set; }
        public void StoreLocalValue(global::System.Windows.DependencyProperty @property, object newValue) { }
        public bool IsLoading { get; set; }
        public bool p_gsc { get; set; }
        protected virtual void OnTextChanged(global::System.Windows.Controls.TextChangedEventArgs e) { }
        public void OnSpinButtonVisibilityChanged() { }
        public void OnTextPropertyChanged(global::System.Windows.DependencyPropertyChangedEventArgs arg0) { }
        internal virtual void InitializeEditor() { }
        public void SetTextFromEditor(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IText text) { }
        public void SetTextFromEditor(string text) { }
    }
    
}
