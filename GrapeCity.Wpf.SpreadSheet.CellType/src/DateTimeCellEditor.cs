/// <summary>
/// Wraps the GcDateTime field editor so a spreadsheet cell can use it to edit date values, and
/// exposes it to the host through spin, drop-down, text-editor and formula-editor interfaces. The
/// text-editor members describe a single line with no wrapping. Point-to-character and
/// character-to-rectangle lookups throw NotSupportedException. Most formula-editor members return
/// fixed values or ignore their input; TextChanged is the only one that fires, and it fires on
/// every base text change. Mouse arguments the host stores through ITextEditor are used once, on
/// the next arrange, to place the caret. The constructor gives the spin and drop-down buttons an
/// arrow cursor, removes the border and binds F2 to a command that performs no action.
/// </summary>
internal class DateTimeCellEditor : GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime, GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAllowSpinElement, GrapeCity.Wpf.SpreadSheet.CellType.IAllowDropDownElement, GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor, GrapeCity.Wpf.SpreadSheet.IFormulaEditor
{
	/// <summary>
	/// Read by ITextEditor.Select: when it is Field, the selection is moved onto the active field.
	/// </summary>
	private GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText highlightMode;
	/// <summary>
	/// Set by the host through ITextEditor.MouseEventArgs, then read and cleared in
	/// ArrangeOverride.
	/// </summary>
	private System.Windows.Input.MouseEventArgs mouseEventArgs;
	private System.Windows.Input.TouchEventArgs touchEventArgs;
	/// <summary>
	/// Stored together with a call to BindSpinKeys, so the editor's spin keys follow every new
	/// value.
	/// </summary>
	private GrapeCity.Wpf.SpreadSheet.CellType.ProcessNavigationKeys processNavigationKeys;
	private System.EventHandler textChanged;
	public GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText HighlightMode
	{
		get
		{
			return highlightMode;
		}
		internal set
		{
			highlightMode = value;
		}
	}
	void GrapeCity.Wpf.SpreadSheet.CellType.IAllowDropDownElement.ShowDropDown()
	{
		ReleaseMouseAndOpen();
	}
	internal void ReleaseMouseAndOpen()
	{
		// Clears any mouse capture before the drop-down is opened.
		System.Windows.Input.Mouse.Capture(null);
		OpenDropDown();
	}
	private void OpenDropDown()
	{
		IsDropDownOpen = true;
	}
	bool GrapeCity.Wpf.SpreadSheet.CellType.IAllowDropDownElement.IsDropDownOpened
	{
		get
		{
			return IsDropDownOpen;
		}
	}
	System.Windows.Input.MouseEventArgs GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.MouseEventArgs
	{
		get
		{
			return mouseEventArgs;
		}
		set
		{
			mouseEventArgs = value;
		}
	}
	System.Windows.Input.TouchEventArgs GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.TouchEventArgs
	{
		get
		{
			return touchEventArgs;
		}
		set
		{
			touchEventArgs = value;
		}
	}
	GrapeCity.Wpf.SpreadSheet.CellType.ProcessNavigationKeys GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.ProcessNavigationKeys
	{
		get
		{
			return processNavigationKeys;
		}
		set
		{
			processNavigationKeys = value;
			GrapeCity.Wpf.SpreadSheet.CellType.FieldsEditorBaseCellType.BindSpinKeys(this, value);
		}
	}
	/// <summary>
	/// False because GetCharacterIndexFromPoint throws, so callers must check this flag before
	/// calling it.
	/// </summary>
	bool GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.CanGetCharacterIndexFromPoint
	{
		get
		{
			return false;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.CanGetLineIndexFromCharacterIndex
	{
		get
		{
			return true;
		}
	}
	int GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.GetCharacterIndexFromPoint(System.Windows.Point point, bool snapToText)
	{
		throw new System.NotSupportedException();
	}
	/// <summary>
	/// The editor holds a single line, so GetLineIndexFromCharacterIndex returns 0 for every index.
	/// </summary>
	int GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.LineCount
	{
		get
		{
			return 1;
		}
	}
	int GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.GetLineIndexFromCharacterIndex(int charIndex)
	{
		return 0;
	}
	System.Windows.Rect GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.GetRectFromCharacterIndex(int charIndex, bool trailingEdge)
	{
		throw new System.NotSupportedException();
	}
	System.Windows.TextAlignment GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.TextAlignment
	{
		get
		{
			// Left, Stretch and any other alignment all map to Left; only Center and Right map to
			// values of their own.
			switch (HorizontalContentAlignment)
			{
			case System.Windows.HorizontalAlignment.Center:
				return System.Windows.TextAlignment.Center;
			case System.Windows.HorizontalAlignment.Right:
				return System.Windows.TextAlignment.Right;
			default:
				return System.Windows.TextAlignment.Left;
			}
		}
	}
	/// <summary>
	/// First applies the requested range. In Field mode it then selects the active field instead,
	/// finding its start by adding up the text lengths of the fields before it. For example, with
	/// field texts of lengths 4, 1 and 2 and the third field active, the result is Select(5, 2).
	/// </summary>
	void GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.Select(int start, int length)
	{
		Select(start, length);
		if (HighlightMode == GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText.Field)
		{
			start = 0;
			// With no active field, the selection from the first Select call stays in place.
			if ((object)ActiveField != null)
			{
				for (int i = 0; i < FieldSet.Fields.Count; i++)
				{
					GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateField dateField = FieldSet.Fields[i];
					// Fields are matched by reference, not by value.
					if ((object)dateField == (object)ActiveField)
					{
						Select(start, dateField.Text.Length);
					}
					else
					{
						start += dateField.Text.Length;
					}
				}
			}
		}
	}
	System.Windows.DependencyProperty GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.CaretBrushDependenceProperty
	{
		get
		{
			return GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase.CaretBrushProperty;
		}
	}
	System.Windows.TextWrapping GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.TextWrappingForMeasure
	{
		get
		{
			return System.Windows.TextWrapping.NoWrap;
		}
	}
	public DateTimeCellEditor()
	{
		// Each style is stored in Resources under its button type, so it applies implicitly to
		// every button of that type inside this editor.
		System.Windows.Style spinButtonStyle = new System.Windows.Style(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinButton));
		spinButtonStyle.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Arrow));
		Resources.Add(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinButton), spinButtonStyle);
		System.Windows.Style dropDownButtonStyle = new System.Windows.Style(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownButton));
		dropDownButtonStyle.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Arrow));
		Resources.Add(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownButton), dropDownButtonStyle);
		BorderThickness = new System.Windows.Thickness(0.0);
		AllowDropDownOpen = false;
		// Binds F2 to ApplicationCommands.NotACommand, which performs no action.
		InputBindings.Add(new System.Windows.Input.InputBinding(System.Windows.Input.ApplicationCommands.NotACommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F2)));
	}
	internal override void ApplyEditContext(CellEditContext context)
	{
		base.ApplyEditContext(context);
		// Runs after the base has applied the context, passing true together with that same
		// context.
		GrapeCity.Wpf.SpreadSheet.CellType.EditBaseCellType.HandleEditExit(this, true, context);
	}
	/// <summary>
	/// Executes the routed command with this editor as its target, so the command bindings of the
	/// editor and its ancestors handle the spin.
	/// </summary>
	void GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAllowSpinElement.SpinUp()
	{
		((System.Windows.Input.RoutedCommand)GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditingCommands.SpinUp).Execute(null, this);
	}
	void GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAllowSpinElement.SpinDown()
	{
		((System.Windows.Input.RoutedCommand)GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditingCommands.SpinDown).Execute(null, this);
	}
	protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
	{
		System.Windows.Size result = base.ArrangeOverride(finalSize);
		// Runs after the base arrange. The arguments are cleared afterwards, so each stored mouse
		// event places the caret only once.
		if (((GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor)this).MouseEventArgs != null)
		{
			CaretPlacement.StartMouseCaretPlacement(this, mouseEventArgs);
			mouseEventArgs = null;
		}
		return result;
	}
	/// <summary>
	/// Formula editing is off. The members below return fixed defaults (-1 for positions, 0 for
	/// length) and their setters discard the value.
	/// </summary>
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.IsSupportedFormula
	{
		get
		{
			return false;
		}
	}
	System.Windows.Media.Brush GrapeCity.Wpf.SpreadSheet.IFormulaEditor.Foreground
	{
		get
		{
			return null;
		}
	}
	int GrapeCity.Wpf.SpreadSheet.IFormulaEditor.CurrentPosition
	{
		get
		{
			return -1;
		}
	}
	int GrapeCity.Wpf.SpreadSheet.IFormulaEditor.SelectionStart
	{
		get
		{
			return -1;
		}
		set
		{
		}
	}
	int GrapeCity.Wpf.SpreadSheet.IFormulaEditor.SelectionLength
	{
		get
		{
			return 0;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.FormulaAsRelative
	{
		get
		{
			return false;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.IsAppendingMode
	{
		get
		{
			return false;
		}
		set
		{
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.IncludeReferenceSource
	{
		get
		{
			return false;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.FocusOnWorkingSheet
	{
		get
		{
			return false;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.CanChangeReferenceSource
	{
		get
		{
			return false;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.IncludeStructureObjectReference
	{
		get
		{
			return false;
		}
	}
	bool GrapeCity.Wpf.SpreadSheet.IFormulaEditor.StartWithEqualSign
	{
		get
		{
			return true;
		}
	}
	GrapeCity.CalcEngine.Expression GrapeCity.Wpf.SpreadSheet.IFormulaEditor.GetTableSelectionExpression(GrapeCity.Spreadsheet.Table table, GrapeCity.CalcEngine.StructuredItemSpecifiers specifiers, int rowIndex, int columnIndex)
	{
		return null;
	}
	event System.EventHandler GrapeCity.Wpf.SpreadSheet.IFormulaEditor.TextChanged
	{
		add
		{
			// Adds the handler without a lock: the combined delegate is written only if the field
			// still holds the value that was read, and the loop retries when another thread
			// changed it in between.
			System.EventHandler eventHandler = textChanged;
			System.EventHandler previous;
			do
			{
				previous = eventHandler;
				System.EventHandler updated = (System.EventHandler)System.Delegate.Combine(previous, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref textChanged, updated, previous);
			}
			while ((object)eventHandler != previous);
		}
		remove
		{
			// Works like add, but with Delegate.Remove in the same compare-and-retry loop.
			System.EventHandler eventHandler = textChanged;
			System.EventHandler previous;
			do
			{
				previous = eventHandler;
				System.EventHandler updated = (System.EventHandler)System.Delegate.Remove(previous, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref textChanged, updated, previous);
			}
			while ((object)eventHandler != previous);
		}
	}
	protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
	{
		base.OnTextChanged(e);
		// Reads the field into a local once, so a handler removed between the null check and the
		// call can't leave a null delegate to invoke.
		System.EventHandler eventHandler = textChanged;
		if (eventHandler != null)
		{
			eventHandler(this, System.EventArgs.Empty);
		}
	}
	/// <summary>
	/// These accessors discard handlers, so FormulaChanged, OnKeyDown and Clicked are never raised.
	/// </summary>
	event System.EventHandler GrapeCity.Wpf.SpreadSheet.IFormulaEditor.FormulaChanged
	{
		add
		{
		}
		remove
		{
		}
	}
	event System.EventHandler<System.Windows.Input.KeyEventArgs> GrapeCity.Wpf.SpreadSheet.IFormulaEditor.OnKeyDown
	{
		add
		{
		}
		remove
		{
		}
	}
	event System.EventHandler GrapeCity.Wpf.SpreadSheet.IFormulaEditor.Clicked
	{
		add
		{
		}
		remove
		{
		}
	}
	void GrapeCity.Wpf.SpreadSheet.IFormulaEditor.SelectEntireText()
	{
	}
	void GrapeCity.Wpf.SpreadSheet.IFormulaEditor.ApplyStyleForRange(int start, int length, System.Windows.Media.Brush brush)
	{
	}
	protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
	{
		base.OnMouseMove(e);
		// While the drop-down is open, mouse moves are marked handled, so this routed event is not
		// passed on to the elements above.
		if (IsDropDownOpen)
		{
			e.Handled = true;
		}
	}
	System.Windows.FlowDirection GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor.FlowDirection
	{
		get
		{
			return base.FlowDirection;
		}
	}

	/// <summary>
	/// Plain auto-properties. Of these, this class reads only ActiveField, in Select.
	/// </summary>
	public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.BlackoutDatesCollection BlackoutDates { get; set; }
	public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateMonthField ActiveField { get; set; }
	public global::System.Windows.Style SpinButtonStyle { get; set; }
	public global::System.Windows.Style DropDownButtonStyle { get; set; }
	public bool AllowDropDownOpen { get; set; }
	public bool ShowRecommendedValue { get; set; }
	public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility SpinButtonVisibility { get; set; }
	public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility DropDownButtonVisibility { get; set; }
	public object FocusedDate { get; set; }
}
