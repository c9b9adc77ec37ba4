/*
 * Provides the dialog content that edits the category (axis label) range of a chart series.
 * OnShown loads the series' X-values formula in A1 or R1C1 form, remembers it in the text box's
 * Tag and shows a preview. Losing focus and collapsing the dialog both trigger validation. Execute
 * validates again and turns plain text into an array-constant formula. It writes the formula only
 * if it changed: to the category axis when the series' axis group has one, otherwise to the
 * series' X values. AttachToDialogWindow must run before OnShown, which subscribes to the dialog.
 */
using System;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Wpf.SpreadSheet.UI;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal partial class AxisLabels : System.Windows.Controls.UserControl, IDialogControl
	{
		/// <summary>
		/// Set in AttachToDialogWindow; validation and the focus checks depend on it.
		/// </summary>
		private ModelessWindow _designerDialog;
		private GrapeCity.Spreadsheet.Charts.ISeries _series;
		private GrapeCity.Spreadsheet.Charts.IChart _chart;
		/// <summary>
		/// Read once in the constructor and used to pick A1 or R1C1 formula properties everywhere.
		/// </summary>
		private bool _isA1Reference;
		/// <summary>
		/// Set by OnClosing so that focus lost while the dialog closes does not start validation.
		/// </summary>
		private bool _inClosing;

		public AxisLabels(GrapeCity.Spreadsheet.Charts.IChart chart, GrapeCity.Spreadsheet.Charts.ISeries series)
		{
			InitializeComponent();
			this._series = series;
			this._chart = chart;
			txtSeriesName.FormulaAsRelative = false;
			txtSeriesName.IncludeReferenceSource = true;
			txtSeriesName.CanChangeReferenceSource = true;
			txtSeriesName.IsAppendingMode = true;

			UpdateResource();
			ChartObject chartObj = (ChartObject)chart;
			this._isA1Reference = chartObj.WorksheetDrawing.Worksheet.WorkbookSet.CalculationEngine.ReferenceStyle == GrapeCity.Spreadsheet.ReferenceStyle.A1;
		}

		/// <summary>
		/// Validation is skipped during closing, while the active text box is compact, and when
		/// focus moved to Cancel, so cancelling is not interrupted by a forced refocus.
		/// </summary>
		void FormulaTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (this._inClosing || (this._designerDialog.ActiveTextBox != null && this._designerDialog.ActiveTextBox.IsCompact))
			{
				return;
			}
			if (Keyboard.FocusedElement == this._designerDialog.buttonCancel)
			{
				return;
			}
			IsValidformula();
		}

		/// <summary>
		/// Empty text counts as valid. Plain text such as abc is checked as ={"abc"}. On failure,
		/// the refocus and select-all are queued through the Dispatcher so they run after the
		/// current focus change finishes, and false is returned.
		/// </summary>
		private bool IsValidformula(bool updateState = true)
		{
			ChartObject chartObj = (ChartObject)this._chart;
			Worksheet curSheet = chartObj.WorksheetDrawing.Worksheet.Workbook.ActiveSheet;
			string formulaText = txtSeriesName.Text;
			if (!string.IsNullOrEmpty(formulaText) && !formulaText.StartsWith("="))
				formulaText = "={\"" + formulaText + "\"}";
			if (string.IsNullOrEmpty(formulaText) 
				|| ((EditSeries.CheckIsValidFormula(this._designerDialog, curSheet, null, formulaText, EditSeries.FormulaType.CategoryName, curSheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1)))
				)
			{
				if (updateState)
					UpdateLableState();
			}
			else
			{
				this.Dispatcher.BeginInvoke(new ThreadStart(
					() =>
					{
						this.txtSeriesName.formulaTextBox.Focus();
						txtSeriesName.SelectAll();
					}
				));
				return false;
			}
			return true;
		}

		/// <summary>
		/// A formula such as =Sheet1!A1:A3 has its '=' removed and is evaluated to text for the
		/// preview, while plain text is shown as typed, both after "= ". Empty input shows the gray
		/// SelectRange prompt and disables the label.
		/// </summary>
		private void UpdateLableState()
		{
			string selText = txtSeriesName.Text.Trim();
			ChartObject chartObj = (ChartObject)this._chart;

			if (!string.IsNullOrEmpty(selText))
			{
				string result;
				if (selText.StartsWith("="))
				{
					selText = selText.Substring(1);
					EditSeries.TryGetValueFromFormula(selText, chartObj.WorksheetDrawing.Worksheet, ValueType.Text, out result, 5, this._isA1Reference);
				}
				else
				{
					result = selText;
				}
				if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(result))
				{
					// Carriage returns and line feeds in the result are replaced with '\0' before
					// display.
					result = result.Replace('\r', '\0').Replace('\n', '\0');
				}
				this.lblAxisLabelRangeDisplay.Text = "= " + result;
				this.lblAxisLabelRangeDisplay.Foreground = new SolidColorBrush(Colors.Black);
			}
			else
			{
				this.lblAxisLabelRangeDisplay.Text = this.resourceManager.GetString("SelectRange");
				this.lblAxisLabelRangeDisplay.IsEnabled = false;
				this.lblAxisLabelRangeDisplay.Foreground = new SolidColorBrush(Colors.Gray);
			}
		}


		private void UpdateResource()
		{
			this.lblAxisLabelRange.Content = resourceManager.GetString("lblAxisLabelRange");
		}

		private ResourceManager resourceManager => ResourceManagers.ChartSelectDataSource;

		private ResourceManager spreadContextMenuResourceManager => ResourceManagers.SpreadContextMenu;

		public ICommand Command
		{
			get;
			set;
		}

		public object Value
		{
			get;
			set;
		}

		/// <summary>
		/// Always passes; the real check happens in Execute.
		/// </summary>
		public bool ValidateValue()
		{
			return true;
		}

		/// <summary>
		/// Input "abc" becomes {"abc"} and "=Sheet1!$A$1:$A$3" becomes Sheet1!$A$1:$A$3. The result
		/// is compared with the formula stored in Tag at OnShown; if they are equal, or both are
		/// empty, nothing is written. True is still returned, and Value is set to the series only
		/// when a write happens.
		/// </summary>
		public bool Execute()
		{
			if (!IsValidformula())
				return false;
			string formulaText1 = txtSeriesName.Text.Trim();
			if (!string.IsNullOrEmpty(formulaText1) && !formulaText1.StartsWith("="))
				formulaText1 = "={\"" + formulaText1 + "\"}";
			if (!string.IsNullOrEmpty(formulaText1) && formulaText1.StartsWith("="))
				formulaText1 = formulaText1.Substring(1);
			if (formulaText1 != this.txtSeriesName.Tag as string)
			{
				if (!string.IsNullOrEmpty(formulaText1) || !string.IsNullOrEmpty(this.txtSeriesName.Tag as string))
				{
					// A category axis for the series' own axis group takes the formula as its
					// category names; without one, the series' X values are set.
					IAxis axis = this._chart.Axes[AxisType.Category, this._series.AxisGroup];
					if (axis == null)
					{
						if (this._isA1Reference)
						{
							this._series.XValuesFormula = formulaText1;
						}
						else
						{
							this._series.XValuesFormulaR1C1 = formulaText1;
						}
					}
					else
					{
						if (this._isA1Reference)
						{
							axis.CategoryNamesFormula = formulaText1;
						}
						else
						{
							axis.CategoryNamesFormulaR1C1 = formulaText1;
						}
					}
					this.Value = this._series;
				}
			}
			return true;
		}

		public void OnClosing()
		{
			this._inClosing = true;
		}

		public void OnShown()
		{
			string formulaText = this._isA1Reference ? this._series.XValuesFormula : this._series.XValuesFormulaR1C1;
			if (!string.IsNullOrEmpty(formulaText))
			{
				txtSeriesName.Text = "=" + formulaText;
				txtSeriesName.SelectAll();
			}
			// Tag keeps the original formula without '=' so Execute can detect whether anything
			// changed.
			this.txtSeriesName.Tag = formulaText;
			UpdateLableState();
			// These subscriptions need _designerDialog, so AttachToDialogWindow must already have
			// run.
			this._designerDialog.CollapseChanged += new EventHandler(_designerDialog_CollapseChanged);
			this.txtSeriesName.formulaTextBox.LostFocus += new RoutedEventHandler(FormulaTextBox_LostFocus);
			this.txtSeriesName.Focus();
		}

		/// <summary>
		/// Reuses the focus-loss path, including its skip conditions, whenever the dialog collapses
		/// or expands.
		/// </summary>
		void _designerDialog_CollapseChanged(object sender, EventArgs e)
		{
			FormulaTextBox_LostFocus(null, null);
		}

		void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
		{
			// A dialog that is not a ModelessWindow makes this cast throw InvalidCastException.
			this._designerDialog = (ModelessWindow)dialog;
			dialog.Title = resourceManager.GetString("AxisLabel_Title");
			lblAxisLabelRangeDisplay.Text = resourceManager.GetString("SelectRange");
			lblAxisLabelRangeDisplay.Foreground = new SolidColorBrush(Colors.Gray);
		}
	}
}
