/*
 * Input, focus, clipboard and layout handling for the BelnoRex spreadsheet control: keyboard, text
 * and wheel events are turned into cell editing, undo/redo, zooming and scrolling on the active
 * sheet, with the resulting redraw requests fanned out to every viewport pane. Several handlers
 * share control-wide state, such as the pending new-row data, the leftover wheel delta, the
 * tooltip and the lazily created clipboard monitor. Most paths return early until ControlsCreated
 * is true. BeforeActiveSheetChange and AfterActiveSheetChange must bracket a sheet switch so that
 * new-row state is saved to the old sheet and restored from the new one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Rect = System.Windows.Rect;

namespace GrapeCity.Wpf.SpreadSheet
{
	public partial class BelnoRex : Control, GenericAdorner<ResizingLine>.IAdornerLayout, IBackgroundHoverManager

	{
		/// <summary>
		/// Clears the shape selection of the active pane's shapes layer, and only when the active
		/// sheet reports selected drawing objects, so cell selection is left alone otherwise.
		/// </summary>
		public void DeActiveShapes()
		{
			Worksheet sheet = ActiveSheet;
			if (ControlsCreated)
			{
				if (sheet.Drawing.ContainsSelectedDrawingObjects)
				{
					int viewRow, viewColumn;
					sheet.LayoutManager.GetActivePane(out viewRow, out viewColumn);
					var pane = _panes[viewRow, viewColumn] as SpreadsheetPane;
					ShapesLayer shapesLayer = pane.Viewport.ShapesLayer;
					shapesLayer.DeselectAll();
				}
			}
		}

		/// <summary>
		/// Builds a workbook set holding one new workbook, makes it this control's workbook and
		/// registers a WpfUIManager with the set so shape changes and similar notifications reach
		/// the control.
		/// </summary>
		private void InitializeWorkbook()
		{
			var workbookSet = WpfFactory.CreateWorkbookSet(null);
			var workbook = (WpfWorkbook)workbookSet.Workbooks.Add();
			WorkbookInternal = workbook;
			var uimanager = new WpfUIManager();
			workbookSet.RegisterUIManager(uimanager);
		}

		/// <summary>
		/// Handles a shape change from the UI manager: any real change (Type other than None) hides
		/// the drag-fill button, and the event is then forwarded to every pane in the row-by-column
		/// viewport grid.
		/// </summary>
		internal void WpfUIManager_ShapeChanged(ShapeEventArgs e)
		{
			if (!ControlsCreated)
				return;

			if (e.Type != GrapeCity.Spreadsheet.Drawing.ShapeChangeType.None)
			{
				HideDragFillButton();
			}

			for (int r = 0; r < RowViewportCount; r++)
			{
				for (int c = 0; c < ColumnViewportCount; c++)
				{
					var pane = GetPane(r, c) as SpreadsheetPane;
					pane.DrawingObjectChanged(e);
				}
			}

		}

		/// <summary>
		/// Any clipboard update ends the copy highlight of the worksheet being copied; false is
		/// passed through to StopClipboardCopyingWorksheet.
		/// </summary>
		private void ClipboardMonitor_ClipboardUpdate(object sender, EventArgs e)
		{
			ClipboardMonitor monitor = (ClipboardMonitor)sender;
			StopClipboardCopyingWorksheet(false);
		}
		/// <summary>
		/// Creates the monitor lazily and caches it in _clipboardMonitor. It needs a hosting
		/// Window, so it returns null while the control is not in a window, and callers must allow
		/// for that.
		/// </summary>
		internal ClipboardMonitor GetOrCreateClipboardMonitor()
		{
			ClipboardMonitor monitor = _clipboardMonitor;
			if (monitor == null)
			{
				var window = Window.GetWindow(this);
				if (window != null)
				{
					monitor = new ClipboardMonitor(window);
					monitor.ClipboardUpdate += this.ClipboardMonitor_ClipboardUpdate;
					_clipboardMonitor = monitor;
				}
			}

			return monitor;
		}
		internal void StartMonitoringClipboard()
		{
			var monitor = GetOrCreateClipboardMonitor();
			monitor?.Start();
		}
		/// <summary>
		/// A copying range without a worksheet means the copy came from another workbook in the
		/// set, so the request is handed to that workbook's control. Otherwise the monitor is
		/// stopped and dropped unless _externalUsed is set, and the next start builds a fresh one.
		/// </summary>
		internal void StopMonitoringClipboard()
		{
			if (WorkbookInternal.CopyingRanges[0].Worksheet == null) 
			{

				if ((WorkbookInternal.WorkbookSet.CopyingWorkbook as WpfWorkbook) is WpfWorkbook wpfWorkbook)
				{
					wpfWorkbook.Spread.StopMonitoringClipboard();
				}

			}
			else
			{
				var monitor = _clipboardMonitor;
				if (monitor != null && !monitor._externalUsed)
				{
					monitor.Stop();
					_clipboardMonitor = null;
				}
			}
		}
		/// <summary>
		/// Paints only the background rectangle over the full actual size; before the controls are
		/// created nothing is drawn.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (ControlsCreated)
			{
				drawingContext.DrawRectangle(this.Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
			}

		}
		/// <summary>
		/// Brush built from the workbook's Normal style fill; refreshed by UpdateThemeSettings.
		/// </summary>
		internal System.Windows.Media.Brush NormalStyleBrush { get; private set; }

		/// <summary>
		/// Does nothing without a workbook. Otherwise rebuilds NormalStyleBrush from the Normal
		/// style fill and, once the tab strip exists, resets its font.
		/// </summary>
		private void UpdateThemeSettings()
		{
			GrapeCity.Spreadsheet.Workbook workbook = WorkbookInternal;
			if (workbook != null)
			{
				var fill = workbook.Styles.NormalStyle.Fill;
				this.NormalStyleBrush = this.SharedObjects.GetBrush(ref fill);

				if (_tabStrip != null)
				{
					this.SetTabStripFont(_tabStrip);
				}
			}
		}

		/// <summary>
		/// Resolves the workbook theme's minor font to a concrete name for the tab strip and sets a
		/// fixed 10-point size converted to device units by PaintingContext.
		/// </summary>
		private void SetTabStripFont(TabStrip tabStrip)
		{
			Workbook workbook = this.WorkbookInternal;
			var themeFont = GrapeCity.Spreadsheet.Font.Empty;
			themeFont.ThemeFont = ThemeFont.Minor;
			workbook.Theme.GetRenderFont(workbook, ref themeFont);
			tabStrip.FontFamily = new System.Windows.Media.FontFamily(themeFont.Name);
			tabStrip.FontSize = PaintingContext.GetFontSizeFromPoints(10d);
		}

		/// <summary>
		/// Shared objects are refreshed first so the brush lookup in UpdateThemeSettings uses the
		/// new theme.
		/// </summary>
		internal void OnThemeChanged()
		{
			this.SharedObjects.OnThemeChanged();
			this.UpdateThemeSettings();
		}

		/// <summary>
		/// Records the widths of columns 0 and 2 and the whole bottom grid at drag start; DragDelta
		/// reads this tuple from Tag and DragCompleted clears it.
		/// </summary>
		private void TabStripGridSplitter_DragStarted(object sender,
			DragStartedEventArgs e)
		{
			GridSplitter splitter = _tabStripGridSplitter;
			splitter.Tag = new Tuple<double, double, double>(
				_bottomGrid.ColumnDefinitions[0].ActualWidth,
				_bottomGrid.ColumnDefinitions[2].ActualWidth,
				// ActualWidth
				_bottomGrid.ActualWidth);
		}
		private void TabStripGridSplitter_DragCompleted(object sender,
			DragCompletedEventArgs e)
		{
			_tabStripGridSplitter.Tag = null;
		}
		/// <summary>
		/// Moves width between the tab strip column (0) and the scroll bar column (2); column 1
		/// keeps its width. A negative result is pushed onto the other column, and the sum is
		/// capped at the grid width recorded at drag start. Example: widths 300, 20, 200 in a 520
		/// grid, dragged +250: width0 550, width2 -50, so width0 500 and width2 0, total 520.
		/// Afterwards the tab ratio is saved and each horizontal scroll bar is resynchronised with
		/// the bottom pane row.
		/// </summary>
		private void TabStripGridSplitter_DragDelta(object sender,
			DragDeltaEventArgs e)
		{
			Workbook workbook = WorkbookInternal;
			if (ControlsCreated && workbook.ShowHorizontalScroll)
			{
				Tuple<double, double, double> initial =
					(Tuple<double, double, double>)_tabStripGridSplitter.Tag;
				double width0 = _bottomGrid.ColumnDefinitions[0].ActualWidth;
				if (width0 - e.HorizontalChange != initial.Item1)
				{
					width0 += e.HorizontalChange;
					double width2 = _bottomGrid.ColumnDefinitions[2].ActualWidth
						- e.HorizontalChange;
					if (width2 < 0)
					{
						width0 -= width2;
						width2 = 0;
					}
					else if (width0 < 0)
					{
						width2 -= width0;
						width0 = 0;
					}
					double gridWidth = initial.Item3;
					double width1 = _bottomGrid.ColumnDefinitions[1].ActualWidth;
					if (width0 + width1 + width2 > gridWidth)
					{
						if (width2 == 0)
						{
							width0 = gridWidth - width1;
						}
						else
						{
							width0 = 0;
							width2 = gridWidth - width1;
						}
					}
					_bottomGrid.ColumnDefinitions[0].Width = new GridLength(width0);
					_bottomGrid.ColumnDefinitions[2].Width = new GridLength(width2);
				}
				UpdateSheetTabRatio();
				var sheet = workbook.ActiveSheet;
				int viewRow = sheet.LayoutManager.GetVerticalPaneCount() - 1;
				int count = sheet.LayoutManager.GetHorizontalPaneCount();
				for (int viewColumn = 0; viewColumn < count; viewColumn++)
				{
					var scrollBar = this._horizontalScrollBars?[viewColumn];
					if (scrollBar != null)
					{
						var pane = (SpreadsheetPane)GetPane(viewRow, viewColumn);
						if (pane != null)
						{
							this.SynchronizeScrollBar(viewColumn,
								pane.Viewport.ActualWidth, true);
						}
					}
				}
			}
			else
				UpdateSheetTabRatio();
		}

		/// <summary>
		/// Stores the tab strip's share of the space shared with the scroll bar; widths 300 and 200
		/// give 0.6.
		/// </summary>
		private void UpdateSheetTabRatio()
		{
			Workbook workbook = this.WorkbookInternal;
			GridLength width0 = this._bottomGrid.ColumnDefinitions[0].Width;
			GridLength width2 = this._bottomGrid.ColumnDefinitions[2].Width;
			workbook.SheetTabRatio = width0.Value / (width0.Value + width2.Value);
		}

		/// <summary>
		/// Receiving focus ends cell editing in any other control bound to a workbook of the same
		/// set. If that edit refuses to stop, the event is marked handled; the other control's
		/// working sheet is then reactivated if it is not already active.
		/// </summary>
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			var set = WorkbookInternal.WorkbookSet;
			foreach (Workbook workbook in set.Workbooks)
			{
				if (workbook is WpfWorkbook wpfWorkbook)
				{
					var spread = wpfWorkbook.Spread;
					if (spread != this && spread != null && spread.IsEditing)
					{
						if (spread.StopCellEditing(false, false, false, false, false, false, true) == StopEditingResult.Cancel)
							e.Handled = true;

						var sheet = spread.WorkingWorksheet;
						if (sheet != null && sheet != spread.ActiveSheet)
							sheet.Activate();
					}
				}
			}
			base.OnGotFocus(e);
		}
		/// <summary>
		/// Deferred at ContextIdle so it runs after pending layout and input work. It refreshes the
		/// active pane state, moves focus into the editing control unless the formula bar holds
		/// focus or an open drop-down owns it, and reshows the tooltip where allowed.
		/// </summary>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			this.Dispatcher.BeginInvoke(() =>
			{
				var pane = GetActivePane() as SpreadsheetPane;
				if (pane != null)
				{
					pane.UpdateActivePaneState();
				}
				var control = this.EditingControl;
				if (control != null)
				{
					var formulaBar = FormulaBar;
					if (formulaBar == null || !formulaBar.IsKeyboardFocusWithin)
					{
						if (!control.IsKeyboardFocusWithin)
						{
							var dropHost = control as IAllowDropDownElement;
							if (dropHost == null || dropHost.IsDropDownOpened == false)
								control.Focus();
						}
					}
				}

                if (this.ShouldReShowTooltip)
                {
                    this.ReShowTooltip();
                }


			}, DispatcherPriority.ContextIdle);
		}

		/// <summary>
		/// False only for chart element tooltips, which are left closed after focus returns.
		/// </summary>
		internal bool ShouldReShowTooltip
		{
			get
			{
				return (this._tooltipType != TooltipType.ChartElement);
			}
		}

		/// <summary>
		/// Hides tooltips when focus leaves the control entirely, except when the new focus is
		/// inside the formula bar.
		/// </summary>
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			if (!this.IsKeyboardFocusWithin)
			{
				if (FormulaBar != null)
				{
					var visual = e.NewFocus as Visual;
					if (visual != null && TreeHelper.IsBelongTo(this.FormulaBar, visual))
						return;
				}

				this.HideToolTip();
			}
		}

		/// <summary>
		/// Outside the designer, rebuilds the Sheets collection once initialisation has finished.
		/// </summary>
		public override void EndInit()
		{

			base.EndInit();
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				this.Sheets.RefreshCollection();
			}
		}


		/// <summary>
		/// Closes the control's tooltip, stops its timer and, when a data validation template is
		/// set, hides the active pane's own tooltip too. ReShowTooltip reverses the tooltip parts.
		/// </summary>
		internal void HideToolTip()
		{
			var toolTip = this._tooltip;
			if (toolTip != null)
			{
				if (toolTip.IsOpen)
					toolTip.IsOpen = false;
			}
			if (this._tooltipTimer != null)
			{
				this._tooltipTimer.Stop();
			}

			if (ControlsCreated)
			{
				var worksheet = ActiveSheet;
				if (worksheet != null && DataValidationTemplate != null)
				{
					int viewRow, viewColumn;
					this.GetActivePane(worksheet, out viewRow, out viewColumn);
					this.GetPane(viewRow, viewColumn).HideToolTip();
				}
			}
		}

		internal void ReShowTooltip()
		{
			var toolTip = this._tooltip;
			if (toolTip != null)
			{
				if (!toolTip.IsOpen)
					toolTip.IsOpen = true;
			}

			if (ControlsCreated)
			{
				var worksheet = ActiveSheet;
				if (worksheet != null && DataValidationTemplate != null)
				{
					int viewRow, viewColumn;
					this.GetActivePane(worksheet, out viewRow, out viewColumn);
					this.GetPane(viewRow, viewColumn).ReShowTooltip();
				}
			}
		}

		/// <summary>
		/// Wheel deltas are summed in _remainingMouseWheelDelta until they reach one notch (120),
		/// so fine-grained devices sending 40 at a time act on the third event. With Ctrl and user
		/// zoom enabled the wheel zooms; otherwise it scrolls the vertical pane chosen below.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			var sheet = ActiveSheet;
			if (sheet == null || e.Handled || IsPreventCancellingAction())
				return;

			int totalOffset = _remainingMouseWheelDelta + e.Delta;
			int validOffset = Math.Abs(totalOffset);
			if (validOffset < 120)
			{
				_remainingMouseWheelDelta = totalOffset;
				base.OnMouseWheel(e);
				return;
			}

			const double ZoomStepPercent = 15d;
			bool zoom = _allowUserZoom
				&& (Keyboard.Modifiers & ModifierKeys.Control) != 0;
			if (zoom)
			{
				if (!IsProcessing)
				{
					// Zoom moves in steps of ZoomStepPercent measured from DEFAULT_ZOOM_PERCENT. The
					// current scale is converted to a fractional step count so that a scale
					// between steps can snap to the nearest step in the wheel direction.
					double currentZoomStep = (double)(sheet.View.ZoomScale - DEFAULT_ZOOM_PERCENT) / ZoomStepPercent;

					// Example: a scale 2.4 steps above the default and an upward wheel give
					// Ceiling 3, more than 1/30 away, so step 3 is used. At exactly step 2 the
					// difference is 0, so the step still moves to 3. The scale is default plus 45
					// percent, then clamped to 10–400.
					double roundedZoomStep = totalOffset < 0
						? Math.Floor(currentZoomStep)
						: Math.Ceiling(currentZoomStep);

					if (Math.Abs(roundedZoomStep - currentZoomStep) <= 1d / 30d)
					{
						// Increase direction.
						if (totalOffset < 0)
							currentZoomStep--;
						else
							currentZoomStep++;
					}
					else
					{
						currentZoomStep = roundedZoomStep;
					}

					int zoomScale = DEFAULT_ZOOM_PERCENT + (int)(currentZoomStep * ZoomStepPercent);
					// Check min and max scale.
					if (zoomScale < 10)
						zoomScale = 10;
					else if (zoomScale > 400)
						zoomScale = 400;

					// Executed through the command manager so the zoom goes into undo history.
					var command = new ZoomScaleCommand(sheet, zoomScale);
					sheet.WorkbookSet.CommandManager.Execute(command, null, true);
				}
			}
			else
			{
				var layout = sheet.LayoutManager;
				int viewRow, viewColumn;
				layout.GetActivePane(out viewRow, out viewColumn);
				// With frozen panes and a split row, scrolling always applies to the lower,
				// scrollable pane row.
				if (sheet.View.FreezePanes && sheet.View.SplitRow > 0)
				{
					viewRow = 1;
				}

				var model = LayoutData.GetRowLayoutModel(ViewportType.Cell);
				int modelIndex = layout.GetPaneRow(viewRow);
				int viewIndex;
				int startPosition = layout.GetScaledPaneOffsetY(viewRow);
				// Model index -1 and RowCount stand for positions before the first and after the
				// last row; a negative view index is complemented into range and its pixel offset
				// reset to 0.
				if (modelIndex == -1 || modelIndex == sheet.RowCount)
				{
					if (modelIndex == -1)
						viewIndex = -1;
					else
						viewIndex = model.Count;
				}
				else
				{
					viewIndex = model.GetViewIndex(modelIndex);
				}
				if (viewIndex < 0)
				{
					viewIndex = ~viewIndex;
					startPosition = 0;
				}
				else
				{
					startPosition = Math.Min(startPosition, (int)model.GetSize(viewIndex));
				}
                // Row mode: each notch moves three rows, and wheel-down (negative delta) moves
                // forward; a delta of -240 gives offset 2 and six rows. DivRem keeps the remainder
                // for the next event. The target is clamped to the data rows, or to -1 or Count
                // when a bound sheet shows an addable new row at the top or bottom.
                if (this.VerticalScrollMode != VerticalScrollMode.Pixel)
                {
                    int offset = Math.DivRem(-totalOffset, 120, out _remainingMouseWheelDelta);
                    int validViewIndex = 3 * offset;
                    int maybeIndex = viewIndex + validViewIndex;
                    if (maybeIndex < 0)
                    {
                        bool showNewRow = sheet.IsBindingData()
                            && sheet.DataManager.DataAllowAddNew
                            && sheet.DataManager.NewRowPosition == NewRowPosition.Top;

                        if (showNewRow) 
                            maybeIndex = -1;
                        else 
                            maybeIndex = 0;

                    }
                    else
                    {
                        int viewCount = model.Count;
                        if (maybeIndex >= viewCount)
                        {
                            bool showNewRow = sheet.IsBindingData()
                                && sheet.DataManager.DataAllowAddNew
                                && sheet.DataManager.NewRowPosition == NewRowPosition.Bottom;

                            if (showNewRow) 
                                maybeIndex = viewCount;
                            else 
                                maybeIndex = viewCount - 1;

                        }
                    }
                    // In the lower frozen pane the target may not go above the split row, so it
                    // snaps to the split row's view index.
                    if (viewRow > 0 && sheet.View.FreezePanes)
                    {
                        int currentModelIndex = model.GetModelIndex(maybeIndex);
                        int splitRowModelIndex = sheet.View.SplitRow;
                        if (currentModelIndex < splitRowModelIndex)
                        {
                            maybeIndex = model.GetViewIndex(splitRowModelIndex);
                            if (maybeIndex < 0)
                                maybeIndex = ~maybeIndex;
                        }
                    }

                    if (maybeIndex >= 0)
                    {
                        if (maybeIndex != viewIndex)
                            Scroll(viewRow, maybeIndex, false);
                    }
                }
                else 
                {
                    // Pixel mode: the step is the system wheel-lines setting times the small
                    // change times the zoom, e.g. 3 × 20 × 1 = 60 px, positive for wheel-down. The
                    // start position is the distance to the current top row plus its partial
                    // offset.
                    double splitRowsDistance = 0;
                    if (viewRow > 0 && sheet.View.FreezePanes)
                    {
                        int splitRowViewIndex = model.GetViewIndex(sheet.View.SplitRow);
                        if (splitRowViewIndex < 0)
                            splitRowViewIndex = ~splitRowViewIndex;
                        splitRowsDistance = model.GetDistance(0, splitRowViewIndex);
                    }

                    double offset = Math.Round((e.Delta < 0 ? 1 : -1)
                   * SystemParameters.WheelScrollLines
                   * VerticalScrollBarSmallChange * LayoutData.Zoom);

                    double currentPosition = startPosition;
                    if (viewIndex > 0) currentPosition += model.GetDistance(0, viewIndex);

                    double newPosition = offset + currentPosition;

                    bool newRowActive = sheet.IsBindingData() && sheet.DataManager.DataAllowAddNew;
                    // The end is capped only when a new row can be added: one pixel past the last
                    // row for a bottom new row, or the last row's start plus the new-row height
                    // for a top one. An empty model goes straight to the frozen boundary.
                    if (model.Count > 0) 
                    {
                        if (newRowActive)
                        {
                            if (sheet.DataManager.NewRowPosition == NewRowPosition.Bottom)
                            {
                                newPosition = Math.Min(newPosition, model.GetEndPostion(model.Count - 1) + 1);
                            }
                            else
                            {
                                newPosition = Math.Min(newPosition, model.GetStartPostion(model.Count - 1) + GetNewRowHeight(ActiveSheet));
                            }
                        }
                    }
                    else 
                    {
                        newPosition = splitRowsDistance;
                    }

                    // Never scroll above the height of the frozen rows, which stays 0 without
                    // frozen panes.
                    newPosition = Math.Max(newPosition, splitRowsDistance);                   

                    if (currentPosition != newPosition)
                    {
                        ScrollPixel(viewRow, newPosition, totalOffset > 0, false, true);
                    }
                }
				
				
			}
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Ignored while controls are missing, the event is handled, a drop-down is open or a sheet
		/// tab is being renamed. IME keys either go to selected shapes or start cell editing. Other
		/// keys run Ctrl+Y/Ctrl+Z when no cell or shape processing is under way, then table-resize
		/// Esc, drag blocking, the active cell type's reserved keys, the command manager and
		/// finally shapes.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (ControlsCreated && !e.Handled && !IsDropDownOpened)
			{
				var sheet = ActiveSheet;
				if (sheet == null)
					return;

				if (_tabStrip != null && _tabStrip.IsEditing)
					return;

				bool shapeProcessResult = false;
				shapeProcessResult = sheet.Drawing.ContainsSelectedDrawingObjects;
				int oldRow, oldColumn;
				sheet.LayoutManager.GetActivePane(out oldRow, out oldColumn);
				switch (e.Key)
				{
					case Key.ImeProcessed:
						{
							if (shapeProcessResult)
							{
								var pane = GetActivePane() as SpreadsheetPane;
								pane.ProcessPreviewKeyDown(e);
							}
							else
							{

								if (!IsEditing && e.Key == Key.ImeProcessed)
								{
									if (!this.CanTriggerIme(e.ImeProcessedKey))
										return;
									BuiltInCommands.EditActiveCell.Execute(e, this);
								}
							}
							break;
						}

					default:
						bool processing = IsProcessing;
						bool drawProcessing = false;
						drawProcessing = (GetActivePane() as SpreadsheetPane).Viewport.ShapesLayer.IsProcessing;
						if (!processing && !drawProcessing == true)
						{
							if (e.Key == Key.Y && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
							{
								// Undo and redo may switch the active pane; only then is the data
								// validation layer refreshed for the new pane.
								CommandResult result = WorkbookInternal.WorkbookSet.CommandManager.Redo();  // Ctrl+Y
								sheet.LayoutManager.GetActivePane(out var newRow, out var newColumn);
								if (oldRow != newRow || oldColumn != newColumn)
								{
									RefreshDataValidationLayer(false);
								}

								e.Handled = true;
								return;
							}
							else if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
							{
								var commandManager = WorkbookInternal.WorkbookSet.CommandManager;
								CommandResult result = commandManager.Undo();  // Ctrl+Z
								sheet.LayoutManager.GetActivePane(out var newRow, out var newColumn);
								if (oldRow != newRow || oldColumn != newColumn)
								{
									RefreshDataValidationLayer(false);
								}

								e.Handled = true;
								return;
							}
						}

						if (this.ProcessingAction == ProcessingAction.ModifyTable)
						{
							if (e.Key == Key.Escape && this.ResizingTable != null)
							{
								// Esc results in exiting table resizing process.
								// Reset its associated state.
								var pane = GetActivePane() as SpreadsheetPane;
								if (pane != null)
								{
									pane.CancelProcessingConsumer();
									this.ResetTableResizeState();
									e.Handled = true;
								}
							}
						}
						else if (this.ProcessingAction == ProcessingAction.DragCellRange)
						{
							// Prevent the input keys on cell.
							e.Handled = true;
						}
						else
						{
							if (!shapeProcessResult)
							{
								CellTypeBase cellType;
								int activeRow, activeColumn;

								// While the new row is selected its cell type is read from row -1
								// at the anchor column instead of the active cell.
								if (IsNewRowSelected)
								{
									activeRow = -1;
									activeColumn = _newRowAnchorColumn;
									cellType = sheet.GetNumberFormat(-1, activeColumn).CellType as CellTypeBase;
								}
								else
								{
									sheet.View.GetActiveCell(out activeRow, out activeColumn);
									cellType = sheet.GetNumberFormat(activeRow, activeColumn).CellType as CellTypeBase;
								}

								ICellTypeCommand command;
								if (cellType != null)
								{
									command = cellType.ProcessReversedKey(e, this.EditingControl);
									if (command != null && command != ApplicationCommands.NotACommand)
									{
										var parameter = new CellTypeCommandParameter(sheet, activeRow, activeColumn);
										// A reserved-key command that cannot run leaves the switch
										// without marking the key handled, so later steps still
										// see it.
										if (!command.CanExecute(parameter))
											break;

										command.Execute(parameter);
										e.Handled = true;
										return;
									}
								}
							}
							// Return is offered to the command manager only when no shape is
							// selected, so Enter can reach the shapes in the branch below.
							if (_spreadCommandManager.TranslateInput(this, e,
								acceptsReturn: !shapeProcessResult))
							{
								e.Handled = true;
								return;
							}
							else if (shapeProcessResult)
							{
								var pane = GetActivePane() as SpreadsheetPane;
								pane.ProcessPreviewKeyDown(e);
							}
						}
						break;
				}

				// The cursor is refreshed on Ctrl so a modifier-dependent cursor shows without
				// moving the mouse.
				if ((e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
				{
					Mouse.UpdateCursor();
				}

				return;
			}
		}

		/// <summary>
		/// Letters, keys in the D0–Divide and OemSemicolon–Oem102 ranges of the Key enumeration and
		/// ImeProcessed itself may begin editing through the IME; other keys are ignored.
		/// </summary>
		private bool CanTriggerIme(Key key)
		{
			return (key >= Key.A && key <= Key.Z)
				|| (key >= Key.D0 && key <= Key.Divide)
				|| (key >= Key.OemSemicolon && key <= Key.Oem102)
				|| key == Key.ImeProcessed;
		}

		/// <summary>
		/// Clears the resize range, table and processing action before redrawing structure status
		/// and the resizer, so both show the idle state.
		/// </summary>
		internal void ResetTableResizeState()
		{
			TableResizingRange = Reference.Empty;
			this.ResizingTable = null;
			this.ProcessingAction = ProcessingAction.None;
			UpdateStructureStatus(true, true);
			this.InvalidateTableResizer();
		}

		/// <summary>
		/// Key-up reaches the active pane's shapes only while drawing objects are selected; Ctrl
		/// changes update the cursor as on key-down.
		/// </summary>
		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			base.OnPreviewKeyUp(e);
			var sheet = ActiveSheet;
			if (sheet != null && !e.Handled)
			{
				var key = e.Key;
				bool shapeProcessResult = sheet.Drawing.ContainsSelectedDrawingObjects;
				if (shapeProcessResult)
				{
					var pane = GetActivePane() as SpreadsheetPane;
					pane.ProcessPreviewKeyUp(e);
				}
				if ((key == Key.LeftCtrl || key == Key.RightCtrl))
				{
					Mouse.UpdateCursor();
				}
			}
		}

		/// <summary>
		/// Typed text starts editing the active cell unless a sheet tab or shape text is being
		/// edited, or the command cannot execute.
		/// </summary>
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			if (ControlsCreated && !(e.Handled) && !string.IsNullOrEmpty(e.Text))
			{
				if (_tabStrip != null && _tabStrip.IsEditing)
					return;

				var viewportPane = GetActivePane() as SpreadsheetPane;
				if (viewportPane != null && viewportPane.Viewport.ShapesLayer.IsShapeTextEditing)
				{
					return;
				}

				if (BuiltInCommands.EditActiveCell.CanExecute(e, this))
				{
					BuiltInCommands.EditActiveCell.Execute(e, this);
				}
			}
		}

		/// <summary>
		/// Must run while ActiveSheet is still the old sheet. Pending new-row state is moved into
		/// that sheet's UI data and cleared here, so the row data has a single holder; otherwise
		/// only a stale flag is reset, without creating UI data.
		/// </summary>
		internal void BeforeActiveSheetChange()
		{
			if (_isNewRowSelected)
			{
				var activeSheetProperty = WorksheetUIData.Get(this, ActiveSheet);
				activeSheetProperty.IsNewRowSelected = _isNewRowSelected;
				activeSheetProperty.NewRowAnchorColumn = _newRowAnchorColumn;
				activeSheetProperty.NewRowData = _newRowData;
				activeSheetProperty.NewRowSelection = _newRowSelection;
				_isNewRowSelected = false;
				_newRowData = null;
			}
			else
			{
				var activeSheetProperty = WorksheetUIData.Get(this, ActiveSheet, false);
				if (activeSheetProperty != null)
					activeSheetProperty.IsNewRowSelected = false;
			}
		}

		/// <summary>
		/// Restores new-row state saved for the now-active sheet, removing the row data from the
		/// sheet's store as it comes back, then repaints the whole control.
		/// </summary>
		internal void AfterActiveSheetChange()
		{
			var worksheetProperty = WorksheetUIData.Get(this, ActiveSheet);
			if (worksheetProperty.IsNewRowSelected)
			{
				_newRowAnchorColumn = worksheetProperty.NewRowAnchorColumn;
				_newRowData = worksheetProperty.NewRowData;
				_newRowSelection = worksheetProperty.NewRowSelection;
				worksheetProperty.NewRowData = null;
				this.IsNewRowSelected = true;
			}
			else
			{
				this.IsNewRowSelected = false;
			}
			Invalidate(true);
		}

		/// <summary>
		/// Redraws a cell block on the active sheet only; _painting blocks re-entry while the panes
		/// repaint. Model indexes are first mapped to view indexes, and an axis with no visible
		/// index becomes -1. When both axes are -1 the whole control is invalidated instead;
		/// otherwise the block, including any -1 axis, goes to every pane.
		/// </summary>
		internal void Invalidate(Worksheet worksheet,
			int row, int column, int row2, int column2, bool isModelIndexes, ActionCategory category)
		{
			if (!_painting && ControlsCreated && worksheet == this.ActiveSheet)
			{
				if (isModelIndexes)
				{
					if (!LayoutData.GetRowLayoutModel(ViewportType.Cell)
						.GetViewIndexes(ref row, ref row2))
					{
						row = row2 = -1;
					}
					if (!LayoutData.GetColumnLayoutModel(ViewportType.Cell)
						.GetViewIndexes(ref column, ref column2))
					{
						column = column2 = -1;
						if (row == -1)
						{
							Invalidate(false);
							return;
						}
					}
				}
				else
				{
					if (row < 0)
					{
						row = row2 = -1;
					}
					if (column < 0)
					{
						column = column2 = -1;
						if (row == -1)
						{
							Invalidate(false);
							return;
						}
					}
				}
				this._painting = true;
				int countR = worksheet.LayoutManager.GetVerticalPaneCount();
				int countC = worksheet.LayoutManager.GetHorizontalPaneCount();
				for (int r = 0; r < countR; r++)
				{
					for (int c = 0; c < countC; c++)
					{
						((SpreadsheetPane)GetPane(r, c)).Invalidate(
							row, column, row2, column2, category);
					}
				}
				this._painting = false;
			}
		}

		/// <summary>
		/// Rebuilds pending new-row data at the sheet's current column count, making new cell data
		/// for each non-null entry and copying its value and formula. The new-row selection is
		/// dropped when the sheet is no longer data-bound.
		/// </summary>
		internal void RefreshNewDataRow()
		{
			var sheet = ActiveSheet;
			if (_newRowData != null && _newRowData.DataLength != 0)
			{
				var formerRowData = _newRowData;
				int columnCount = sheet.ColumnCount;
				_newRowData = new RowData(columnCount);
				for (int column = 0; column < columnCount; column++)
				{
					var value = formerRowData[column];
					if (value != null)
					{
						var cellData = LayoutData.CreateCellDataFromModelIndexes(
							sheet, column, true);
						cellData.Value = value.Value;
						cellData.Formula = value.Formula;
						_newRowData[column] = cellData;
					}
				}
			}
			if (_isNewRowSelected)
			{
				if (!sheet.IsBindingData())
				{
					_isNewRowSelected = false;
				}
			}
		}
	}
}
