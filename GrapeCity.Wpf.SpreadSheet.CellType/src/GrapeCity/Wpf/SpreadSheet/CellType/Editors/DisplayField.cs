/*
 * Defines the abstract base control for one field shown inside a fields editor: it holds the
 * field's text, hosts a brush-state visual in its template, and drives its visual states. The
 * owning editor attaches through AttachEditor, after which IsEnabled, Visibility and
 * IsHitTestVisible are coerced to mirror the editor's UiScope. Focusable, FlowDirection and the
 * context-menu service are pinned by coercion for every instance. On template application the
 * named content host part is located and filled with a new DisplayFieldBrushState, and text or
 * layout-affecting property changes are forwarded to that visual so it re-measures or redraws.
 * Subclasses plug in through the virtual On… hooks, CreateContentVisual and ChangeVisualState.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;

using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using GrapeCity.Windows.Views;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// The template must contain a FieldContentPresenter named PART_ContentHost with no content of
    /// its own; ApplyContentHost throws NotSupportedException otherwise.
    /// </summary>
    [TemplatePart(Name = DisplayField.ContentHostPartName, Type = typeof(FieldContentPresenter))]
    public abstract class DisplayField : Control
    {
        /// <summary>
        /// Backing store for Editor; set by AttachEditor or the Editor setter and cleared by
        /// DetachEditor. The coerce callbacks below read it, so it must be assigned before any
        /// recoercion.
        /// </summary>
        private FieldsEditor _editor;
        internal abstract bool IsInteractive { get; }
        /// <summary>
        /// The editor.
        /// </summary>
        internal FieldsEditor Editor
        {
            // Assigning through this setter only stores the reference; unlike AttachEditor it
            // neither recoerces IsEnabled, Visibility and IsHitTestVisible nor runs the attach
            // hooks.
            get
            {
                return _editor;
            }
            set
            {
                _editor = value;
            }
        }

        /// <summary>
        /// Null whenever no editor is attached, so callers must check before use.
        /// </summary>
        internal SegmentEditor SegmentsExecutor
        {
            get
            {
                if (Editor != null)
                {
                    return Editor.SegmentsActionExecutor;
                }
                return null;
            }
        }

        /// <summary>
        /// Read-only public view of TextContent, so it reflects any subclass override of that
        /// property.
        /// </summary>
        public string Text
        {
            get
            {
                return TextContent;
            }
        }

        /// <summary>
        /// Returns true only for non-empty text holding at least one character from
        /// NewLineFilter.NewLineChars; null and "" give false. The character set is copied to an
        /// array on every call.
        /// </summary>
        internal static bool ContainsSpecialCharacter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            else if (text.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Metadata overrides here apply to DisplayField and every subclass that does not override
        /// them again. IsEnabled, Visibility and IsHitTestVisible get coerce callbacks that defer
        /// to the editor, Focusable and ContextMenuService.IsEnabled are coerced to false,
        /// FlowDirection to LeftToRight, and the default style key is typeof(DisplayField) so the
        /// theme style for this type is used.
        /// </summary>
        static DisplayField()
        {
            Type fieldType = typeof(DisplayField);
            IsEnabledProperty.OverrideMetadata(fieldType, new UIPropertyMetadata(true, new PropertyChangedCallback(OnIsEnabledChanged), new CoerceValueCallback(CoerceIsEnabled)));
            VisibilityProperty.OverrideMetadata(fieldType, new PropertyMetadata(Visibility.Visible, null, new CoerceValueCallback(CoerceVisibility)));
            IsHitTestVisibleProperty.OverrideMetadata(fieldType, new UIPropertyMetadata(true, null, new CoerceValueCallback(CoerceIsHitTestVisible)));
            FocusableProperty.OverrideMetadata(fieldType, new FrameworkPropertyMetadata(false, null, new CoerceValueCallback(CoerceFocusableProperty)));
            FlowDirectionProperty.OverrideMetadata(fieldType, new FrameworkPropertyMetadata(FlowDirection.LeftToRight, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(FlowDirectionChanged), new CoerceValueCallback(CoerceFlowDirection)));
            ContextMenuService.IsEnabledProperty.OverrideMetadata(fieldType, new FrameworkPropertyMetadata(false, null, new CoerceValueCallback(CoerceContextMenuIsEnabled)));
            DefaultStyleKeyProperty.OverrideMetadata(fieldType, new FrameworkPropertyMetadata(fieldType));
        }

        /// <summary>
        /// Setting a value equal to the current TextStore does nothing; a different value updates
        /// the store and invalidates both the content visual (after its m_vu call) and this
        /// control, so the new text is measured and drawn. For example, assigning "" while
        /// TextStore is "" triggers no layout pass.
        /// </summary>
        internal virtual string TextContent
        {

            get
            {
                return TextStore;
            }
            set
            {
                if (TextStore != value)
                {
                    TextStore = value;
                    if (ContentVisual != null)
                    {
                        ContentVisual.m_vu();
                        ContentVisual.InvalidateMeasure();
                        ContentVisual.InvalidateVisual();
                    }
                    InvalidateMeasure();
                    InvalidateVisual();
                }
            }
        }

        internal static void DoNothing()
        {
        }

        /// <summary>
        /// Starts empty rather than null. Writing this field directly bypasses the invalidation
        /// that TextContent performs.
        /// </summary>
        internal string TextStore = string.Empty;
        /// <summary>
        /// The editor is stored first so the coerce callbacks can see it; the three recoercions
        /// then make IsEnabled, Visibility and IsHitTestVisible take the editor UiScope's current
        /// values. OnEditorAttaching and OnEditorAttached both run after the reference is already
        /// set, in that order.
        /// </summary>
        internal void AttachEditor(FieldsEditor editor)
        {
            _editor = editor;
            this.CoerceValue(IsEnabledProperty);
            this.CoerceValue(VisibilityProperty);
            this.CoerceValue(IsHitTestVisibleProperty);
            OnEditorAttaching();
            OnEditorAttached();
        }
        internal virtual void OnEditorAttached()
        {
        }
        internal virtual void OnEditorAttaching()
        {
        }

        /// <summary>
        /// The detaching hook runs while Editor is still set so overrides can reach it. Clearing
        /// the reference does not recoerce anything, so the mirrored UiScope values stay in effect
        /// until those properties are coerced again.
        /// </summary>
        internal virtual void DetachEditor()
        {
            OnEditorDetaching();
            _editor = null;
        }

        internal virtual void OnEditorDetaching()
        {
        }

        /// <summary>
        /// Null before a template has been applied and after ApplyContentHost fails.
        /// </summary>
        internal DisplayFieldBrushState ContentVisual
        {
            get
            {
                return _contentVisual;
            }
        }
        const string ContentHostPartName = "PART_ContentHost";

        /// <summary>
        /// Created anew on each successful ApplyContentHost and installed as the content host's
        /// Content.
        /// </summary>
        DisplayFieldBrushState _contentVisual;
        /// <summary>
        /// Gets the display field content host.
        /// </summary>
        /// <value>The display field content host.</value>
        internal FieldContentPresenter ContentHost
        {
            get
            {
                return _contentHost;
            }
        }
        

        FieldContentPresenter _contentHost;

        /// <summary>
        /// Any previous host is released first so its visual loses its bindings and the old
        /// presenter is emptied. The part lookup and a fresh visual follow; if the part is missing
        /// or already has content, the fields are cleared and NotSupportedException is thrown with
        /// a resource message, and OnContentHostAttached is raised only when attachment succeeds.
        /// </summary>
        internal void ApplyContentHost()
        {
            ResetContentHost();

            _contentHost = GetTemplateChild(ContentHostPartName) as FieldContentPresenter;
            _contentVisual = CreateContentVisual();

            if (_contentHost != null)
            {
                if (_contentHost.Content != null)
                {
                    _contentVisual = null;
                    _contentHost = null;
                    throw new NotSupportedException(SR.GetString("Field.FieldsPresenterMarkedAsContentMustHaveNoContent"));
                }

                _contentHost.Content = _contentVisual;
            }
            else
            {
                _contentVisual = null;
                throw new NotSupportedException(SR.GetString("Field.ContentHostNotFound"));
            }

            RaiseContentHostAttached();
        }

        /// <summary>
        /// Factory for the visual placed in the content host; subclasses return their own
        /// DisplayFieldBrushState to change how the field is drawn.
        /// </summary>
        internal virtual DisplayFieldBrushState CreateContentVisual()
        {
            return new DisplayFieldBrushState(this);
        }

        internal void RaiseContentHostAttached()
        {
            OnContentHostAttached();
        }

        /// <summary>
        /// Clears the visual's bindings and empties the host presenter but keeps both references;
        /// ResetContentHost also drops the host reference.
        /// </summary>
        internal void ReleaseContentHost()
        {
            ReleaseContentVisual();
            if (_contentHost != null)
            {
                _contentHost.Content = null;
            }
        }

        internal void ResetContentHost()
        {
            ReleaseContentHost();
            _contentHost = null;
        }

        /// <summary>
        /// OnContentVisualReleased is invoked even when no visual exists, so overrides must
        /// tolerate a null ContentVisual.
        /// </summary>
        private void ReleaseContentVisual()
        {
            if (_contentVisual != null)
            {
                BindingOperations.ClearAllBindings(_contentVisual);
            }
            OnContentVisualReleased();
        }

        internal virtual void OnContentHostAttached()
        {

        }

        internal virtual void OnContentVisualReleased()
        {

        }

        /// <summary>
        /// VisualStates.m_bvk runs before the base call and content host setup. If ApplyContentHost
        /// throws, the deferred initial state update is never queued; otherwise
        /// ApplyInitialVisualState runs at Background priority, after higher-priority dispatcher
        /// work already queued.
        /// </summary>
        public override void OnApplyTemplate()
        {
            VisualStates.m_bvk();
            base.OnApplyTemplate();
            ApplyContentHost();
            
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ApplyInitialVisualState));
        }

        /// <summary>
        /// when the template changed, we clear the content host reference.
        /// </summary>
        /// <param name="oldTemplate"></param>
        /// <param name="newTemplate"></param>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            // Only a change between two non-null templates with different visual trees resets the
            // host here; switching from or to no template leaves the references alone, and the
            // next ApplyContentHost resets them anyway.
            if (oldTemplate != null && newTemplate != null  &&!(Equals(oldTemplate.VisualTree, newTemplate.VisualTree)))
            {
                // template changed, clear the content host reference.
                ResetContentHost();
            }
        }


        /// <summary>
        /// Keeps the content visual in step with this control. Metadata is read for DisplayField,
        /// and only FrameworkPropertyMetadata counts: any measure or arrange flag, own or parent,
        /// causes InvalidateMeasure plus m_vw, while a render-only flag causes just m_vw.
        /// IsMouseOver changes are routed to OnMouseOverChanged so the visual state follows the
        /// pointer.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (_contentVisual != null)
            {
                var metadata = e.Property.GetMetadata(typeof(DisplayField)) as FrameworkPropertyMetadata;
                if (metadata != null)
                {
                    if (metadata.AffectsMeasure || metadata.AffectsArrange || metadata.AffectsParentMeasure || metadata.AffectsParentArrange)
                    {
                        _contentVisual.InvalidateMeasure();
                        _contentVisual.m_vw();
                    }
                    else if (metadata.AffectsRender)
                    {
                        _contentVisual.m_vw();
                    }
                }
            }

            if (e.Property == UIElement.IsMouseOverProperty)
            {
                OnMouseOverChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// While an editor is attached, the field's local IsEnabled is ignored and the UiScope's
        /// value wins; for example, a disabled UiScope makes the field disabled even if it was set
        /// to true. In this file the value is re-evaluated only on AttachEditor or when the
        /// property itself changes.
        /// </summary>
        private static object CoerceIsEnabled(DependencyObject d, object value)
        {

            var field = d as DisplayField;
            if (field != null && field.Editor != null)
            {
                return field.Editor.UiScope.IsEnabled;
            }
            return value;
        }


        /// <summary>
        /// Same rule as CoerceIsEnabled: with an editor attached, the UiScope's Visibility replaces
        /// whatever was set on the field.
        /// </summary>
        private static object CoerceVisibility(DependencyObject d, object value)
        {
            var field = d as DisplayField;
            if (field != null && field.Editor != null)
            {
                return field.Editor.UiScope.Visibility;
            }
            return value;
        }

        /// <summary>
        /// Same rule for hit testing: an attached editor's UiScope decides whether the field
        /// receives mouse hits.
        /// </summary>
        private static object CoerceIsHitTestVisible(DependencyObject d, object value)
        {
            var field = d as DisplayField;
            if (field != null && field.Editor != null)
            {
                return field.Editor.UiScope.IsHitTestVisible;
            }
            return value;
        }
        /// <summary>
        /// Fields never take keyboard focus themselves, whatever value is set.
        /// </summary>
        private static object CoerceFocusableProperty(DependencyObject d, object value)
        {
            return false;
        }

        /// <summary>
        /// Any value other than LeftToRight triggers a recoercion, which CoerceFlowDirection turns
        /// back into LeftToRight.
        /// </summary>
        private static void FlowDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // we want control the flow direction. so we auto coerce the new value to left-to-right mode.
            if ((FlowDirection)e.NewValue != FlowDirection.LeftToRight)
            {
                d.CoerceValue(FlowDirectionProperty);
            }
        }

        /// <summary>
        /// Pins the effective FlowDirection of every field to LeftToRight.
        /// </summary>
        private static object CoerceFlowDirection(DependencyObject d, object value)
        {
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Keeps ContextMenuService from opening a context menu on the field, even when ContextMenu
        /// is assigned.
        /// </summary>
        private static object CoerceContextMenuIsEnabled(DependencyObject d, object value)
        {
            return false;
        }

        /// <summary>
        /// Passes straight through to the base Focus; since Focusable is coerced to false for this
        /// type, the base call does not give this field keyboard focus.
        /// </summary>
        [Obsolete("The Focus method is obsolete, using Activate on each delivered field instead.")]
        public bool Focus()
        {
            return base.Focus();
        }

        internal BatchUpdater VisualStates
        {
            get
            {
                return _visualStates;
            }
        }
        /// <summary>
        /// Shared gate for visual state updates: UpdateVisualState consults its p_bvm flag,
        /// OnApplyTemplate calls m_bvk and ApplyInitialVisualState calls m_bvl.
        /// </summary>
        BatchUpdater _visualStates = new BatchUpdater();

        /// <summary>
        /// States are chosen by priority: Disabled beats MouseOver, which beats Normal. For
        /// example, a disabled field under the pointer goes to "Disabled". The result of GoToState
        /// is not checked, so a template lacking a state name simply stays in its current state.
        /// </summary>
        internal virtual void ChangeVisualState(bool useTransitions)
        {
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);

            }
            else if (IsMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }
        }
        /// <summary>
        /// Does nothing until VisualStates.p_bvm is true, so state changes requested before that
        /// are dropped rather than queued.
        /// </summary>
        internal void UpdateVisualState(bool useTransitions)
        {
            if (VisualStates.p_bvm)
            {
                ChangeVisualState(useTransitions);
            }
        }
        /// <summary>
        /// The parameterless form always animates transitions.
        /// </summary>
        internal void UpdateVisualState()
        {
            UpdateVisualState(true);
        }

        /// <summary>
        /// Also fires when the value changes through coercion, such as when AttachEditor adopts a
        /// disabled UiScope, so the Disabled state follows the editor.
        /// </summary>
        internal static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayField field = d as DisplayField;
            if (field != null)
            {
                field.UpdateVisualState();
            }
        }
        /// <summary>
        /// Called from OnPropertyChanged on every IsMouseOver change; overrides should call the
        /// base or update the state themselves.
        /// </summary>
        internal virtual void OnMouseOverChanged(object obj, EventArgs args)
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Runs from the dispatcher queue after OnApplyTemplate: m_bvl is called first, then the
        /// state is applied without transitions so the field does not animate into its starting
        /// look.
        /// </summary>
        void ApplyInitialVisualState()
        {
            VisualStates.m_bvl();
            UpdateVisualState(false);
        }

        /// <summary>
        /// This and each following property hide an inherited member with new purely to hide it
        /// from designers and IntelliSense; every accessor forwards to base, so values, coercion
        /// and change callbacks behave as on the base member.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Brush Background
        {
            get { return base.Background; }
            set { base.Background = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Data.BindingGroup BindingGroup
        {
            get { return base.BindingGroup; }
            set { base.BindingGroup = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Geometry Clip
        {
            get { return base.Clip; }
            set { base.Clip = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool ClipToBounds
        {
            get { return base.ClipToBounds; }
            set { base.ClipToBounds = value; }
        }


        /// <summary>
        /// A menu stored here is kept, but the coerced ContextMenuService.IsEnabled of false keeps
        /// the service from showing it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Controls.ContextMenu ContextMenu
        {
            get { return base.ContextMenu; }
            set { base.ContextMenu = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Input.Cursor Cursor
        {
            get { return base.Cursor; }
            set { base.Cursor = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new object DataContext
        {
            get { return base.DataContext; }
            set { base.DataContext = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Effects.Effect Effect
        {
            get { return base.Effect; }
            set { base.Effect = value; }
        }


        /// <summary>
        /// Setting this still goes through the coercion above, so the effective value reads back as
        /// LeftToRight.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.FlowDirection FlowDirection
        {
            get { return base.FlowDirection; }
            set { base.FlowDirection = value; }
        }


        /// <summary>
        /// The setter stores the value, but coercion makes the getter always return false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool Focusable
        {
            get { return base.Focusable; }
            set { base.Focusable = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Style FocusVisualStyle
        {
            get { return base.FocusVisualStyle; }
            set { base.FocusVisualStyle = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.FontFamily FontFamily
        {
            get { return base.FontFamily; }
            set { base.FontFamily = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.FontStretch FontStretch
        {
            get { return base.FontStretch; }
            set { base.FontStretch = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.FontWeight FontWeight
        {
            get { return base.FontWeight; }
            set { base.FontWeight = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool ForceCursor
        {
            get { return base.ForceCursor; }
            set { base.ForceCursor = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Brush Foreground
        {
            get { return base.Foreground; }
            set { base.Foreground = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.HorizontalAlignment HorizontalAlignment
        {
            get { return base.HorizontalAlignment; }
            set { base.HorizontalAlignment = value; }
        }


        /// <summary>
        /// While an editor is attached, the value read back is the editor UiScope's, not the one
        /// set here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool IsHitTestVisible
        {
            get { return base.IsHitTestVisible; }
            set { base.IsHitTestVisible = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool IsManipulationEnabled
        {
            get { return base.IsManipulationEnabled; }
            set { base.IsManipulationEnabled = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Transform LayoutTransform
        {
            get { return base.LayoutTransform; }
            set { base.LayoutTransform = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Thickness Margin
        {
            get { return base.Margin; }
            set { base.Margin = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double MaxHeight
        {
            get { return base.MaxHeight; }
            set { base.MaxHeight = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double MaxWidth
        {
            get { return base.MaxWidth; }
            set { base.MaxWidth = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double MinHeight
        {
            get { return base.MinHeight; }
            set { base.MinHeight = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double MinWidth
        {
            get { return base.MinWidth; }
            set { base.MinWidth = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Brush OpacityMask
        {
            get { return base.OpacityMask; }
            set { base.OpacityMask = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool OverridesDefaultStyle
        {
            get { return base.OverridesDefaultStyle; }
            set { base.OverridesDefaultStyle = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Thickness Padding
        {
            get { return base.Padding; }
            set { base.Padding = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Transform RenderTransform
        {
            get { return base.RenderTransform; }
            set { base.RenderTransform = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new Point RenderTransformOrigin
        {
            get { return base.RenderTransformOrigin; }
            set { base.RenderTransformOrigin = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool SnapsToDevicePixels
        {
            get { return base.SnapsToDevicePixels; }
            set { base.SnapsToDevicePixels = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Style Style
        {
            get { return base.Style; }
            set { base.Style = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new object ToolTip
        {
            get { return base.ToolTip; }
            set { base.ToolTip = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new object Tag
        {
            get { return base.Tag; }
            set { base.Tag = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new string Uid
        {
            get { return base.Uid; }
            set { base.Uid = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool UseLayoutRounding
        {
            get { return base.UseLayoutRounding; }
            set { base.UseLayoutRounding = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.VerticalAlignment VerticalAlignment
        {
            get { return base.VerticalAlignment; }
            set { base.VerticalAlignment = value; }
        }


        /// <summary>
        /// Coerced like IsHitTestVisible: with an editor attached, the UiScope's Visibility is what
        /// this getter returns.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Visibility Visibility
        {
            get { return base.Visibility; }
            set { base.Visibility = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new double Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }


        /// <summary>
        /// Kept for completeness of the hidden surface; the member remains obsolete on the base
        /// type too.
        /// </summary>
        [Obsolete, EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
#pragma warning disable CS0618 // 类型或成员已过时
        new public System.Windows.Media.Effects.BitmapEffect BitmapEffect
#pragma warning restore CS0618 // 类型或成员已过时
        {
            get { return base.BitmapEffect; }
#pragma warning disable CS0618 // 类型或成员已过时
            set { base.BitmapEffect = value; }
#pragma warning restore CS0618 // 类型或成员已过时
        }


        [Obsolete, EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
#pragma warning disable CS0618 // 类型或成员已过时
        new public System.Windows.Media.Effects.BitmapEffectInput BitmapEffectInput
#pragma warning restore CS0618 // 类型或成员已过时
        {
            get { return base.BitmapEffectInput; }
#pragma warning disable CS0618 // 类型或成员已过时
            set { base.BitmapEffectInput = value; }
#pragma warning restore CS0618 // 类型或成员已过时
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.Brush BorderBrush
        {
            get { return base.BorderBrush; }
            set { base.BorderBrush = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Thickness BorderThickness
        {
            get { return base.BorderThickness; }
            set { base.BorderThickness = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.Media.CacheMode CacheMode
        {
            get { return base.CacheMode; }
            set { base.CacheMode = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.FontStyle FontStyle
        {
            get { return base.FontStyle; }
            set { base.FontStyle = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.HorizontalAlignment HorizontalContentAlignment
        {
            get { return base.HorizontalContentAlignment; }
            set { base.HorizontalContentAlignment = value; }
        }


        /// <summary>
        /// Coerced to the editor UiScope's IsEnabled while attached; changes raise
        /// OnIsEnabledChanged and so update the visual state.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool IsEnabled
        {
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; }
        }


        /// <summary>
        /// Independent of Focusable; since Focusable is forced false the field still cannot receive
        /// keyboard focus even if this is true.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new bool IsTabStop
        {
            get { return base.IsTabStop; }
            set { base.IsTabStop = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new XmlLanguage Language
        {
            get { return base.Language; }
            set { base.Language = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new Size RenderSize
        {
            get { return base.RenderSize; }
            set { base.RenderSize = value; }
        }


        /// <summary>
        /// Forwards to the base; the effect on tab navigation depends on the field being focusable,
        /// which coercion prevents.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new int TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new System.Windows.VerticalAlignment VerticalContentAlignment
        {
            get { return base.VerticalContentAlignment; }
            set { base.VerticalContentAlignment = value; }
        }
    }
}
