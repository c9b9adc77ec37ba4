/*
 * Implements a WPF formula bar that shows and edits the active cell of an associated BelnoRex
 * spreadsheet. AssociatedSpread links the bar and the spreadsheet to each other. UpdateCellText,
 * StartEditing and StopEditing refresh the text box, the colour and state of the accept and cancel
 * glyphs, and whether the bar is enabled. Text typed into the bar is copied into the spreadsheet's
 * editing control by the TextChanged handler. Pressing Enter while no cell is being edited builds
 * and runs an edit command through SetValueToCell. Several methods set _spread to null for a
 * moment so that their own updates to the text are not sent back into the editor.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using GrapeCity.Wpf.SpreadSheet.Views;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Border = System.Windows.Controls.Border;
using Color = System.Windows.Media.Color;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace GrapeCity.Wpf.SpreadSheet
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	[DisplayName("FormulaBar")]
	public partial class GcFormulaBar
		: UserControl
	{
		/// <summary>
		/// Besides linking to the spreadsheet, this field works as a switch: while it is null,
		/// formulaTextBox_TextChanged and the keyboard-focus overrides do nothing, and several
		/// methods rely on this by clearing it for a moment.
		/// </summary>
		internal BelnoRex _spread;

		/// <summary>
		/// Element that had keyboard focus when a border button was pressed; focus is given back to
		/// it on mouse-up and the field is then cleared.
		/// </summary>
		private IInputElement _keyboardCapturedElement = null;

		/// <summary>
		/// Both brushes come from the XAML glyphs in the constructor: the accept glyph's starting
		/// fill is used as the disabled look.
		/// </summary>
		private Brush _disabledBrush;
		/// <summary>
		/// The insert-function glyph's starting fill is used as the enabled look.
		/// </summary>
		private Brush _enabledBrush;

		/// <summary>
		/// FORMULA_* value from the previous UpdateCellText, kept so the next call changes the text
		/// colour only when the spilled state flips.
		/// </summary>
		private byte _formulaType;
		/// <summary>
		/// Set by StartEditing when editing starts without an IFormulaEditor control; keeps accept
		/// and cancel shown as enabled on mouse leave until StopEditing clears it.
		/// </summary>
		private bool _isEditingWithoutEditor;

		/// <summary>
		/// Kinds of formula reported by GetEditingText: an array formula is shown wrapped in braces
		/// and a spilled value in gray text.
		/// </summary>
		internal const byte FORMULA_NORMAL = 0;
		internal const byte FORMULA_SPILLED_VALUE = 1;
		internal const byte FORMULA_FORMULA_ARRAY = 2;

		/// <summary>
		/// Hover brushes are created lazily, frozen, and shared by every instance.
		/// </summary>
		private static Brush INSERT_FUNCTION_OVER_BRUSH;
		private static Brush CANCEL_ACCEPT_OVER_BRUSH;

		/// <summary>
		/// When true, the first column of gridFormulaBar sizes to its content; when false, the
		/// column is given zero width.
		/// </summary>
		public static readonly DependencyProperty ShowEditingButtonsProperty = DependencyProperty.Register(
		   nameof(ShowEditingButtons),
		   typeof(bool),
		   typeof(GcFormulaBar),
		   new FrameworkPropertyMetadata(
				false,
				FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender,
				new PropertyChangedCallback(OnShowEditingButtonsChanged)));

		public GcFormulaBar()
		{
			// Must come first, because the named elements used below are created here.
			InitializeComponent();

			formulaTextBox._formulaBar = this;
			formulaTextBox.Foreground = System.Windows.SystemColors.ControlTextBrush;
			// The font family depends on the current culture's LCID, and the size is converted
			// from 11 points.
			formulaTextBox.FontFamily = new FontFamily(
				CultureInfo.CurrentCulture.LCID == 1041 ? "Yu Gothic UI" : "Calibri");
			formulaTextBox.FontSize = PaintingContext.GetFontSizeFromPoints(11);
			// Text changes and formula changes both go to one handler, which copies the bar's text
			// into the spreadsheet's editor.
			IFormulaEditor editor = formulaTextBox;
			editor.TextChanged += new EventHandler(formulaTextBox_TextChanged);
			editor.FormulaChanged += new EventHandler(formulaTextBox_TextChanged);

			btnCancel.ToolTip = new EnhancedToolTip
			{
				Content = Strings.GetString("Cancel")
			};
			btnAccept.ToolTip = new EnhancedToolTip
			{
				Content = Strings.GetString("Enter")
			};
			borderFormulaBar.ToolTip = new EnhancedToolTip
			{
				Content = Strings.GetString("FormulaBar.ToolTip")
			};

			// The cancel glyph takes the disabled brush, so accept and cancel both start out
			// looking disabled.
			_disabledBrush = ((Path)btnAccept.Child).Fill;
			((Path)btnCancel.Child).Fill = _disabledBrush;
			_enabledBrush = ((Path)btnInsertFunction.Child).Fill;

			// The three borders act as buttons; AttachEvents wires up hover, press and release for
			// each.
			AttachEvents(btnCancel, btnAccept, btnInsertFunction);

			btnExpand.MouseLeftButtonDown += BtnExpand_MouseLeftButtonDown;
        }

        private void BtnExpand_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Expanded = !Expanded;
		}

		[Bindable(true)]
		[DefaultValue(false)]
		public bool ShowEditingButtons
		{
			get { return (bool)GetValue(ShowEditingButtonsProperty); }
			// Setting false clears the local value instead of storing false, so the property falls
			// back to its default or to a styled value; Expandable and Expanded follow the same
			// pattern.
			set
			{
				if (value)
				{
					SetValue(ShowEditingButtonsProperty, true);
				}
				else
				{
					ClearValue(ShowEditingButtonsProperty);
				}
			}
		}


		/// <summary>
		/// When turned off, this hides btnExpand and forces the text box back to its collapsed
		/// height, even if Expanded is still true.
		/// </summary>
		public readonly static DependencyProperty ExpandableProperty = DependencyProperty.Register(
			nameof(Expandable),
			typeof(bool),
			typeof(GcFormulaBar),
			new FrameworkPropertyMetadata(
				false,
				FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender,
				OnExpandableChanged));

		[Bindable(true)]
		[DefaultValue(false)]
		public bool Expandable
		{
			get { return (bool)GetValue(ExpandableProperty); }
			set
			{
				if (value)
				{
					SetValue(ExpandableProperty, true);
				}
				else
				{
					ClearValue(ExpandableProperty);
				}
			}
		}


		public readonly static DependencyProperty ExpandedProperty = DependencyProperty.Register(
			nameof(Expanded),
			typeof(bool),
			typeof(GcFormulaBar),
			new FrameworkPropertyMetadata(
				false,
				FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender,
				OnExpandedChanged));

		public bool Expanded
		{
			get { return (bool)GetValue(ExpandedProperty); }
			set
			{
				if (value)
				{
					SetValue(ExpandedProperty, true);
				}
				else
				{
					ClearValue(ExpandedProperty);
				}
			}
		}


		/// <summary>
		/// Raised at the end of OnExpandedChanged, after the icon and the height have been updated.
		/// </summary>
		public event EventHandler ExpandChanged;

		private static void OnShowEditingButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GcFormulaBar formulaBar = (GcFormulaBar)d;
			if (formulaBar.ShowEditingButtons)
			{
				formulaBar.gridFormulaBar.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Auto);
			}
			else
			{
				formulaBar.gridFormulaBar.ColumnDefinitions[0].Width = new GridLength(0);
			}
		}

		private static void OnExpandableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GcFormulaBar formulaBar = (GcFormulaBar)d;
			if (formulaBar.Expandable)
			{
				formulaBar.btnExpand.Visibility = Visibility.Visible;
				formulaBar.UpdateFormulaTextBoxHeight(formulaBar.Expanded);
			}
			else
			{
				formulaBar.btnExpand.Visibility = Visibility.Collapsed;
				formulaBar.UpdateFormulaTextBoxHeight(false);
			}
		}

		private static void OnExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GcFormulaBar formulaBar = (GcFormulaBar)d;
			bool newValue = formulaBar.Expanded;
			if (newValue)
			{
				// Rotates the icon 180 degrees about its centre; for example, a 16x16 icon turns
				// around (8, 8).
				var size = formulaBar.expandIcon.RenderSize;
				formulaBar.expandIcon.RenderTransform = new RotateTransform(180, size.Width / 2, size.Height / 2);
			}
			else
			{
				formulaBar.expandIcon.RenderTransform = null;
			}
			formulaBar.UpdateFormulaTextBoxHeight(newValue);
			formulaBar.ExpandChanged?.Invoke(formulaBar, EventArgs.Empty);
		}

		/// <summary>
		/// Expanding saves the fixed Height in Tag and sets NaN so the border stretches. Collapsing
		/// restores the saved height only if Tag holds one, then clears Tag.
		/// </summary>
		private void UpdateFormulaTextBoxHeight(bool expanded)
		{
			if (expanded)
			{
				borderFormulaBar.VerticalAlignment = VerticalAlignment.Stretch;
				borderFormulaBar.Tag = borderFormulaBar.Height;
				borderFormulaBar.Height = double.NaN;
			}
			else
			{
				borderFormulaBar.VerticalAlignment = VerticalAlignment.Top;
				object tag = borderFormulaBar.Tag;
				if (tag != null)
				{
					borderFormulaBar.Height = (double)tag;
					borderFormulaBar.Tag = null;
				}
			}
		}

		private void AttachEvents(params Border[] btnBorders)
		{
			foreach (var btn in btnBorders)
			{
				btn.MouseEnter += BorderButton_MouseEnter;
				btn.MouseLeave += BorderButton_MouseLeave;
				btn.MouseLeftButtonDown += BorderButton_MouseLeftButtonDown;
				btn.MouseLeftButtonUp += BorderButton_MouseLeftButtonUp;
			}
		}

		/// <summary>
		/// Focus is given back before mouse capture is released. A click counts only if the release
		/// point lies inside the button; for example, on a 20x20 button a release at (25, 5) does
		/// nothing. The leave handler runs first to reset the glyph fill.
		/// </summary>
		private void BorderButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var button = (Border)sender;
			var pos = e.GetPosition(button);
			Keyboard.Focus(_keyboardCapturedElement);
			_keyboardCapturedElement = null;
			button.ReleaseMouseCapture();
			BorderButton_MouseLeave(sender, e);
			if (pos.X >= 0 && pos.Y >= 0)
			{
				var size = button.RenderSize;
				if (pos.X < size.Width && pos.Y < size.Height)
				{
					if (button == btnInsertFunction)
					{
						OnInsertButtonClicked();
					}
					else if (button == btnAccept)
					{
						OnAcceptClicked();
					}
					else
					{
						OnCancelClicked();
					}
				}
			}
		}

#pragma warning disable CA1822 // Mark members as static
		/// <summary>
		/// Cancel and accept both stop cell editing and differ only in the second argument: true
		/// for cancel, false for accept.
		/// </summary>
		private void OnCancelClicked()
		{
			_spread.StopCellEditing(false, true, false, false, true, true, true);
		}

		private void OnAcceptClicked()
		{
			_spread.StopCellEditing(false, false, false, false, true, true, true);
		}

		private void OnInsertButtonClicked()
		{
		}
#pragma warning restore CA1822 // Mark members as static

		/// <summary>
		/// Remembers the focused element for the mouse-up handler, captures the mouse so the
		/// release still reaches this border when the pointer is outside it, then clears keyboard
		/// focus.
		/// </summary>
		private void BorderButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_keyboardCapturedElement = Keyboard.FocusedElement;

			var button = (Border)sender;
			button.CaptureMouse();
			Keyboard.ClearFocus();
		}

		#region BorderButton_MouseEnter/Leave

		/// <summary>
		/// Frozen so that one static brush can be shared by every instance.
		/// </summary>
		private static Brush InsertFunctionOverBrush
		{
			get
			{
				if (INSERT_FUNCTION_OVER_BRUSH == null)
				{
					INSERT_FUNCTION_OVER_BRUSH = new SolidColorBrush(Color.FromRgb(67, 148, 103));
					INSERT_FUNCTION_OVER_BRUSH.Freeze();
				}
				return INSERT_FUNCTION_OVER_BRUSH;
			}
		}

		private static Brush CancelAcceptOverBrush
		{
			get
			{
				if (CANCEL_ACCEPT_OVER_BRUSH == null)
				{
					CANCEL_ACCEPT_OVER_BRUSH = new SolidColorBrush(Color.FromRgb(56, 131, 183));
					CANCEL_ACCEPT_OVER_BRUSH.Freeze();
				}
				return CANCEL_ACCEPT_OVER_BRUSH;
			}
		}

		/// <summary>
		/// Only an enabled button gets the hover colour; insert-function uses a different hover
		/// brush from accept and cancel.
		/// </summary>
		private void BorderButton_MouseEnter(object sender, MouseEventArgs e)
		{
			var fillBrush = sender == btnInsertFunction ? InsertFunctionOverBrush : CancelAcceptOverBrush;
			var button = (Border)sender;
			if (button.IsEnabled)
			{
				var path = (Path)button.Child;
				path.Fill = fillBrush;
			}
		}

		/// <summary>
		/// Resets the fill unless the glyph holds mouse capture. Insert-function always goes back
		/// to the enabled brush; accept and cancel do so only while editing, with or without an
		/// editor.
		/// </summary>
		private void BorderButton_MouseLeave(object sender, MouseEventArgs e)
		{
			var button = (Border)sender;
			var path = (Path)button.Child;
			if (!path.IsMouseCaptured)
			{
				var spread = AssociatedSpread;
				path.Fill = (button == btnInsertFunction || _isEditingWithoutEditor || (spread != null && spread.IsEditing))
							? _enabledBrush : _disabledBrush;
			}
		}
		#endregion

		internal bool IsEditingWithoutEditor => _isEditingWithoutEditor;

		/// <summary>
		/// Attaching works only if the new spreadsheet has no formula bar yet; otherwise _spread is
		/// left as it was. Passing null unlinks both sides. formulaTextBox.Spread is set to the
		/// given value in every case.
		/// </summary>
		public BelnoRex AssociatedSpread
		{
			get { return _spread; }
			set
			{
				if (value != null)
				{
					if (value != _spread)
					{
						if (value.FormulaBar == null)
						{
							_spread = value;
							value.FormulaBar = this;
						}
					}
				}
				else
				{
					if (_spread != null)
					{
						// Detaching clears the spreadsheet's reference and the bar's own
						// reference.
						_spread.FormulaBar = null;
						_spread = null;
					}
				}
				formulaTextBox.Spread = value;
			}
		}

		internal void Unhighlight()
		{
			formulaTextBox.Text = formulaTextBox.Text;
		}

		/// <summary>
		/// Loads the active cell's editing text while _spread is null, so the TextChanged handler
		/// does not write it back into the editor. An array formula with text T is shown as {T}.
		/// IsEnabled follows editable only when _formulaBarEnabled has no value.
		/// </summary>
		internal void UpdateCellText()
		{
			var spread = _spread;
			if (spread == null)
			{
				return;
			}

			_spread = null; // to avoid to assign text updated by tree.

			byte formulaType;
			bool editable;
			var text = spread.GetEditingText(out formulaType, out editable);
			if (formulaType == FORMULA_FORMULA_ARRAY)
			{
				text = "{" + text + "}";
			}

			formulaTextBox.Text = text;

			_spread = spread;
			if (!spread._formulaBarEnabled.HasValue)
			{
				IsEnabled = editable;
			}
			bool isSpilledForm = formulaType == FORMULA_SPILLED_VALUE;
			// The XOR is true only when the spilled state differs from the previous call. For
			// example, normal then spilled switches to gray, while spilled then spilled leaves the
			// colour as it is.
			if (isSpilledForm ^ (_formulaType == FORMULA_SPILLED_VALUE))
			{
				if (isSpilledForm)
				{
					ShowGrayTextColor();
				}
				else
				{
					ShowNormalTextColor();
				}
			}
			_formulaType = formulaType;
		}

		private void ShowNormalTextColor()
		{
			formulaTextBox.Foreground = SystemColors.ControlTextBrush;
		}

		private void ShowGrayTextColor()
		{
			formulaTextBox.Foreground = SystemColors.GrayTextBrush;
		}

		/// <summary>
		/// Goes ahead only when the editing control is an IFormulaEditor or enableWithoutEditing is
		/// set; otherwise the whole bar is disabled. For a spilled or array cell, or an editor that
		/// doesn't support formulas, the box is refilled from the editor's text, replacing the gray
		/// or braced display. Without an IFormulaEditor, the no-editor flag is set instead.
		/// </summary>
		internal void StartEditing(bool enableWithoutEditing = false)
		{
			if (_spread.EditingControl is IFormulaEditor || enableWithoutEditing)
			{
				if (_spread.EditingControl is IFormulaEditor editor)
				{
					if (editor.IsSupportedFormula)
					{
						switch (_formulaType)
						{
						case FORMULA_NORMAL:
							break;
						case FORMULA_SPILLED_VALUE:
						case FORMULA_FORMULA_ARRAY:
							{
								var spread = _spread;
								_spread = null; // to avoid to assign text updated by tree.
								formulaTextBox.Text = editor.Text;
								_spread = spread;
							}
							break;
						}
					}
					else
					{
						var spread = _spread;
						_spread = null; // to avoid to assign text updated by tree.
						formulaTextBox.Text = editor.Text;
						_spread = spread;
					}
				}
				else
				{
					_isEditingWithoutEditor = true;
				}

				var btnInsert = (Path)btnInsertFunction.Child;
				var btnOK = (Path)btnAccept.Child;
				var btnCancel = (Path)this.btnCancel.Child;

				// Accept and cancel become usable when editing without an editor or when the bar
				// is enabled; insert-function is disabled in every editing case.
				if (_isEditingWithoutEditor || IsEnabled)
				{
					btnOK.Fill = _enabledBrush;
					btnCancel.Fill = _enabledBrush;
					btnAccept.IsEnabled = true;
					this.btnCancel.IsEnabled = true;
				}
				else
				{
					btnOK.Fill = _disabledBrush;
					btnCancel.Fill = _disabledBrush;
					btnAccept.IsEnabled = false;
					this.btnCancel.IsEnabled = false;
				}
				btnInsertFunction.IsEnabled = false;
			}
			else
			{
				IsEnabled = false;
			}
		}

		/// <summary>
		/// Undoes StartEditing: clears the no-editor flag, greys out and disables accept and
		/// cancel, enables insert-function, and reloads the cell text. IsEnabled is set to true
		/// last, after UpdateCellText may have set it from editable.
		/// </summary>
		internal void StopEditing()
		{
			_isEditingWithoutEditor = false;
			var btnInsert = (Path)btnInsertFunction.Child;
			var btnOK = (Path)btnAccept.Child;
			var btnCancel = (Path)this.btnCancel.Child;

			btnOK.Fill = _disabledBrush;
			btnCancel.Fill = _disabledBrush;

			btnAccept.IsEnabled = false;
			this.btnCancel.IsEnabled = false;

			btnInsertFunction.IsEnabled = true;
			UpdateCellText();
			IsEnabled = true;
		}

		/// <summary>
		/// Focusing the box while the spreadsheet is not editing, and not editing its tab strip,
		/// tries to start cell editing at ContextIdle priority. If editing starts with a control
		/// that is not an IFormulaEditor, focus moves to that control and the caret goes to the
		/// end.
		/// </summary>
		private void formulaTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			var spread = _spread;
			if (spread != null)
			{
				if (!spread.IsEditing && spread.ProcessingAction != ProcessingAction.EditingTabStrip)
				{
					Dispatcher.Invoke(new Action(delegate ()
					{
						if (spread.StartCellEditing(this))
						{
							var editor = spread.EditingControl;
							if (editor != null && !(editor is IFormulaEditor))
							{
								editor.Focus();
								SpreadCommandManager.ExecuteRoutedCommand(
									EditingCommands.MoveToDocumentEnd, editor);
							}
						}
						else
						{
							// Editing did not start: focus goes back to the spreadsheet if the
							// cell type doesn't support the formula editor, the cell is outside
							// the cell viewport's rows or columns, or the pivot cell can't be
							// edited.
							var sheet = spread.ActiveSheet;
							if (sheet != null)
							{
								ICellType cellType = sheet.ActiveCell.DisplayFormat.CellType;
								sheet.View.GetActiveCell(out int row, out int column);

								var rowModel = spread.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
								var colModel = spread.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
								bool isCellOutsideOfRowColumnView =
									colModel.GetViewIndex(column) < 0 || rowModel.GetViewIndex(row) < 0;

								var basedCellType = cellType as CellTypeBase;
								if (((basedCellType == null || !basedCellType.IsFormulaEditorSupported())
									|| isCellOutsideOfRowColumnView)
									|| !PivotTableHelper.IsEditable(sheet.Cells[row, column].PivotCell))
								{
									e.Handled = true;
									spread.Focus();
								}
							}
						}
					}), DispatcherPriority.ContextIdle);
				}
			}
		}

		/// <summary>
		/// Copies the bar's text into the editing control only when that control is an
		/// IFormulaEditor. A CellTypeBase may take the text itself through SetEditingText, which
		/// ends the handler. Otherwise the formatter converts the text with ConvertToText added to
		/// the workbook options, and if that fails the raw text is kept. A RichTextEditor then has
		/// its whole range restyled with its foreground.
		/// </summary>
		private void formulaTextBox_TextChanged(object sender, EventArgs e)
		{
			var spread = _spread;
			if (spread != null)
			{
				var editor = spread.EditingControl;
				if (editor != null)
				{
					var cellTypeEditor = editor as IFormulaEditor;
					if (cellTypeEditor != null)
					{
						// Apply rich text editing if feasible.
						string text = formulaTextBox.Text;

						// The third and fourth outputs are used as row and column. A row at or
						// past RowCount is mapped to -1 before looking up the number format.
						spread.GetActiveCell(out _, out int col, out int row, out int sCol);
						var sheet = spread.ActiveSheet;
						if (row >= sheet.RowCount)
						{
							row = -1;
						}
						ICellType cellType = sheet.GetNumberFormat(row, sCol).CellType;
						if (cellType != null)
						{
							var formatter = cellType as IFormatter;
							if (formatter != null)
							{
								if (cellType is CellTypeBase cellTypeBase)
								{
									if (cellTypeBase.SetEditingText(editor, formulaTextBox.Text))
									{
										return;
									}
								}

								FormatOptions formatOptions = sheet.Workbook.FormatOptions | FormatOptions.ConvertToText;
								FormatResult result = formatter.Format(formulaTextBox.Text, formatOptions);
								if (result.Success)
								{
									text = result.Text;
								}
							}
						}
						cellTypeEditor.Text = text;
						if (cellTypeEditor is RichTextEditor richTextEditor)
						{
							richTextEditor.ApplyStyleForRange(0, text.Length, richTextEditor.Foreground);
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the spreadsheet's tooltip again only when focus arrives from a non-visual element
		/// or from outside both the spreadsheet and this bar; moving focus within them leaves the
		/// tooltip alone.
		/// </summary>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);

			if (_spread != null)
			{
				var oldFocus = e.OldFocus as Visual;
				if (oldFocus == null || (e.OldFocus != _spread && !TreeHelper.IsBelongTo(_spread, oldFocus) && !TreeHelper.IsBelongTo(this, oldFocus)))
				{
					if (_spread.ShouldReShowTooltip)
					{
						_spread.ReShowTooltip();
					}
				}
			}
		}

		/// <summary>
		/// Hides the tooltip when the new focus is neither the spreadsheet itself nor inside this
		/// bar. Unlike the got-focus check, elements inside the spreadsheet count as outside here.
		/// </summary>
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);

			if (_spread != null)
			{
				var newFocus = e.NewFocus as Visual;
				if (newFocus == null || (e.NewFocus != _spread && !TreeHelper.IsBelongTo(this, newFocus)))
				{
					_spread.HideToolTip();
				}
			}
		}

		/// <summary>
		/// Enter commits the bar's text only while the spreadsheet is not editing a cell.
		/// StopEditing follows only if the spreadsheet has keyboard focus once SetValueToCell
		/// returns.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (!e.Handled)
			{
				switch (e.Key)
				{
				case Key.Enter:
					if (_spread != null && !_spread.IsEditing)
					{
						SetValueToCell();
						e.Handled = true;
						if (_spread.IsKeyboardFocused)
						{
							StopEditing();
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// The target is the active cell, or, when a new row is selected, row -1 with the column
		/// taken from _newRowAnchorColumn. Empty text, or parsed CellData that is empty, gives a
		/// null value.
		/// </summary>
		private void SetValueToCell()
		{
			var spread = _spread;
			var sheet = spread.ActiveSheet;
			if (sheet == null)
			{
				return;
			}
			ICellType cellType;
			int row;
			int col;
			if (spread.IsNewRowSelected)
			{
				row = -1;
				col = spread._newRowAnchorColumn;
				var numberFormat = sheet.GetNumberFormat(-1, col);
				cellType = numberFormat.CellType;
			}
			else
			{
				sheet.View.GetActiveCell(out row, out col);
				var numberFormat = sheet.GetNumberFormat(row, col);
				cellType = numberFormat.CellType;
			}
			if (cellType != null)
			{
				object value = null;
				var str = formulaTextBox.Text;
				if (!string.IsNullOrEmpty(str))
				{
					value = cellType.Parse(str);
				}

				var cellData = value as CellData;
				if (cellData != null && cellData.IsEmpty())
				{
					value = null;
				}

				// _spread stays null while the command runs and is set back afterwards, so this
				// bar's handlers that check _spread do nothing in the meantime; the code below
				// uses the local copy.
				_spread = null; // to avoid adjusting viewport.

				Command command;
				var data = EditingData.FromValue(value);
				// Row -1 takes the new-data-row command. Otherwise Ctrl alone passes int.MinValue
				// as the row and Ctrl+Shift sets the boolean argument; both checks need those
				// exact modifiers, so adding Alt turns both off.
				if (row == -1)
				{
					command = new NewDataRowCellEditCommand((WpfWorksheet)sheet,
						col, col, data);
				}
				else
				{
					var modifierKeys = Keyboard.Modifiers;
					command = CellTypeBase.GetEditingCommand(sheet,
						modifierKeys == ModifierKeys.Control ? int.MinValue : row, col,
						modifierKeys == (ModifierKeys.Control | ModifierKeys.Shift), ref data);

				}
				if (command != null)
				{
					var result = sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
					// On success the active cell moves down if that is allowed, then focus is
					// given back to the spreadsheet at ContextIdle priority.
					if (result.Success)
					{
						if (BuiltInCommands.MoveActiveCell.CanExecute(ExpandDirection.Down, spread))
						{
							BuiltInCommands.MoveActiveCell.Execute(ExpandDirection.Down, spread);
						}
						Dispatcher.Invoke(new Action(delegate ()
						{
							spread.Focus();
						}), DispatcherPriority.ContextIdle);
					}
				}

				_spread = spread; // restore the member variable changed

			}

		}
	}
}
