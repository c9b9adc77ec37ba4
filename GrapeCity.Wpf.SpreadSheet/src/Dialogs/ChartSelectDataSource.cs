/*
 * Lets the user view and change a chart's source range and its series list while edits apply live
 * to the chart. The constructor snapshots the active chart. On OK, Execute captures the edited
 * state into a Modify command, restores the snapshot, and runs the command through the workbook
 * set's command manager. If the dialog closes without OK, OnClosing restores the snapshot instead.
 * Text changes set _isModified, and ApplyDataRange acts only while it is set, comparing the text
 * against the last applied value kept in txtSelectionRange.Tag. Child dialogs hide this window
 * and, in their Closed handlers, rebuild the series and category lists and show it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet;
using System.Collections.ObjectModel;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls;
using System.Collections.Generic;
using System.Threading;
using GrapeCity.Spreadsheet.Commands;
using SpreadsheetHelper= GrapeCity.Wpf.SpreadSheet.Helper;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	/// <summary>
	/// WPF Designer Chart Select Data Dialog.
	/// </summary>
	partial class ChartSelectDataSource : UserControl, IDialogControl
	{
		/// <summary>
		/// List bound to lstSeries. LoadData replaces it with a fresh instance built from the
		/// chart, so item references do not survive a reload.
		/// </summary>
		private SeriesDataSource _series;
		private BelnoRex _spread;
		private Spreadsheet.Worksheet _worksheet;
		private IChart _chart;
		private ModelessWindow _designerDialog;
		/// <summary>
		/// Snapshot of the chart taken before any edit. It is set to null once restored, so Execute
		/// and OnClosing restore it at most once between them.
		/// </summary>
		private object backupData;
		/// <summary>
		/// Set by both text-change handlers and cleared by LoadData. While false, ApplyDataRange
		/// returns true without touching the chart.
		/// </summary>
		private bool _isModified;
		/// <summary>
		/// Set at the start of OnClosing so a focus loss caused by closing does not reapply the
		/// range.
		/// </summary>
		private bool _inClosing;
		private GrapeCity.Spreadsheet.Drawing.IShape shape;
		/// <summary>
		/// Creates new dialogue
		/// </summary>
		/// <param name="spread">Spreadsheet object</param>
		public ChartSelectDataSource(BelnoRex spread)
		{
			InitializeComponent();
			_spread = spread;
			_worksheet = (Spreadsheet.Worksheet)spread.Workbook.ActiveSheet;
			_chart = spread.Workbook.ActiveChart;
			backupData = UIHelper.BackupCharts(_chart);
			// Expects at least one selected drawing object and keeps the first one, so OnClosing
			// can reselect it.
			shape = _worksheet.Drawing.SelectedDrawingObjects[0];
		}
		void _designerDialog_TextModified(object sender, EventArgs e)
		{
			_isModified = true;
		}

		void TxtSelectionRange_LostFocus(object sender, RoutedEventArgs e)
		{
			// Skips applying while closing, while a formula box is compacted for range picking, or
			// when focus moves to Cancel, so Cancel does not first commit the typed range.
			if (_inClosing) return;
			if(txtSelectionRange.IsCompact ||(_designerDialog.ActiveTextBox != null && _designerDialog.ActiveTextBox.IsCompact))
				return;
			if (Keyboard.FocusedElement == btnCancel) return;
			ApplyDataRange();
		}

		/// <summary>
		/// Returns false only when the text starts with '=' but fails formula validation. The
		/// caller then leaves the dialog open and focus returns to the box. Empty text, or text
		/// without a leading '=', deletes every series. A valid formula is applied with
		/// SetSourceData and the lists are reloaded. reloadData false keeps the user's text in the
		/// box.
		/// </summary>
		private bool ApplyDataRange(bool reloadData = true)
		{
			if (_isModified)
			{
				try
				{
					string text = txtSelectionRange.Text.Trim();
					string tag = txtSelectionRange.Tag as string;
					if (text != tag)
					{
						// Tag is updated before validation. A later call with the same text
						// therefore skips all work, even if that text was rejected.
						txtSelectionRange.Tag = text;
						if (string.IsNullOrEmpty(text) || text[0] != '=')
							RemoveAllSeries();
						else if (EditSeries.CheckIsValidFormula(Window.GetWindow(_spread), _worksheet, null, text, EditSeries.FormulaType.DataRange, _worksheet.WorkbookSet.CalculationEngine.ReferenceStyle == Spreadsheet.ReferenceStyle.A1))
						{
							// The '=' is stripped before SetSourceData. For example,
							// "=Sheet1!$A$1:$C$5" becomes "Sheet1!$A$1:$C$5". A PlotBy of None is
							// passed as null rather than as the enum value.
							text = text.Substring(1);
							_chart.SetSourceData(text, _chart.PlotBy == RowCol.None ? null : _chart.PlotBy);
						}
						else
						{
							// Refocusing is queued on the dispatcher so it runs after the current
							// focus change completes, selecting the bad text for correction.
							Dispatcher.BeginInvoke(new ThreadStart(() =>
							{
								txtSelectionRange.formulaTextBox.Focus();
								txtSelectionRange.SelectAll();
							}));
							return false;
						}

						LoadData(reloadData);
						UpdateButtonState();
					}
				}
				catch (Exception)
				{
					_designerDialog?.Close();
				}
			}
			return true;
		}



		void ChartSelectDataSource_TextChanged(object sender, EventArgs e)
		{
			_isModified = true;
		}

		/// <summary>
		/// Walks from the last index down so each removal leaves the indices still to be visited
		/// unchanged. Every chart series is deleted along with its list entry.
		/// </summary>
		void RemoveAllSeries()
		{
			if (_series != null)
			{
				int count;
				if ((count = _series.Count) > 0)
				{
					for (int i = count - 1; i >= 0; i--)
					{
						SeriesDataSource.SeriesItem item = (SeriesDataSource.SeriesItem)_series[i];
						item.Series.Delete();
						_series.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the box text from the chart's current range with a leading '=', or empty when
		/// the helper gives none. Tag is set to the same value so ApplyDataRange sees no pending
		/// change. The caret is moved to the end of the text.
		/// </summary>
		void LoadDataRange()
		{
			string formula = UIHelper.GetChartDataRange(_chart);
			if (!string.IsNullOrEmpty(formula))
				formula = "=" + formula;
			else formula = string.Empty;

			if (formula != txtSelectionRange.Text)
			{
				txtSelectionRange.Text = formula;
				txtSelectionRange.formulaTextBox.SelectionStart = formula.Length;
			}
			txtSelectionRange.Tag = formula;
			btnSwitchRowColumn.IsEnabled = !string.IsNullOrEmpty(formula);
			// For the listed types the note is always hidden. For other types it is shown only
			// when series exist but the chart reports no single data range.
			switch (_chart.ChartType)
			{
				case ChartType.SunBurst:
				case ChartType.Treemap:
				case ChartType.HistogramClustered:
				case ChartType.BoxWhisker:
				case ChartType.WaterfallChart:
				case ChartType.Funnel:
					lblNote.Visibility = Visibility.Collapsed;
					break;
				default:
					if (string.IsNullOrEmpty(formula) && _series != null && _series.Count > 0)
						lblNote.Visibility = Visibility.Visible;
					else lblNote.Visibility = Visibility.Collapsed;
					break;
			}
		}

		/// <summary>
		/// Clears the modified flag, rebuilds the series list from the chart and selects the first
		/// series if there is one. Pass false to keep the range box text as the user typed it.
		/// </summary>
		void LoadData(bool updateTextRange=true)
		{
			_isModified = false;
			_series = new SeriesDataSource(_chart);

			if (updateTextRange)
				LoadDataRange();

			lstSeries.ItemsSource = _series;
			if (lstSeries.Items.Count > 0)
				lstSeries.SelectedIndex = 0;
		}


		/// <summary>
		/// Derives button states from the chart type and the series list. Switch row/column needs a
		/// non-empty applied range, at least one series and a chart type for which IsChartEx is
		/// false. Hidden-and-empty cells is disabled for every type IsChartEx matches.
		/// </summary>
		void UpdateButtonState()
		{
			bool isChartEx = IsChartEx(_chart);
			btnHiddenAndEmptyCells.IsEnabled = !isChartEx;
			UpdateStateMoveUpDown();
			if (lstSeries.Items.Count > 0)
			{
				btnSwitchRowColumn.IsEnabled = !string.IsNullOrEmpty(txtSelectionRange.Tag as string) && !isChartEx;
				btnEdit.IsEnabled = btnRemove.IsEnabled = true;
			}
			else btnEdit.IsEnabled = btnRemove.IsEnabled = btnSwitchRowColumn.IsEnabled = false;
			UpdateButtonCategoryEditState();
		}

		/// <summary>
		/// True for seven chart types. These types turn off hidden/empty cells, switch row/column
		/// and series reordering.
		/// </summary>
		internal static bool IsChartEx(IChart chart)
		{
			ChartType type = chart.ChartType;
			return type == ChartType.SunBurst
				|| type == ChartType.Treemap
				|| type == ChartType.HistogramClustered
				|| type == ChartType.Pareto
				|| type == ChartType.BoxWhisker
				|| type == ChartType.WaterfallChart
				|| type == ChartType.Funnel;
		}

		/// <summary>
		/// The five XY scatter variants. Category editing is disabled when the selected series has
		/// one of these types.
		/// </summary>
		bool IsXYChart(ChartType type)
		{
			return
				type == ChartType.XYScatter
				|| type == ChartType.XYScatterLines
				|| type == ChartType.XYScatterLinesNoMarkers
				|| type == ChartType.XYScatterSmooth
				|| type == ChartType.XYScatterSmoothNoMarkers;
		}
		void UpdateResource()
		{
			lblSelectionRange.Content = resourceManager.GetString("lblSelectionRange");
			lblNote.Text = resourceManager.GetString("lblNote");
			lblLegend.Content = resourceManager.GetString("lblLegend");
			lblCategory.Content = resourceManager.GetString("lblCategory");
			txtAdd.Text = resourceManager.GetString("txtAdd");
			txtEdit.Text = resourceManager.GetString("txtEdit");
			txtRemove.Text = resourceManager.GetString("txtRemove");
			txtCategoryEdit.Text = resourceManager.GetString("txtCategoryEdit");
			txtSwitch.Text = resourceManager.GetString("btnSwitch");
			btnHiddenAndEmptyCells.Content = resourceManager.GetString("btnHiddenAndEmptyCells");
			btnCancel.Content = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("Cancel");

			btnUp.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("btnUp.Tooltip") };
			btnDown.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("btnDown.Tooltip") };
			btnSwitchRowColumn.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("btnSwitch.Tooltip") };
			btnHiddenAndEmptyCells.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("btnHiddenAndEmptyCells.Tooltip") };

		}
		#region IDialogControl Members

		/// <summary>
		/// Gets control dialog command.
		/// </summary>
		public System.Windows.Input.ICommand Command
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets control dialog value.
		/// </summary>
		public object Value
		{
			get;
			set;
		}
		/// <summary>
		/// Localized strings for this dialog. UpdateResource and the blank series name read from
		/// it.
		/// </summary>
		private System.Resources.ResourceManager resourceManager { get { return UI.ResourceManagers.ChartSelectDataSource; } }


		/// <summary>
		/// Validates control dialog value.
		/// </summary>
		/// <returns>Returns true if value is valid, otherwise false.</returns>
		public bool ValidateValue()
		{
			return true;
		}

		/// <summary>
		/// Execute command any dialogs button OK is clicked.
		/// </summary>
		/// <returns>Returns execution result.</returns>
		public bool Execute()
		{
			// Validation failure returns false before any command is built, so no change is
			// committed.
			if (!ApplyDataRange(false)) 
				return false;
			ChartObject chart = (ChartObject)_chart;
			// The order matters. The edited state is captured into the command first, then the
			// chart is restored to its original snapshot, and then the command manager reapplies
			// the edits. The whole change is therefore recorded as one modification.
			var cmd = Spreadsheet.Charts.ChartCommand.Modify(_chart, UIHelper.BackupCharts(_chart));
			if (backupData != null)
			{
				UIHelper.RestoreChart(_chart, backupData);
				backupData = null;
			}

			Spreadsheet.Worksheet worksheet = (Spreadsheet.Worksheet)(_worksheet);
			Spreadsheet.Commands.CommandResult result = worksheet.WorkbookSet.CommandManager.Execute(cmd, worksheet.Workbook, true);
			return true;
		}
		/// <summary>
		/// Execute operator once dialog is closed.
		/// </summary>
		public void OnClosing()
		{
			// Restores the snapshot only if Execute has not already consumed it, then reselects
			// the shape that was selected when the dialog opened.
			_inClosing = true;
			if (backupData != null)
			{
				UIHelper.RestoreChart(_chart, backupData);
				backupData = null;
			}
			shape.Select(true);
		}
		/// <summary>
		/// Execute operator once dialog is shown
		/// </summary>
		public void OnShown()
		{
			// Clears any spreadsheet tooltip that is showing while the pointer is over the dialog.
			if (IsMouseOver)
			{
				_spread.ShowTooltip(null, null, TooltipType.Others, double.NaN, double.NaN);
			}
			UpdateResource();
			LoadData();
			txtSelectionRange.SelectAll();
			// Tooltips stay visible on disabled buttons so the reason a button is unavailable can
			// still be shown.
			ToolTipService.SetShowOnDisabled(btnUp, true);
			ToolTipService.SetShowOnDisabled(btnDown, true);
			ToolTipService.SetShowOnDisabled(btnSwitchRowColumn, true);
			ToolTipService.SetShowOnDisabled(btnHiddenAndEmptyCells, true);
			UpdateButtonState();

			txtSelectionRange.FormulaAsRelative = false;
			txtSelectionRange.IncludeReferenceSource = true;
			txtSelectionRange.CanChangeReferenceSource = true;
			txtSelectionRange.IsAppendingMode = true;

			this.txtSelectionRange.Focus();
			// These handlers are attached here rather than in the constructor because
			// _designerDialog is set only by AttachToDialogWindow, which must run before OnShown.
			txtSelectionRange.LostFocus += new RoutedEventHandler(TxtSelectionRange_LostFocus);

			_designerDialog.TextModified += new EventHandler(_designerDialog_TextModified);
			_designerDialog.CollapseChanged += _designerDialog_CollapseChanged;
		}

		/// <summary>
		/// Collapsing or expanding the window commits the typed range without rewriting the box
		/// text.
		/// </summary>
		private void _designerDialog_CollapseChanged(object sender, EventArgs e)
		{
			this.ApplyDataRange(false);
		}

		#endregion


		/// <summary>
		/// The host must be a ModelessWindow, or the cast throws. Size is fixed at 600 by 330 and
		/// also set as the minimum, with content sizing turned off.
		/// </summary>
		void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
		{
			_designerDialog = (ModelessWindow)dialog;
			dialog.Title = resourceManager.GetString("Title");
			dialog.Width = dialog.MinWidth = 600;
			dialog.Height = dialog.MinHeight = 330;
			dialog.SizeToContent = SizeToContent.Manual;
		}

		void UpdateLabelNote()
		{
			lblNote.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Every child-dialog button follows the same pattern: restore hit testing, hide this
		/// window, then show the child. Its Closed handler caches hit testing and shows this window
		/// again.
		/// </summary>
		void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			_designerDialog.RestoreWindowHitTest();
			HideParentDialog();
			// A null series asks the editor to create a new series rather than edit one.
			var dlg = BuiltInDialogs.EditSeries(_spread, _chart, null);
			if (dlg != null)
			{
				((Window)dlg).Closed += ChartSelectDataSourceAdd_Closed;
				dlg.Show(double.NaN,double.NaN); 
			}
		}

		/// <summary>
		/// On OK the returned series is appended and selected as the last item. The range text is
		/// refreshed because adding a series can change the chart's range.
		/// </summary>
		void ChartSelectDataSourceAdd_Closed(object sender, EventArgs e)
		{
			ModelessWindow w = sender as ModelessWindow;
			if (w != null && w.IsOkay && w.DialogControl.Value != null)
			{
				ISeries series = (ISeries)w.DialogControl.Value;
				_series.Add(new SeriesDataSource.SeriesItem(series, true));
				LoadDataRange();
				lstSeries.SelectedIndex = _series.Count - 1;
				UpdateCategoryList();
				UpdateButtonState();
			}
			((Window)sender).Closed -= ChartSelectDataSourceAdd_Closed;
			_designerDialog.CacheWindowHitTest();
			ShowParentDialog();
		}


		void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			_designerDialog.RestoreWindowHitTest();
			HideParentDialog();
			// Assumes a selected item. The Edit button is enabled only while the list has items,
			// and LoadData selects index 0.
			SeriesDataSource.SeriesItem item = lstSeries.SelectedItem as SeriesDataSource.SeriesItem;
			var dlg = BuiltInDialogs.EditSeries(_spread, _chart, item.Series);
			if (dlg != null)
			{
				((Window)dlg).Closed += ChartSelectDataSourceEdit_Closed;
				dlg.Show(double.NaN, double.NaN); 
			}
		}
		void ChartSelectDataSourceEdit_Closed(object sender, EventArgs e)
		{
			ModelessWindow w = sender as ModelessWindow;
			if (w != null && w.IsOkay && w.DialogControl.Value != null)
			{
				ISeries series = (ISeries)w.DialogControl.Value;

				SeriesDataSource.SeriesItem item = lstSeries.SelectedItem as SeriesDataSource.SeriesItem;
				// A null series name shows the localized blank-series text.
				item.Text = series.Name == null ? resourceManager.GetString("Chart.BlankSeries")  : series.Name ;

				LoadDataRange();
				UpdateCategoryList();
				UpdateButtonState();
			}

			((Window)sender).Closed -= ChartSelectDataSourceAdd_Closed;
			_designerDialog.CacheWindowHitTest();
			ShowParentDialog();
		}

		/// <summary>
		/// The series is removed from the list and deleted from the chart. Selection stays at the
		/// same index, or falls back to the last item. For example, removing index 2 of 3 leaves 2
		/// items and selects index 1.
		/// </summary>
		void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SeriesDataSource.SeriesItem item = lstSeries.SelectedItem as SeriesDataSource.SeriesItem;
				if (item != null)
				{
					int index = lstSeries.SelectedIndex;
					_series.Remove(item);
					item.Series.Delete();
					if (_series.Count > 0)
					{
						if (_series.Count > index)
							lstSeries.SelectedIndex = index;
						else lstSeries.SelectedIndex = _series.Count - 1;
					}
					LoadDataRange();
					UpdateCategoryList();
					UpdateButtonState();
				}
			}
			catch (Exception)
			{
				_designerDialog?.Close();
			}
		}

		/// <summary>
		/// Swaps the selected item with the one above and lowers its PlotOrder by one. For example,
		/// moving index 2 selects index 1. The note is shown unconditionally before the move.
		/// </summary>
		void btnUp_Click(object sender, RoutedEventArgs e)
		{
			UpdateLabelNote();
			try
			{
				if (lstSeries.SelectedIndex > 0)
				{
					int index = lstSeries.SelectedIndex;
					SeriesDataSource.SeriesItem item = (SeriesDataSource.SeriesItem)_series[index];
					_series[index] = _series[index - 1];
					_series[index - 1] = item;
					lstSeries.SelectedIndex = index - 1;
					item.Series.PlotOrder--;
				}
				LoadDataRange();
				UpdateCategoryList();
				UpdateButtonState();
			}
			catch (Exception)
			{
				_designerDialog?.Close();
			}
		}

		/// <summary>
		/// Mirror of moving up. The item swaps with the one below, its PlotOrder rises by one and
		/// selection follows it.
		/// </summary>
		void btnDown_Click(object sender, RoutedEventArgs e)
		{
			UpdateLabelNote();
			try
			{
				if (lstSeries.SelectedIndex < lstSeries.Items.Count - 1)
				{
					int index = lstSeries.SelectedIndex;
					SeriesDataSource.SeriesItem item = (SeriesDataSource.SeriesItem)_series[index];
					_series[index] = _series[index + 1];
					_series[index + 1] = item;
					lstSeries.SelectedIndex = index + 1;
					item.Series.PlotOrder++;
				}
				LoadDataRange();
				UpdateCategoryList();
				UpdateButtonState();
			}
			catch (Exception)
			{
				_designerDialog?.Close();
			}
		}

		/// <summary>
		/// Edits the labels of the series the category list was built for, which is the series
		/// selected when the list was last refreshed.
		/// </summary>
		void btnCategoryEdit_Click(object sender, RoutedEventArgs e)
		{
			_designerDialog.RestoreWindowHitTest();
			HideParentDialog();
			CategoryDataSource category = lstCategorys.ItemsSource as CategoryDataSource;
			if (category != null)
			{
				var dlg = BuiltInDialogs.AxisLabels(_spread, _chart, category._series);
				if (dlg != null)
				{
					((Window)dlg).Closed += ChartSelectDataSourceCategoryEdit_Closed;
					dlg.Show(double.NaN,double.NaN); 
				}
			}
		}
		void ChartSelectDataSourceCategoryEdit_Closed(object sender, EventArgs e)
		{
			ModelessWindow w = sender as ModelessWindow;
			if (w != null && w.IsOkay && w.DialogControl.Value != null)
			{
				// The category list is rebuilt from the series the axis-labels dialog returns.
				lstCategorys.ItemsSource = new CategoryDataSource(_chart, (ISeries)w.DialogControl.Value);
				LoadDataRange();
			}
			((Window)sender).Closed -= ChartSelectDataSourceAdd_Closed;
			_designerDialog.CacheWindowHitTest();
			ShowParentDialog();
		}


		/// <summary>
		/// OK and Cancel forward to the host window's own button handlers, so validation and
		/// closing run through Execute and OnClosing.
		/// </summary>
		void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this._designerDialog.buttonOk_Click(sender, e);
		}

		void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this._designerDialog.buttonCancel_Click(sender, e);
		}

		void btnHiddenEmptyCells_Click(object sender, RoutedEventArgs e)
		{
			_designerDialog.RestoreWindowHitTest();
			HideParentDialog();
			var dlg = BuiltInDialogs.HiddenAndEmptyCell(_spread, _chart);
			if(dlg != null)
			{
				((Window) dlg).Closed += HiddenAndEmptyCell_Closed;
				dlg.Show(double.NaN,double.NaN);
			}
		}

		/// <summary>
		/// Any OK here reloads both the series list and the range text, then the category list and
		/// button states.
		/// </summary>
		void HiddenAndEmptyCell_Closed(object sender, EventArgs e)
		{
			ModelessWindow w = sender as ModelessWindow;
			if (w != null && w.IsOkay )
			{
				LoadData();
				UpdateCategoryList();
				UpdateButtonState();
			}
			((Window)sender).Closed -= HiddenAndEmptyCell_Closed;
			_designerDialog.CacheWindowHitTest();
			ShowParentDialog();
		}


		/// <summary>
		/// The switch command is executed directly against the workbook, so it becomes part of the
		/// live edits that Execute later captures. LoadData(false) keeps the box text.
		/// </summary>
		void btnSwitchRowColumn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Command cmd = Spreadsheet.Charts.ChartCommand.SwitchRowColumn(_chart);
				cmd.Execute((Spreadsheet.Workbook)_spread.Workbook);
				LoadData(false);
                UpdateButtonState();
			}
			catch (Exception)
			{
				_designerDialog?.Close();
			}
		}

		/// <summary>
		/// Hides the nearest ModelessWindow ancestor, if any. ShowParentDialog shows it again after
		/// a child dialog closes.
		/// </summary>
		void HideParentDialog()
		{
			ModelessWindow w = SpreadsheetHelper.FindFirstVisualParent<ModelessWindow>(this);
			if (w != null)
				w.Hide();
		}


		void ShowParentDialog()
		{
			ModelessWindow w = SpreadsheetHelper.FindFirstVisualParent<ModelessWindow>(this);
			if (w != null)
				w.Show();
		}

		/// <summary>
		/// Moving requires at least two series and a type for which IsChartEx is false. For
		/// example, with 3 items and index 0 selected, Up is disabled and Down is enabled.
		/// </summary>
		void UpdateStateMoveUpDown()
		{
			if (lstSeries.Items.Count > 1)
			{
				bool isChartEx = IsChartEx(_chart);
				btnUp.IsEnabled = !isChartEx && !(lstSeries.SelectedIndex < 1);
				btnDown.IsEnabled = !isChartEx && lstSeries.SelectedIndex < lstSeries.Items.Count - 1;
			}
			else
			{
				btnDown.IsEnabled = btnUp.IsEnabled = false;
			}
		}
		/// <summary>
		/// Rebuilds the category list for the selected series, or clears it when nothing is
		/// selected.
		/// </summary>
		void UpdateCategoryList()
		{
			SeriesDataSource.SeriesItem item = lstSeries.SelectedItem as SeriesDataSource.SeriesItem;
			if (item != null)
			{
				lstCategorys.ItemsSource = new CategoryDataSource(_chart, item.Series);
			}
			else
			{
				lstCategorys.ItemsSource = null;
			}
		}

		void UpdateButtonCategoryEditState()
		{
			SeriesDataSource.SeriesItem item = lstSeries.SelectedItem as SeriesDataSource.SeriesItem;
			btnCategoryEdit.IsEnabled = item != null && !IsXYChart(item.Series.ChartType);
		}

		/// <summary>
		/// Selection changes refresh the move buttons, category edit state and category list, but
		/// not the other buttons.
		/// </summary>
		private void lstSeries_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateStateMoveUpDown();
			UpdateButtonCategoryEditState();
			UpdateCategoryList();
		}

		/// <summary>
		/// Collects every visible series across all chart groups in group order. Pareto series not
		/// on the primary axis are skipped, so only the primary series of a Pareto chart is listed.
		/// </summary>
		sealed class SeriesDataSource : ObservableCollection<CheckBoxListViewItem>
		{
			public SeriesDataSource(IChart chart)
			{
				ChartObject chartObject = (ChartObject)chart;

				bool referenceStyle = chartObject.WorksheetDrawing.Worksheet.WorkbookSet.CalculationEngine.ReferenceStyle == GrapeCity.Spreadsheet.ReferenceStyle.A1;

				IChartGroups chartGroups = chart.ChartGroups;
				int i = 0, count = chartGroups.Count;
				for (; i < count; i++)
				{
					IChartGroup group = chartGroups[i];
					for (int j = 0, n = group.Series.Count; j < n; j++)
					{
						ISeries series = group.Series[j];
						if (series.Visible)
						{
							if (series.ChartType == ChartType.Pareto && series.AxisGroup != AxisGroup.Primary)
								continue;

							this.Add(new SeriesItem(series, true));
						}
					}
				}
			}
			internal class SeriesItem : CheckBoxListViewItem
			{
				private ISeries _series;
				/// <summary>
				/// The display name falls back to the localized blank-series text when the series
				/// name is null or empty.
				/// </summary>
				public SeriesItem(ISeries series,bool visible):base(GetDisplaySeriesName(series),visible)
				{
					_series = series;
				}

				private static string GetDisplaySeriesName(ISeries series)
				{
					var name = series.Name;

					if (string.IsNullOrEmpty(name))
					{
						name = UI.ResourceManagers.ChartSelectDataSource.GetString("Chart.BlankSeries");
					}
					return name;
				}

				public ISeries Series
				{
					get { return _series; }
				}
			}
		}
		/// <summary>
		/// Category labels for one series, using the category axis of that series' axis group. The
		/// helper is called with 50. If it returns an empty array, the labels fall back to 1-based
		/// numbers for each series value, so 3 values give "1", "2" and "3". If it returns null,
		/// the list stays empty.
		/// </summary>
		internal sealed class CategoryDataSource : ObservableCollection<CheckBoxListViewItem>
		{
			internal IChart _chart;
			internal ISeries _series;
			internal IAxis _axis;
			public CategoryDataSource(IChart chart, ISeries series)
			{
				_series = series;
				_chart = chart;
				IAxis axis = chart.Axes[AxisType.Category, series.AxisGroup];
				_axis = axis;
				bool isCellRefence;
				
				var dataSource = UIHelper.GetChartCategoryItems(chart, series, 50, out isCellRefence);
				var values = dataSource.Item2;
				if (values != null)
				{
					int count = values.Length;
					if (count > 0)
					{
						int i = 0;
						for (; i < count; i++)
						{
							this.Add(new CategoryItem(values[i].Item1, values[i].Item2, values[i].Item3));
						}
					}
					else
					{
						double[] d = series.Values;
						if (d != null)
							for (int i = 0, l = d.Length; i < l; i++)
								this.Add(new CategoryItem(i, (i + 1).ToString(), true));
					}
				}
			}
			internal class CategoryItem : CheckBoxListViewItem
			{
				private int _index;
				public CategoryItem(int index, string name, bool visible) : base(name, visible)
				{
					_index = index;
				}
			}
		}
	}
}
