/*
 * Caches the cell data a spreadsheet viewport draws, per view row through the RowDataCollection
 * base and per view column. A display instance owns a second, non-display instance
 * (_originalViewData) that builds raw cells from model indexes. Display cells are derived by
 * reading that raw cell and its four neighbours and asking the BorderLayoutEngine for the shared
 * edge lines, within a composite border area that limits which edges are merged. Cells are built
 * lazily on first read and cached, with CellData.Empty marking a computed empty cell, and
 * selection backgrounds are applied as they are built. The navigator methods clip layout-manager
 * navigation to the area's model bounds.
 */
#region Using directives
using System;
using System.Diagnostics.CodeAnalysis;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using ViewportType = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType;
#endregion

namespace GrapeCity.Wpf.SpreadSheet
{
	[CLSCompliant(false)]
	internal class ViewportData : RowDataCollection, IWorksheetNavigator
	{
		/// <summary>
		/// Sentinel row index for the new-row line, kept apart from worksheet rows. The indexer
		/// serves it from _newRowData, and border merging skips its top and bottom edges.
		/// </summary>
		private const int NewRow = 2147483646;

		/// <summary>
		/// Per-column data, created on demand by GetColumnData.
		/// </summary>
		SparseArray<ColumnData> _columns;
		/// <summary>
		/// True for the instance that merges borders; false for the inner instance that reads raw
		/// model cells.
		/// </summary>
		bool _isDisplayViewportData;
		BelnoRex _spread;
		internal Worksheet _worksheet;
		protected LayoutData LayoutData;
		/// <summary>
		/// Inner non-display instance that supplies unmerged cells and their neighbours; set only
		/// on the display path of the main constructor.
		/// </summary>
		ViewportData _originalViewData;
		BorderLayoutEngine _borderEngine;
		/// <summary>
		/// Viewport types selecting which row and column layout models map view indexes to model
		/// indexes.
		/// </summary>
		private protected ViewportType _rowViewportType;
		private protected ViewportType _columnViewportType;
		private protected RowData _newRowData;
		/// <summary>
		/// Composite border area in view indexes; edges are merged only inside it unless
		/// skipBoundaries is set.
		/// </summary>
		private protected int _minCompositeBorderRow;
		private protected int _maxCompositeBorderRow;
		private protected int _minCompositeBorderColumn;
		private protected int _maxCompositeBorderColumn;
		/// <summary>
		/// Model-index versions of the area limits, -1 until the Min/Max properties compute them.
		/// </summary>
		private protected int _minCompositeBorderModelRow;
		private protected int _maxCompositeBorderModelRow;
		private protected int _minCompositeBorderModelColumn;
		private protected int _maxCompositeBorderModelColumn;
		internal Worksheet Worksheet => _worksheet;

		public ViewportData(Worksheet worksheet, BelnoRex spread, BorderLayoutEngine borderEngine, Reference limitedBorderArea)
			: this(worksheet, spread.LayoutData, borderEngine, true, limitedBorderArea)
		{
		}

		/// <summary>
		/// Sets only the row and column storage and the display flag; the layout, border engine and
		/// area fields keep their defaults.
		/// </summary>
		private protected ViewportData(Worksheet worksheet) : base(worksheet.RowCount)
		{
			_columns = new SparseArray<ColumnData>(worksheet.ColumnCount);
			_isDisplayViewportData = true;
		}

		private ViewportData(Worksheet worksheet, LayoutData layoutData, BorderLayoutEngine borderEngine, bool isDisplayViewportData, Reference limitedBorderArea)
			: base(worksheet.RowCount)
		{
			_columns = new SparseArray<ColumnData>(worksheet.ColumnCount);
			WorksheetType workBookType = worksheet.Type;
			// Header sub sheets use a header viewport type on one axis: a LeftHeader sheet maps
			// rows through the ColumnHeader model, and a TopHeader sheet maps columns through the
			// RowHeader model.
			if (workBookType == WorksheetType.SubSheet)
			{
				switch (((SubWorksheet)worksheet).SubType)
				{
					case WorksheetSubType.LeftHeader:
						{
							_rowViewportType = ViewportType.ColumnHeader;
							_columnViewportType = ViewportType.Cell;
							break;
						}
					case WorksheetSubType.TopHeader:
						{
							_rowViewportType = ViewportType.Cell;
							_columnViewportType = ViewportType.RowHeader;
							break;
						}
					default:
						{
							_rowViewportType = ViewportType.Cell;
							_columnViewportType = ViewportType.Cell;
							break;
						}
				}
			}
			else
			{
				_rowViewportType = ViewportType.Cell;
				_columnViewportType = ViewportType.Cell;
			}
			// An empty area spans every view index. With 100 rows in the row layout model, the
			// rows run 0..99.
			if (limitedBorderArea.IsEmpty())
			{
				_minCompositeBorderRow = _minCompositeBorderColumn = 0;
				_maxCompositeBorderRow = layoutData.GetRowLayoutModel(_rowViewportType).Count - 1;
				_maxCompositeBorderColumn = layoutData.GetColumnLayoutModel(_columnViewportType).Count - 1;
			}
			else
			{
				_minCompositeBorderRow = limitedBorderArea.Row;
				_maxCompositeBorderRow = limitedBorderArea.Row2;
				_minCompositeBorderColumn = limitedBorderArea.Column;
				_maxCompositeBorderColumn = limitedBorderArea.Column2;
			}
			_isDisplayViewportData = isDisplayViewportData;
			// The inner instance gets the resolved area and isDisplayViewportData false, so it
			// creates no inner instance of its own and nesting stops at one level.
			if (_isDisplayViewportData)
			{
				_originalViewData = new ViewportData(worksheet, layoutData, borderEngine, false, new Reference(_minCompositeBorderRow, _minCompositeBorderColumn, _maxCompositeBorderRow, _maxCompositeBorderColumn));
			}
			_borderEngine = borderEngine;
			_worksheet = worksheet;

			_spread = ((WpfWorkbook)worksheet.Workbook).Spread;
			LayoutData = layoutData;
			// -1 marks the model limits as not yet computed.
			_minCompositeBorderModelRow = _minCompositeBorderModelColumn = _maxCompositeBorderModelRow = _maxCompositeBorderModelColumn = -1;
		}

		/// <summary>
		/// Returns the cached column data, creating it through LayoutData on first request.
		/// </summary>
		internal ColumnData GetColumnData(int columnIndex)
		{
			var colData = _columns[columnIndex];
			if (colData == null)
			{
				_columns[columnIndex] = colData = LayoutData.CreateColumnData(columnIndex);
			}
			return colData;
		}

		internal RowData GetRowData(int rowIndex)
		{
			var rowData = base[rowIndex];
			if (rowData == null)
			{
				base[rowIndex] = rowData = LayoutData.CreateRowData(this._worksheet, rowIndex);
			}

			return rowData;
		}

		/// <summary>
		/// Takes model indexes. The display instance converts them to view indexes and merges
		/// borders, while the inner instance builds the cell straight from the model and passes
		/// NewRow as row -1. The selection background is applied in both cases.
		/// </summary>
		[CLSCompliant(false)]
		protected internal virtual CellData CreateCellData(int modelRow, int modelColumn)
		{
			var worksheet = _worksheet;
			CellData cellData;
			if (_isDisplayViewportData)
			{
				cellData = GetProcessedBordersCellData(modelRow == NewRow ? NewRow : LayoutData.GetRowLayoutModel(_rowViewportType).GetViewIndex(modelRow), LayoutData.GetColumnLayoutModel(_columnViewportType).GetViewIndex(modelColumn), false);
			}
			else
			{
				cellData = LayoutData.CreateCellDataFromModelIndexes(worksheet, modelRow == NewRow ? -1 : modelRow, modelColumn, false);
			}
			return OverridesBackground(cellData, modelRow, modelColumn, true);
		}

		/// <summary>
		/// Acts only when this sheet is the spread's working worksheet (or there is none), the
		/// selection style shows colour, and the cell lies in a displayed selection. Cells outside
		/// the selection keep whatever OverrideBackground they already have.
		/// </summary>
		internal CellData OverridesBackground(CellData cellData, int modelRow, int modelColumn, bool includeMergedCell = true)
		{ var worksheet = this._worksheet;
			if ((_spread.WorkingWorksheet == null || worksheet == _spread.WorkingWorksheet) && (_spread._selectionStyle == SelectionStyle.Color || _spread._selectionStyle == SelectionStyle.Both))
			{
				var view = worksheet.View;
				if (_spread.IsDisplaySelection && view.IsBelongToSelection(modelRow, modelColumn))
				{
					view.GetActiveCell(out int row, out int column);
					bool isActiveCell;
					// With includeMergedCell, every cell of a merged range containing the active
					// cell counts as active.
					if (includeMergedCell && worksheet.LayoutManager.FindMergedCell(row, column, out var mergedCellArea))
					{
						isActiveCell = mergedCellArea.Contains(modelRow, modelColumn);
					}
					else
					{
						isActiveCell = (modelRow == row) && (modelColumn == column);
					}
					// The shared empty instance is not mutated; the spread's selection cell data
					// is returned instead, or the empty cell itself when there is none.
					if (cellData == CellData.Empty)
					{
						var selCellData = _spread.GetSelectionData(isActiveCell);
						if (selCellData != null)
						{
							return selCellData;
						}
					}
					else
					{
						cellData.OverrideBackground = isActiveCell ? _spread.ActiveCellBackground : _spread.SelectionBackground;
					}
				}
			}
			return cellData;
		}

		/// <summary>
		/// Returns the cached cell or builds one; CreateCellData stores the new cell in rowData.
		/// </summary>
		private protected virtual CellData GetOrCreateCellData(RowData rowData, int row, int column)
		{
			var cell = rowData[column];
			if (cell == null)
			{
				return CreateCellData(rowData, row, column, false);
			}
			return cell;
		}
		/// <summary>
		/// Takes view indexes; the inner instance converts them to model indexes before building
		/// the cell. The result is cached even when it is CellData.Empty, so null in rowData means
		/// not yet built.
		/// </summary>
		private protected CellData CreateCellData(RowData rowData, int row, int column, bool skipBoundaries)
		{
			CellData cell;
			if (_isDisplayViewportData)
			{
				cell = GetProcessedBordersCellData(row, column, skipBoundaries);
			}
			else
			{
				var layoutData = this.LayoutData;
				row = layoutData.ConvertViewIndexToModelIndex(_rowViewportType, row, true);
				var mappedColumn = layoutData.ConvertViewIndexToModelIndex(_columnViewportType, column, false);
				cell = CreateCellData(row, mappedColumn);
			}
			if (rowData != null)
			{
				rowData[column] = cell;
			}
			return cell;
		}


		/// <summary>
		/// Returns null in place of CellData.Empty.
		/// </summary>
		internal virtual CellData this[int row, int column]
		{
			get
			{
				RowData rowData;
				CellData cellData;
				// New-row cells are keyed by model column, mapped through the Cell column layout
				// model whatever _columnViewportType is.
				if (row == NewRow)
				{
					rowData = _newRowData;
					if (rowData == null)
					{
						_newRowData = rowData = LayoutData.CreateNewRowData(_worksheet);
					}
					var normalColumn = LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(column);
					cellData = rowData[normalColumn];
					if (cellData == null)
					{
						var spread = _spread;
						// The spread's own new-row cell data takes precedence; the worksheet's
						// cell is built only when the spread has none.
						cellData = spread.GetNewRowCellData(normalColumn, false);
						if (cellData == null)
						{
							cellData = CreateCellData(row, normalColumn);
						}
						if ((spread.WorkingWorksheet == null || _worksheet == spread.WorkingWorksheet) &&
							(spread._selectionStyle == SelectionStyle.Color || spread._selectionStyle == SelectionStyle.Both))
						{
							if (spread.IsNewRowSelected)
							{
								// Selected drawing objects clear the background on new-row cells.
								// Otherwise a cell inside the new-row selection's column range
								// gets the active or the selection background, with the anchor
								// column treated as active.
								if (spread.ActiveSheet.Drawing.ContainsSelectedDrawingObjects)
								{
									cellData.OverrideBackground = null;
								}
								else if (spread._newRowSelection.Column <= normalColumn && normalColumn <= spread._newRowSelection.Column2)
								{
									bool isActiveCell = normalColumn == spread._newRowAnchorColumn;
									if (cellData == CellData.Empty)
									{
										var selCellData = spread.GetSelectionData(isActiveCell);
										if (selCellData != null)
										{
											// This early return leaves the selection data
											// uncached, so it is looked up again on the next read.
											return selCellData;
										}
									}
									else
									{
										cellData.OverrideBackground = isActiveCell ? spread.ActiveCellBackground : spread.SelectionBackground;
									}
								}
								else
								{
									cellData.OverrideBackground = null;
								}
							}
							else
							{
								cellData.OverrideBackground = null;
							}
						}
						// Once cached, this cell's background is not recomputed on later reads.
						rowData[normalColumn] = cellData;
					}
				}
				else
				{
					rowData = base[row];
					if (rowData == null)
					{
						base[row] = rowData = LayoutData.CreateRowData(_worksheet, row);
					}

					cellData = GetOrCreateCellData(rowData, row, column);
				}
				return (cellData != CellData.Empty) ? cellData : null;
			}
			// Writes straight into the row cache without building or refining cells.
			private protected set
			{
				RowData rowData = base[row];
				if (rowData == null)
				{
					base[row] = rowData = LayoutData.CreateRowData(_worksheet, row);
				}
				rowData[column] = value;
			}
		}

		/// <summary>
		/// Find next non empty cell in the specified row
		/// </summary>
		/// <param name="row"></param>
		/// <param name="column"></param>
		/// <param name="foundColumn">the column of the found cell or -1</param>
		/// <param name="maxColumn">maximum column to look for</param>
		/// <returns>the found cell data or null</returns>
		public CellData NextNonEmptyColumnInRow(int row, int column, int maxColumn, out int foundColumn)
		{
			// Scans columns column+1..maxColumn inclusive and caches each cell it builds. Example:
			// column 2, maxColumn 5, cells 3 and 4 empty and 5 not: returns cell 5 with
			// foundColumn 5. When column is already at or past maxColumn, nothing is scanned.
			if (column < maxColumn)
			{
				RowData rowData = base[row];
				if (rowData == null)
				{
					base[row] = rowData = LayoutData.CreateRowData(_worksheet, row);
				}
				column++;
				CellData cellData = GetOrCreateCellData(rowData, row, column);
				while (cellData == CellData.Empty && column < maxColumn)
				{
					cellData = GetOrCreateCellData(rowData, row, ++column);
				}
				if (cellData != CellData.Empty)
				{
					foundColumn = column;
					return cellData;
				}
			}
			foundColumn = -1;
			return null;
		}

		/// <summary>
		/// Starts from the inner instance's cell, or the normal style's border when that cell is
		/// empty, and asks the border engine for the line on each side. An edge counts only inside
		/// the composite area, or when skipBoundaries is set and the neighbour index exists in the
		/// layout model. The neighbour must also hold data. Lines of style None, or equal to the
		/// current line, are ignored.
		/// </summary>
		private protected CellData GetProcessedBordersCellData(int row, int column, bool skipBoundaries)
		{
			CellData neighbourData;
			Border border;
			ViewportData viewData = _originalViewData;
			CellData cellData = viewData[row, column];
			if (cellData == null)
			{
				border = this.Worksheet.Workbook.Styles.NormalStyle.Border;
			}
			else
			{
				border = cellData.CellFormatInternal.Format.Border;
			}
			BorderLayoutEngine engine = _borderEngine;
			Worksheet worksheet = viewData.Worksheet;
			LayoutManager layoutMan = worksheet.LayoutManager;
			bool isChanged = false;
			LayoutModel rowLayoutModel = LayoutData.GetRowLayoutModel(_rowViewportType);
			LayoutModel columnLayoutModel = LayoutData.GetColumnLayoutModel(_columnViewportType);
			// The new row has no row neighbours, so its top and bottom are not merged.
			if (row != NewRow)
			{
				// Example: with the area starting at row 0, row 0's top is never merged, while row
				// 3's top is merged when row 2 holds data.
				if ((row > this._minCompositeBorderRow) ||
					(skipBoundaries && (row > 0)))
				{
					neighbourData = viewData[row - 1, column];
					if (neighbourData != null)
					{
						BorderLine line = engine.GetBorderLine(worksheet, layoutMan, layoutMan, row, column, BordersIndex.Top, false, BordersIndex.Left);
						if (line.Style != BorderLineStyle.None && !line.Equals(border.Top))
						{
							border.Top = line;
							isChanged = true;
						}
					}
				}
			}
			if ((column > this._minCompositeBorderColumn) || (skipBoundaries && (column > 0)))
			{
				neighbourData = viewData[row, column - 1];
				if (neighbourData != null)
				{
					BorderLine line = engine.GetBorderLine(worksheet, layoutMan, layoutMan, row, column, BordersIndex.Left, false, BordersIndex.Left);
					if (line.Style != BorderLineStyle.None && !line.Equals(border.Left))
					{
						border.Left = line;
						isChanged = true;
					}
				}
			}
			if ((column < this._maxCompositeBorderColumn) || (skipBoundaries && ((column + 1) < columnLayoutModel.Count)))
			{
				neighbourData = viewData[row, column + 1];
				if (neighbourData != null)
				{
					BorderLine line = engine.GetBorderLine(worksheet, layoutMan, layoutMan, row, column, BordersIndex.Right, false, BordersIndex.Left);
					if (line.Style != BorderLineStyle.None && !line.Equals(border.Right))
					{
						border.Right = line;
						isChanged = true;
					}
				}
			}
			if (row != NewRow)
			{
				if ((row < this._maxCompositeBorderRow) || (skipBoundaries && ((row + 1) < rowLayoutModel.Count)))
				{
					neighbourData = viewData[row + 1, column];
					if (neighbourData != null)
					{
						BorderLine line = engine.GetBorderLine(worksheet, layoutMan, layoutMan, row, column, BordersIndex.Bottom, false, BordersIndex.Left);
						if (line.Style != BorderLineStyle.None && !line.Equals(border.Bottom))
						{
							border.Bottom = line;
							isChanged = true;
						}
					}
				}
			}
			// A changed border yields a new CellData. It takes the source's value, formula, format
			// and background, or the normal style with an empty fill when the source is empty, and
			// then the merged border.
			if (isChanged)
			{
				neighbourData = new CellData();
				neighbourData.CellFormatInternal.Format.Fill = Fill.Empty;
				if (cellData != null)
				{
					neighbourData.Value = cellData.Value;
					neighbourData.Formula = cellData.Formula;
					neighbourData.CellFormatInternal = cellData.CellFormatInternal;
					neighbourData.OverrideBackground = cellData.OverrideBackground;
				}
				else
				{
					neighbourData.CellFormatInternal.Format = this.Worksheet.Workbook.Styles.NormalStyle;
				}
				neighbourData.CellFormatInternal.Format.Border = border;
				return neighbourData;
			}
			// Unchanged cells are returned as they are; an empty source becomes CellData.Empty.
			if (cellData != null)
			{
				return cellData;
			}
			return CellData.Empty;
		}

		/// <summary>
		/// mergedCells holds view references and modelMergedCells the matching model references at
		/// the same index. Only the display instance acts, and it returns quietly when mergedCells
		/// or LayoutData is null.
		/// </summary>
		[CLSCompliant(false)]
		internal void UpdateMergedCellsData(Reference[] mergedCells, Reference[] modelMergedCells)
		{
			if (!_isDisplayViewportData)
			{
				return;
			}
			var layoutData = LayoutData;
			if ((mergedCells == null) || (layoutData == null))
			{
				return;
			}
			var worksheet = _worksheet;
			var columnLayoutModel = layoutData.GetColumnLayoutModel(_columnViewportType);
			var rowLayoutModel = layoutData.GetRowLayoutModel(_rowViewportType);
			var originalViewData = _originalViewData;
			for (int index = 0; index < mergedCells.Length; index++)
			{
				int viewRow = mergedCells[index].Row;
				int viewColumn = mergedCells[index].Column;
				int modelRow = rowLayoutModel.GetModelIndex(viewRow);
				int modelColumn = columnLayoutModel.GetModelIndex(viewColumn);
				// When a range's first view cell is not its model top-left, the inner instance
				// gets a cell with the top-left's content and the border of the model cell at that
				// view position, with diagonals cleared. An empty top-left is replaced by a
				// normal-style cell first.
				if ((modelRow != modelMergedCells[index].Row) || (modelColumn != modelMergedCells[index].Column))
				{
					var rowData = originalViewData.GetRowData(viewRow);
					var cell = rowData[viewColumn];
					if (cell == null)
					{
						int top = modelMergedCells[index].Row;
						int left = modelMergedCells[index].Column;
						var topLeftCell = LayoutData.CreateCellDataFromModelIndexes(worksheet, top, left);
						cell = LayoutData.CreateCellDataFromModelIndexes(worksheet, modelRow, modelColumn);
						if (cell != CellData.Empty)
						{
							var cellBorder = cell.CellFormatInternal.Format.Border;
							cellBorder.DiagonalDown = false;
							cellBorder.DiagonalUp = false;
							if (topLeftCell == CellData.Empty)
							{
								topLeftCell = new CellData();
								topLeftCell.CellFormatInternal.Format = worksheet.Workbook.Styles.NormalStyle;
							}
							topLeftCell.CellFormatInternal.Format.Border = cellBorder;
						}
						// The background is applied without matching the active cell against
						// merged ranges.
						rowData[viewColumn] = OverridesBackground(topLeftCell, top, left, false);
					}
				}
			}
			// Second pass: caches an inner cell for each range's view start, then rebuilds the
			// display cell with merged borders.
			for (int index = 0; index < mergedCells.Length; index++)
			{
				int viewRow = mergedCells[index].Row;
				var rowData = base[viewRow];
				if (rowData == null)
				{
					base[viewRow] = rowData = layoutData.CreateRowData(worksheet, viewRow);
				}
				var originalRowData = originalViewData.GetRowData(viewRow);
				var cell = originalRowData[mergedCells[index].Column];
				if (cell == null)
				{
					// On the display instance, this converts the model top-left to view indexes
					// and merges its borders.
					cell = CreateCellData(modelMergedCells[index].Row, modelMergedCells[index].Column);
					bool isChanged = false;
					var border = cell.CellFormat.Format.Border;
					if (!BorderLayoutEngine.IsEmptyOrNoLine(border.Left.Style))
					{
						int viewIndex = columnLayoutModel.GetViewIndex(modelMergedCells[index].Column);
						// A negative view index is the complement of the next view index, so -4
						// means view 3. The left edge is then dropped, and if the next visible
						// column is the range's last column, that column's right border is used.
						if (viewIndex < 0)
						{
							border.Left = BorderLine.NoLine;
							isChanged = true;
							viewIndex = columnLayoutModel.GetModelIndex(~viewIndex);
							if (viewIndex == modelMergedCells[index].Column2)
							{
								var edgeCell = CreateCellData(modelMergedCells[index].Row, viewIndex);
								border.Right = edgeCell.CellFormatInternal.Format.Border.Right;
							}
						}
					}
					if (!BorderLayoutEngine.IsEmptyOrNoLine(border.Top.Style))
					{
						int viewIndex = rowLayoutModel.GetViewIndex(modelMergedCells[index].Row);
						if (viewIndex < 0)
						{
							border.Top = BorderLine.NoLine;
							isChanged = true;
							viewIndex = rowLayoutModel.GetModelIndex(~viewIndex);
							if (viewIndex == modelMergedCells[index].Row2)
							{
								var edgeCell = CreateCellData(viewIndex, modelMergedCells[index].Column);
								border.Bottom = edgeCell.CellFormatInternal.Format.Border.Bottom;
							}
						}
					}

					if (isChanged)
					{
						cell.CellFormatInternal.Format.Border = border;
					}

					originalRowData[mergedCells[index].Column] = cell;
				}
				// Uses the virtual two-argument overload, so a printing subclass can change how
				// boundaries are handled.
				rowData[mergedCells[index].Column] = GetProcessedBordersCellData(viewRow, mergedCells[index].Column);
			}
		}

		/// <summary>
		/// Merges across the area limits whenever a neighbour index exists.
		/// </summary>
		private protected virtual CellData GetProcessedBordersCellData(int row, int column)
		{
			return GetProcessedBordersCellData(row, column, true);
		}

		/// <summary>
		/// Model limits are resolved lazily from the view limits and cached, with -1 meaning not
		/// yet computed.
		/// </summary>
		internal int MinCompositeBorderModelRow
		{
			get
			{
				if (_minCompositeBorderModelRow == -1)
				{
					LayoutModel views = LayoutData.GetRowLayoutModel(_rowViewportType);
					_minCompositeBorderModelRow = views.GetModelIndex(_minCompositeBorderRow);
				}
				return _minCompositeBorderModelRow;
			}
		}
		internal int MaxCompositeBorderModelRow
		{
			get
			{
				if (_maxCompositeBorderModelRow == -1)
				{
					LayoutModel views = LayoutData.GetRowLayoutModel(_rowViewportType);
					_maxCompositeBorderModelRow = views.GetModelIndex(_maxCompositeBorderRow);
				}
				return _maxCompositeBorderModelRow;
			}
		}
		internal int MinCompositeBorderModelColumn
		{
			get
			{
				if (_minCompositeBorderModelColumn == -1)
				{
					LayoutModel views = LayoutData.GetColumnLayoutModel(_columnViewportType);
					_minCompositeBorderModelColumn = views.GetModelIndex(_minCompositeBorderColumn);
				}
				return _minCompositeBorderModelColumn;
			}
		}
		internal int MaxCompositeBorderModelColumn
		{
			get
			{
				if (_maxCompositeBorderModelColumn == -1)
				{
					LayoutModel views = LayoutData.GetColumnLayoutModel(_columnViewportType);
					_maxCompositeBorderModelColumn = views.GetModelIndex(_maxCompositeBorderColumn);
				}
				return _maxCompositeBorderModelColumn;
			}
		}
		/// <summary>
		/// Delegates to the worksheet's layout manager and reports -1 once the result passes the
		/// area's maximum model row. For example, with MaxCompositeBorderModelRow 9, a next row of
		/// 10 returns -1.
		/// </summary>
		public int NextRow(IWorksheet worksheet, int row)
		{
			IWorksheetNavigator nav = ((Worksheet)worksheet).LayoutManager;
			int r = nav.NextRow(worksheet, row);
			if (r > MaxCompositeBorderModelRow)
			{
				return -1;
			}
			return r;
		}
		public int NextColumn(IWorksheet worksheet, int column)
		{
			IWorksheetNavigator nav = ((Worksheet)worksheet).LayoutManager;
			int r = nav.NextColumn(worksheet, column);
			if (r > MaxCompositeBorderModelColumn)
			{
				return -1;
			}
			return r;
		}
		/// <summary>
		/// Previous moves report -1 below the area's minimum model row or column.
		/// </summary>
		public int PreviousRow(IWorksheet worksheet, int row)
		{
			IWorksheetNavigator nav = ((Worksheet)worksheet).LayoutManager;
			int r = nav.PreviousRow(worksheet, row);
			if (r < MinCompositeBorderModelRow)
			{
				return -1;
			}
			return r;
		}
		public int PreviousColumn(IWorksheet worksheet, int column)
		{
			IWorksheetNavigator nav = ((Worksheet)worksheet).LayoutManager;
			int r = nav.PreviousColumn(worksheet, column);
			if (r < MinCompositeBorderModelColumn)
			{
				return -1;
			}
			return r;
		}
	}
}
