/*
 * Adapts the numeric GcNumber control into a spreadsheet cell editor by implementing the spin,
 * drop-down, text-editor, edit-element and formula-editor interfaces on top of it. The constructor
 * and OnApplyTemplate set up its look and key bindings, GetValue hands back the edited number
 * clamped into range, and the spin and drop-down hooks route to the control's own commands and
 * IsDropDownOpen. As a formula editor it is a single-line editor with no formula support: most
 * formula members return fixed values or do nothing. TextChanged subscribers are kept in a private
 * event that fires on every value change or when RaiseTextChanged is called.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Border = System.Windows.Controls.Border;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class FormulaNumberEditor : GcNumber, IAllowSpinElement, IAllowDropDownElement, ITextEditor, IEditElement, IFormulaEditor
{
	public FormulaNumberEditor()
	{
		// The spin and drop-down buttons get implicit styles, keyed by their type in this
		// control's resources, so they show an arrow cursor.
		this.AllowDropDownOpen = false;
		var spinButtonStyle = new Style(typeof(SpinButton));
		spinButtonStyle.Setters.Add(new Setter(CursorProperty, Cursors.Arrow));
		this.Resources.Add(typeof(SpinButton), spinButtonStyle);
		var dropDownButtonStyle = new Style(typeof(DropDownButton));
		dropDownButtonStyle.Setters.Add(new Setter(CursorProperty, Cursors.Arrow));
		this.Resources.Add(typeof(DropDownButton), dropDownButtonStyle);
		BorderThickness = new Thickness(0);
		// F2 is bound to ApplicationCommands.NotACommand, which does nothing.
		InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		// The template part is optional: the padding is applied only when a Border with that name
		// is found.
		if (this.GetTemplateChild("PART_ResizeHolder") is Border border)
		{
			border.Padding = new Thickness(1);
		}
	}

	/// <summary>
	/// Setting this does not raise DirtyStateChanged; that event fires only through
	/// OnDirtyStateChanged.
	/// </summary>
	public bool IsDirty
	{
		get
		{
			return this.isDirty;
		}
		set
		{
			isDirty = value;
		}
	}

	public event EventHandler DirtyStateChanged;

	protected virtual void OnDirtyStateChanged(EventArgs e)
	{
		if (this.DirtyStateChanged != null)
		{
			this.DirtyStateChanged(this, e);
		}
	}

	/// <summary>
	/// Returns the current value clamped into MinValue..MaxValue, or null when the control is
	/// empty. For example, with MaxValue 100 a value of 150 comes back as 100.
	/// </summary>
	object IEditElement.GetValue()
	{
		decimal? value = base.Value;
		if (value.HasValue)
		{
			if (value > this.MaxValue)
			{
				value = this.MaxValue;
			}
			if (value < this.MinValue)
			{
				value = this.MinValue;
			}
		}
		return value;
	}

	TextWrapping ITextEditor.TextWrappingForMeasure
	{
		get
		{
			return TextWrapping.NoWrap;
		}
	}

	MouseEventArgs ITextEditor.MouseEventArgs
	{
		get
		{
			return this.mouseEventArgs;
		}
		set
		{
			this.mouseEventArgs = value;
		}
	}

	TouchEventArgs ITextEditor.TouchEventArgs
	{
		get
		{
			return this.touchEventArgs;
		}
		set
		{
			this.touchEventArgs = value;
		}
	}

	ProcessNavigationKeys ITextEditor.ProcessNavigationKeys
	{
		get
		{
			return this.processNavigationKeys;
		}
		// Stores the mode and also passes it to FieldsEditorBaseCellType.BindSpinKeys, so the spin
		// key bindings change with it.
		set
		{
			this.processNavigationKeys = value;
			FieldsEditorBaseCellType.BindSpinKeys(this, value);
		}
	}

	/// <summary>
	/// False because GetCharacterIndexFromPoint throws, so callers must check this before calling
	/// it.
	/// </summary>
	bool ITextEditor.CanGetCharacterIndexFromPoint
	{
		get
		{
			return false;
		}
	}

	bool ITextEditor.CanGetLineIndexFromCharacterIndex
	{
		get
		{
			return true;
		}
	}

	int ITextEditor.GetCharacterIndexFromPoint(Point point, bool snapToText)
	{
		throw new NotSupportedException();
	}

	int ITextEditor.LineCount
	{
		get
		{
			return 1;
		}
	}

	int ITextEditor.GetLineIndexFromCharacterIndex(int charIndex)
	{
		return 0;
	}

	Rect ITextEditor.GetRectFromCharacterIndex(int charIndex, bool trailingEdge)
	{
		throw new NotSupportedException();
	}

	TextAlignment ITextEditor.TextAlignment
	{
		get
		{
			throw new NotSupportedException();
		}
	}

	DependencyProperty ITextEditor.CaretBrushDependenceProperty
	{
		get
		{
			return EditBase.CaretBrushProperty;
		}
	}

	public HighlightText HighlightedText
	{
		get
		{
			return highlightedText;
		}
		internal set
		{
			highlightedText = value;
		}
	}

	internal bool IsMouseCapturePending
	{
		get
		{
			return this.isMouseCapturePending;
		}
		set
		{
			this.isMouseCapturePending = value;
		}
	}

	/// <summary>
	/// Asks the control to open its drop-down and releases mouse capture. If the control left
	/// IsDropDownOpen false, IsMouseCapturePending is set so the refused open can be seen later.
	/// </summary>
	internal void OpenDropDown()
	{
		this.IsDropDownOpen = true;
		Mouse.Capture(null);
		if (!this.IsDropDownOpen)
		{
			this.IsMouseCapturePending = true;
		}
	}

	bool IAllowDropDownElement.IsDropDownOpened
	{
		get
		{
			return this.IsDropDownOpen;
		}
	}

	bool IFormulaEditor.IsSupportedFormula
	{
		get
		{
			return false;
		}
	}

	Brush IFormulaEditor.Foreground
	{
		get
		{
			return null;
		}
	}

	int IFormulaEditor.CurrentPosition
	{
		get
		{
			return -1;
		}
	}

	int IFormulaEditor.SelectionStart
	{
		get
		{
			return -1;
		}
		set
		{
		}
	}

	int IFormulaEditor.SelectionLength
	{
		get
		{
			return 0;
		}
	}

	bool IFormulaEditor.FormulaAsRelative
	{
		get
		{
			return false;
		}
	}

	bool IFormulaEditor.IsAppendingMode
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	bool IFormulaEditor.IncludeReferenceSource
	{
		get
		{
			return false;
		}
	}

	bool IFormulaEditor.FocusOnWorkingSheet
	{
		get
		{
			return false;
		}
	}

	bool IFormulaEditor.CanChangeReferenceSource
	{
		get
		{
			return false;
		}
	}

	bool IFormulaEditor.IncludeStructureObjectReference
	{
		get
		{
			return false;
		}
	}

	bool IFormulaEditor.StartWithEqualSign
	{
		get
		{
			return true;
		}
	}

	GrapeCity.CalcEngine.Expression IFormulaEditor.GetTableSelectionExpression(GrapeCity.Spreadsheet.Table table, GrapeCity.CalcEngine.StructuredItemSpecifiers specifier, int startColOffset, int endColOffset)
	{
		return null;
	}

	private event EventHandler FormulaTextChanged;

	/// <summary>
	/// Handlers are kept in the private FormulaTextChanged event, which OnValueChanged and
	/// RaiseTextChanged raise.
	/// </summary>
	event EventHandler IFormulaEditor.TextChanged
	{
		add
		{
			FormulaTextChanged += value;
		}
		remove
		{
			FormulaTextChanged -= value;
		}
	}

	protected override void OnValueChanged(RoutedEventArgs e)
	{
		base.OnValueChanged(e);
		FormulaTextChanged?.Invoke(this, EventArgs.Empty);
	}

	internal void RaiseTextChanged()
	{
		FormulaTextChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// FormulaChanged, OnKeyDown and Clicked ignore subscribers, so their handlers are never
	/// called.
	/// </summary>
	event EventHandler IFormulaEditor.FormulaChanged
	{
		add
		{
		}
		remove
		{
		}
	}

	event EventHandler<KeyEventArgs> IFormulaEditor.OnKeyDown
	{
		add
		{
		}
		remove
		{
		}
	}

	event EventHandler IFormulaEditor.Clicked
	{
		add
		{
		}
		remove
		{
		}
	}

	void IFormulaEditor.SelectEntireText()
	{
	}

	void IFormulaEditor.ApplyStyleForRange(int start, int length, Brush foreground)
	{
	}

	void IAllowDropDownElement.ShowDropDown()
	{
		this.OpenDropDown();
	}

	void IAllowSpinElement.SpinDown()
	{
		FieldsEditingCommands.SpinDown.Execute(null, this);
	}

	void IAllowSpinElement.SpinUp()
	{
		FieldsEditingCommands.SpinUp.Execute(null, this);
	}

	/// <summary>
	/// While the drop-down is open, mouse moves are marked handled after the base handling, so they
	/// do not bubble to parent elements.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (this.IsDropDownOpen)
		{
			e.Handled = true;
		}
	}

	FlowDirection ITextEditor.FlowDirection
	{
		get
		{
			return base.FlowDirection;
		}
	}

	private bool isDirty;
	private MouseEventArgs mouseEventArgs;
	private TouchEventArgs touchEventArgs;
	private ProcessNavigationKeys processNavigationKeys;
	private HighlightText highlightedText;
	private bool isMouseCapturePending;

	public bool AllowDropDownOpen { get; set; }
}
