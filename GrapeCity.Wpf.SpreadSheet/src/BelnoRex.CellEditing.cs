/*
 * Holds the cell-editing side of the spreadsheet control: finding the cell a move or jump lands
 * on, starting and stopping in-cell editing, and keeping the formula bar and data-validation
 * buttons in step with the active cell. AdjustRangeReference turns a direction and a base cell
 * into a new single-cell reference, measured in visible view positions so that hidden rows and
 * columns are skipped. StartCellEditing asks the active pane to begin editing, records the working
 * sheet and attaches the formula bar. StopCellEditing ends it through the pane that did the
 * editing and then clears that state. The formula bar caches its sheet, row and column so it only
 * refreshes when they change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GrapeCity.CalcEngine;
using GrapeCity.Common;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SlicerCs;
using GrapeCity.Spreadsheet.Chart;
using GrapeCity.Spreadsheet.Chart.Series;
using GrapeCity.Spreadsheet.Comments;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.DocumentModel;
using GrapeCity.Spreadsheet.Ribbon;
using GrapeCity.Wpf.SpreadSheet.Calc;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Commands;
using GrapeCity.Wpf.SpreadSheet.Contextmenu;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Events;
using GrapeCity.Wpf.SpreadSheet.Helpers;
using GrapeCity.Wpf.SpreadSheet.Internal;
using GrapeCity.Wpf.SpreadSheet.Interop;
using GrapeCity.Wpf.SpreadSheet.Loading;
using GrapeCity.Wpf.SpreadSheet.Ribbon;
using GrapeCity.Wpf.SpreadSheet.Rules;
using GrapeCity.Wpf.SpreadSheet.ShortcutKeys;
using GrapeCity.Wpf.SpreadSheet.Slicer;
using GrapeCity.Wpf.SpreadSheet.Undo;
using GrapeCity.Wpf.SpreadSheet.Util;
using GrapeCity.Wpf.SpreadSheet.ViewModel;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Widgets;
using GrapeCity.Util;
using GrapeCity.Wpf.SpreadSheet.ClipboardCs;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Spreadsheet.Data.ExternalCvs;
using GrapeCity.Spreadsheet.PivotTables;

namespace GrapeCity.Wpf.SpreadSheet
{
  using Chart = GrapeCity.Wpf.SpreadSheet.Chart;
  using GrapeCity.Wpf.SpreadSheet.ChartArea;
  using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.PivotTable;
  using WpfPreviewEnvironment = GrapeCity.Wpf.SpreadSheet.Util.WpfPreviewEnvironment;
  using GrapeCity.Wpf.SpreadSheet.Ribbon.Features;
  using GrapeCity.Wpf.SpreadSheet.ContextMenuStrip;
  using GrapeCity.Wpf.SpreadSheet.Calc.Formula;
  using GrapeCity.Wpf.SpreadSheet.HighLight;
  using GrapeCity.Wpf.SpreadSheet.Calc.Undo;
  using GrapeCity.Wpf.SpreadSheet.Calc.AutoCorrect;
  using GrapeCity.Wpf.SpreadSheet.StatusBar;

  public partial class BelnoRex : Control, GenericAdorner<ResizingLine>.IAdornerLayout, GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverManager
  {
    /// <summary>
    /// Returns an empty reference when the range is empty or both base indexes are -1. Otherwise it
    /// finds the target cell and keeps the original range's reference relation. With nextCell it
    /// steps one visible cell in the given direction. Without it, it jumps along the row or column
    /// to a non-empty cell, clamped to the first or last visible index. The result is always moved
    /// to the top-left cell of any merged area that contains it.
    /// </summary>
    internal RangeReference AdjustRangeReference(GrapeCity.Spreadsheet.Direction direction, RangeReference range, int baseRow, int baseCol, bool nextCell, bool isFormula = true)
    {
      if (range.IsEmpty())
      {
        return RangeReference.Empty;
      }

      var row = range.Row;
      var column = range.Column;
      Worksheet worksheet = this.ActiveSheet;

      // A base of -1 in only one axis is treated as index 0 in that axis.
      if (baseRow == -1 && baseCol == -1)
      {
        return RangeReference.Empty;
      }

      if (baseRow == -1)
      {
        baseRow = 0;
      }

      if (baseCol == -1)
      {
        baseCol = 0;
      }

      var columnModel = LayoutData.GetColumnLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell);
      var rowModel = LayoutData.GetRowLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell);

      // A -1 row or column in the range means a whole column or whole row. It starts from the
      // first visible index, or from the last sheet index when nothing is visible.
      if (row == -1)
      {
        row = rowModel.Count == 0 ? worksheet.RowCount - 1 : rowModel.GetModelIndex(0);
      }

      if (column == -1)
      {
        column = columnModel.Count == 0 ? worksheet.ColumnCount - 1 : columnModel.GetModelIndex(0);
      }

      // Each branch below works in view positions. A negative GetViewIndex result marks a hidden
      // index, and its complement gives the next visible position. For example, ~4 becomes 4,
      // which is already the following cell, so it is not incremented again.
      if (nextCell)
      {
        int r = row;
        int c = column;

        switch (direction)
        {
          case GrapeCity.Spreadsheet.Direction.Down:
            {
              int viewRow;
              // Inside a merged cell the step starts from the merge's bottom row, so that moving
              // down leaves the whole merged area.
              if (worksheet.LayoutManager.FindMergedCell(baseRow, baseCol, out var mergedCell))
              {
                viewRow = rowModel.GetViewIndex(mergedCell.Row2);
              }
              else
              {
                viewRow = rowModel.GetViewIndex(baseRow);
              }

              if (viewRow < 0)
              {
                viewRow = ~viewRow;
              }
              else
              {
                viewRow++;
              }

              // Example: base row at view 3 gives viewRow 4. With rowModel.Count 4, the target is
              // past the last visible row and the else branch runs.
              if (viewRow < rowModel.Count)
              {
                r = LayoutData.GetRowLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).GetModelIndex(viewRow);
                if (worksheet.LayoutManager.FindMergedCell(r, baseCol, out var layoutPane))
                {
                  // The next row can fall inside the same merged area as the base. Comparing the
                  // merges' top rows detects this, and the move then jumps past the merge's bottom
                  // row.
                  if (worksheet.LayoutManager.FindMergedCell(baseRow, baseCol, out var layoutPane2) && layoutPane.Row == layoutPane2.Row)
                  {
                    r = layoutPane.Row2 + 1;
                  }
                  else
                  {
                    r = layoutPane.Row;
                    c = layoutPane.Column;
                  }
                }
                else
                {
                  c = baseCol;
                }
              }
              else
              {
                // Past the last row, a data-bound sheet returns empty for formulas. Otherwise,
                // when adding new rows at the end is allowed, it targets the 2147483646 row index,
                // the same value SyncFormulaBar uses for the selected new row.
                if (worksheet.IsBindingData())
                {
                  if (isFormula)
                  {
                    return Reference.Empty;
                  }

                  var dataManager = worksheet.DataManager;
                  if (dataManager.DataAllowAddNew && dataManager.NewRowPosition == NewRowPosition.LastRow)
                  {
                    r = 2147483646;
                  }
                }
                else
                {
                  return RangeReference.Empty;
                }
              }
            }
            break;
          case GrapeCity.Spreadsheet.Direction.Up:
            {
              int viewRow = rowModel.GetViewIndex(baseRow);
              if (viewRow < 0)
              {
                viewRow = ~viewRow;
              }

              // The step back is skipped only at view row 0, unless the range is a single row that
              // is not whole-column, or has at most one visible row. In that case viewRow becomes
              // -1 and the result is empty.
              if (viewRow != 0 || ((range.Row != -1 || rowModel.Count <= 1) && range.Row >= range.Row2))
              {
                viewRow--;
              }

              if (viewRow >= 0)
              {
                r = LayoutData.GetRowLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).GetModelIndex(viewRow);
                if (worksheet.LayoutManager.FindMergedCell(r, baseCol, out var layoutPane))
                {
                  if (worksheet.LayoutManager.FindMergedCell(baseRow, baseCol, out var layoutPane2) && layoutPane.Row == layoutPane2.Row)
                  {
                    // When the previous row is still the base's own merged area, the move goes to
                    // the row above the merge. At sheet row 0 it stays on baseRow.
                    if (layoutPane.Row > 0)
                    {
                      r = layoutPane.Row - 1;
                    }
                    else
                    {
                      r = baseRow;
                    }
                  }
                  else
                  {
                    r = layoutPane.Row;
                    c = layoutPane.Column;
                  }
                }
                else
                {
                  c = baseCol;
                }
              }
              else
              {
                return RangeReference.Empty;
              }
            }
            break;
          case GrapeCity.Spreadsheet.Direction.Left:
            {
              // Horizontal moves made while editing a formula from the 2147483646 row index return
              // empty.
              if (isFormula)
              {
                if (baseRow == 2147483646)
                {
                  return Reference.Empty;
                }
              }

              int viewColumn = columnModel.GetViewIndex(baseCol);
              if (viewColumn < 0)
              {
                viewColumn = ~viewColumn;
              }

              viewColumn--;

              if (viewColumn >= 0)
              {
                c = LayoutData.GetColumnLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).GetModelIndex(viewColumn);
                if (worksheet.LayoutManager.FindMergedCell(baseRow, c, out var layoutPane))
                {
                  // The same merged-area check as for rows, but it compares merge start columns
                  // and steps to the column before the merge.
                  if (worksheet.LayoutManager.FindMergedCell(baseRow, baseCol, out var layoutPane2) && layoutPane.Column == layoutPane2.Column)
                  {
                    if (layoutPane.Column > 0)
                    {
                      c = layoutPane.Column - 1;
                    }
                    else
                    {
                      c = baseCol;
                    }
                  }
                  else
                  {
                    r = layoutPane.Row;
                    c = layoutPane.Column;
                  }
                }
                else
                {
                  r = baseRow;
                }
              }
              else
              {
                return RangeReference.Empty;
              }
            }
            break;
          case GrapeCity.Spreadsheet.Direction.Right:
            {
              if (isFormula)
              {
                if (baseRow == 2147483646)
                {
                  return Reference.Empty;
                }
              }

              int viewColumn;
              // Stepping right from a merged cell starts at the merge's last column.
              if (worksheet.LayoutManager.FindMergedCell(baseRow, baseCol, out var mergedCell))
              {
                viewColumn = columnModel.GetViewIndex(mergedCell.Column2);
              }
              else
              {
                viewColumn = columnModel.GetViewIndex(baseCol);
              }

              if (viewColumn < 0)
              {
                viewColumn = ~viewColumn;
              }
              else
              {
                viewColumn++;
              }

              if (viewColumn < columnModel.Count)
              {
                c = LayoutData.GetColumnLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).GetModelIndex(viewColumn);
                if (worksheet.LayoutManager.FindMergedCell(baseRow, c, out var layoutPane))
                {
                  // When the next column is still the base's own merge, the move goes to the
                  // column after the merge.
                  if (worksheet.LayoutManager.FindMergedCell(baseRow, baseCol, out var layoutPane2) && layoutPane.Column == layoutPane2.Column)
                  {
                    c = layoutPane.Column + 1;
                  }
                  else
                  {
                    r = layoutPane.Row;
                    c = layoutPane.Column;
                  }
                }
                else
                {
                  r = baseRow;
                }
              }
              else
              {
                return RangeReference.Empty;
              }
            }
            break;
        }

        row = r;
        column = c;
      }
      else
      {
        // Jump mode. The Worksheet search helpers find the non-empty cell, and the loops that
        // follow correct results that land on hidden columns or rows. hasActiveDataCell tells the
        // search whether the starting cell holds a value.
        switch (direction)
        {
          case GrapeCity.Spreadsheet.Direction.Left:
            {
              bool hasActiveDataCell = worksheet.GetValue(baseRow, baseCol) != null;
              int column2 = baseCol;
              while (true)
              {
                int oldColumn = column2;

                column2 = worksheet.PreviousNonEmptyColumnInRow(baseRow, column2, hasActiveDataCell, false, true);

                bool searchAgain = false;
                while (true)
                {
                  // No earlier non-empty column: land on the first visible column.
                  if (column2 < 0)
                  {
                    column2 = columnModel.GetModelIndex(0);
                    break;
                  }

                  int viewColumn = columnModel.GetViewIndex(column2);
                  if (viewColumn >= 0)
                  {
                    break;
                  }

                  // lower bound
                  viewColumn = ~viewColumn;

                  // old.viewIndex < find.viewIndex
                  int oldColumnViewIndex = columnModel.GetViewIndex(oldColumn);
                  if (oldColumnViewIndex < 0)
                  {
                    oldColumnViewIndex = ~oldColumnViewIndex;
                  }

                  // A visible column lies between the hidden hit and the start. If that column is
                  // empty, the search continues further left. Otherwise the jump stops on it. When
                  // column2 is 0 there is nothing further left, so it lands there.
                  if (oldColumnViewIndex > viewColumn)
                  {
                    oldColumn = columnModel.GetModelIndex(viewColumn);
                    if (column2 > 0 && worksheet.IsEmpty(baseRow, oldColumn))
                    {
                      column2 = worksheet.PreviousNonEmptyColumnInRow(baseRow, column2, false, false, true);
                      continue;
                    }
                    else
                    {
                      column2 = oldColumn;
                    }

                    break;
                  }

                  // Nothing visible lies between the hit and the start, so it moves to the visible
                  // column before the hit. The outer loop then searches again from one past that
                  // column.
                  viewColumn--;
                  if (viewColumn < 0)
                  {
                    column2 = columnModel.GetModelIndex(0);
                    break;
                  }

                  column2 = columnModel.GetModelIndex(viewColumn) + 1;
                  searchAgain = true;
                  break;
                }

                if (!searchAgain)
                {
                  break;
                }
              }

              row = baseRow;
              column = column2;
            }
            break;
          case GrapeCity.Spreadsheet.Direction.Right:
            {
              bool hasActiveDataCell = worksheet.GetValue(baseRow, baseCol) != null;
              int column2 = baseCol;
              while (true)
              {
                int oldColumn = column2;

                column2 = worksheet.NextNonEmptyColumnInRow(baseRow, column2, hasActiveDataCell, true);
                // No later non-empty column: land on the last visible column.
                if (column2 < 0)
                {
                  column2 = columnModel.GetModelIndex(columnModel.Count - 1);
                  break;
                }

                int viewColumn = columnModel.GetViewIndex(column2);
                if (viewColumn >= 0)
                {
                  break;
                }

                viewColumn = ~viewColumn;
                // A hidden hit beyond every visible column also clamps to the last visible column.
                if (viewColumn >= columnModel.Count)
                {
                  column2 = columnModel.GetModelIndex(columnModel.Count - 1);
                  break;
                }

                int oldColumnViewIndex = columnModel.GetViewIndex(oldColumn);
                if (oldColumnViewIndex < 0)
                {
                  // For a hidden start, the complement minus one gives the last visible position
                  // before it.
                  oldColumnViewIndex = ~oldColumnViewIndex - 1;
                }

                // A visible column lies strictly between the start and the hidden hit. If the
                // visible column just before the hit is right of base and non-empty, the jump
                // stops there. Otherwise it takes the visible column just after the hit, and the
                // search continues only if that column is empty.
                if (viewColumn - 1 > oldColumnViewIndex)
                {
                  oldColumn = columnModel.GetModelIndex(viewColumn - 1);
                  if (oldColumn > baseCol && !worksheet.IsEmpty(baseRow, oldColumn))
                  {
                    column2 = oldColumn;
                    break;
                  }
                  else
                  {
                    column2 = columnModel.GetModelIndex(viewColumn);
                    if (worksheet.IsEmpty(baseRow, column2))
                    {
                      continue;
                    }
                  }

                  break;
                }

                // Nothing visible in between, so the next search starts one before the first
                // visible column after the hit.
                column2 = columnModel.GetModelIndex(viewColumn) - 1;
              }

              row = baseRow;
              column = column2;
            }
            break;
          case GrapeCity.Spreadsheet.Direction.Down:
            {
              // The baseRow < RowCount check keeps GetValue from reading the 2147483646 new-row
              // index.
              bool hasActiveDataCell = baseRow < worksheet.RowCount && worksheet.GetValue(baseRow, baseCol) != null;
              int row2 = baseRow;
              while (true)
              {
                int oldRow = row2;

                row2 = worksheet.NextNonEmptyRowInColumn(baseCol, row2, hasActiveDataCell);
                if (row2 < 0)
                {
                  row2 = rowModel.GetModelIndex(rowModel.Count - 1);
                  break;
                }

                int viewRow = rowModel.GetViewIndex(row2);
                if (viewRow >= 0)
                {
                  break;
                }

                viewRow = ~viewRow;
                if (viewRow >= rowModel.Count)
                {
                  row2 = rowModel.GetModelIndex(rowModel.Count - 1);
                  break;
                }

                int oldRowViewIndex = rowModel.GetViewIndex(oldRow);
                if (oldRowViewIndex < 0)
                {
                  oldRowViewIndex = ~oldRowViewIndex - 1;
                }

                // The same rule as the Right case, applied to rows in baseCol.
                if (viewRow - 1 > oldRowViewIndex)
                {
                  oldRow = rowModel.GetModelIndex(viewRow - 1);
                  if (oldRow > baseRow && !worksheet.IsEmpty(oldRow, baseCol))
                  {
                    row2 = oldRow;
                    break;
                  }
                  else
                  {
                    row2 = rowModel.GetModelIndex(viewRow);
                    if (worksheet.IsEmpty(row2, baseCol))
                    {
                      continue;
                    }
                  }

                  break;
                }

                row2 = rowModel.GetModelIndex(viewRow) - 1;
              }

              row = row2;
              column = baseCol;
            }
            break;
          case GrapeCity.Spreadsheet.Direction.Up:
            {
              bool hasActiveDataCell = baseRow < worksheet.RowCount && worksheet.GetValue(baseRow, baseCol) != null;
              // Searching up from the new-row index begins at RowCount, just below the last sheet
              // row.
              int row2 = baseRow == 2147483646 ? worksheet.RowCount : baseRow;
              while (true)
              {
                int oldRow = row2;

                row2 = worksheet.PreviousNonEmptyRowInColumn(baseCol, row2, hasActiveDataCell);

                bool searchAgain = false;
                while (true)
                {
                  if (row2 < 0)
                  {
                    row2 = rowModel.GetModelIndex(0);
                    break;
                  }

                  int viewRow = rowModel.GetViewIndex(row2);
                  if (viewRow >= 0)
                  {
                    break;
                  }

                  // lower bound
                  viewRow = ~viewRow;

                  // old.viewIndex < find.viewIndex
                  int oldRowViewIndex = rowModel.GetViewIndex(oldRow);
                  if (oldRowViewIndex < 0)
                  {
                    oldRowViewIndex = ~oldRowViewIndex;
                  }

                  // Mirrors the Left case: a non-empty visible row between the start and the
                  // hidden hit ends the jump. An empty one makes it search further up.
                  if (oldRowViewIndex > viewRow)
                  {
                    oldRow = rowModel.GetModelIndex(viewRow);
                    if (row2 > 0 && worksheet.IsEmpty(oldRow, baseCol))
                    {
                      row2 = worksheet.PreviousNonEmptyRowInColumn(baseCol, row2, false);
                      continue;
                    }
                    else
                    {
                      row2 = oldRow;
                    }

                    break;
                  }

                  viewRow--;
                  if (viewRow < 0)
                  {
                    row2 = rowModel.GetModelIndex(0);
                    break;
                  }

                  // No visible row in between, so the outer loop searches again starting one below
                  // the visible row above the hit.
                  row2 = rowModel.GetModelIndex(viewRow) + 1;
                  searchAgain = true;
                  break;
                }

                if (!searchAgain)
                {
                  break;
                }
              }

              row = row2;
              column = baseCol;
            }
            break;
          default:
            return RangeReference.Empty;
        }
      }

      var relation = range.TopLeft.Relation;

      // A whole-row range whose relation is only column-relative becomes both row- and
      // column-relative. A whole column relative only by row gets the same, because the result is
      // a single cell and needs both axes.
      if (range.IsWholeRow)
      {
        if (relation == CellRelation.CellToCell_ColumnToColumn)
        {
          relation = CellRelation.CellToCell_RowToRow | CellRelation.CellToCell_ColumnToColumn;
        }
      }
      else if (range.IsWholeColumn)
      {
        if (relation == CellRelation.CellToCell_RowToRow)
        {
          relation = CellRelation.CellToCell_RowToRow | CellRelation.CellToCell_ColumnToColumn;
        }
      }

      if (worksheet.LayoutManager.FindMergedCell(row, column, out var mergedRange))
      {
        row = mergedRange.Row;
        column = mergedRange.Column;
      }

      return new RangeReference(row, column, relation);
    }
    
    /// <summary>
    /// Removes an element from this control's own Children collection.
    /// </summary>
    internal void RemoveControls(FrameworkElement element)
    {
      this.Children.Remove(element);
    }

    internal bool Contains(FrameworkElement element)
    {
      return element != null && Children.Contains(element);
    }

    /// <summary>
    /// The focusable element used for in-cell editing. The setter moves the GotFocus handler from
    /// the old control to the new one, so focusing the editor reconnects the formula-selection
    /// feature to it.
    /// </summary>
    internal FrameworkElement EditingControl
    {
      get
      {
        return _editingControl;
      }
      set
      {
        var oldControl = _editingControl;

        if (oldControl != value)
        {
          if (oldControl != null)
          {
            oldControl.GotFocus -= EditingControl_GotFocus;
          }

          if ((_editingControl = value) != null)
          {
            value.GotFocus += EditingControl_GotFocus;
          }
        }
      }
    }

    /// <summary>
    /// The sheet on which editing started. StopCellEditing compares it with ActiveSheet to decide
    /// how editing ends.
    /// </summary>
    internal Worksheet WorkingWorksheet { get; set; }


    internal CellTypeBase EditingCellType { get; private set; }
    internal int EditingPaneRow { get; private set; }
    internal int EditingPaneColumn { get; private set; }

    /// <summary>
    /// 編集中の行を取得します。表示上の位置です。
    /// </summary>
    public int EditingRow { get; private set; }

    /// <summary>
    /// 編集中の列を取得します。表示上の位置です。
    /// </summary>
    public int EditingColumn { get; private set; }

    /// <summary>
    /// Returns WorkingWorksheet only while IsEditing is true, and null at other times.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public IWorksheet EditingWorksheet
    {
      get
      {
        if (IsEditing)
        {
          return WorkingWorksheet;
        }

        return null;
      }
    }

    // モデル上の行を取得します
    internal int ModelEditingRow { get; private set; }

    //モデル上の列を取得します
    internal int ModelEditingColumn { get; private set; }

    /// <summary>
    /// A non-null editingControl records the active pane, the view and model positions and the cell
    /// type, in that order. The model row is -1 when the new row is selected. A null editingControl
    /// resets every position to -1, the pane to 0,0 and the control and cell type to null.
    /// </summary>
    internal void SetEditingControl(int viewRow, int viewColumn, CellTypeBase cellType, FrameworkElement editingControl = null)
    {
      if (editingControl != null)
      {
        GetActivePane(ActiveSheet, out var row, out var col);
        this.EditingPaneRow = row;
        this.EditingPaneColumn = col;
        this.EditingRow = viewRow;
        this.EditingColumn = viewColumn;
        this.ModelEditingRow = _isNewRowSelected ? -1 : LayoutData.GetRowLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).GetModelIndex(viewRow);
        this.ModelEditingColumn = LayoutData.GetColumnLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).GetModelIndex(viewColumn);
        this.EditingCellType = cellType;
        this.EditingControl = editingControl;
      }
      else
      {
        this.EditingPaneRow = 0;
        this.EditingPaneColumn = 0;
        this.ModelEditingRow = -1;
        this.ModelEditingColumn = -1;
        this.EditingRow = -1;
        this.EditingColumn = -1;
        this.EditingCellType = null;
        this.EditingControl = null;
      }
    }

    /// <summary>
    /// Detaches the editing control from whichever holds it, a parent Panel or this control. It
    /// then drops the editing sheet, the control and the cell type.
    /// </summary>
    private void ClearEditingVariables()
    {
      this.WorkingWorksheet = null;

      var oldEditingControl = this.EditingControl;
      if (oldEditingControl != null)
      {
        var parent = oldEditingControl.Parent;
        if (parent is Panel panel)
        {
          panel.Children.Remove(oldEditingControl);
        }
        else if (parent == this)
        {
          this.RemoveControls(oldEditingControl);
        }

        this.EditingControl = null;
      }
      this.EditingCellType = null;
    }

    private void SetSplitBarsEnabled(bool enabled)
    {
      // The local function reads the captured splitBars variable. Reassigning it before the second
      // call applies the same state to the vertical split bars.
      SplitBar[] splitBars = _horizontalSplitViewers;
      void SetEnabled()
      {
        if (splitBars != null)
        {
          for (var i = 0; i < splitBars.Length; i++)
          {
            if (splitBars[i] != null)
            {
              splitBars[i].IsEnabled = enabled;
            }
          }
        }
      }

      SetEnabled();
      splitBars = _verticalSplitViewers;
      SetEnabled();
    }

    private void SyncFormulaBar(Worksheet worksheet)
    {
      var formulaBar = this.FormulaBar;
      if (formulaBar != null)
      {
        // A null sheet stores row 0 and column 0 with no sheet, and still refreshes the bar.
        if (worksheet == null)
        {
          this.SyncFormulaBar(worksheet, 0, 0);
          return;
        }
        int row, column;
        // When the new row is selected, the bar points at the 2147483646 row and the new-row
        // anchor column, not at the view's active cell.
        if (IsNewRowSelected)
        {
          row = 2147483646;
          column = _newRowAnchorColumn;
        }
        else
        {
          worksheet.View.GetActiveCell(out row, out column);
        }

        // The cached sheet, row and column stop repeated refreshes when selection events do not
        // change the cell.
        if (_formulaBarRow != row || _formulaBarColumn != column || _formulaBarWorksheet != worksheet)
        {
          this.SyncFormulaBar(worksheet, row, column);
        }
      }
    }

    /// <summary>
    /// Compares only against the cached row and column, not the cached sheet.
    /// </summary>
    internal bool IsFormulaBarCell(int row, int column)
    {
      return row == _formulaBarRow && column == _formulaBarColumn;
    }

    /// <summary>
    /// Runs only after the controls exist. It asks the viewport of each vertical and horizontal
    /// pane to resync its data-validation button.
    /// </summary>
    private void SyncDataValidationFloatingButton()
    {
      if (ControlsCreated)
      {
        var layoutManager = ActiveSheet.LayoutManager;
        var vertCount = layoutManager.GetVerticalPaneCount();
        var horzCount = layoutManager.GetHorizontalPaneCount();

        for (var v = 0; v < vertCount; v++)
        {
          for (var h = 0; h < horzCount; h++)
          {
            var viewEngine = (SpreadsheetPane)(object)GetPane(v, h);
            if (viewEngine != null)
            {
              viewEngine.Viewport.SyncDataValidationFloatingButton(false, true, false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores the target cell before UpdateCellText runs, so the bar reads the new sheet, row and
    /// column.
    /// </summary>
    internal void SyncFormulaBar(
      Worksheet worksheet,
      int row, int column)
    {
      var formulaBar = this.FormulaBar;
      if (formulaBar != null)
      {
        _formulaBarWorksheet = worksheet;
        _formulaBarRow = row;
        _formulaBarColumn = column;
        formulaBar.UpdateCellText();
      }
    }

    internal void OnSelectionChanged(Worksheet worksheet)
    {
      this.SyncFormulaBar(worksheet);
      this.SyncDataValidationFloatingButton();
    }

    /// <summary>
    /// Returns the text to show when editing the active or new-row cell. formulaType is 1 for a
    /// spilled formula, 2 for an array formula and 0 otherwise. isFormulaSupported comes from the
    /// cell type, and is true when there is no cell type. No sheet gives "" with isFormulaSupported
    /// false. An empty cell gives "" with it true.
    /// </summary>
    internal string GetEditingText(out byte formulaType, out bool isFormulaSupported)
    {
      var sheet = this.ActiveSheet;
      if (sheet == null)
      {
        formulaType = 0;
        isFormulaSupported = false;
        return "";
      }
      CellData cellData;
      if (IsNewRowSelected)
      {
        cellData = GetNewRowCellData(this._newRowAnchorColumn, false);
      }
      else
      {
        sheet.View.GetActiveCell(out var row, out var col);
        if (row >= 0 && col >= 0)
        {
          cellData = LayoutData.CreateCellDataFromModelIndexes(sheet, row, col, true);
        }
        else
        {
          cellData = null;
        }
      }

      if (cellData == null || cellData == CellData.Empty)
      {
        formulaType = 0;
        isFormulaSupported = true;
        return "";
      }

      var cellType = cellData.CellType;

      // A formula wins over the value and is returned as its raw text.
      if (!string.IsNullOrEmpty(cellData.Formula))
      {
        formulaType = cellData.IsSpilled ? (byte)1 : cellData.IsFormulaArray ? (byte)2 : (byte)0;
        isFormulaSupported = cellType == null || cellType.IsFormulaEditorSupported();
        return cellData.Formula;
      }

      formulaType = 0;

      if (cellData.Value == null)
      {
        isFormulaSupported = cellType == null || cellType.IsFormulaEditorSupported();
        return "";
      }

      // A cell with a value but no cell type is formatted like the workbook's universal cell type.
      if (cellType == null)
      {
        cellType = WorkbookInternal.UniversalCellType;
      }

      // Universal cells use the cell format's formatter with the workbook set culture, and rich
      // text is allowed. Other formatter cell types use their own Format with the same options.
      // Anything else falls back to ToString.
      if (cellType is GrapeCity.Wpf.SpreadSheet.CellType.UniversalCellType)
      {
        isFormulaSupported = true;
        var wb = sheet.Workbook;
        var wbs = sheet.WorkbookSet;
        var option = wb.FormatOptions | FormatOptions.AllowRichText;
        var formatter = cellData.CellFormatInternal.Format.GetFormatter(wb, wbs.Culture);
        var formatResult = formatter.Format(cellData.Value, option);
        return formatResult.Text;
      }
      else
      {
        isFormulaSupported = cellType.IsFormulaEditorSupported();

        if (cellType is IFormatter formatter)
        {
          var wb = sheet.Workbook;
          var option = wb.FormatOptions | FormatOptions.AllowRichText;
          var formatResult = formatter.Format(cellData.Value, option);
          return formatResult.Text;
        }

        return cellData.Value.ToString();
      }
    }

    /// <summary>
    /// Null until the pane grid exists. Otherwise it returns the pane chosen by GetActivePane for
    /// the active sheet.
    /// </summary>
    private Pane GetActivePane()
    {
      if (_panes == null)
      {
        return null;
      }
      this.GetActivePane(this.ActiveSheet, out var row, out var col);
      return _panes[row, col];
    }

    /// <summary>
    /// Runs only when tabs are editable and the tab strip actually starts editing. Structure
    /// changes are turned off while a tab name is edited.
    /// </summary>
    internal void StartSheetTabEditing()
    {
      if (this.TabStripEditable && _tabStrip != null && _tabStrip.StartTabEditing())
      {
        this.UpdateStructureStatus(false, false);
      }
    }

    /// <summary>
    /// Turns structure changes back on only when the tab strip reports that editing stopped, and
    /// returns that result.
    /// </summary>
    internal bool StopSheetTabEditing(bool cancel, bool focusToSpread)
    {
      if (_tabStrip != null && _tabStrip.StopTabEditing(cancel, focusToSpread))
      {
        this.UpdateStructureStatus(true, false);
        return true;
      }
      return false;
    }

    internal void GetActivePane(Worksheet worksheet, out int paneRow, out int paneColumn)
    {
      // With frozen panes and the new row selected, the pane is derived and not read from the
      // layout manager. The new row goes in the lower pane when rows are split. It goes in the
      // right pane when the anchor column is at or past the split column. Example: SplitColumn 2
      // and anchor column 3 give pane column 1.
      if (_isNewRowSelected && this.ActiveSheet.View.FreezePanes)
      {
        var view = this.ActiveSheet.View;
        var activeSplitColumn = view.SplitColumn;

        paneColumn = activeSplitColumn > 0 && _newRowAnchorColumn >= activeSplitColumn ? 1 : 0;

        var activeSplitRow = view.SplitRow;

        paneRow = activeSplitRow > 0 ? 1 : 0;

        return;
      }
      worksheet.LayoutManager.GetActivePane(out paneRow, out paneColumn);
    }

    /// <summary>
    /// Only Normal view mode with an active sheet can edit. Layout is forced first so that _panes
    /// exists. Clipboard copying is stopped, and OnEditStarting can veto the edit. On success the
    /// formula-selection feature targets the formula bar when it started editing, and the in-cell
    /// control otherwise.
    /// </summary>
    internal bool StartCellEditing(object parameter, Point? mousePos = null)
    {
      Worksheet sheet = this.ActiveSheet;

      if (sheet == null || ViewMode != ViewMode.Normal)
      {
        return false;
      }

      if (this.ControlsCreated == false)
      {
        this.UpdateLayout();
      }

      this.StopClipboardCopyingWorksheet(true);

      GetActivePane(sheet, out var paneRow, out var paneColumn);
      Pane pane = _panes[paneRow, paneColumn];

      if (!this.OnEditStarting())
      {
        return false;
      }

      if (pane.StartEditing(parameter, mousePos))
      {
        // These run only after the pane accepted the edit. The working sheet is recorded for
        // StopCellEditing.
        this.ProcessingAction = ProcessingAction.Editing;
        this.RefreshDragFillButton();
        this.UpdateStructureStatus(false, true);

        this.WorkingWorksheet = sheet;
        if (parameter is GcFormulaBar formulaBar)
        {
          _formulaSelectionFeature.SetEditor(formulaBar);
          formulaBar.StartEditing(false);
        }
        else
        {
          _formulaSelectionFeature.SetEditor(this.EditingControl);
          formulaBar = this.FormulaBar;
          if (formulaBar != null)
          {
            formulaBar.StartEditing(false);
          }
        }
        
        ((WpfUIManager)sheet.WorkbookSet.UIManager)?.OnEditModeOn();
        return true;
      }
      else
      {
        // When the pane refuses, a request from the formula bar can still edit there without an
        // in-cell editor. The cell must be visible, its pivot cell editable, and its cell type
        // must support the formula editor.
        this.OnEndEdit();

        if (parameter is GcFormulaBar editor)
        {
          bool isCellInSheet;
          sheet.View.GetActiveCell(out var row, out var col);
          // Visibility comes from the viewport for spreadsheet panes, and from view indexes in
          // both layout models for other panes.
          if (pane is SpreadsheetPane viewEngine)
          {
            isCellInSheet = viewEngine.Viewport.IsCellVisible(row, col, GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport.CellVisibleType.MergedCell, GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport.CellVisibleType.MergedCell, false);
          }
          else
          {
            var rowLayout = LayoutData.GetRowLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell);
            var columnLayout = LayoutData.GetColumnLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell);
            isCellInSheet = columnLayout.GetViewIndex(col) >= 0 && rowLayout.GetViewIndex(row) >= 0;
          }
          
          if (isCellInSheet)
          {
            if (!PivotTableHelper.IsEditable(sheet.Cells[row, col].PivotCell))
            {
              return false;
            }

            var cellData = LayoutData.CreateCellDataFromModelIndexes(sheet, row, col);
            if (cellData != CellData.Empty)
            {
              var cellType = cellData.CellType;
              if (cellType != null && cellType.IsFormulaEditorSupported())
              {
                editor.StartEditing(true);
                // Returns true only if the formula bar really entered editing without an editor.
                if (editor.IsEditingWithoutEditor)
                {
                  return true;
                }
              }
            }
          }
        }
      }

      return false;
    }

    private void EditingControl_GotFocus(object sender, RoutedEventArgs e)
    {
      _formulaSelectionFeature.SetEditor(EditingControl);
    }

    
    /// <summary>
    /// Ends editing and returns Normal when nothing was being edited. stopWithoutEditing lets it
    /// run anyway using the active cell. Screen updates are postponed during the stop, and the
    /// earlier setting is restored on every path. A Cancel result leaves editing running: focus
    /// goes back to the editing control, and editing state is not cleared.
    /// </summary>
    internal StopEditingResult StopCellEditing(bool moveActiveCell = false, bool cancel = false, bool changeSelections = false, bool arrayFormula = false, 
      bool takeFocus = true, bool stopWithoutEditing = false, bool triggerVolatileCells = true)
    {
      Worksheet activeSheet = this.ActiveSheet;
      var workingWorksheet = this.WorkingWorksheet ?? this.ActiveSheet;
      var isEditing = this.IsEditing;
      
      if (isEditing || stopWithoutEditing)
      {
        // Nothing is being edited, so the model position is taken from the working sheet's active
        // cell.
        if (stopWithoutEditing && !isEditing)
        {
          workingWorksheet.View.GetActiveCell(out var row, out var col);
          this.ModelEditingRow = row;
          this.ModelEditingColumn = col;
        }
        var postponeUpdateView = this.PostponeUpdateView;
        this.PostponeUpdateView = true;
        this.ProcessingAction = ProcessingAction.None;
        var pr = EditingPaneRow;
        var pc = EditingPaneColumn;

        Pane activePane = null;
        FormulaChoosingRanges.Clear();

        StopEditingResult result;
        // When the working sheet is still active, the pane saved at start does the stopping.
        // Otherwise a static helper is used, which only works with a spreadsheet view engine. Any
        // other engine returns Cancel.
        if (workingWorksheet == activeSheet)
        {
          activePane = _panes[pr, pc];
          result = activePane.StopEditing(cancel, changeSelections, arrayFormula);
        }
        else if (this.ViewEngine is SpreadsheetViewEngine)
        {
          result = SpreadsheetPane.StopEditingInternal(this, cancel, changeSelections, arrayFormula);
        }
        else
        {
          result = StopEditingResult.Cancel;
        }

        var formulaBar = this.FormulaBar;
        if (result != StopEditingResult.Cancel)
        {
          // A range reference still being typed into the formula is confirmed before the editor is
          // detached. Detaching first would lose the reference.
          if (this.FormulaSelectionFeauture.IsInputingRangeRef)
          {
            this.FormulaSelectionFeauture.FormulaEditorConnector.ConfirmAppendingParam();
          }

          _formulaSelectionFeature.SetEditor(null);
          _formulaSelectionFeature.ClearFormulaSelectionItems();
          if (formulaBar != null)
          {
            formulaBar.StopEditing();
          }

          // moveActiveCell runs the MoveDown command. Otherwise the recorded pane is made active
          // again, but only when panes are not frozen.
          if (moveActiveCell)
          {
            BuiltInCommands.MoveDown.Execute(null, this);
          }
          else if (workingWorksheet.View.FreezePanes == false)
          {
            workingWorksheet.LayoutManager.SetActivePane(pr, pc);
          }

          if (takeFocus)
          {
            this.Focus();
          }

          // Editing started on a sheet that is no longer active, so that sheet is activated again
          // after the view setting is restored. The other branch refreshes volatile cells only for
          // a committed, non-cancelled stop, before restoring the view setting.
          if (workingWorksheet != activeSheet)
          {
            this.PostponeUpdateView = postponeUpdateView;
            ((ISheet)workingWorksheet).Activate();
            
            ((WpfUIManager)workingWorksheet.WorkbookSet.UIManager)?.OnEditModeOff();
            workingWorksheet.View.GetActiveCell(out var row, out var col);
            this.OnEndEdit();
          }
          else
          {
            this.UpdateStructureStatus(true, true);

            if (triggerVolatileCells && cancel == false && activePane != null)
            {
              activePane.RefreshVolatileCells();
            }

            this.PostponeUpdateView = postponeUpdateView;

            ((WpfUIManager)workingWorksheet.WorkbookSet.UIManager)?.OnEditModeOff();
            workingWorksheet.View.GetActiveCell(out var row, out var col);
            this.OnEndEdit();
          }

          // Cleanup runs after OnEndEdit, so end-of-edit handlers can still read the working sheet
          // and editing control.
          this.ClearEditingVariables();
          this.InvalidateFormulaSelectionLayer(true);
          this.RefreshDragFillButton();
          return result;
        }
        else
        {
          this.PostponeUpdateView = postponeUpdateView;
          // Focus is given back to the editing control unless the formula bar's text box has
          // keyboard focus.
          if (formulaBar == null || formulaBar.formulaTextBox.IsKeyboardFocused == false)
          {
            if (this.EditingControl.IsFocused == false)
            {
              this.EditingControl.Focus();
            }
          }
          this.InvalidateFormulaSelectionLayer(true);
          this.RefreshDragFillButton();
        }

        return StopEditingResult.Cancel;
      }
      else
      {
        return StopEditingResult.Normal;
      }
    }
  }
}
