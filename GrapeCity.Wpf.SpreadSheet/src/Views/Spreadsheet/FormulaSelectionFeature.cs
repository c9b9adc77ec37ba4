/*
 * Tracks the cell and range references inside a formula being typed and turns them into colored
 * highlight items. EditorChanged parses a formula that starts with "=" through the workbook's
 * formula engine, in a context set to the working sheet's active cell. It then hands the resulting
 * SyntaxHighlight to this object as its visitor. Each Visit call colors the matching text in the
 * connected editor and appends a FormulaSelectionItem to FormulaSelectionItems, which
 * GetLastAppendingItem and the FormulaEditorConnector created in the constructor read back.
 * ParseRangeToFormula works the other way, writing a picked range as A1 or R1C1 reference text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;

using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.CalcEngine;
using AData = GrapeCity.Wpf.SpreadSheet.UI.ActiveSheetCellData;
using System.Windows.Interop;
using System.Windows.Threading;
using GrapeCity.Wpf.SpreadSheet.Provider.Selection;
using Color = System.Windows.Media.Color;
using CellReference = GrapeCity.CalcEngine.CellReference;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class FormulaSelectionFeature : ISyntaxHighlighter
    {
        private BelnoRex _spread;

        /// <summary>
        /// Items are kept in the order Visit produced them; ClearFormulaSelectionItems empties the
        /// list and also clears the spread's formula selection layer.
        /// </summary>
        public List<FormulaSelectionItem> FormulaSelectionItems { get; private set; }

        private FormulaEditorConnector _formulaEditorConnector;

        public FormulaSelectionFeature(BelnoRex sheetView)
        {
            _spread = sheetView;
            FormulaSelectionItems = new List<FormulaSelectionItem>();
            // The connector gets this instance so it can look back at the items and ask which one
            // is the parameter being appended.
            _formulaEditorConnector = new FormulaEditorConnector(this);
        }

        internal void ClearFormulaSelectionItems()
        {
            FormulaSelectionItems.Clear();
            _spread.ClearFormulaSelectionLayer();
        }

        internal BelnoRex Spread
        {
            get { return _spread; }
        }

        internal bool IsInputingRangeRef
        {
            get
            {
                return _formulaEditorConnector != null && _formulaEditorConnector.IsInputingRangeRef;
            }
        }

        internal void StopInputingRangeRef()
        {
            if (_formulaEditorConnector != null)
            {
                _formulaEditorConnector.StopInputingRangeRef();
            }
        }

        /// <summary>
        /// Text not starting with "=" leaves the items untouched. With clearExist false, new items
        /// are appended after the existing ones.
        /// </summary>
        internal void EditorChanged(string formula, bool clearExist = true)
        {
            if (formula.StartsWith("="))
            {
                if (clearExist)
                {
                    ClearFormulaSelectionItems();
                }
                SyntaxHighlight syntaxHighlight = null;
                FormulaEngine fe = ((Workbook)_spread.Workbook).FormulaEngine;
                // The working worksheet wins over the active sheet; its active cell anchors
                // relative references and is passed on to Accept.
                Worksheet sheet = _spread.WorkingWorksheet ?? _spread.ActiveSheet;
                int row, column;
                sheet.View.GetActiveCell(out row, out column);
                try
                {
                    // ExitContext sits in finally, so the engine context is left whether Highlight
                    // succeeds or throws.
                    fe.EnterContext(sheet, row, column);
                    syntaxHighlight = sheet.Workbook.FormulaEngine.Highlight(formula, true);
                }
                catch
                {
                    // If highlighting fails, the whole editor text is reset to black and the
                    // selection layer is invalidated; syntaxHighlight stays null, so no item is
                    // visited.
                    var editor = _formulaEditorConnector.Editor;
                    editor.ApplyStyleForRange(0, editor.Text.Length, Brushes.Black);
                    _spread.InvalidateFormulaSelectionLayer(true);
                }
                finally
                {
                    if (syntaxHighlight != null)
                        syntaxHighlight.Accept(this, row, column);
                    fe.ExitContext();
                }
            }
        }

        /// <summary>
        /// Called once per reference entry during Accept. While modeless selecting, the color is
        /// forced to 0, so no brush is made, the text is styled black and the item carries a null
        /// brush.
        /// </summary>
        public void Visit(SyntaxHighlight syntaxHighlight, ref SyntaxHighlightEntry syntaxHighlightEntry)
        {
            // Selection layer handling.
            int color = (Spread.IsModelessSelecting) ? 0 : syntaxHighlightEntry.ArgbColor;
            Worksheet sheet = _spread.WorkingWorksheet ?? _spread.ActiveSheet;
            RangeReference range = syntaxHighlightEntry.Reference;
            Brush brush = null;
            if (color != 0)
            {
                bool otherSheet = false;
                // An entry with Count 0 whose first source is not this sheet, or is not a
                // Worksheet at all, is treated as pointing to another sheet and gets no brush.
                if (syntaxHighlightEntry.Count == 0 && syntaxHighlightEntry.FirstSource != null)
                {
                    Worksheet firstSheet = syntaxHighlightEntry.FirstSource as Worksheet;
                    otherSheet = firstSheet == null || firstSheet != sheet;
                }
                if (!otherSheet)
                {
                    // The packed int is split into ARGB bytes; for example 0xFF3366CC gives alpha
                    // 255, red 0x33, green 0x66 and blue 0xCC.
                    brush = new SolidColorBrush(Color.FromArgb((byte)(color >> 24), (byte)(color >> 16), (byte)(color >> 8), (byte)(color)));
                }
            }
            // Editor Highlight
            if (syntaxHighlightEntry.CharIndex >= 0)
            {
                IFormulaEditor editor = _formulaEditorConnector.Editor;
                if (editor != null)
                {
                    editor.ApplyStyleForRange(syntaxHighlightEntry.CharIndex, syntaxHighlightEntry.CharLength, brush ?? Brushes.Black);
                }
            }
            // Finds the anchor cell that relative references count from. When the new row is
            // selected, the row is RowCount if the new row sits at the bottom, otherwise -1, and
            // the column comes from the stored new-row anchor column.
            int row, column;
            if (sheet == _spread.ActiveSheet)
            {
                if (_spread.IsNewRowSelected)
                {
                    row = sheet.DataManager.NewRowPosition == NewRowPosition.Bottom ? sheet.RowCount : -1;
                    column = _spread._newRowAnchorColumn;
                }
                else
                {
                    sheet.View.GetActiveCell(out row, out column);
                }    
            }
            else
            {
                WorksheetUIData uiData = WorksheetUIData.Get(_spread, sheet, true);
                if (uiData.IsNewRowSelected)
                {
                    row = sheet.DataManager.NewRowPosition == NewRowPosition.Bottom ? sheet.RowCount : -1;
                    column = uiData.NewRowAnchorColumn;
                }
                else
                {
                    sheet.View.GetActiveCell(out row, out column);
                }
            }
            // Process Dynamic Array
            if (!range.IsEmpty() && range.IsOneCell())
            {
                if (syntaxHighlightEntry.FirstSource == null || syntaxHighlightEntry.FirstSource is Worksheet)
                {
                    if (syntaxHighlightEntry.IsSpilledCell)
                    {
                        // syntaxhighlight.FirstSource may be null, hence we refer to sheet as a substitute
                        var sh = syntaxHighlightEntry.FirstSource == null ? Spread.ActiveSheet : (Worksheet)syntaxHighlightEntry.FirstSource;
                        RangeReference cellAbs = range.ToAbsolute(row, column);
                        var spillRng = ((WpfUIManager)sh.WorkbookSet.UIManager).GetDynamicArrayRange(sh, cellAbs.Row, cellAbs.Column, true);
                        if (!spillRng.IsEmpty())
                        {
                            if (spillRng.Column >= 0)
                            {
                                range = new RangeReference(spillRng.Row, spillRng.Column, range.TopLeft.Relation,
                                    spillRng.Row2, spillRng.Column2, range.BottomRight.Relation);
                                range = range.ToContextWithoutReorder(-row, -column);
                            }
                            else
                            {
                                // A negative spill column is turned back into a column with the
                                // bitwise complement, for example -4 gives 3, and the reference
                                // stays a single cell.
                                CellReference cr = new CellReference(spillRng.Row, ~spillRng.Column, range.TopLeft.Relation);
                                cr = cr.ToRelative(-row, -column);
                                range = new RangeReference(cr, cr);
                            }
                        }
                    }
                }
            }
            // Item Addition

            FormulaSelectionItem item = new FormulaSelectionItem(row, column, syntaxHighlightEntry.CharIndex, syntaxHighlightEntry.FirstSource, syntaxHighlightEntry.LastSource, range,
                (syntaxHighlightEntry.CharIndex >= 0) ? syntaxHighlight.Formula.Substring(syntaxHighlightEntry.CharIndex, syntaxHighlightEntry.CharLength) : "",
                brush, syntaxHighlightEntry.IsDefinedName, syntaxHighlightEntry.IsStructureReference);
            // Only non-empty ranges can flicker, and only while the connector suspends stopping
            // append mode or reports this item as the parameter being appended.
            item.IsFlickering = !range.IsEmpty() && (_formulaEditorConnector._suspendStopAppendingMode || _formulaEditorConnector.IsAppendingParam(item, false));
            // Calc Rect
            var absRect = item.AbsoluteRange;
            // A row or column of -1 is clamped to 0 for the table lookup, so a reference with row
            // -1 is looked up at row 0.
            var r = absRect.Row == -1 ? 0 : absRect.Row;
            var c = absRect.Column == -1 ? 0 : absRect.Column;
            var table = sheet.Tables.Find(r, c);
            if (table != null)
            {
                if (table.ShowHeaders || table.ShowTotals)
                {
                    if (!range.IsEmpty())
                    {
                        var c1 = table.Range.Column;
                        var c2 = table.Range.Column2;
                        var c3 = absRect.Column;
                        var c4 = absRect.Column2;
                        // When the reference's columns lie fully inside a table that shows headers
                        // or totals, and the connector builds a table item for it, the item
                        // ignores mouse events.
                        if (c1 <= c3 && c4 <= c2)
                        {
                            var itm = FormulaEditorConnector.GetTableFormulaSelectionItem(absRect, Spread, sheet, table, row, column, true);
                            if (itm != null) item.IgnoreMouseEvent = true;
                        }
                    }
                }
            }
            FormulaSelectionItems.Add(item);
        }

        internal FormulaEditorConnector FormulaEditorConnector
        {
            get
            {
                return _formulaEditorConnector;
            }
        }

        /// <summary>
        /// A control that is an IFormulaEditor is used directly. A formula bar is used through its
        /// formulaTextBox, but only while its spread's editing control is an IFormulaEditor.
        /// Otherwise the editor is cleared and false is returned.
        /// </summary>
        internal bool SetEditor(FrameworkElement editingControl)
        {
            if (editingControl is IFormulaEditor fe)
            {
                _formulaEditorConnector.Editor = fe;
                return true;
            }

            if (editingControl is GcFormulaBar fb)
            {
                if (fb.AssociatedSpread.EditingControl is IFormulaEditor)
                {
                    _formulaEditorConnector.Editor = fb.formulaTextBox;
                    return true;
                }
            }
            _formulaEditorConnector.Editor = null;
            return false;
        }

        internal void ChangePickedRangeReference(IWorksheet newWorksheet)
        {
            // A direct cast, so an IWorksheet that is not a Worksheet throws here.
            Worksheet worksheet = (Worksheet)newWorksheet;
            _formulaEditorConnector.ChangePickedRangeReference(worksheet);
            // Focus goes back to the modeless window, if one is open, after the picked reference
            // moves to the new sheet.
            if (_spread.ModelessWindow != null)
            {
                _spread.ModelessWindow.Focus();
            }
        }

        internal bool IsAcceptKeyMove
        {
            get
            {
                var cnt = _formulaEditorConnector;
                return cnt != null && cnt.IsAcceptKeyMove;
            }
        }

        internal bool InputableRange
        {
            get
            {
                var cnt = _formulaEditorConnector;
                return cnt != null && cnt.InputableRange;
            }
        }

        /// <summary>
        /// Returns an empty string for an empty range. In R1C1 mode, rows and columns are shifted
        /// by minus the anchor first, so that relative parts are written as offsets from the anchor
        /// cell.
        /// </summary>
        internal string ParseRangeToFormula(RangeReference range, IReferenceSource startSource, IReferenceSource endSource, int anchorRow, int anchorColumn)
        {
            Workbook book = (Workbook)_spread.Workbook;
            if (range.Equals(RangeReference.Empty))
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            if (range.IsOneCell())
            {
                if (book.FormulaEngine.IsA1Reference)
                {
                    FormulaEngine.UnparseA1Reference(new CellReference(range.Row, range.Column, range.TopLeft.Relation), sb, startSource, endSource);
                }
                else
                {
                    range = range.ToContextWithoutReorder(-anchorRow, -anchorColumn);
                    FormulaEngine.UnparseR1C1Reference(new CellReference(range.Row, range.Column, range.TopLeft.Relation), sb, startSource, endSource);
                }
            }
            else
            {
                // A range with no end source whose Row is above Row2, and whose two corner
                // relations OR together to CellRelation.Absolute, is rebuilt as row -1 across
                // columns 0 to columnCount - 1. The column count comes from the start source, or
                // from the active sheet when there is none.
                if (endSource == null && range.Row > range.Row2)
                {
                    if ((range.TopLeft.Relation | range.BottomRight.Relation) == CellRelation.Absolute)
                    {
                        int columnCount = (startSource == null) ? _spread.ActiveSheet.ColumnCount : startSource.ColumnCount;
                        // With zero columns, only the sheet name and "!" are written.
                        if (columnCount == 0)
                        {
                            // Empty worksheet, just unparse sheet name and !.
                            FormulaEngine.UnparseReferenceSource(startSource, sb);
                            sb.Append('!');
                            return sb.ToString();
                        }
                        range = new RangeReference(-1, 0, -1, columnCount - 1);
                    }
                }
                if (book.FormulaEngine.IsA1Reference)
                {
                    FormulaEngine.UnparseA1Reference(range, sb, startSource, endSource);
                }
                else
                {
                    FormulaEngine.UnparseR1C1Reference(range.ToContextWithoutReorder(-anchorRow, -anchorColumn), sb, startSource, endSource);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Scans from the newest item to the oldest. It skips items whose start source is set and
        /// is not the active sheet, and returns the first item the connector reports as an
        /// appending parameter, or null if none qualifies.
        /// </summary>
        internal FormulaSelectionItem GetLastAppendingItem()
        {
            var cnt = FormulaSelectionItems.Count;
            for (var i = cnt - 1; i >= 0; i--)
            {
                var item = FormulaSelectionItems[i];
                if (item.StartSource == null || item.StartSource == _spread.ActiveSheet)
                {
                    if (_formulaEditorConnector.IsAppendingParam(item, true))
                    {
                        return item;
                    }
                }
            }
            return null;
        }
    }
}
