/*
 * Plain-text cell editor built on GcTextBox that meets the IFormulaEditor contract without formula
 * support. Its formula members return fixed values or do nothing. Text changes are forwarded to
 * TextChanged subscribers through a private event. It also maps Alt+Enter to a line break when
 * multi-line input is allowed, and ends editing right after the edit state is applied.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class FormulaTextBox : GcTextBox, IFormulaEditor
{
	public FormulaTextBox()
	{
		// F2 is bound to ApplicationCommands.NotACommand, which does nothing.
		base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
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

	/// <summary>
	/// Alt+Enter comes in as Key.System with SystemKey Return. Only when AcceptsReturn and
	/// Multiline are both set and the box is not read-only does it replace the selection with a
	/// line break.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		if (AcceptsReturn
			&& !IsReadOnly
			&& Multiline
			&& Keyboard.Modifiers == ModifierKeys.Alt
			&& e.Key == Key.System
			&& e.SystemKey == Key.Return)
		{
			SelectedText = Environment.NewLine;
		}
	}

	internal override void ApplyEditState(CellEditContext context)
	{
		base.ApplyEditState(context);
		// HandleEditExit runs only after the base has applied the edit state, so it works on the
		// updated box.
		EditBaseCellType.HandleEditExit(this, true, context);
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
	/// Subscribers are stored in FormulaTextChanged, which OnTextChanged raises with
	/// EventArgs.Empty on every text change.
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

	protected override void OnTextChanged(TextChangedEventArgs e)
	{
		base.OnTextChanged(e);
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

	private HighlightText highlightedText;

	public bool ShowRecommendedValue { get; set; }
	public void Clear() { }
	internal bool AcceptsReturn { get; set; }
	internal bool Multiline { get; set; }
}
