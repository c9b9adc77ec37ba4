/*
 * Scrolls the control's panes to a cell or a cell range, runs the modeless formula-range picking
 * mode, and loads, replaces or resets the workbook shown by the control. ScrollToRange turns a
 * range and a ScrollMode into a top-left model cell, keeps it out of frozen regions and hands it
 * to ScrollToCell. ScrollToCell scrolls the chosen pane, lines up the other panes in the same pane
 * row or column, updates the scroll bars and the layout manager, and refreshes what moved.
 * ShowModelessForm and CloseModelssForm set and clear one shared group of fields (window, adapter,
 * selecting flag, saved formula-bar state, appending info), so they are meant to be called as a
 * pair. Every open path and Reset that does not reinitialize in place goes through
 * ReplaceWorkbook, which closes the current workbook and installs the new one inside a
 * BeginUpdate/EndUpdate bracket.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.Exchangeable;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using IReferenceSource = GrapeCity.CalcEngine.IReferenceSource;
using Workbook = GrapeCity.Spreadsheet.Workbook;
using Control = System.Windows.Controls.Control;
using ImportOptions = GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions;

namespace GrapeCity.Wpf.SpreadSheet
{
	public partial class BelnoRex : Control, GenericAdorner<ResizingLine>.IAdornerLayout, IBackgroundHoverManager
	{
		/// <summary>
		/// Scrolls a cell to the specified view.
		/// If the cell is hidden by frozen panes, it will not be scrolled.
		/// </summary>
		/// <param name="paneRow">The row of the pane</param>
		/// <param name="paneColumn">The column of the pane</param>
		/// <param name="modelRow">The row in model coordinate</param>
		/// <param name="modelColumn">The column in model coordinate</param>
		/// <param name="mode">The way to scroll.</param>
		/// <param name="keepOffsetX">Keep the offset x for panes.</param>
		/// <param name="keepOffsetY">Keep the offset y for panes.</param>
		/// <returns>
		/// true if scrolled; otherwise false.
		/// </returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
		public bool ScrollToCell(int paneRow, int paneColumn, int modelRow, int modelColumn, ScrollMode mode = ScrollMode.Nearest, bool keepOffsetX = false, bool keepOffsetY = false)
		{
			var worksheet = ActiveSheet;
			// A bound sheet that allows adding rows at the top has an extra new-row slot, so row
			// index RowCount is a valid target there. For example, with 10 rows a bound sheet
			// accepts modelRow 10 but an unbound one rejects it. An empty sheet also accepts index
			// 0 on either axis.
			var isBindingData = worksheet.IsBindingData() && worksheet.DataManager.DataAllowAddNew &&
								worksheet.DataManager.NewRowPosition == NewRowPosition.Top;
			// Returns false without touching any pane when the panes do not exist yet or the
			// target lies past the accepted range on either axis.
			if (!ControlsCreated 
				|| (isBindingData || worksheet.RowCount == 0 ? modelRow > worksheet.RowCount : modelRow >= worksheet.RowCount)
				|| (isBindingData || worksheet.ColumnCount == 0 ? modelColumn > worksheet.ColumnCount : modelColumn >= worksheet.ColumnCount))
			{
				return false;
			}

			bool rowScrolled = false;
			bool columnScrolled = false;
			// The _panes array is indexed [pane row, pane column]. Dimension 0 gives the pane-row
			// count and dimension 1 gives the pane-column count.
			Pane pane = _panes[paneRow, paneColumn];
			var paneRows = _panes.GetLength(0);
			var paneColumns = _panes.GetLength(1);
			// A negative model index turns scrolling off on that axis only, so a caller can scroll
			// rows alone by passing a negative column.
			var columnScrollable = modelColumn >= 0 && HorizontalScrollable;
			var rowScrollable = modelRow >= 0 && VerticalScrollable;
			var view = worksheet.View;
			var isFreezePanes = view.FreezePanes;
			// With frozen panes, cells before the split row or column always stay in view, so that
			// axis is not scrolled. When both axes are blocked this way, nothing can move and the
			// method returns false.
			if (isFreezePanes)
			{
				if (modelRow < view.SplitRow)
				{
					rowScrollable = false;
				}
				if (modelColumn < view.SplitColumn)
				{
					columnScrollable = false;
				}
				if (!rowScrollable && !columnScrollable)
				{
					return false;
				}
			}
			var layoutManager = worksheet.LayoutManager;
			if (!ControlsCreated)
			{
				if (columnScrollable && modelColumn != layoutManager.GetPaneColumn(paneColumn))
				{
					layoutManager.SetPaneColumn(paneColumn, modelColumn);
				}
	
				if (rowScrollable && modelRow != layoutManager.GetPaneRow(paneRow))
				{
					layoutManager.SetPaneRow(paneRow, modelRow);
				}
			}
			else
			{
				LayoutData layoutData = LayoutData;
				var rowLayout = layoutData.GetRowLayoutModel(ViewportType.Cell);
				var columnLayout = layoutData.GetColumnLayoutModel(ViewportType.Cell);
				// When the model column has no view position, a negative value comes back. Its
				// complement is used as the view index, and if that is at or past Count, no
				// visible column follows the target and the column axis is dropped.
				int index = columnLayout.GetViewIndex(modelColumn);
				if (index < 0)
				{
					index = ~index;
					if (index >= columnLayout.Count)
					{
						columnScrollable = false;
					}
				}
				// The bound new-row slot has no model row, so it maps to view index
				// rowLayout.Count, one past the last laid-out row. That is why the range check
				// below accepts Count itself in the bound case.
				int index1 = isBindingData && modelRow == worksheet.RowCount ? rowLayout.Count : rowLayout.GetViewIndex(modelRow);

				if (index1 < 0)
				{
					index1 = ~index1;
					if (isBindingData ? index1 > rowLayout.Count : index1 >= rowLayout.Count)
					{
						rowScrollable = false;
					}
				}

				#region Column
				columnScrollable &= pane.IsHorizontalScrollable && !(index < 0);
				// With keepOffsetX the pane keeps its current pixel offset inside its first
				// column; otherwise the target column is aligned to the pane edge.
				double horizontalOffset = keepOffsetX ? layoutManager.GetPaneOffsetX(paneColumn) : 0;
				int columnIndex = index;
				if (columnScrollable)
				{
					// The pane may change the index and the offset it is given, and its result
					// replaces the flag. A false result means the pane did not move horizontally.
					columnScrollable = pane.Scroll(true, ref columnIndex, ref horizontalOffset, mode);
				}
				else
				{
					columnIndex = worksheet.LayoutManager.GetPaneColumn(paneColumn);
				}
				#endregion

				#region Row
				rowScrollable &= index1 >= 0 && pane.IsVerticalScrollable;
				double verticalOffset = keepOffsetY ? layoutManager.GetPaneOffsetY(paneRow) : 0;
				int rowIndex = index1;
				if (rowScrollable)
				{
					rowScrollable = pane.Scroll(false, ref rowIndex, ref verticalOffset, mode);
				}
				else
				{
					rowIndex = worksheet.LayoutManager.GetPaneRow(paneRow);
				}
				#endregion

				// Neither axis moved, so the pane is not refreshed and the caller gets false.
				if (!rowScrollable && !columnScrollable)
				{
					return false; // don't need refresh again
				}

				// Panes stacked in the same pane column share the horizontal position, so each of
				// them is scrolled TopLeft to the index and offset the main pane settled on.
				if (columnScrollable)
				{
					for (int i = 0; i < paneRows; i++)
					{
						if (i != paneRow)
						{
							Pane other = _panes[i, paneColumn];
							other.Scroll(true, ref columnIndex, ref horizontalOffset, ScrollMode.TopLeft);
						}
					}
				}

				// Panes side by side in the same pane row share the vertical position and are
				// aligned the same way.
				if (rowScrollable)
				{
					for (int i = 0; i < paneColumns; i++)
					{
						if (i != paneColumn)
						{
							Pane other = _panes[paneRow, i];
							other.Scroll(false, ref rowIndex, ref verticalOffset, ScrollMode.TopLeft);
						}
					}
				}

				// The previous value is saved and put back afterwards, so a nested call leaves an
				// outer suspension in place.
				bool suspend = _suspendLayout;
				_suspendLayout = true;

                // Scroll bars are indexed per pane column or pane row and take the view index. A
                // missing bar in the array is skipped.
                if (columnScrollable && _horizontalScrollBars != null)
                    _horizontalScrollBars[paneColumn]?.SetValueInternal(columnIndex);
                if (rowScrollable && _verticalScrollBars != null)
                    _verticalScrollBars[paneRow]?.SetValueInternal(rowIndex);

				if (columnScrollable)
				{ // restore panes layout
					// Under frozen panes the frozen first pane column keeps its stored start, so
					// only later pane columns, or a sheet with no column split, are written to the
					// layout manager.
					if (!isFreezePanes || paneColumn > 0 || view.SplitColumn == 0)
					{
						// The view index is turned back into a model index, which is mapped to
						// view again and compared with the pane's current first column. Only a
						// real change of view position is stored and counted as scrolled.
						int modelIndex = columnLayout.GetFarestPreviousModelIndex(columnIndex);
						int viewIndex = columnLayout.GetViewIndex(modelIndex);
						if (viewIndex < 0)
						{
							viewIndex = ~viewIndex;
						}
						if (viewIndex != columnLayout.GetViewIndex(layoutManager.GetPaneColumn(paneColumn)))
						{
							layoutManager.SetPaneColumn(paneColumn, modelIndex);
							columnScrolled = true;
						}

						// If the pane kept the requested index, the target is now the first
						// column. Its offset is cleared unless the caller asked to keep it, and
						// the pane is marked scrolled so it is redrawn.
						if (columnIndex == index)
						{
							if (!keepOffsetX)
							{
								layoutManager.SetPaneOffsetX(paneColumn, 0);
							}
							columnScrolled = true;
						}
					}
				}

				if (rowScrollable)
				{ // restore panes layout
					// Same frozen-pane rule as for columns: the frozen top pane row keeps its
					// stored start.
					if (!isFreezePanes || paneRow > 0 || view.SplitRow == 0)
					{
						int modelIndex = rowLayout.GetFarestPreviousModelIndex(rowIndex);
						int viewIndex = rowLayout.GetViewIndex(modelIndex);
						if (viewIndex < 0)
						{
							viewIndex = ~viewIndex;
						}
						if (viewIndex != rowLayout.GetViewIndex(layoutManager.GetPaneRow(paneRow)))
						{
							layoutManager.SetPaneRow(paneRow, modelIndex);
							rowScrolled = true;
						}

						if (rowIndex == index1)
						{
							if (!keepOffsetY)
							{
								layoutManager.SetPaneOffsetY(paneRow, 0);
							}
							rowScrolled = true;
						}
					}
				}

				// Widths are taken from the pane in the first pane row of this column, and heights
				// from the pane in the first pane column of this row, since those panes share the
				// axis.
				if (columnScrollable)
				{
					ViewEngine.UpdatePaneWidth(layoutData, paneColumn, _panes[0, paneColumn].ActualWidth);
				}
				if (rowScrollable)
				{
					ViewEngine.UpdatePaneHeight(layoutData, paneRow, _panes[paneRow, 0].ActualHeight);
				}

				_suspendLayout = suspend;
			}

			// A pane that moved gets a full Refresh. Otherwise only its measure is invalidated,
			// which covers an offset-only change or a column that did not change the stored start.
			if (rowScrolled | columnScrolled)
			{
				pane.Refresh();
			}
			else
			{
				pane.InvalidateMeasure();
			}

			// Other panes in the same pane column or pane row were scrolled above, so they are
			// refreshed as well.
			if (columnScrolled)
			{
				for (int i = 0; i < paneRows; i++)
				{
					if (i != paneRow)
					{
						_panes[i, paneColumn].Refresh();
					}
				}
			}
			if (rowScrolled)
			{
				for (int i = 0; i < paneColumns; i++)
				{
					if (i != paneColumn)
					{
						_panes[paneRow, i].Refresh();
					}
				}
			}

            // The control itself is re-measured on every successful path, including when only the
            // pane measure was invalidated.
            InvalidateMeasure();
			return true;
		}

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        internal void ScrollToRange(int paneRow,int paneColumn, int Row, int Column, int Row2, int Column2,ScrollMode scrollMode)
        {
            // Reads the pane's current viewport (first and last visible view row and column, plus
            // its actual size) to decide whether and where to scroll.
            SpreadsheetPane pane = GetPane(paneRow, paneColumn) as SpreadsheetPane;
            var viewport = pane.Viewport;

            var rowLayout = LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var columnLayout = LayoutData.GetColumnLayoutModel(ViewportType.Cell);

            // Copies are needed because GetViewIndexes rewrites its ref arguments from model
            // indexes to view indexes.
            int row = Row;
            int row2 = Row2;
            int column = Column;
            int column2 = Column2;

            var sheet = ActiveSheet;
            var view = sheet.View;
            LayoutManager layoutManager = sheet.LayoutManager;
            int horizontalPaneCount = layoutManager.GetHorizontalPaneCount();
            int verticalPaneCount = layoutManager.GetVerticalPaneCount();
            bool isFreezPanes = view.FreezePanes;

            bool isNeedRowScrolling = true;
            bool isNeedColumnScrolling = true;
            // With a freeze, only the last pane in each split direction scrolls. For example, with
            // SplitColumn 3 and two pane columns, only pane column 1 goes on; a call for pane
            // column 0 returns at once.
            if (isFreezPanes)
            {
                if((view.SplitColumn > 0 && paneColumn !=horizontalPaneCount-1)||
                    (view.SplitRow>0 && paneRow != verticalPaneCount-1))
                {
                    return;
                }

                int splitColumn = view.SplitColumn;
                int splitRow = view.SplitRow;

                // If the viewport already starts at the first unfrozen view column, the columns
                // are treated as visible in the early-exit test below, so that test depends on the
                // rows alone. The row check below works the same way.
                int columnIndex;
                if (splitColumn > 0)
                   columnIndex = columnLayout.GetViewIndex(splitColumn);
                else 
                    columnIndex = columnLayout.GetViewIndex(0);

                if (columnIndex == viewport.Column)
                    isNeedColumnScrolling = false;

                int rowIndex;
                if (splitRow > 0)
                    rowIndex = rowLayout.GetViewIndex(splitRow);
                else 
                    rowIndex = rowLayout.GetViewIndex(0);

                if (rowIndex == viewport.Row)
                    isNeedRowScrolling = false;
                
            }

            // Returns when either range cannot be mapped to view indexes, or when the whole range
            // already lies inside the viewport on every axis that needs checking.
            if (!rowLayout.GetViewIndexes(ref row, ref row2) 
                || !columnLayout.GetViewIndexes(ref column, ref column2)
                || ((!isNeedRowScrolling || (row >= viewport.Row && row2 <= viewport.Row2))
                     && (!isNeedColumnScrolling || (column >= viewport.Column && column2 <= viewport.Column2))))
            {
                return;
            }

            int rowIndex2;
            int columnIndex2;

            // Only TopLeft, Nearest and Center are handled; any other mode leaves the view
            // unchanged.
            switch (scrollMode)
            {
                default:
                    return;
                case ScrollMode.TopLeft:
                    rowIndex2 = row;
                    columnIndex2 = column;
                    break;
                // If the range ends below the viewport, the start row is chosen so that row2 sits
                // at the bottom edge. If the rows from that start to row2 are still taller than
                // the viewport, the start moves down one row. Otherwise the start is the smaller
                // of row and the current first row. For example, with rows 10–20 visible, range
                // 5–7 gives start 5, and range 12–15 keeps start 10.
                case ScrollMode.Nearest:
                    if (viewport.Row2 < row2)
                    {
                        double height = (viewport.ActualHeight);
                        rowIndex2 = rowLayout.FindIndexBackward(row2, height,true);
                        if (rowIndex2 < rowLayout.Count - 1 && rowLayout.GetSize(rowIndex2, row2) > height)
                        {
                            rowIndex2++;
                        }
                    }
                    else
                    {
                        rowIndex2 = Math.Min(row,viewport.Row);
                    }

                    if (viewport.Column2 < column2)
                    {
                        double width = (viewport.ActualWidth);
                        columnIndex2 = columnLayout.FindIndexBackward(column2, width,true);
                        if (columnIndex2 < columnLayout.Count - 1 && columnLayout.GetSize(columnIndex2, column2) > width)
                        {
                            columnIndex2++;
                        }
                    }
                    else
                    {
                        columnIndex2 = Math.Min(column,viewport.Column);
                    }

                    break;
                // If the range starts at or above the viewport top and is shorter than the
                // viewport, the start row is found by going back from row by half the spare
                // height. For example, with a 400px viewport and a 100px range, it goes back 150px
                // so the range sits in the middle. A range already ending inside the viewport
                // keeps the current start.
                case ScrollMode.Center:
                    double rangeWidth = columnLayout.GetSize(column, column2);
                    double rangeHeight = rowLayout.GetSize(row, row2);
                    if (viewport.Row >= row)
                    {
                        if(rangeHeight >= viewport.ActualHeight)
                            rowIndex2 = row;
                        else
                            rowIndex2 = rowLayout.FindIndexBackward(row,(viewport.ActualHeight -rangeHeight)/2,true);
                    }else if (viewport.Row2 >= row2)
                    {
                        rowIndex2 = viewport.Row;
                       
                    }
                    else
                    {
                        if (rangeHeight > viewport.ActualHeight)
                            rowIndex2 = row;
                        else
                            rowIndex2 = rowLayout.FindIndexBackward(row, (viewport.ActualHeight - rangeHeight)/2, true);
                    }

                    // Columns follow the same three cases as rows, using widths instead of
                    // heights.
                    if (viewport.Column >= column)
                    {
                        if(rangeWidth >= viewport.ActualWidth)
                            columnIndex2 = column;
                        else
                            columnIndex2 =  columnLayout.FindIndexBackward(column,(viewport.ActualWidth -rangeWidth)/2,true);
                    }else if (viewport.Column2 >= column2)
                    {
                        columnIndex2 = viewport.Column;
                       
                    }
                    else
                    {
                        if (rangeWidth > viewport.ActualWidth)
                            columnIndex2 = column;
                        else
                            columnIndex2 = LayoutData.GetColumnLayoutModel(ViewportType.Cell).FindIndexBackward(column, (viewport.ActualWidth - rangeWidth)/2, true);
                    }

                    break;
            }

            // ScrollToCell expects model coordinates, so the chosen view indexes are converted
            // back.
            rowIndex2 = rowLayout.GetModelIndex(rowIndex2);
            columnIndex2 = columnLayout.GetModelIndex(columnIndex2);

            // A pane past the split must not start inside the frozen region. For example, with
            // SplitRow 3 and a chosen start row of 1 in pane row 1, the start is raised to 3.
            if (view.FreezePanes)
            {
                if (paneRow > 0)
                {
                    int splitRow = view.SplitRow;
                    if (splitRow > 0 && rowIndex2 < splitRow)
                    {
                        rowIndex2 = splitRow;
                    }
                }

                if (paneColumn > 0)
                {
                    int splitColumn = view.SplitColumn;
                    if (splitColumn > 0 && columnIndex2 < splitColumn)
                    {
                        columnIndex2 = splitColumn;
                    }
                }
            }
            // The target has already been placed by the chosen mode, so ScrollToCell only has to
            // make it the top-left cell.
            ScrollToCell(paneRow,paneColumn,rowIndex2, columnIndex2, ScrollMode.TopLeft);
        }

        /// <summary>
        /// Set while a modeless window lets the user pick ranges on the sheet, and cleared by
        /// CloseModelssForm.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.Dialogs.ModelessWindow _modelessWindow;
        internal GrapeCity.Wpf.SpreadSheet.Dialogs.ModelessWindow ModelessWindow
        {
            get { return _modelessWindow; }
            set { _modelessWindow = value; }
        }

        private bool _allowModelessSelecting;
        internal bool IsModelessSelecting
        {
            get { return _allowModelessSelecting; }
            set { _allowModelessSelecting = value; }
        }

        #region Modeless Form
        /// <summary>
        /// Enters range-picking mode: stores the window and adapter, connects the formula editor,
        /// and turns on appending so that sheet selections are added to the formula. If the editor
        /// works on the sheet and holds exactly one reference, that sheet is activated and the
        /// range is scrolled into view. The formula bar and outline are turned off until
        /// CloseModelssForm runs.
        /// </summary>
        internal void ShowModelessForm(GrapeCity.Wpf.SpreadSheet.Dialogs.ModelessWindow window, SelectionAdapterBase adapter, IFormulaEditor formulaEditor)
        {
            _modelessWindow = window;
            _modelessAdapter = adapter;
            _allowModelessSelecting = true;

            FormulaEditorConnector formulaEditorConnector = _formulaSelectionFeature.FormulaEditorConnector;
            formulaEditorConnector.Editor = formulaEditor;
            AppendingParamInfo appendingParamInfo = formulaEditorConnector._appendingParamInfo;

            // -1 is the "not set" value that CloseModelssForm writes, so a fresh session starts
            // appending at position 0. A position left by an earlier session is kept.
            if( appendingParamInfo.AppendingStartLocation == -1 )
            {
                appendingParamInfo.AppendingStartLocation = 0;
                appendingParamInfo.AppendingClearLocation = 0;
            }

            FormulaChoosingRanges.Clear();
            appendingParamInfo.IsAppending = true;
            // Keeps appending mode from being stopped while the modeless window owns the
            // selection.
            formulaEditorConnector._suspendStopAppendingMode = true;

            formulaEditorConnector.Highlight(false);
            // The sheet to activate is the reference's worksheet when it is not the active one,
            // whether or not an end source is set. Without a worksheet source it is the working
            // worksheet, if that differs from the active sheet.
            if (formulaEditor.FocusOnWorkingSheet && _formulaSelectionFeature.FormulaSelectionItems.Count == 1)
            {
                FormulaSelectionItem selectionItem = _formulaSelectionFeature.FormulaSelectionItems[0];
                IReferenceSource source = selectionItem.StartSource;
                Worksheet sheet = source as Worksheet;
                IWorksheet activateSheet = null;
                if (sheet != null && selectionItem.EndSource == null)
                {
                    if (sheet != ActiveSheet)
                    {
                        activateSheet = sheet;
                    }
                }
                else if (sheet != null && sheet != ActiveSheet)
                {
                    activateSheet = sheet;
                }
                else if (sheet == null && WorkingWorksheet != null && WorkingWorksheet != ActiveSheet)
                {
                    activateSheet = WorkingWorksheet;
                }
                if (activateSheet != null)
                {
                    // After switching sheets, the choosing ranges are rebuilt and the view and
                    // layout are updated, so that ScrollToRange below works with the new sheet's
                    // viewport.
                    activateSheet.Activate();
                    formulaEditorConnector.AddFormulaChoosingRanges();
                    UpdateView(true);
                    UpdateLayout();
                }

                // A reference without a source means the active sheet. Sources that are not
                // worksheets are not scrolled.
                if (sheet != null || source == null)
                {
                    if (source == null)
                    {
                        sheet = ActiveSheet;
                    }

                    var reference = (Reference)selectionItem.AbsoluteRange;
                    if (!reference.IsEmpty())
                    {
                        // The range is scrolled in the sheet's active pane with Nearest, so a
                        // range already in view does not move.
                        sheet.LayoutManager.GetActivePane(out int paneRow, out int paneColumn);
                        ScrollToRange(paneRow, paneColumn, reference.Row, reference.Column, reference.Row2, reference.Column2,ScrollMode.Nearest);
                    }
                }
            }

            UpdateStructureStatus(false, true);
            SpreadsheetPane.SetOutlineEnable(false, this);

            // A null _formulaBarEnabled means no state is saved yet. The bar's enabled state is
            // saved only once, then the bar is disabled. CloseModelssForm restores the saved state
            // and sets the field back to null.
            if (_formulaBarEnabled == null && FormulaBar != null)
            {
                _formulaBarEnabled = FormulaBar.IsEnabled;
                FormulaBar.IsEnabled = false;
            }
            ((GrapeCity.Wpf.SpreadSheet.UI.WpfUIManager)Workbook.WorkbookSet.UIManager)?.OnModelessShow();
        }

        /// <summary>
        /// Undoes ShowModelessForm: clears the window, adapter and selection items. Structure and
        /// outline features are turned back on only when no cell edit is in progress. The appending
        /// positions and main row/column go back to the -1 "not set" value.
        /// </summary>
        internal void CloseModelssForm()
        {
            _modelessAdapter = null;
            _modelessWindow = null;
            _allowModelessSelecting = false;
            _formulaSelectionFeature.FormulaEditorConnector.Editor = null;
            _formulaSelectionFeature.ClearFormulaSelectionItems();
            InvalidateFormulaSelectionLayer(true);
            UpdateStructureStatus(!IsEditing, true);
            SpreadsheetPane.SetOutlineEnable(!IsEditing, this);

            if (_formulaBarEnabled != null && FormulaBar != null)
            {
                FormulaBar.IsEnabled = (bool)_formulaBarEnabled;
            }
            _formulaBarEnabled = null;

            FormulaEditorConnector formulaEditorConnector = _formulaSelectionFeature.FormulaEditorConnector;
            AppendingParamInfo appendingParamInfo = formulaEditorConnector._appendingParamInfo;
            appendingParamInfo.AppendingStartLocation = -1;
            appendingParamInfo.AppendingClearLocation = -1;
            appendingParamInfo.IsAppending = false;
            appendingParamInfo.RowMain = appendingParamInfo.ColumnMain = -1;

            formulaEditorConnector._suspendStopAppendingMode = false;
            FormulaChoosingRanges.Clear();

        }

        private SelectionAdapterBase _modelessAdapter;
        internal SelectionAdapterBase ModelessAdapter
        {
            get { return _modelessAdapter; }
        }

        internal FormulaSelectionFeature FormulaSelectionFeauture
        {
            get { return _formulaSelectionFeature; }
        }
        #endregion


        /// <summary>
        /// Range and table kept while a table is being resized; they are only stored and read
        /// through the properties below.
        /// </summary>
        private Reference _tableResizingRange;
        internal Reference TableResizingRange
        {
            get { return _tableResizingRange; }
            set { _tableResizingRange = value; }
        }

        private Table _resizingTable;
        internal Table ResizingTable
        {
            get { return _resizingTable; }
            set { _resizingTable = value; }
        }

        /// <summary>
        /// Setting the property opens the document at once; setting it to null resets the control
        /// to an empty workbook. Setting the same Uri again reopens it.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Uri DocumentUri
        {
            get => _documentUri;
            set
            {
                _documentUri = value;
                OpenDocumentUri(value);
            }
        }

        /// <summary>
        /// Works only in design mode; anywhere else both accessors throw InvalidOperationException.
        /// The getter always returns an empty string, and the setter ignores empty paths and files
        /// that do not exist.
        /// </summary>
        [Obsolete("This helper property is not meant to be called directly from your code.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string DesignTimePreviewDocumentFilePathInternal
        {
            get
            {
                AssertIsDesignTime();
                return string.Empty;
            }
            set
            {
                AssertIsDesignTime();
                if (string.IsNullOrEmpty(value) || !File.Exists(value))
                {
                    return;
                }


                OpenDocumentUri(new Uri(value, UriKind.Absolute));
            }
        }

        private void AssertIsDesignTime()
        {
            var isDesignTime = DesignerProperties.GetIsInDesignMode(this);
            if (!isDesignTime)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// An absolute Uri is read as a local file, opened for reading while letting other
        /// processes keep it open for writing. A relative Uri is read as an application resource.
        /// Any exception while opening resets the control to an empty workbook.
        /// </summary>
        private void OpenDocumentUri(Uri value)
        {
            if (value != null)
            {
                try
                {
                    var path = value.IsAbsoluteUri ? value.LocalPath : value.OriginalString;
                    if (!string.IsNullOrEmpty(path))
                    {
                        // FocusCellMode and AllowDragFill are cleared when a workbook is replaced,
                        // so values the caller set locally are saved here and applied again after
                        // loading. Values coming from styles or defaults are not re-applied.
                        var focusCellValueSrc = DependencyPropertyHelper.GetValueSource(this, FocusCellMode_Property);
                        var mismatch = focusCellValueSrc.BaseValueSource == BaseValueSource.Local;
                        var lastFocusCellMode = FocusCellMode;
                        var allowDragFillValueSrc = DependencyPropertyHelper.GetValueSource(this, AllowDragFill_Property);
                        var allowDragFillMismatch = allowDragFillValueSrc.BaseValueSource == BaseValueSource.Local;
                        var lastAllowDragFill = AllowDragFill;
                        if (value.IsAbsoluteUri)
                        {
                            FileStream stream = File.Open(value.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            if (stream != null)
                            {
                                OpenExcel(stream);
                                stream.Close();
                            }
                        }
                        else
                        {
                            var streamInfo = Application.GetResourceStream(value);
                            if (streamInfo != null)
                            {
                                OpenExcel(streamInfo.Stream);
                            }
                        }

                        if (mismatch)
                        {
                            base.SetValue(FocusCellMode_Property, lastFocusCellMode);
                        }

                        if (allowDragFillMismatch)
                        {
                            base.SetValue(AllowDragFill_Property, lastAllowDragFill);
                        }
                    }
                }
                catch { Reset(); }
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// True only when the property has a local value; values from styles, inheritance or
        /// defaults do not count.
        /// </summary>
        internal bool IsPropertySet(DependencyProperty dp)
        {
            return ReadLocalValue(dp) != DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Defaults applied after workbook-dependent properties are cleared, by both Reset and
        /// ReplaceWorkbook.
        /// </summary>
        private void InitDefaultProperties()
        {
            AllowCellOverflow = true;
            TabStripEditable = true;
        }

        #region Open

		/// <summary>
		///   Opens Excel file.
		/// </summary>
		/// <param name="filename">The Excel file name.</param>
		/// <param name="context"> The import context.</param>
		public bool OpenExcel(string filename, ImportContext context)
		{
			// Drops cached collections and clears the command manager before loading. The current
			// name is kept so a failed open can fall back to a blank workbook with the same name.
			ResetXamlObjects();

			var workbookSet = WorkbookInternal.WorkbookSet;
			workbookSet.CommandManager.Clear();
			string name = _workbook.Name;

			context ??= new ImportContext(null, null);
			// The flag is added on top of whatever options the caller passed, so every import made
			// here carries it.
			context.Options |= (ImportOptions)SCROLLBAR_OFFSET_SMALL_CHANGE;

			bool success = true;
			ReplaceWorkbook(() =>
			{
				var calcEngine = workbookSet.CalculationEngine;
				var calcFeatures = calcEngine.CalcFeatures;
				// The recalc flag and on-demand mode are captured before opening. They are put
				// back only when this control's workbook is the only one in the set, and the
				// recalc flag is only turned back on, never off.
				var isAutoRecalc = (calcFeatures & CalcFeatures.Recalc) != 0;
				var recalcMode = calcEngine.CalculationOnDemandMode;
				var newWorkbook = (WpfWorkbook)workbookSet.Workbooks.Open(filename, context);
				if (workbookSet.Workbooks.Count <= 1)
				{
					if (isAutoRecalc)
					{
						calcEngine.CalcFeatures |= CalcFeatures.Recalc;
					}
					calcEngine.CalculationOnDemandMode = recalcMode;
				}
				// A null result from Open is not thrown as an error: a blank workbook under the
				// old name is installed and the method returns false.
				if (newWorkbook == null)
				{
					success = false;
					return (WpfWorkbook)workbookSet.Workbooks.Add(name);
				}
				else
					return newWorkbook;
			}, true);
			// Pivot tables are refreshed on the installed workbook, whether it is the opened file
			// or the blank fallback.
			GrapeCity.Spreadsheet.PivotTables.PivotTableHelper.RefreshOnFileOpen(_workbook);
			return success;
		}

		/// <summary>
		///   Opens Excel file.
		/// </summary>
		/// <param name="filename">The Excel file name.</param>
		public bool OpenExcel(string filename, GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions options = GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions.NONE)
		{
			// The options overloads only wrap the options in a new context and delegate to the
			// context overloads.
			ImportContext context = new ImportContext(null, null);
			context.Options = options;
			return OpenExcel(filename, context);
		}

		/// <summary>
		///   Opens Excel stream.
		/// </summary>
		/// <param name="stream">The Excel stream.</param>
		/// <param name="options"> The import options.</param>
		public bool OpenExcel(Stream stream, GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions options = GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions.NONE)
		{
			ImportContext context = new ImportContext(null, null);
			context.Options = options;
			return OpenExcel(stream, context);
		}

		/// <summary>
		///   Opens Excel stream.
		/// </summary>
		/// <param name="stream">The Excel stream.</param>
		/// <param name="context"> The import context.</param>
		public bool OpenExcel(Stream stream, ImportContext context)
		{
			ResetXamlObjects();
			var workbookSet = WorkbookInternal.WorkbookSet;
			workbookSet.CommandManager.Clear();
			string name = _workbook.Name;

			context ??= new ImportContext(null, null);
			context.Options |= (ImportOptions)SCROLLBAR_OFFSET_SMALL_CHANGE;

			bool success = true;
			ReplaceWorkbook(() =>
			{
				// Like the file-name path, a null result falls back to a blank workbook with the
				// old name and makes the method return false.
				WpfWorkbook newWorkbook = (WpfWorkbook)workbookSet.Workbooks.Open(stream, context, false);
				if (newWorkbook == null)
				{
					success = false;
					return (WpfWorkbook)workbookSet.Workbooks.Add(name);
				}
				if (stream is not FileStream)
				{
					newWorkbook.Name = name; // To prevent workbook name from being file's name.
				}
				return newWorkbook;
			}, true);
			return success;
		}
		#endregion

        /// <summary>
        /// Removes local values so these properties fall back to styles or defaults. Both Reset and
        /// ReplaceWorkbook call it, which is why OpenDocumentUri saves FocusCellMode and
        /// AllowDragFill first.
        /// </summary>
        private void ClearWorkbookDependentProperties()
        {
            ClearValue(ShowHorizontalScroll_Property);
            ClearValue(ShowVerticalScroll_Property);
            ClearValue(ShowSheetTabs_Property);
            ClearValue(MergedCellSelectionPolicy_Property);
            ClearValue(DragDropMode_Property);
            ClearValue(AutoFitMode_Property);
            ClearValue(HorizontalScrollMode_Property);
            ClearValue(HorizontalScrollBarSmallChange_Property);
            ClearValue(VerticalScrollMode_Property);
            ClearValue(VerticalScrollBarSmallChange_Property);
            ClearValue(SelectionStyle_Property);
            ClearValue(ActiveCellBackground_Property);
            ClearValue(SelectionBackground_Property);
            ClearValue(HoverCellBackground_Property);
            ClearValue(AllowUserZoom_Property);
            ClearValue(DataValidationTemplate_Property);
            ClearValue(DataValidationStyle_Property);
            ClearValue(FocusCellColor_Property);
            ClearValue(FocusCellMode_Property);
            ClearValue(AllowDragFill_Property);
        }

        /// <summary>
        ///   Resets the control to a new empty workbook.
        /// </summary>
        public void Reset()
        {
            // When the control's workbook is the only one in the set, it is reinitialized in place
            // and only its calc features are kept. Otherwise the command manager is cleared and a
            // new unnamed workbook replaces the current one.
            ResetXamlObjects();
            ClearWorkbookDependentProperties();
            InitDefaultProperties();
            _isNewRowSelected = false;
            _newRowData = null;
            _selectionCellData = _activeCellData = null;
            // An open tooltip is closed and dropped so nothing from the old workbook stays on
            // screen.
            if (_tooltip != null)
            {
                _tooltip.IsOpen = false;
                _tooltip = null;
            }

            var workbookSet = WorkbookInternal.WorkbookSet;
            if (workbookSet.Workbooks.Count == 1)
            {
                workbookSet.BeginUpdate();
                SharedObjects.Clear();
                var calcFeatures = workbookSet.CalculationEngine.CalcFeatures;
                InitializeWorkbook();
                WorkbookInternal.WorkbookSet.CalculationEngine.CalcFeatures = calcFeatures;
                workbookSet.EndUpdate();
                Invalidate(false, false);
                InvalidateMeasure();
                return;
            }

            workbookSet.CommandManager.Clear();
            ReplaceWorkbook(() => (WpfWorkbook)workbookSet.Workbooks.Add((string)null), false);
        }

        /// <summary>
        /// Clears the cached sheet, style and name collections. Reset and each context-taking
        /// OpenExcel overload call this first.
        /// </summary>
        private void ResetXamlObjects()
        {
            _sheets = null;
            _styles = null;
            _names = null;
        }

        /// <summary>
        /// Order matters: a cell edit is stopped and clipboard copying from the old workbook is
        /// stopped, then the old workbook is closed with calc features and suspension kept when it
        /// was the only one. Properties, defaults and shared objects are cleared, and then the
        /// factory runs. The factory therefore sees a set without the old workbook. The workbook
        /// extension loads its settings only for file loads.
        /// </summary>
        private void ReplaceWorkbook(Func<WpfWorkbook> getNewWorkbook, bool fromLoadingXLSX)
        {
            if (IsEditing)
            {
                StopCellEditing(false, true, false, false, true, false, true);
            }

            var oldWorkbook = WorkbookInternal;
            var workbookSet = oldWorkbook.WorkbookSet;
            if (workbookSet.CopyingWorkbook == oldWorkbook)
            {
                StopClipboardCopyingWorksheet(true);
            }

            workbookSet.BeginUpdate();
            var calcFeatures = _workbook.WorkbookSet.CalculationEngine.CalcFeatures;
            var suspendCalculation = _workbook.WorkbookSet.CalculationEngine.SuspendCalculation;
            _workbook.Close(false, null, false);
            if (workbookSet.Workbooks.Count <= 1)
            {
                workbookSet.CalculationEngine.CalcFeatures = calcFeatures;
                workbookSet.CalculationEngine.SuspendCalculation = suspendCalculation;
            }

            ClearWorkbookDependentProperties();
            InitDefaultProperties();
            SharedObjects.Clear();
            WorkbookInternal = getNewWorkbook();
            if (fromLoadingXLSX)
            {
                IExtensibleObject<Workbook> extensibleWorkbook = WorkbookInternal;
                var extension = extensibleWorkbook.Extensions.Find<WpfWorkbookExtension>();
                extension?.Load(this);
            }
            workbookSet.EndUpdate();
        }
	}
}

namespace GrapeCity.Wpf.SpreadSheet {
    public partial class BelnoRex {
        /// <summary>
        /// Exposes the workbook currently shown by the control. It changes whenever ReplaceWorkbook
        /// installs a new one.
        /// </summary>
        public GrapeCity.Spreadsheet.IWorkbook Workbook
		{
			get { return _workbook; }
		}
    }
}
