/*
 * Backs a dialog that creates a new chart series or edits an existing one through four formula
 * boxes: name, values, X values and bubble sizes. The constructor shows or hides the X and bubble
 * rows according to the chart type. OnShown fills the boxes from the series and keeps each
 * original formula in the box's Tag. Each lost-focus event validates its box and refreshes a
 * preview label, and Execute validates again and writes back only the formulas that changed.
 * AttachToDialogWindow must run before OnShown, the lost-focus handlers or Execute, because they
 * all use the stored host window.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal partial class EditSeries : UserControl, IDialogControl
	{
		#region Fields

		/// <summary>
		/// Supplies the ActiveSheet that every formula check and preview uses as its parsing and
		/// evaluation context.
		/// </summary>
		private BelnoRex _spread;
		/// <summary>
		/// Set only in AttachToDialogWindow; the lost-focus handlers, OnShown and Execute
		/// dereference it.
		/// </summary>
		private ModelessWindow _designerDialog;
		private IChart _chart;
		/// <summary>
		/// Null means a series is being added: OnShown then fills in default formulas, and Execute
		/// creates the series through the chart's series collection.
		/// </summary>
		private ISeries _series;
		/// <summary>
		/// Chooses between the A1 and R1C1 form of every series formula property read or written,
		/// and is passed to parsing and validation so the text matches the engine's reference
		/// style.
		/// </summary>
		private bool _isA1Reference;
		private bool _isXYSeries;
		private bool _isBuble;
		/// <summary>
		/// Set by OnClosing so that lost-focus events raised while the window closes neither
		/// validate nor show warnings.
		/// </summary>
		private bool _inClosing;

		#endregion

		#region Constructors

		public EditSeries(BelnoRex spread, IChart chart, ISeries series)
		{
			InitializeComponent();
			_spread = spread;
			_chart = chart;
			_series = series;

			// The same four settings are applied to each of the four formula boxes, and each box's
			// inner text box LostFocus is wired to validate that box and refresh its preview.
			txtSeriesName.FormulaAsRelative = false;
			txtSeriesName.IncludeReferenceSource = true;
			txtSeriesName.CanChangeReferenceSource = true;
			txtSeriesName.IsAppendingMode = true;
			txtSeriesName.formulaTextBox.LostFocus += TxtSeriesName_LostFocus;

			txtSeriesValues.FormulaAsRelative = false;
			txtSeriesValues.IncludeReferenceSource = true;
			txtSeriesValues.CanChangeReferenceSource = true;
			txtSeriesValues.IsAppendingMode = true;
			txtSeriesValues.formulaTextBox.LostFocus += TxtSeriesValues_LostFocus;

			txtSeriesXValues.FormulaAsRelative = false;
			txtSeriesXValues.IncludeReferenceSource = true;
			txtSeriesXValues.CanChangeReferenceSource = true;
			txtSeriesXValues.IsAppendingMode = true;
			txtSeriesXValues.formulaTextBox.LostFocus += TxtSeriesXValues_LostFocus;

			txtSeriesBubleSize.FormulaAsRelative = false;
			txtSeriesBubleSize.IncludeReferenceSource = true;
			txtSeriesBubleSize.CanChangeReferenceSource = true;
			txtSeriesBubleSize.IsAppendingMode = true;
			txtSeriesBubleSize.formulaTextBox.LostFocus += TxtBubleSize_LostFocus;

			// Read once at construction and kept for the life of the dialog.
			_isA1Reference = ((ChartObject)chart).WorksheetDrawing.Worksheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1;

			var isXy = false;
			var isBuble = false;
			// The series' own type wins over the chart's. Bubble types set both flags, the five
			// XYScatter types set only isXy, and any other type clears both.
			var type = series == null ? chart.ChartType : series.ChartType;
			switch (type)
			{
				case ChartType.Bubble:
				case ChartType.Bubble3DEffect:
					isXy = true;
					isBuble = true;
					break;
				case ChartType.XYScatter:
				case ChartType.XYScatterLines:
				case ChartType.XYScatterLinesNoMarkers:
				case ChartType.XYScatterSmooth:
				case ChartType.XYScatterSmoothNoMarkers:
					isXy = true;
					isBuble = false;
					break;
				default:
					isXy = false;
					isBuble = false;
					break;
			}

			_isBuble = isBuble;
			_isXYSeries = isXy;
			UpdateResource(isXy, isBuble);
			// A non-XY chart hides the X values and bubble size rows, and an XY chart without
			// bubbles hides only the bubble size rows.
			if (!isXy)
			{
				txtSeriesXValues.Visibility = Visibility.Collapsed;
				lblSeriesXValues.Visibility = Visibility.Collapsed;
				lblSeriesXValuesDisplay.Visibility = Visibility.Collapsed;
				txtSeriesBubleSize.Visibility = Visibility.Collapsed;
				lblSeriesBubleSizeDisplay.Visibility = Visibility.Collapsed;
				lblSeriesBubleSize.Visibility = Visibility.Collapsed;
			}
			else if (!isBuble)
			{
				txtSeriesBubleSize.Visibility = Visibility.Collapsed;
				lblSeriesBubleSizeDisplay.Visibility = Visibility.Collapsed;
				lblSeriesBubleSize.Visibility = Visibility.Collapsed;
			}
		}

		#endregion

		#region methods
		/// <summary>
		/// Parses text relative to the active cell, evaluates it and formats the result for
		/// display, passing maxDisplayLength to the formatter; valueType is not read. Returns false
		/// when parsing yields null or any exception is thrown and swallowed. An evaluation error
		/// is stored as the value itself, so an erroring formula still returns true with the error
		/// text.
		/// </summary>
		internal static bool TryGetValueFromFormula(string text, Worksheet worksheet, ValueType valueType, out string output, int maxDisplayLength, bool isA1Reference)
		{
			output = string.Empty;
			try
			{
				var row = worksheet.ActiveCell.Row;
				var column = worksheet.ActiveCell.Column;
				var expression = worksheet.ParseFormula(text, row, column, isA1Reference, false);
				if (expression != null)
				{
					var evaluationContext = worksheet.WorkbookSet.CalculationEngine.EvaluationContext;
					evaluationContext.EnterContext(worksheet, row, column);
					var value = UIHelper.CreateValue();
					evaluationContext.Evaluate(expression, value);
					if (evaluationContext.Error != CalcError.None)
					{
						value.SetValue(evaluationContext.Error);
					}
					// A single reference, meaning any value type from Reference up to but not
					// including UnionReference, is converted into an array of its cell values.
					if (value.ValueType >= ValueType.Reference && value.ValueType < ValueType.UnionReference)
					{
						value = UIHelper.Format(evaluationContext, value, ValueType.Array, true);
					}
					// A union of separate areas is flattened into one row. Each area becomes an
					// array whose cell count is added to length, and the cells are then copied in
					// row-major order. Example with a limit of 5 and areas of 2x2, 1x3 and 1x1:
					// length goes 4, then 7, the loop breaks, and the result is a 1x7 row that
					// leaves out the third area.
					if (value.ValueType == ValueType.UnionReference)
					{
						var count = value.ReferenceCount;
						var references = new RangeReference[count];
						value.CopyReferenceTo(evaluationContext, references, 0);
						var list = new List<IValue>();
						var length = 0;
						for (var i = 0; i < count; i++)
						{
							var item = UIHelper.CreateValue();
							item.SetReference(evaluationContext, references[i], value.GetReferenceSource(evaluationContext, i));
							item = UIHelper.Format(evaluationContext, item, ValueType.Array, true);
							list.Add(item);
							if (item.ValueType == ValueType.Array)
							{
								length += item.GetValuesArray().RowCount*item.GetValuesArray().ColumnCount;
							}
							else
							{
								length++;
							}
							// The check runs after an area has been counted, so the last area
							// taken is included whole and length can exceed maxDisplayLength.
							if (length >= maxDisplayLength)
							{
								break;
							}
						}
						// pos ends equal to length, because length was summed from exactly the
						// items held in list.
						var pos = 0;
						var unionValuesArray = new object[1, length];
						foreach (var v in list)
						{
							if (v.ValueType == ValueType.Array)
							{
								var valuesArray = v.GetValuesArray();
								for (var y = 0; y < valuesArray.RowCount; y++)
								{
									for (var x = 0; x < valuesArray.ColumnCount; x++)
									{
										unionValuesArray[0, pos++] = valuesArray[y, x];
									}
								}
							}
							else
							{
								unionValuesArray[0, pos++] = v.GetValue();
							}
						}
						var valuesArray1 = value.CreateValuesArray(1, length);
						valuesArray1.SetValue(unionValuesArray);
						value.SetValue(valuesArray1);
						value = UIHelper.Format(evaluationContext, value, ValueType.Array, true);
					}
					// The out error value is discarded; only the formatted text is returned.
					output = UIHelper.Format(evaluationContext, value, out var error, maxDisplayLength, false);
					evaluationContext.ExitContext();
					return true;
				}
			}
			catch
			{
				// ignored
			}
			return false;
		}

		/// <summary>
		/// Refreshes one preview label. Strips a single leading '=', evaluates with a five-item
		/// limit, then shows "= result" in black, or shows the gray, disabled SelectRange prompt
		/// when evaluation fails.
		/// </summary>
		private void OnTxtValueChanged(TextBlock labelDisplay, string formula, ValueType valueType)
		{
			if (IgnoreLostFocus())
			{
				return;
			}
			if (formula != null && formula.StartsWith("="))
			{
				formula = formula.Substring(1);
			}
			string output;
			if (TryGetValueFromFormula(formula, _spread.ActiveSheet, valueType, out output, 5, _isA1Reference))
			{
				if (!string.IsNullOrEmpty(output))
				{
					// Carriage returns and line feeds are replaced with NUL characters, keeping
					// the preview text free of line breaks.
					output = output.Replace('\r', '\x0').Replace('\n', '\x0');
				}
				labelDisplay.Text = "= " + output;
				labelDisplay.Foreground = new SolidColorBrush(Colors.Black);
				labelDisplay.IsEnabled = true;
			}
			else
			{
				labelDisplay.Text = resourceManager.GetString("SelectRange");
				labelDisplay.IsEnabled = false;
				labelDisplay.Foreground = new SolidColorBrush(Colors.Gray);
			}
		}

		private void TxtSeriesXValues_LostFocus(Object sender, RoutedEventArgs e)
		{
			if (IgnoreLostFocus())
			{
				return;
			}
			// CheckIsValidFormula has already shown the warning. Focus is restored through the
			// dispatcher, so it runs after the current focus change finishes, and the text is then
			// selected for retyping.
			if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, txtSeriesXValues.Text, FormulaType.XValues, _isA1Reference))
			{
				Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					txtSeriesXValues.formulaTextBox.Focus();
					txtSeriesXValues.SelectAll();
				}));
				return;
			}
			OnTxtValueChanged(lblSeriesXValuesDisplay, txtSeriesXValues.Text, ValueType.Range);
		}

		private void TxtBubleSize_LostFocus(Object sender, RoutedEventArgs e)
		{
			if (IgnoreLostFocus())
			{
				return;
			}
			// Bubble sizes are validated with the YValues rule, the same rule used for series
			// values.
			if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, txtSeriesBubleSize.Text, FormulaType.YValues, _isA1Reference))
			{
				Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					txtSeriesBubleSize.formulaTextBox.Focus();
					txtSeriesBubleSize.SelectAll();
				}));
				return;
			}
			OnTxtValueChanged(lblSeriesBubleSizeDisplay, txtSeriesBubleSize.Text, ValueType.Range);
		}

		private void TxtSeriesValues_LostFocus(Object sender, RoutedEventArgs e)
		{
			if (IgnoreLostFocus())
			{
				return;
			}
			if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, txtSeriesValues.Text, FormulaType.YValues, _isA1Reference))
			{
				Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					txtSeriesValues.formulaTextBox.Focus();
					txtSeriesValues.SelectAll();
				}));
				return;
			}
			OnTxtValueChanged(lblSeriesValuesDisplay, txtSeriesValues.Text, ValueType.Range);
		}

		/// <summary>
		/// Returns true when focus has moved to the host's Cancel button, when the dialog is
		/// closing, or when the host's active formula box is in compact mode; in these cases the
		/// handlers skip validation.
		/// </summary>
		private bool IgnoreLostFocus()
		{
			if (Keyboard.FocusedElement == _designerDialog.buttonCancel)
			{
				return true;
			}
			return _inClosing || (_designerDialog.ActiveTextBox != null && _designerDialog.ActiveTextBox.IsCompact);
		}

		private void TxtSeriesName_LostFocus(Object sender, RoutedEventArgs e)
		{
			if (IgnoreLostFocus())
			{
				return;
			}
			// Plain text without '=' is wrapped as a string literal, so Sales becomes ="Sales".
			// Text that already starts with '=' is treated as a formula, and Execute applies the
			// same conversion.
			var formula = txtSeriesName.Text;
			formula = formula.Trim();
			if (!string.IsNullOrEmpty(formula) && !formula.StartsWith("="))
			{
				formula = "=\"" + formula + "\"";
			}
			if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, formula, FormulaType.SeriesName, _isA1Reference))
			{
				Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					txtSeriesName.formulaTextBox.Focus();
					txtSeriesName.SelectAll();
				}));
				return;
			}
			OnTxtValueChanged(lblSeriesNameDisplay, formula, ValueType.String);
		}

		/// <summary>
		/// Delegates to UIHelper.IsValidSeriesFormula with the active cell as origin and the
		/// FormulaType cast to int. On failure it shows a warning owned by window, with text chosen
		/// by errorValue (1, 2 or any other code), and returns false.
		/// </summary>
		internal static bool CheckIsValidFormula(Window window, Worksheet worksheet, ISeries series, string formula, FormulaType type, bool isA1)
		{
			int errorValue;
			var isValid = UIHelper.IsValidSeriesFormula(series, formula, worksheet, worksheet.ActiveCell.Row, worksheet.ActiveCell.Column, isA1, (int)type, out errorValue);
			if (isValid)
			{
				return true;
			}
			if (errorValue == 1)
			{
				MessageBox.Show(window, ResourceManagers.ChartSelectDataSource.GetString("InvalidFormula1"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else if (errorValue == 2)
			{
				MessageBox.Show(window, ResourceManagers.ChartSelectDataSource.GetString("InvalidFormula2"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else
			{
				MessageBox.Show(window, ResourceManagers.ChartSelectDataSource.GetString("InvalidFormula"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return false;
		}

		/// <summary>
		/// XY charts relabel the values row as Y values and label the X and bubble rows. All four
		/// preview labels start with the gray SelectRange prompt and share one brush.
		/// </summary>
		private void UpdateResource(bool isXy, bool isBuble)
		{
			lblSeriesName.Content = resourceManager.GetString("lblSeriesName");
			if (isXy)
			{
				lblSeriesValues.Content = resourceManager.GetString("lblSeriesYValues");
				lblSeriesXValues.Content = resourceManager.GetString("lblSeriesXValues");
				lblSeriesBubleSize.Content = resourceManager.GetString("lblSeriesBubleSize");
			}
			else
			{
				lblSeriesValues.Content = resourceManager.GetString("lblSeriesValues");
			}
			var selectRange = resourceManager.GetString("SelectRange");
			var br = new SolidColorBrush(Colors.Gray);
			lblSeriesNameDisplay.Text = selectRange;
			lblSeriesValuesDisplay.Text = selectRange;
			lblSeriesBubleSizeDisplay.Text = selectRange;
			lblSeriesXValuesDisplay.Text = selectRange;
			lblSeriesNameDisplay.Foreground = br;
			lblSeriesValuesDisplay.Foreground = br;
			lblSeriesBubleSizeDisplay.Foreground = br;
			lblSeriesXValuesDisplay.Foreground = br;
		}

		#endregion

		#region Properties
		private ResourceManager resourceManager
		{
			get
			{
				return ResourceManagers.ChartSelectDataSource;
			}
		}

		private ResourceManager spreadContextMenuResourceManager
		{
			get
			{
				return ResourceManagers.SpreadContextMenu;
			}
		}
		#endregion

		#region Internal Type

		/// <summary>
		/// Cast to int and passed to the series-formula validator, so declaration order sets the
		/// codes: SeriesName 0, YValues 1, CategoryName 2, DataRange 3, XValues 4.
		/// </summary>
		internal enum FormulaType
		{
			SeriesName,
			YValues,
			CategoryName,
			DataRange,
			XValues,
		}

		#endregion

		#region IDialogControl Members
		/// <summary>
		/// The cast throws InvalidCastException if the host is any DesignerDialogBase other than a
		/// ModelessWindow.
		/// </summary>
		void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
		{
			_designerDialog = (ModelessWindow)dialog;
			dialog.Title = resourceManager.GetString("EditSeries_Title");
		}
		public ICommand Command { get; set; }
		public Object Value { get; set; }
		/// <summary>
		/// Always succeeds; the real checks happen in Execute.
		/// </summary>
		public bool ValidateValue()
		{
			return true;
		}

		/// <summary>
		/// Validates the visible boxes in order (name, values, then X values and bubble sizes for
		/// XY charts) and stops at the first failure, returning focus to that box. It then strips a
		/// leading '=' and writes only the formulas that differ from the originals kept in each
		/// Tag. Value is set to the series only when something was written.
		/// </summary>
		public bool Execute()
		{
			var seriesNameFormula = txtSeriesName.Text;
			seriesNameFormula = seriesNameFormula.Trim();
			if (!string.IsNullOrEmpty(seriesNameFormula) && !seriesNameFormula.StartsWith("="))
			{
				seriesNameFormula = "=\"" + seriesNameFormula + "\"";
			}
			var keepFormula = seriesNameFormula;
			if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, seriesNameFormula, FormulaType.SeriesName, _isA1Reference))
			{
				Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					txtSeriesName.formulaTextBox.Focus();
					txtSeriesName.SelectAll();
				}));
				return false;
			}
			if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, txtSeriesValues.Text, FormulaType.YValues, _isA1Reference))
			{
				Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					txtSeriesValues.formulaTextBox.Focus();
					txtSeriesValues.SelectAll();
				}));
				return false;
			}
			if (_isXYSeries)
			{
				if (!CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, txtSeriesXValues.Text, FormulaType.XValues, _isA1Reference))
				{
					Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
					{
						txtSeriesXValues.formulaTextBox.Focus();
						txtSeriesXValues.SelectAll();
					}));
					return false;
				}
				if (_isBuble && !CheckIsValidFormula(_designerDialog, _spread.ActiveSheet, _series, txtSeriesBubleSize.Text, FormulaType.YValues, _isA1Reference))
				{
					Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
					{
						txtSeriesBubleSize.formulaTextBox.Focus();
						txtSeriesBubleSize.SelectAll();
					}));
					return false;
				}
			}
			var changed = false;
			if (!string.IsNullOrEmpty(seriesNameFormula))
			{
				if (seriesNameFormula.StartsWith("="))
				{
					seriesNameFormula = seriesNameFormula.Substring(1);
				}
			}
			var valueFormula = txtSeriesValues.Text.Trim();
			if (!string.IsNullOrEmpty(valueFormula))
			{
				if (valueFormula.StartsWith("="))
				{
					valueFormula = valueFormula.Substring(1);
				}
			}

			// Values are required even after validation passes; for example, a lone "=" trims and
			// strips to an empty string and is rejected here.
			if (string.IsNullOrWhiteSpace(valueFormula))
			{
				MessageBox.Show(ResourceManagers.ChartSelectDataSource.GetString(@"EditSeries.MissingSeriesValues"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}

			var xValueFormula = txtSeriesXValues.Text.Trim();
			if (!string.IsNullOrEmpty(xValueFormula))
			{
				if (xValueFormula.StartsWith("="))
				{
					xValueFormula = xValueFormula.Substring(1);
				}
			}
			var bubbleSizeFormula = txtSeriesBubleSize.Text.Trim();
			if (!string.IsNullOrEmpty(bubbleSizeFormula))
			{
				if (bubbleSizeFormula.StartsWith("="))
				{
					bubbleSizeFormula = bubbleSizeFormula.Substring(1);
				}
			}
			// A new series is added to the chart before its formulas are set, and it is deleted
			// again below if its values end up empty.
			var editSeries = _series;
			if (editSeries == null)
			{
				editSeries = _chart.Series.NewSeries();
				changed = true;
			}
			var newSeries = _series == null;
			// Tag holds the formula as read in OnShown, without '=', so comparing against it
			// detects edits. For a new series every field is written.
			if (newSeries || seriesNameFormula != (txtSeriesName.Tag as string))
			{
				if (_isA1Reference)
				{
					editSeries.NameFormula = seriesNameFormula;
				}
				else
				{
					editSeries.NameFormulaR1C1 = seriesNameFormula;
				}
				changed = true;
			}
			if (newSeries || valueFormula != (txtSeriesValues.Tag as string))
			{
				if (_isA1Reference)
				{
					editSeries.ValuesFormula = valueFormula;
				}
				else
				{
					editSeries.ValuesFormulaR1C1 = valueFormula;
				}
				if (newSeries)
				{
					// If the values formula reads back empty after assignment, the just-created
					// series is deleted and a warning is shown.
					if (string.IsNullOrEmpty(editSeries.ValuesFormula))
					{
						editSeries.Delete();
						MessageBox.Show(ResourceManagers.ChartSelectDataSource.GetString(@"EditSeries.MissingSeriesValues"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						return false;
					}
				}
				else
				{
					// If an existing series reads back the same values formula as before even
					// though the input differed, a warning is shown and false is returned; a name
					// change made above stays applied.
					if ((_isA1Reference ? editSeries.ValuesFormula : editSeries.ValuesFormulaR1C1) == (string)txtSeriesValues.Tag)
					{
						MessageBox.Show(ResourceManagers.ChartSelectDataSource.GetString(@"EditSeries.ChartNotSupportDirectData"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						return false;
					}
				}

				changed = true;
			}
			// For a new series this block runs even on non-XY charts, writing the hidden X values
			// box whenever its text differs from its Tag. An emptied box is written too, clearing
			// the X values.
			if (newSeries || _isXYSeries)
			{
				if (xValueFormula != (txtSeriesXValues.Tag as string))
				{
					if (_isA1Reference)
					{
						editSeries.XValuesFormula = xValueFormula;
					}
					else
					{
						editSeries.XValuesFormulaR1C1 = xValueFormula;
					}
					changed = true;
				}
				if (_isBuble)
				{
					if (newSeries || bubbleSizeFormula != (txtSeriesBubleSize.Tag as string))
					{
						if (_isA1Reference)
						{
							editSeries.BubbleSizesFormula = bubbleSizeFormula;
						}
						else
						{
							editSeries.BubbleSizesFormulaR1C1 = bubbleSizeFormula;
						}
						changed = true;
					}
				}
			}
			if (changed)
			{
				// When nothing was edited, Value is left untouched, so a caller reading it gets
				// null or whatever it held before.
				Value = editSeries;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// From here on, IgnoreLostFocus returns true.
		/// </summary>
		public void OnClosing()
		{
			_inClosing = true;
		}

		/// <summary>
		/// For an existing series, fills each box with "=" plus its formula in the active reference
		/// style, previews it, and stores the unprefixed original in Tag for Execute's change
		/// checks. A new series gets default values instead. Subscribes to CollapseChanged, which
		/// needs the host window already attached.
		/// </summary>
		public void OnShown()
		{
			var series = _series;
			if (series != null)
			{
				var isA1Reference = _isA1Reference;
				var name = isA1Reference ? series.NameFormula : series.NameFormulaR1C1;
				var values = isA1Reference ? series.ValuesFormula : series.ValuesFormulaR1C1;
				var xValues = isA1Reference ? series.XValuesFormula : series.XValuesFormulaR1C1;
				var buble = isA1Reference ? series.BubbleSizesFormula : series.BubbleSizesFormulaR1C1;
				// When no bubble size formula exists, literal bubble sizes are unparsed into
				// formula text so they can still be shown and edited.
				if (string.IsNullOrEmpty(buble))
				{
					var values1 = series.BubbleSizes;
					if (values1 != null)
					{
						buble = FormulaEngine.Unparse(values1);
					}
				}
				if (!string.IsNullOrEmpty(name))
				{
					txtSeriesName.Text = "=" + name;
					txtSeriesName.SelectAll();
					OnTxtValueChanged(lblSeriesNameDisplay, txtSeriesName.Text, ValueType.String);
				}
				// Tag is set even when name is null or empty, and Execute compares against that
				// same value.
				txtSeriesName.Tag = name;
				if (!string.IsNullOrEmpty(values))
				{
					txtSeriesValues.Text = "=" + values;
					OnTxtValueChanged(lblSeriesValuesDisplay, txtSeriesValues.Text, ValueType.Range);
				}
				txtSeriesValues.Tag = values;
				if (_isXYSeries)
				{
					if (!string.IsNullOrEmpty(xValues))
					{
						txtSeriesXValues.Text = "=" + xValues;
						OnTxtValueChanged(lblSeriesXValuesDisplay, txtSeriesXValues.Text, ValueType.Range);
					}
					txtSeriesXValues.Tag = xValues;
					if (_isBuble)
					{
						if (!string.IsNullOrEmpty(buble))
						{
							txtSeriesBubleSize.Text = "=" + buble;
							OnTxtValueChanged(lblSeriesBubleSizeDisplay, txtSeriesBubleSize.Text, ValueType.Range);
						}
						txtSeriesBubleSize.Tag = buble;
					}
				}
			}
			else
			{
				// A new series starts with the constant array {1} as its values, or with an empty
				// box when IsChartEx is true for the chart. A bubble chart also gets {1} as its
				// sizes.
				txtSeriesValues.Text = ChartSelectDataSource.IsChartEx(_chart) 
					? "" 
					: "={1}";
				OnTxtValueChanged(lblSeriesValuesDisplay, txtSeriesValues.Text, ValueType.Range);
				if (_isBuble)
				{
					txtSeriesBubleSize.Text = "={1}";
					OnTxtValueChanged(lblSeriesBubleSizeDisplay, txtSeriesBubleSize.Text, ValueType.Range);
				}
			}
			txtSeriesName.Focus();
			_designerDialog.CollapseChanged += _designerDialog_CollapseChanged;
		}

		/// <summary>
		/// When the host's collapse state changes, the active box is validated as if it had lost
		/// focus. Sender and args are passed as null, and the handlers do not read them.
		/// </summary>
		private void _designerDialog_CollapseChanged(Object sender, EventArgs e)
		{
			var formulaTextBox = _designerDialog.ActiveTextBox;
			if (formulaTextBox == txtSeriesName)
			{
				TxtSeriesName_LostFocus(null, null);
			}
			else if (formulaTextBox == txtSeriesValues)
			{
				TxtSeriesValues_LostFocus(null, null);
			}
			else if (formulaTextBox == txtSeriesXValues)
			{
				TxtSeriesXValues_LostFocus(null, null);
			}
			else if (formulaTextBox == txtSeriesBubleSize)
			{
				TxtBubleSize_LostFocus(null, null);
			}
		}
	}
}
