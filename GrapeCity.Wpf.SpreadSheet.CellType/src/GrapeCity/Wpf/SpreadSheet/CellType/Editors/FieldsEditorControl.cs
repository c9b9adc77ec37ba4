/*
 * Abstract WPF control that hosts a FieldsEditor, reached by casting the base Editor, and passes
 * mouse input, spin commands and property changes on to it. The static constructor registers the
 * spin events, the spin, clip and watermark properties and the read-only IsEmpty, IsFull and
 * IsCompleted flags. It also overrides the alignment, IsEnabled, Visibility and IsHitTestVisible
 * metadata so that these changes reach the fields. AttachFields and DetachFields work as a pair:
 * attach binds each field to the inner editor, reports the whole field list to the
 * FieldsInputContainer as one Add and hooks the watermark holder, and detach sends the matching
 * Remove. ResolveEditedValue applies an assigned text inside a segment transaction and then
 * decides which value to keep. TrySetContentHost places InputContainerElement inside the
 * template's FieldsPresenter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Windows.Views;
using GrapeCity.Windows.Text;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Linq;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// The template supplies a FieldsPresenter as the content host. ChangeVisualState picks exactly
	/// one of the four InputStates.
	/// </summary>
	[TemplatePart(Name = "PART_ContentHost", Type = typeof(FieldsPresenter))]
	[TemplateVisualState(Name = "Full", GroupName = "InputStates")]
	[TemplateVisualState(Name = "Completed", GroupName = "InputStates")]
	[TemplateVisualState(Name = "Empty", GroupName = "InputStates")]
	[TemplateVisualState(Name = "Part", GroupName = "InputStates")]
	public abstract class FieldsEditorControl:EditBase {
		public string DisplayText {
			// Returns null rather than throwing while no FieldsEditor is attached.
			get { return InnerEditor == null ? null : InnerEditor.DisplayText; }
		}
		/// <summary>
		/// Both events bubble. OnSpinUp and OnSpinDown raise whatever args they receive, so callers
		/// must set RoutedEvent to one of these fields on those args.
		/// </summary>
		public static readonly RoutedEvent SpinUpEvent;
		public static readonly RoutedEvent SpinDownEvent;
		public static readonly DependencyProperty AllowSpinProperty;
		public ClipContent ClipContent {
			get { return (ClipContent)GetValue(ClipContentProperty); }
			set { SetValue(ClipContentProperty, value); }
		}
		public static readonly DependencyProperty ClipContentProperty;
		/// <summary>
		/// Outside code can read this flag, but only this assembly can set it, through the private
		/// key. It starts as true.
		/// </summary>
		public bool IsEmpty {
			get { return (bool)GetValue(IsEmptyProperty); }
			internal set { SetValue(IsEmptyPropertyKey, value); }
		}
		public static readonly DependencyProperty IsEmptyProperty;
		static readonly DependencyPropertyKey IsEmptyPropertyKey;
		public bool IsCompleted {
			get { return (bool)GetValue(IsCompletedProperty); }
			internal set { SetValue(IsCompletedPropertyKey, value); }
		}
		public static readonly DependencyProperty IsCompletedProperty;
		static readonly DependencyPropertyKey IsCompletedPropertyKey;
		public bool IsFull {
			get { return (bool)GetValue(IsFullProperty); }
			internal set { SetValue(IsFullPropertyKey, value); }
		}
		public static readonly DependencyProperty IsFullProperty;
		static readonly DependencyPropertyKey IsFullPropertyKey;
		public bool AllowSpin {
			get { return (bool)GetValue(AllowSpinProperty); }
			set { SetValue(AllowSpinProperty, value); }
		}
		public static readonly DependencyProperty SpinIncrementProperty;
		/// <summary>
		/// Inherited down the element tree and limited by IsValidSpinIncrement to the short range.
		/// </summary>
		public int SpinIncrement {
			get { return (int)GetValue(SpinIncrementProperty); }
			set { SetValue(SpinIncrementProperty, value); }
		}
		public static readonly DependencyProperty SpinAllowWrapProperty;
		public bool SpinAllowWrap {
			get { return (bool)GetValue(SpinAllowWrapProperty); }
			set { SetValue(SpinAllowWrapProperty, value); }
		}
		internal static readonly DependencyProperty SpinOnKeysProperty;
		internal bool SpinOnKeys {
			get { return (bool)GetValue(SpinOnKeysProperty); }
			set { SetValue(SpinOnKeysProperty, value); }
		}
		/// <summary>
		/// Calling EditBase.EnsureTypeInitialized forces the base type's static setup to run before
		/// this type registers its own properties and overrides.
		/// </summary>
		static FieldsEditorControl() {
			EditBase.EnsureTypeInitialized();
			Type editorControlType = typeof(FieldsEditorControl);
			SpinUpEvent = EventManager.RegisterRoutedEvent("SpinUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), editorControlType);
			SpinDownEvent = EventManager.RegisterRoutedEvent("SpinDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), editorControlType);
			AllowSpinProperty = DependencyProperty.Register("AllowSpin", typeof(bool), editorControlType, new PropertyMetadata(true, HandleAllowSpinChanged));
			// The default is IncludeLiterals. IsValidClipContent rejects numbers that are not
			// defined ClipContent members, and OnClipContentChanged passes each accepted value to
			// the inner editor.
			ClipContentProperty = DependencyProperty.Register("ClipContent", typeof(ClipContent), editorControlType, new PropertyMetadata(ClipContent.IncludeLiterals, HandleClipContentChanged), IsValidClipContent);
			// The default is 1. Because of the Inherits flag, a value set on an ancestor flows
			// into nested editors. For example, 40000 fails validation because it exceeds 32767.
			SpinIncrementProperty = DependencyProperty.Register("SpinIncrement", typeof(int), typeof(FieldsEditorControl), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.Inherits, HandleSpinIncrementChanged), IsValidSpinIncrement);
			SpinAllowWrapProperty = DependencyProperty.Register("SpinAllowWrap", typeof(bool), typeof(FieldsEditorControl), new PropertyMetadata(true, HandleSpinAllowWrapChanged));
			SpinOnKeysProperty = DependencyProperty.Register("SpinOnKeys", typeof(bool), typeof(FieldsEditorControl), new PropertyMetadata(true, HandleSpinOnKeysChanged));
			// Binds two-way by default and is journaled. IsValidWatermarkText validates it and
			// CoerceWatermarkText then normalizes it, so null becomes empty and embedded '\0'
			// characters are removed.
			WatermarkNullProperty = DependencyProperty.Register("WatermarkNull", typeof(string), typeof(FieldsEditorControl), new FrameworkPropertyMetadata(String.Empty, 
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
				HandleWatermarkNullChanged, CoerceWatermarkText), IsValidWatermarkText);
			WatermarkNullForegroundProperty = DependencyProperty.Register("WatermarkNullForeground", typeof(Brush), typeof(FieldsEditorControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, HandleWatermarkNullForegroundChanged));
			WatermarkDisplayNullProperty = DependencyProperty.Register("WatermarkDisplayNull", typeof(string), typeof(FieldsEditorControl), new FrameworkPropertyMetadata(String.Empty,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
				HandleWatermarkDisplayNullChanged, CoerceWatermarkText), IsValidWatermarkText);
			WatermarkDisplayNullForegroundProperty = DependencyProperty.Register("WatermarkDisplayNullForeground", typeof(Brush), typeof(FieldsEditorControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, HandleWatermarkDisplayNullForegroundChanged));
			// All three read-only state flags share the same ControlBase.m_czd change callback.
			IsEmptyPropertyKey = DependencyProperty.RegisterReadOnly("IsEmpty", typeof(bool), editorControlType, new PropertyMetadata(true, ControlBase.m_czd));
			IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;
			IsFullPropertyKey = DependencyProperty.RegisterReadOnly("IsFull", typeof(bool), editorControlType, new PropertyMetadata(false, ControlBase.m_czd));
			IsFullProperty = IsFullPropertyKey.DependencyProperty;
			IsCompletedPropertyKey = DependencyProperty.RegisterReadOnly("IsCompleted", typeof(bool), editorControlType, new PropertyMetadata(false, ControlBase.m_czd));
			IsCompletedProperty = IsCompletedPropertyKey.DependencyProperty;
			// Points the default style key at this type, so derived controls resolve this type's
			// theme style unless they override the key again.
			DefaultStyleKeyProperty.OverrideMetadata(editorControlType, new FrameworkPropertyMetadata(editorControlType));
			// The default is Left. CoerceHorizontalAlignment turns any value outside the enum back
			// into this default, and each change reaches the inner editor through
			// OnHorizontalAlignmentChanged.
			HorizontalContentAlignmentProperty.OverrideMetadata(typeof(FieldsEditorControl), new FrameworkPropertyMetadata(HorizontalAlignment.Left, 
				FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, HandleHorizontalAlignmentChanged, CoerceHorizontalAlignment));
			VerticalContentAlignmentProperty.OverrideMetadata(typeof(FieldsEditorControl), new FrameworkPropertyMetadata(VerticalAlignment.Top, 
				FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, HandleVerticalAlignmentChanged, CoerceVerticalAlignment));
			// These three inherited properties share one handler, which makes every field
			// re-coerce the same property and then refreshes the editor.
			UIElement.IsEnabledProperty.OverrideMetadata(editorControlType, new FrameworkPropertyMetadata(HandleFieldAffectingPropertyChanged));
			UIElement.VisibilityProperty.OverrideMetadata(editorControlType, new FrameworkPropertyMetadata(HandleFieldAffectingPropertyChanged));
			UIElement.IsHitTestVisibleProperty.OverrideMetadata(editorControlType, new FrameworkPropertyMetadata(HandleFieldAffectingPropertyChanged));
		}
		protected FieldsEditorControl()
			: base() {
			// Registers the fields command handlers against this type. Registration happens from
			// every instance constructor, not once per type.
			FieldsEditor.RegisterFieldsCommandHandlers(typeof(FieldsEditorControl), true);
		}
		internal static void EnsureTypeInitialized() {
		}
		protected override IEnumerator LogicalChildren {
			get {
				// The logical children come from the inner editor. An empty enumerator stands in
				// when no FieldsEditor is attached.
				return InnerEditor == null ? EmptyChildren.Instance : InnerEditor.GetLogicalChildren();
			}
		}
		internal void AddContentChild(UIElement child) {
			// A WPF element can have only one logical parent, so an element that already has one
			// is rejected, as is null.
			if (child == null || LogicalTreeHelper.GetParent(child) != null)
				throw new ArgumentException("Can't add null child to uiscope or it already has a parent");
			base.AddLogicalChild(child);
		}
		internal bool NeedsRefresh {
			// True while a highlight update is pending or cdsqm is set.
			get { return HighlightPending || cdsqm; }
		}
		internal bool HighlightPending {
			get { return highlightPending; }
			set { highlightPending = value; }
		}
		internal bool LiteralsPending {
			get { return literalsPending; }
			set { literalsPending = value; }
		}
		internal FieldsEditor InnerEditor {
			// Null whenever Editor is not a FieldsEditor. DoSpinUp, DoSpinDown, AttachFields,
			// OnIsActiveChanged and AlternateForeground use it without a check, so they require a
			// FieldsEditor.
			get { return Editor as FieldsEditor; }
		}
		public event RoutedEventHandler SpinUp {
			add { base.AddHandler(SpinUpEvent, value); }
			remove { base.RemoveHandler(SpinUpEvent, value); }
		}
		protected virtual void OnSpinUp(RoutedEventArgs e) {
			RaiseEvent(e);
		}
		public event RoutedEventHandler SpinDown {
			add { base.AddHandler(SpinDownEvent, value); }
			remove { base.RemoveHandler(SpinDownEvent, value); }
		}
		protected virtual void OnSpinDown(RoutedEventArgs e) {
			RaiseEvent(e);
		}
		protected override void OnMouseDown(MouseButtonEventArgs e) {
			base.OnMouseDown(e);
			// Forwards the press only when the base override left it unhandled, so input already
			// consumed upstream is not processed twice.
			if (!e.Handled && Editor != null) {
				InnerEditor.OnMouseDown(e);
			}
		}
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonDown(e);
			// Left presses go to the same InnerEditor.OnMouseDown that handles generic presses.
			if (!e.Handled && Editor != null) {
				InnerEditor.OnMouseDown(e);
			}
		}
		protected override void OnMouseUp(MouseButtonEventArgs e) {
			base.OnMouseUp(e);
			if (!e.Handled && Editor != null) {
				InnerEditor.OnMouseUp(e);
			}
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if (!e.Handled && Editor != null) {
				InnerEditor.OnMouseMove(e);
			}
		}
		/// <summary>
		/// Runs after the base attach. The per-field work below happens only when the inner editor
		/// has fields and an input container exists.
		/// </summary>
		internal override void AttachFields() {
			base.AttachFields();
			if (InnerEditor.HasFields && InputContainerElement != null) {
				foreach (Field field in InnerEditor.Fields) {
					// Only fields without an editor are attached, so a field that is already bound
					// is not attached again. Drop-down fields reattach their drop-down in every
					// case.
					if (field.Editor == null) {
						field.AttachTo(InnerEditor);
						field.m_hex();
					}
					if (field is IListDropDown) {
						(field as IListDropDown).AttachDropDown();
					}
				}
				// Copies the fields into a fixed array and reports it as a single Add at index 0,
				// so the container builds visuals for every field in one pass.
				Field[] itms = new Field[InnerEditor.Fields.Count];
				InnerEditor.Fields.CopyTo(itms, 0);
				(InputContainerElement as FieldsInputContainer).OnFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itms, 0));
				InnerEditor.UpdateSelectionVisual();
				// If the container's text is stale, it is resynced at Background priority on the
				// current thread's dispatcher. For example, a container showing "" while the
				// editor holds "12:30" ends up with "12:30" and the editor's selection.
				if (InputContainer.Text != Editor.Text) {
					Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
						new Action(() => {
							InputContainer.SetText(Editor.Text);
							InputContainer.SelectionStart = Editor.SelectionStart;
							InputContainer.SelectionLength = Editor.SelectionLength;
						}));
				}
			}
			// The watermark holder is attached even when there are no fields, as long as the
			// container is a FieldsInputContainer.
			if (InputContainerElement != null) {
				FieldsInputContainer container = InputContainerElement as FieldsInputContainer;
				if (container != null)
					container.AttachWatermarkHolder();
			}
			// Replays locally set display properties so the newly attached fields show them.
			this.ApplyDisplayDefaults();
		}
		internal override void DetachFields() {
			// Mirrors AttachFields. Drop-downs are detached and the full field list is reported as
			// one Remove at index 0, so the container drops the visuals it built on attach.
			base.DetachFields();
			if (InnerEditor.HasFields && InputContainerElement != null) {
				foreach (Field field in InnerEditor.Fields) {
					if (field is IListDropDown) {
						(field as IListDropDown).DetachDropDown();
					}
				}
				Field[] itms = new Field[InnerEditor.Fields.Count];
				InnerEditor.Fields.CopyTo(itms, 0);
				(InputContainerElement as FieldsInputContainer).OnFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itms, 0));
			}

			if (InputContainerElement != null) {
				FieldsInputContainer container = InputContainerElement as FieldsInputContainer;
				if (container != null)
					container.DetachWatermarkHolder();
			}
		}
		/// <summary>
		/// Like the other static Handle callbacks, this one casts the sender and forwards to an
		/// overridable instance method. Senders of any other type are ignored.
		/// </summary>
		internal static void HandleHighlightTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnHighlightTextChanged(e);
		}
		internal virtual void OnHighlightTextChanged(DependencyPropertyChangedEventArgs e) {
			if (InnerEditor != null) InnerEditor.OnHighlightTextChanged(e);
		}
		internal static void HandleShowLiteralsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnShowLiteralsChanged(e);
		}
		internal virtual void OnShowLiteralsChanged(DependencyPropertyChangedEventArgs e) {
			if (InnerEditor != null) InnerEditor.OnShowLiteralsChanged(e);
		}
		internal static void HandlePromptCharChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnPromptCharChanged(e);
		}
		internal virtual void OnPromptCharChanged(DependencyPropertyChangedEventArgs e) {
			if (InnerEditor != null) InnerEditor.OnPromptCharChanged(e);
		}
		internal void OnFieldsCollectionChanging(ItemChangedEventArgs e) {
			if (InnerEditor != null) InnerEditor.OnFieldsCollectionChanging(e);
		}
		internal void OnFieldsCollectionChanged2(NotifyCollectionChangedEventArgs e) {
			if (InnerEditor != null) InnerEditor.OnFieldsCollectionChanged(e);
		}
		public void DoSpinUp() {
			// Passes true to the inner editor's spin, which requires a FieldsEditor to be
			// attached.
			this.InnerEditor.DoSpinUp(true);
		}
		public void DoSpinDown() {
			this.InnerEditor.DoSpinDown(true);
		}
		internal override void ChangeVisualState(bool useTransitions) {
			// The checks run in priority order. When both IsFull and IsCompleted are true the
			// state is Full, and when all three flags are false it is Part.
			if (IsFull) {
				VisualStateManager.GoToState(this, "Full", useTransitions);
			} else if (IsCompleted) {
				VisualStateManager.GoToState(this, "Completed", useTransitions);
			} else if (IsEmpty) {
				VisualStateManager.GoToState(this, "Empty", useTransitions);
			} else {
				VisualStateManager.GoToState(this, "Part", useTransitions);
			}
			base.ChangeVisualState(useTransitions);
		}
		private static void HandleAllowSpinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnAllowSpinChanged(e);
		}
		/// <summary>
		/// Subclasses override this to react to AllowSpin. The base reacts to nothing.
		/// </summary>
		internal virtual void OnAllowSpinChanged(DependencyPropertyChangedEventArgs e) {
		}
		private static void HandleClipContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnClipContentChanged(e);
		}
		internal virtual void OnClipContentChanged(DependencyPropertyChangedEventArgs e) {
			// The value is copied only when the editor is a FieldsEditor.
			FieldsEditor editor = Editor as FieldsEditor;
			if (editor != null)
				editor.ClipContent = (ClipContent)e.NewValue;
		}
		/// <summary>
		/// Accepts only values that are defined members of TabAction.
		/// </summary>
		internal static bool IsValidTabAction(object value) {
			return ControlBase.IsValidEnumValue(typeof(TabAction), value);
		}
		internal static void HandleTabActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnTabActionChanged(e);
		}
		internal virtual void OnTabActionChanged(DependencyPropertyChangedEventArgs e) {
			FieldsEditor editor = Editor as FieldsEditor;
			if (editor != null)
				editor.TabAction = (TabAction)e.NewValue;
		}
		private static bool IsValidClipContent(object value) {
			return ControlBase.IsValidEnumValue(typeof(ClipContent), value);
		}
		internal static bool IsValidHighlightText(object value) {
			return ControlBase.IsValidEnumValue(typeof(HighlightText), value);
		}
		internal static bool IsValidShowLiterals(object value) {
			return ControlBase.IsValidEnumValue(typeof(ShowLiterals), value);
		}
		private static void HandleSpinIncrementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnSpinIncrementChanged(e);
		}
		internal virtual void OnSpinIncrementChanged(DependencyPropertyChangedEventArgs e) {
		}
		/// <summary>
		/// Null is rejected, and any non-null value must unbox as an int. The accepted range is
		/// -32768 to 32767, so 0 and negative steps pass, while 32768 fails.
		/// </summary>
		internal static bool IsValidSpinIncrement(object value) {
			if (value == null)
				return false;
			int iValue = (int)value;
			if (iValue < short.MinValue || iValue > short.MaxValue)
				return false;
			return true;
		}
		private static void HandleSpinAllowWrapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnSpinAllowWrapChanged(e);
		}
		internal virtual void OnSpinAllowWrapChanged(DependencyPropertyChangedEventArgs e) {
		}
		private static void HandleSpinOnKeysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnSpinOnKeysChanged(e);
		}
		internal virtual void OnSpinOnKeysChanged(DependencyPropertyChangedEventArgs e) {
		}
		/// <summary>
		/// Replaces null, '\0' or any character in NewLineFilter.NewLineChars with a space and
		/// leaves every other value unchanged. A non-null value must be a boxed char or the cast
		/// throws.
		/// </summary>
		internal static object CoerceInvalidCharacter(DependencyObject d, object value) {
			if (value == null || object.Equals(value, '\0') || NewLineFilter.NewLineChars.Contains((char)value)) {
				return ' ';
			}
			return value;
		}
		/// <summary>
		/// Runs the same three tests as CoerceInvalidCharacter but rejects the value instead of
		/// replacing it.
		/// </summary>
		internal static bool IsValidCharacter(object value) {
			if (value == null || object.Equals(value, '\0') || NewLineFilter.NewLineChars.Contains((char)value)) {
				return false;
			}
			return true;
		}
		public string WatermarkNull {
			get { return (string)GetValue(WatermarkNullProperty); }
			set { SetValue(WatermarkNullProperty, value); }
		}
		public static readonly DependencyProperty WatermarkNullProperty;
		private static void HandleWatermarkNullChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnWatermarkNullChanged(e);
		}
		internal virtual void OnWatermarkNullChanged(DependencyPropertyChangedEventArgs e) {
		}
		public Brush WatermarkNullForeground {
			get { return (Brush)GetValue(WatermarkNullForegroundProperty); }
			set { SetValue(WatermarkNullForegroundProperty, value); }
		}
		public static readonly DependencyProperty WatermarkNullForegroundProperty;
		private static void HandleWatermarkNullForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnWatermarkNullForegroundChanged(e);
		}
		internal static bool IsValidWatermarkText(object value) {
			string watermarkNull = value as string;
			// Text that contains any newline filter character is invalid. Null skips this check
			// and goes straight to the m_ae call.
			if (watermarkNull != null && watermarkNull.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1) {
				return false;
			}
			// NumberFormatBase.m_ae signals bad text by throwing. FormatException and
			// ArgumentException mark the value invalid, while any other exception propagates to
			// the setter.
			try {
				NumberFormatBase.m_ae(watermarkNull);// will throw if value is bad-looking
			}
			catch (FormatException) {
				return false;
			}
			catch (ArgumentException) {
				return false;
			}
			return true;
		}
		internal virtual void OnWatermarkNullForegroundChanged(DependencyPropertyChangedEventArgs e) {
		}
		/// <summary>
		/// Null becomes an empty string and every '\0' is removed, so "ab\0c" becomes "abc".
		/// </summary>
		internal static object CoerceWatermarkText(DependencyObject d, object value) {
			if (value == null) {
				return string.Empty;
			}
			return ((string)value).Replace("\0", string.Empty);
		}
		public string WatermarkDisplayNull {
			get { return (string)GetValue(WatermarkDisplayNullProperty); }
			set { SetValue(WatermarkDisplayNullProperty, value); }
		}
		public static readonly DependencyProperty WatermarkDisplayNullProperty;
		private static void HandleWatermarkDisplayNullChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnWatermarkDisplayNullChanged(e);
		}
		internal virtual void OnWatermarkDisplayNullChanged(DependencyPropertyChangedEventArgs e) {
		}
		public Brush WatermarkDisplayNullForeground {
			get { return (Brush)GetValue(WatermarkDisplayNullForegroundProperty); }
			set { SetValue(WatermarkDisplayNullForegroundProperty, value); }
		}
		public static readonly DependencyProperty WatermarkDisplayNullForegroundProperty;
		private static void HandleWatermarkDisplayNullForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnWatermarkDisplayNullForegroundChanged(e);
		}
		internal virtual void OnWatermarkDisplayNullForegroundChanged(DependencyPropertyChangedEventArgs e) {
		}
		internal static void HandleHorizontalAlignmentChanged(DependencyObject d,DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnHorizontalAlignmentChanged(e);
		}
		internal virtual void OnHorizontalAlignmentChanged(DependencyPropertyChangedEventArgs e) {
			// Sets the editor property as it is spelled there (FieldsHorizontalAligment). Nothing
			// happens while no FieldsEditor is attached.
			if (this.InnerEditor != null) this.InnerEditor.FieldsHorizontalAligment = (HorizontalAlignment)(e.NewValue);
		}
		/// <summary>
		/// When the value is null, returns the control's current Foreground. Non-null values, and
		/// targets of other types, pass through unchanged.
		/// </summary>
		private static object CoerceForeground(DependencyObject d, object value) {
		   FieldsEditorControl target = d as FieldsEditorControl;
		   if (target != null && value == null) {
				return target.Foreground;
			}
		   return value;
		}
		internal static object CoerceHorizontalAlignment(DependencyObject d, object value) {
			// Values outside the enum fall back to the default registered for d's type, which this
			// class overrides to Left. For example, (HorizontalAlignment)99 becomes Left.
			if (!ControlBase.IsValidEnumValue(typeof(HorizontalAlignment), value)) {
				PropertyMetadata metadata = Control.HorizontalContentAlignmentProperty.GetMetadata(d);
				if (metadata != null)
					return metadata.DefaultValue;
			}
			return value;
		}
		internal static void HandleVerticalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			if (target != null) target.OnVerticalAlignmentChanged(e);
		}
		internal virtual void OnVerticalAlignmentChanged(DependencyPropertyChangedEventArgs e) {
			if (this.InnerEditor != null) this.InnerEditor.FieldsVerticalAligment = (VerticalAlignment)(e.NewValue);
		}
		internal static object CoerceVerticalAlignment(DependencyObject d, object value) {
			if (!ControlBase.IsValidEnumValue(typeof(VerticalAlignment), value)) {
				PropertyMetadata metadata = Control.VerticalContentAlignmentProperty.GetMetadata(d);
				if (metadata != null)
					return metadata.DefaultValue;
			}
			return value;
		}
		private static void HandleFieldAffectingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FieldsEditorControl target = d as FieldsEditorControl;
			// Fields hold their own values for the property that changed, so each field re-coerces
			// e.Property. The editor is refreshed afterwards even when it has no fields.
			if (target != null && target.InnerEditor != null && target.InnerEditor.HasFields) {
				foreach (Field field in target.InnerEditor.Fields) {
					field.CoerceValue(e.Property);
				}
			}
			if (target != null && target.InnerEditor != null)
				target.InnerEditor.Refresh();
		}
		internal override object ResolveEditedValue(object valueToAssign) {
			// Because && binds tighter than ||, the base handles the value when p_gsb is set, or
			// when p_dxy is set and p_dxx is not.
			if (!p_dxx && p_dxy || p_gsb) {
				return base.ResolveEditedValue(valueToAssign);
			}
			// The transaction path runs when p_hhl is set, or when neither p_gsc nor p_gsd is set.
			// In every other case the editor's current text is returned.
			if (!p_gsc && !p_gsd || p_hhl) {
				SegmentEditor executor = this.InnerEditor.SegmentsActionExecutor;
				OperationContext context = executor.CreateContext(true, true, true);
				// If the transaction throws, resultText keeps this original text.
				string resultText = context.OriginalText;
				try {
					resultText = executor.ExecuteInTransaction(new OperationCallback((target, operation) => {
						string text = valueToAssign as string;
						// SetText may rewrite the text through the ref parameter. A failed set
						// still counts as success when AlternateTextManager.m_q accepts the raw
						// value, and the max/min validation result is merged in afterwards.
						operation.OperationResult |= target.SetText(ref text);
						if ((operation.OperationResult & OperationResult.Fail) == OperationResult.Fail) {
							if (this.InnerEditor.AlternateTextManager.m_q(valueToAssign as string))
								operation.OperationResult = OperationResult.Success;
							else
								operation.OperationResult |= OperationResult.Fail;
						}
						operation.OperationResult |= this.InnerEditor.RaiseSegmentsMaxMinValidateEvnet(true);
					}), context);
				}
				catch {
				}
				// On failure a second transaction clears the segments, so the editor ends up empty
				// rather than half-assigned.
				if ((context.OperationResult & OperationResult.Fail) == OperationResult.Fail) {
					executor.ExecuteInTransaction(new OperationCallback((target, operation) => {
						target.Clear();
						operation.OperationResult = OperationResult.Success;
					}), context);
					resultText = string.Empty;
				}
				// Null or empty input gives "". A case-insensitive match under the current culture
				// returns the editor's form of the text, so "abc" yielding "ABC" returns "ABC". A
				// mismatch such as "ab" returns the original "abc".
				if (!context.Canceled) {
					if (string.IsNullOrEmpty(valueToAssign as string))
						return string.Empty;
					if (string.Compare(valueToAssign as string, resultText, true, System.Globalization.CultureInfo.CurrentCulture) == 0)
						return resultText;
					return valueToAssign;
				}
			}
			// Also reached when the context was canceled, in which case the editor's text wins.
			return this.InnerEditor.Text;
		}
		internal override string ContentHostTypeName {
			// The content host must be a FieldsPresenter, as the TemplatePart attribute declares.
			get { return typeof(FieldsPresenter).Name; }
		}
		internal override void RefreshInputStatus() {
			base.RefreshInputStatus();
			(Editor as FieldsEditor).UpdateInputStatus();
		}
		internal override void RestoreWatermarks() {
			object watermarkNull;
			if (this.TryGetStoredValue(WatermarkNullProperty, out watermarkNull)) {
				// WPF raises no change notification when SetValue leaves the value unchanged. An
				// equal stored value is therefore replayed by calling the handler directly with
				// null as the old value.
				if ((string)watermarkNull != WatermarkNull)
					SetValue(WatermarkNullProperty, watermarkNull);
				else
					this.OnWatermarkNullChanged(new DependencyPropertyChangedEventArgs(WatermarkNullProperty, null, watermarkNull));
			}
			object watermarkDisplayNull;
			if (this.TryGetStoredValue(WatermarkDisplayNullProperty, out watermarkDisplayNull)) {
				if ((string)watermarkDisplayNull != WatermarkDisplayNull)
					SetValue(WatermarkDisplayNullProperty, watermarkDisplayNull);
				else
					this.OnWatermarkDisplayNullChanged(new DependencyPropertyChangedEventArgs(WatermarkDisplayNullProperty, null, watermarkDisplayNull));
			}
			base.RestoreWatermarks();
		}
		/// <summary>
		/// True for null, for any object that is not a FieldSet, and for a FieldSet not yet bound
		/// to a control.
		/// </summary>
		internal static bool IsOrphanFieldSet(object value) {
			FieldSet fieldSet = value as FieldSet;
			return fieldSet == null || fieldSet.FieldsEditorControl == null;
		}
		internal override Brush AlternateForeground {
			get {
				// Disabled controls always use the base color.
				if (IsEnabled) {
					AlternateTextDisplay display = this.InnerEditor.DisplayAlternateTextManager;
					AlternateTextController controller = this.InnerEditor.AlternateTextManager;
					// When inactive, the display manager's color applies if its conditions hold.
					// If those conditions hold but ForeColor is null, the base color is used
					// without consulting the controller. Active controls, and inactive ones whose
					// display conditions fail, use the controller's ForeColor when it is
					// available.
					if (!IsActive && display.p_v.p_hfw && display.p_u != null) {
						if (display.p_u.ForeColor != null)
							return display.p_u.ForeColor;
					} else if (controller.p_v.p_hfw && controller.p_u != null && controller.p_u.ForeColor != null) {
						return controller.p_u.ForeColor;
					}
				}
				return base.AlternateForeground;
			}
		}
		internal override bool TrySetContentHost() {
			FieldsPresenter field = this.ContentHost as FieldsPresenter;
			if (field != null) {
				// An empty presenter receives InputContainerElement and the method reports
				// success. A presenter that already has content triggers m_gak and then a
				// NotSupportedException. Any other host returns false.
				if (field.Content == null) {
					field.Content = InputContainerElement;
					return true;
				} else {
					this.m_gak();
					throw new NotSupportedException(SR.GetString("FieldsEditorControl.FieldsPresenterMarkedAsContentMustHaveNoContent"));
				}
			}
			return false;
		}
		internal override bool ClearContentHost() {
			FieldsPresenter field = this.ContentHost as FieldsPresenter;
			if (field != null) {
				// Returns true whether or not a FieldsPresenter was found.
				field.Content = null;
			}
			return true;
		}
		internal override void ApplyDisplayDefaults() {
			// Replays each display property that was set, so a freshly attached inner editor
			// matches the control. The old values passed in are Always, Left and Top.
			if (this.IsSetValue(FieldsEditor.ShowLiteralsProperty))
				this.OnShowLiteralsChanged(new DependencyPropertyChangedEventArgs(FieldsEditor.ShowLiteralsProperty, ShowLiterals.Always, GetValue(FieldsEditor.ShowLiteralsProperty)));
			if (this.IsPropertyLocallySet(Control.HorizontalContentAlignmentProperty))
				this.OnHorizontalAlignmentChanged(new DependencyPropertyChangedEventArgs(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left, HorizontalContentAlignment));
			if (this.IsPropertyLocallySet(Control.VerticalContentAlignmentProperty))
				this.OnVerticalAlignmentChanged(new DependencyPropertyChangedEventArgs(Control.VerticalContentAlignmentProperty, VerticalAlignment.Top, VerticalContentAlignment));
			base.ApplyDisplayDefaults();
		}
		internal bool IsPropertyLocallySet(DependencyProperty p) {
			// Apart from IsSetValue, a value counts as set for every base source except Unknown,
			// Default and Inherited. For example, a Style setter for HorizontalContentAlignment
			// gives true, while the bare default Left gives false.
			if (this.IsSetValue(p))
				return true;
			ValueSource so = DependencyPropertyHelper.GetValueSource(this, p);
			var baseSource = so.BaseValueSource;
			switch (baseSource) {
				case BaseValueSource.Local:
				case BaseValueSource.StyleTrigger:
				case BaseValueSource.Style:
				case BaseValueSource.ParentTemplateTrigger:
				case BaseValueSource.ParentTemplate:
				case BaseValueSource.TemplateTrigger:
				case BaseValueSource.ImplicitStyleReference:
				case BaseValueSource.DefaultStyleTrigger:
				case BaseValueSource.DefaultStyle:
					return true;
				default:
					break;
			}
			return false;
		}
		protected override void OnIsActiveChanged(RoutedEventArgs e) {
			// When p_dxy is set the change is ignored completely, including the base handling.
			if (p_dxy)
				return;
			base.OnIsActiveChanged(e);
			// The active field is updated before the refresh, so the redraw reflects the new
			// active state.
			this.InnerEditor.UpdateActiveField(true);
			this.InnerEditor.Refresh();
		}
		internal override void OnRenderStateChanged(System.Windows.DependencyPropertyChangedEventArgs a) {
			base.OnRenderStateChanged(a);
			// The render scope is invalidated after the base handling of the render state change.
			this.Editor.InvalidateRenderScopeVisual();
		}
		#region fields
		internal void RefreshAlternateText() {
			// Runs AlternateTextManager.m_r inside the segment executor with both flags false.
			this.InnerEditor.SegmentsActionExecutor.Execute(new OperationCallback((target, context) => {
				this.InnerEditor.AlternateTextManager.m_r();
				}), false, false);
		}
		private bool highlightPending;
		private bool literalsPending;
		#endregion
		private const string ContentHostContainerName = "ContentHostContainer";
		/// <summary>
		/// The Grid named ContentHostContainer, looked up on each template application. It stays
		/// null when the template has no such element.
		/// </summary>
		private Grid contentHostContainer;
		internal override void ResolveTemplateParts() {
			base.ResolveTemplateParts();
			this.ContentHostContainer = GetTemplateChild(FieldsEditorControl.ContentHostContainerName) as Grid;
		}
		internal Grid ContentHostContainer {
			get {
				return this.contentHostContainer;
			}
			private set {
				this.contentHostContainer = value;
			}
		}
		internal void RequestMeasureRefresh() {
			if (this.ContentHostContainer != null) {
				// The remeasure is deferred to Background priority. The container is checked again
				// inside the callback because the template can change before the callback runs.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
					if (this.ContentHostContainer != null)
						this.ContentHostContainer.InvalidateMeasure();
				}));
			}
		}

		public object ContentVisual { get; set; }
		/// <summary>
		/// Placed into the FieldsPresenter content host. AttachFields and DetachFields cast it to
		/// FieldsInputContainer whenever fields exist.
		/// </summary>
		public global::System.Windows.UIElement InputContainerElement { get; set; }
		public object RenderScope { get; set; }
		internal virtual bool HasPendingChanges { get; set; }
		public bool TryGetStoredValue(global::System.Windows.DependencyProperty watermarkNullProperty, out object watermarkNull) { watermarkNull = default!; return default!; }
		public object ContentHost { get; set; }
		public void m_gak() { }
		public bool IsSetValue(global::System.Windows.DependencyProperty showLiteralsProperty) => default!;
		/// <summary>
		/// Makes NeedsRefresh true when set, independently of HighlightPending.
		/// </summary>
		internal bool cdsqm;
		/// <summary>
		/// Together with p_gsc, p_gsd and p_hhl, these flags choose which branch ResolveEditedValue
		/// takes.
		/// </summary>
		private bool p_gsb;
		private bool p_gsc;
		private bool p_gsd;
		private bool p_hhl;
		internal virtual bool IsValueOrTextLocal { get; set; }
		internal virtual bool IsTextLocalOnly { get; set; }
		internal virtual global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer CreateInputContainer() => default!;
		public int CaretIndex { get; set; }
		public global::System.Windows.TextAlignment TextAlignment { get; set; }
		/// <summary>
		/// Returns -1 for every point.
		/// </summary>
		public int GetCharacterIndexFromPoint(global::System.Windows.Point point, bool snapToText) => -1;
		public global::System.Windows.Rect GetRectFromCharacterIndex(int charIndex, bool trailingEdge) => global::System.Windows.Rect.Empty;
		public int SelectionLength { get; set; }
	}
}
