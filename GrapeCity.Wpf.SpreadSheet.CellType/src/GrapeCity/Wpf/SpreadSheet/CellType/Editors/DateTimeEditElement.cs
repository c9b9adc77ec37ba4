/*
 * A GcDateTime editor adapted for spreadsheet cell editing, together with a drop-down calendar
 * edit element that has its own style key. It answers ITextEditor caret and line queries as a
 * single-line box, clamps the value returned through IEditElement to MinDate and MaxDate, and
 * raises DirtyStateChanged on text and value changes. Drop-down requests set IsDropDownOpen and,
 * if that does not stick, try again once on Loaded. Each arrange pass posts a call that aligns the
 * popup's placement rectangle with HostElement, and replays stored mouse or touch arguments into
 * caret placement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	internal class DateTimeEditElement : GcDateTime, ITextEditor, IAllowDropDownElement, IAllowSpinElement, IEditElement, IEditElementInternal
	{
		FrameworkElement _hostElement;
		/// <summary>
		/// Set when a drop-down open request did not take effect; OnLoaded consumes it once.
		/// </summary>
		bool		_openPending;
		HighlightText		_highlightMode;
		DropDownWindow		_dropDownPopup = default;
		/// <summary>
		/// Pending mouse arguments for caret placement; the next arrange pass uses them and clears
		/// them.
		/// </summary>
		MouseEventArgs			_mouseEventArgs = default;
		TouchEventArgs			_touchEventArgs = default;
		ProcessNavigationKeys		_processNavigationKeys = default;
		bool		_isDirty;
		
		public System.Windows.FrameworkElement HostElement { get => _hostElement; set => _hostElement = value; }
		static DateTimeEditElement()
		{
		}
		public  DateTimeEditElement() : base(null)
		{
			GrapeCity.Common.SpreadLicenseProvider.ValidateLicense(this,this.GetType());
			base.DefaultStyleKey = typeof(DateTimeEditElement);
			base.Loaded += OnLoaded;
			// handledEventsToo is true, so DirtyStateChanged is raised even when a TextChanged
			// event from inside the template was already marked handled.
			base.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(OnInnerTextChanged), true);
			// F2 is tied to ApplicationCommands.NotACommand, which performs no action.
			base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
		}
		/// <summary>
		/// Overridden with an empty body and sealed, so no subclass can add drop-down setup for
		/// this editor.
		/// </summary>
		internal override sealed void InitializeDropDown()
		{
		}
		internal bool OpenPending { get => _openPending; set => _openPending = value; }
		internal HighlightText HighlightMode { get => _highlightMode; set => _highlightMode = value; }

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (this.OpenPending)
			{
				this.IsDropDownOpen = true;
				this.OpenPending = false;
			}
		}

		MouseEventArgs ITextEditor.MouseEventArgs { get => _mouseEventArgs; set => _mouseEventArgs = value; }
		TouchEventArgs ITextEditor.TouchEventArgs { get => _touchEventArgs; set => _touchEventArgs = value; }

		ProcessNavigationKeys ITextEditor.ProcessNavigationKeys
		{ 
			get => _processNavigationKeys;
			set
			{
				_processNavigationKeys = value;
				// The spin key bindings are rebuilt for each new ProcessNavigationKeys value.
				FieldsEditorBaseCellType.BindSpinKeys(this, value);
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Null when the template has no DropDownWindow named PART_Popup; ArrangeOverride then
			// skips popup placement.
			_dropDownPopup = base.GetTemplateChild("PART_Popup") as DropDownWindow;
		}

		protected override Size ArrangeOverride(Size a)
		{
			Size arrangedSize = base.ArrangeOverride(a);
			// Mouse arguments take precedence over touch arguments and are cleared after one use.
			if (((ITextEditor)this).MouseEventArgs != null)
			{
				CaretPlacement.StartMouseCaretPlacement(this, this._mouseEventArgs);
				_mouseEventArgs = null;
			}
			else if (((ITextEditor)this).TouchEventArgs != null)
			{
				CaretPlacement.StartTouchCaretPlacement(this, ((ITextEditor)this).TouchEventArgs);
			}
			if (_dropDownPopup != null)
			{
				// Send priority runs the placement update ahead of other queued dispatcher work;
				// it is posted once per arrange pass.
				base.Dispatcher.BeginInvoke(new Action(UpdatePopupPlacement), DispatcherPriority.Send);
			}
			return arrangedSize;
		}

		protected override void OnDropDownClosed(EventArgs a)
		{
			// On both open and close, focus is moved into the popup child before the base raises
			// its event; FocusDropDownChild acts only while IsDropDownOpen is still true.
			FocusDropDownChild(this, a);
			base.OnDropDownClosed(a);
		}

		protected override void OnDropDownOpened(EventArgs a)
		{
			FocusDropDownChild(this, a);
			base.OnDropDownOpened(a);
		}

		void FocusDropDownChild(object sender, EventArgs e)
		{
			if (this.IsDropDownOpen && this.DropDownWindow != null)
			{
				Control control = this.DropDownWindow.Child as Control;
				if (control != null && (!VisualTreeFinder.IsFocusedWithin(control)))
				{
					control.Focus();
				}
			}
		}

		bool ITextEditor.CanGetCharacterIndexFromPoint { get { return false; } }
		bool ITextEditor.CanGetLineIndexFromCharacterIndex { get { return true; } }
		int ITextEditor.GetCharacterIndexFromPoint(Point a, bool b)
		{
			throw new NotSupportedException();
		}

		int ITextEditor.LineCount { get { return 1; } }
		int ITextEditor.GetLineIndexFromCharacterIndex(int a)
		{
			return 0;
		}

		Rect ITextEditor.GetRectFromCharacterIndex(int a, bool b)
		{
			throw new NotSupportedException();
		}

		TextAlignment ITextEditor.TextAlignment { get { throw new NotSupportedException(); } }
		/// <summary>
		/// In Field mode the offset of the active field is the sum of the text lengths of the
		/// fields before it. Example: lengths 4, 1 and 2 with the third field active give Select(5,
		/// 2). Matching is by reference against ActiveField; when it is null only the first Select
		/// applies.
		/// </summary>
		void ITextEditor.Select(int a, int b)
		{
			this.Select(a, b);
			if (HighlightMode == HighlightText.Field)
			{
				a = 0;
				if (this.ActiveField != null)
				{
					for (int i = 0; i < this.FieldSet.Fields.Count; i++)
					{
						DateField dateField = this.FieldSet.Fields[i];
						if (dateField == this.ActiveField)
						{
							this.Select(a, dateField.Text.Length);
						}
						else
						{
							a += dateField.Text.Length;
						}
					}
				}
			}
		}

		DependencyProperty ITextEditor.CaretBrushDependenceProperty { get => EditBase.CaretBrushProperty; }
		public bool IsDirty
		{
			get
			{
				return _isDirty;
			}
			// Setting IsDirty does not raise DirtyStateChanged; the event follows only text and
			// value changes.
			set
			{
				_isDirty = value;
			}
		}

		public event EventHandler DirtyStateChanged;

		protected virtual void RaiseDirtyStateChanged(EventArgs a)
		{
			if (this.DirtyStateChanged != null)
			{
				this.DirtyStateChanged(this, a);
			}
		}

		object IEditElement.GetValue()
		{
			DateTime? result = this.Value;
			result = this.ClampToRange(result);
			return result;
		}
		/// <summary>
		/// The argument is ignored; this only completes any pending text input.
		/// </summary>
		void IEditElementInternal.ForceUpdateBinding(bool a)
		{
			if (this.InputContainer != null)
			{
				this.InputContainer.CompleteTextInput();
			}
		}

		/// <summary>
		/// Example: a value later than MaxDate becomes MaxDate and one earlier than MinDate becomes
		/// MinDate; null passes through. MinDate is checked last, so if MinDate is above MaxDate, a
		/// value past MaxDate ends up as MinDate.
		/// </summary>
		internal DateTime? ClampToRange(DateTime? a)
		{
			if (a != null)
			{
				if (a > this.MaxDate)
				{
					a = new DateTime?(this.MaxDate);
				}
				if (a < this.MinDate)
				{
					a = new DateTime?(this.MinDate);
				}
			}
			return a;
		}

		void IAllowDropDownElement.ShowDropDown()
		{
			this.OpenDropDown();
		}
		internal void OpenDropDown()
		{
			// Releases any mouse capture before opening.
			Mouse.Capture(null);
			this.RequestDropDownOpen();
		}

		void RequestDropDownOpen()
		{
			this.IsDropDownOpen = true;
			// If the property reads back false, OpenPending makes OnLoaded set it once more.
			if (!IsDropDownOpen)
			{
				this.OpenPending = true;
			}
		}

		bool IAllowDropDownElement.IsDropDownOpened { get => this.IsDropDownOpen; }
		void IAllowSpinElement.SpinUp()
		{
			FieldsEditingCommands.SpinUp.Execute(null, this);
		}

		void IAllowSpinElement.SpinDown()
		{
			FieldsEditingCommands.SpinDown.Execute(null, this);
		}

		protected override void OnTextChanged(TextChangedEventArgs a)
		{
			base.OnTextChanged(a);
			this.RaiseDirtyStateChanged(EventArgs.Empty);
		}
		void OnInnerTextChanged(object sender, RoutedEventArgs e)
		{
			RaiseDirtyStateChanged(EventArgs.Empty);
		}
		protected override void OnValueChanged(RoutedEventArgs a)
		{
			base.OnValueChanged(a);
			this.RaiseDirtyStateChanged(EventArgs.Empty);
		}
		TextWrapping ITextEditor.TextWrappingForMeasure { get { return TextWrapping.NoWrap; } }
		FlowDirection ITextEditor.FlowDirection { get { return this.FlowDirection; } }

		/// <summary>
		/// Converts HostElement's full render bounds into this element's coordinates so the popup
		/// is placed against the host. Any exception, including one from a null HostElement, is
		/// swallowed and the previous placement stays.
		/// </summary>
		void UpdatePopupPlacement()
		{
			try
			{
				Rect rect = new Rect(this.HostElement.RenderSize);
				this._dropDownPopup.PlacementRectangle = this.HostElement.TransformToVisual(this).TransformBounds(rect);
			}
			catch
			{
			}
		}

		public string WatermarkEmptyEra { get; set; }
		public object ActiveField { get; set; }
	}

	/// <summary>
	/// A GcDropDownCalendar used as an edit element, with its own default style key and the same
	/// empty, sealed InitializeDropDown.
	/// </summary>
	internal class DropDownCalendarEditElement : GcDropDownCalendar
	{
		public DropDownCalendarEditElement() : base(null)
		{
			base.DefaultStyleKey = typeof(DropDownCalendarEditElement);
			GrapeCity.Common.SpreadLicenseProvider.ValidateLicense(this,this.GetType());
		}
		internal override sealed void InitializeDropDown()
		{
		}
	}
}
