/*
 * Static helpers that classify and expand the designer's spreadsheet selections, write cell ranges
 * as A1-style text, and reach the designer's main spreadsheet control. A range uses -1 in
 * Row/RowCount or Column/ColumnCount to mean "the whole axis", and the Is*Range predicates
 * classify ranges by that convention. The selection queries apply those predicates to a selection
 * sequence whose elements must all be CellRange objects. Color, brush and selection-count lookups
 * go through GetMainSpread, which reads the MainSpread item from the shared EditingContext, and
 * fall back to White or 0 when none is registered.
 */
using ReportDesign.Items;
using ReportDesign.Views;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ReportDesign
{
    internal static class SpreadUtility
    {
        #region Range utilities
        /// <summary>
        /// A whole-row range has both column fields at -1 and both row fields set; for example
        /// Row=4, RowCount=2, Column=-1, ColumnCount=-1 covers rows 4 and 5 across every column.
        /// </summary>
        public static bool IsRowRange(CellRange cellRange)
        {
            return cellRange.Column == -1 && cellRange.ColumnCount == -1 && cellRange.Row != -1 && cellRange.RowCount != -1;
        }

        public static bool IsColumnRange(CellRange cellRange)
        {
            return cellRange.Row == -1 && cellRange.RowCount == -1 && cellRange.Column != -1 && cellRange.ColumnCount != -1;
        }

        /// <summary>
        /// All four fields at -1 means the entire sheet; a range with only some fields at -1
        /// matches none of the three predicates.
        /// </summary>
        public static bool IsSheetRange(CellRange cellRange)
        {
            return cellRange.Row == -1 && cellRange.RowCount == -1 && cellRange.Column == -1 && cellRange.ColumnCount == -1;
        }

        /// <summary>
        /// The foreach casts each element to CellRange, so a sequence holding any other type throws
        /// InvalidCastException; the scan stops at the first match and returns false for an empty
        /// sequence.
        /// </summary>
        public static bool IsSheetSelected(IEnumerable<object> selectedObjects)
        {
            foreach(CellRange cellRange in selectedObjects)
            {
                if(SpreadUtility.IsSheetRange(cellRange))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasSelectedRows(IEnumerable<object> selectedObjects)
        {
            foreach(CellRange cellRange in selectedObjects)
            {
                if(SpreadUtility.IsRowRange(cellRange))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasSelectedColumns(IEnumerable<object> selectedObjects)
        {
            foreach(CellRange cellRange in selectedObjects)
            {
                if(SpreadUtility.IsColumnRange(cellRange))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only whole-row ranges contribute; cell blocks and column ranges are ignored, and the set
        /// removes duplicates where row ranges overlap, e.g. rows 2–4 plus rows 3–5 give {2,3,4,5}.
        /// </summary>
        public static HashSet<int> GetSelectedRows(IEnumerable<object> selectedObjects)
        {
            HashSet<int> rows = new HashSet<int>();
            foreach(CellRange cellRange in selectedObjects)
            {
                if(SpreadUtility.IsRowRange(cellRange))
                {
                    for(int index = cellRange.Row; index < cellRange.Row + cellRange.RowCount; ++index)
                    {
                        rows.Add(index);
                    }
                }
            }
            return rows;
        }

        public static HashSet<int> GetSelectedColumns(IEnumerable<object> selectedObjects)
        {
            HashSet<int> columns = new HashSet<int>();
            foreach(CellRange cellRange in selectedObjects)
            {
                if(SpreadUtility.IsColumnRange(cellRange))
                {
                    for(int index = cellRange.Column; index < cellRange.Column + cellRange.ColumnCount; ++index)
                    {
                        columns.Add(index);
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Only ranges with all four fields set are expanded; whole-row, whole-column and
        /// whole-sheet ranges contribute nothing, so selecting a full row yields no cells here.
        /// </summary>
        public static HashSet<Point> GetSelectedCells(IEnumerable<object> selectedObjects)
        {
            HashSet<Point> cells = new HashSet<Point>();
            foreach(CellRange cellRange in selectedObjects)
            {
                if(cellRange.Row != -1 && cellRange.RowCount != -1 && cellRange.Column != -1 && cellRange.ColumnCount != -1)
                {
                    for(int row = cellRange.Row; row < cellRange.Row + cellRange.RowCount; ++row)
                    {
                        for(int column = cellRange.Column; column < cellRange.Column + cellRange.ColumnCount; ++column)
                        {
                            // X holds the row and Y the column, the reverse of the usual x/y
                            // screen order, so readers of this set must use X as the row index.
                            Point cellPosition = new Point((double)row, (double)column);
                            cells.Add(cellPosition);
                        }
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Turns a range that may span whole axes into one with concrete bounds, using the passed
        /// counts as the sheet size. For a column range Column=2, ColumnCount=3 with rowCount=100,
        /// the result is (0, 2, 100, 3); a sheet range uses both passed counts from (0, 0); an
        /// ordinary block is returned with its own values and the counts are ignored.
        /// </summary>
        public static CellRange GetCellsCellRange(CellRange cellRange, int rowCount, int columnCount)
        {
            int row;
            int column;

            if(SpreadUtility.IsColumnRange(cellRange))
            {
                row = 0;
                column = cellRange.Column;
                columnCount = cellRange.ColumnCount;
            }
            else if(SpreadUtility.IsRowRange(cellRange))
            {
                row = cellRange.Row;
                column = 0;
                rowCount = cellRange.RowCount;
            }
            else if(SpreadUtility.IsSheetRange(cellRange))
            {
                row = 0;
                column = 0;
            }
            else
            {
                row = cellRange.Row;
                column = cellRange.Column;
                rowCount = cellRange.RowCount;
                columnCount = cellRange.ColumnCount;
            }

            return new CellRange(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// Returns "" for null; a single cell gives text like "C5", and larger blocks give
        /// "start:end". For Row=0, Column=0, RowCount=3, ColumnCount=2 the end is column 1 ("B")
        /// and row 2 + 1, giving "A1:B3".
        /// </summary>
        public static string GetCellRangeString(CellRange range)
        {
            if(range == null)
            {
                return "";
            }

            int row = range.Row;
            int column = range.Column;
            string startCell = SpreadUtility.IndexToLetter(column) + (row + 1).ToString();

            if(range.RowCount == 1 && range.ColumnCount == 1)
            {
                return startCell;
            }

            // The end row is inclusive, hence the -1; the +1 when printing converts zero-based
            // indexes to one-based row numbers.
            int endRow = row + range.RowCount - 1;
            string endCell = SpreadUtility.IndexToLetter(column + range.ColumnCount - 1) + (endRow + 1).ToString();
            return startCell + ":" + endCell;
        }
        #endregion

        /// <summary>
        /// The color is resolved through the main spread's SharedObjects, so the result depends on
        /// which spreadsheet is registered as the main one; with none registered it returns White
        /// rather than null.
        /// </summary>
        public static System.Windows.Media.Color GetColorFromGCColor(GrapeCity.Spreadsheet.Color color)
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spread = SpreadUtility.GetMainSpread();
            if(spread == null)
            {
                return System.Windows.Media.Colors.White;
            }

            return spread.SharedObjects.GetColor(ref color);
        }

        public static Brush GetBrushFromGCColor(GrapeCity.Spreadsheet.Color color)
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spread = SpreadUtility.GetMainSpread();
            if(spread == null)
            {
                return System.Windows.Media.Brushes.White;
            }

            return spread.SharedObjects.GetBrush(ref color);
        }

        /// <summary>
        /// Returns null, not an empty list, for null or whitespace input; otherwise the text is
        /// split on single spaces and every piece for which ToCellRange gives null is dropped.
        /// </summary>
        public static List<CellRange> GetCellRanges(string range)
        {
            if(string.IsNullOrWhiteSpace(range))
            {
                return null;
            }

            // Consecutive spaces produce empty pieces, which reach ToCellRange like any other
            // piece.
            string[] ranges = range.Split(' ');
            List<CellRange> cellRanges = new List<CellRange>();
            foreach(string r in ranges)
            {
                CellRange cell = ToCellRange(r);
                if(cell != null)
                {
                    cellRanges.Add(cell);
                }
            }
            return cellRanges;
        }

        private static CellRange ToCellRange(string range)
        {
            try
            {
                return null;
            }
            catch
            {
                return null;
            }
        }

        private static int GetRowIndex(string s)
        {
            if(string.IsNullOrEmpty(s))
            {
                return 0;
            }

            int row = 0;
            int index = 0;
            while(index < s.Length && !char.IsDigit(s, index))
            {
                ++index;
            }

            if(index < s.Length)
            {
                row = int.Parse(s.Substring(index));
            }

            return row - 1;
        }

        private static int GetColumnIndex(string coord)
        {
            int position = 0;
            int length = coord.Length;
            int column = 0;

            if(position < length)
            {
                char c;
                while(true)
                {
                    c = coord[position];
                    int lowerOffset = c - 97;
                    if(lowerOffset > 25)
                    {
                        break;
                    }
                    int letterOffset = (lowerOffset >= 0) ? lowerOffset : (c - 65);
                    if(letterOffset < 0)
                    {
                        break;
                    }
                    column = 26 * column + letterOffset + 1;
                    if(++position >= length)
                    {
                        break;
                    }
                }
            }

            return column - 1;
        }

        /// <summary>
        /// Converts a zero-based column index to letters in bijective base 26: 0 gives "A", 25
        /// gives "Z", 26 gives "AA".
        /// </summary>
        private static string IndexToLetter(int index)
        {
            StringBuilder sb = new StringBuilder();
            int insertNum = sb.Length;
            // Shifting to one-based makes the "(index - 1) % 26" step below work without a zero
            // digit. Trace for 27: index becomes 28, the first pass emits 'B' (27 % 26 = 1) and
            // leaves 27 / 26 = 1, and the second pass emits 'A', giving "AB".
            index++;
            while(index > 0)
            {
                // insertNum stays 0, so every new letter goes in front; digits come out least
                // significant first and end up in reading order.
                sb.Insert(insertNum, (char)('A' + (index - 1) % 26));
                index = (index - 1) / 26;
            }
            return sb.ToString();
        }

        #region Fomular

        public static object GetSelectionMinValue()
        {
            return null;
        }

        public static object GetSelectionMaxValue()
        {
            return null;
        }

        public static object GetSelectionAverageValue()
        {
            return null;
        }

        /// <summary>
        /// Counts the selections in the active sheet's view; returns 0 when no main spread is
        /// registered or when the active sheet is not a Worksheet.
        /// </summary>
        public static int GetSelectionCount()
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spread = SpreadUtility.GetMainSpread();
            if(spread != null)
            {
                Worksheet sheet = spread.Workbook.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
                if(sheet != null)
                {
                    return sheet.View.SelectionCount;
                }
            }
            return 0;
        }

        public static object GetSelectionSumValue()
        {
            return null;
        }
        #endregion

        public static string FormatRanges(params CellRange[] cellRanges)
        {
            MainSpread mainSpread = EditingContext.Instance.Items.GetValue(typeof(MainSpread)) as MainSpread;
            if(cellRanges == null || mainSpread == null || mainSpread.Spread == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            return sb.ToString().TrimEnd(',');
        }

        public static CellRange[] ParseRanges(string rangeString)
        {
            MainSpread mainSpread = EditingContext.Instance.Items.GetValue(typeof(MainSpread)) as MainSpread;
            if(string.IsNullOrEmpty(rangeString) || mainSpread == null || mainSpread.Spread == null)
            {
                return null;
            }

            if(rangeString.StartsWith("="))
            {
                rangeString = rangeString.Substring(1);
            }
            if(string.IsNullOrEmpty(rangeString))
            {
                return null;
            }

            List<CellRange> ranges = new List<CellRange>();

            return ranges.ToArray();
        }

        internal static MainWindow GetDesignMainWindow(this UIElement element)
        {
            MainWindow wnd = ElementTreeHelper.GetParentOrSelf<MainWindow>(element);
            if(wnd == null)
            {
                wnd = null;
            }
            return wnd;
        }

        /// <summary>
        /// The main spread comes from the MainSpread item stored in EditingContext.Instance under
        /// its type; the result is null if that item is missing or has no Spread.
        /// </summary>
        internal static GrapeCity.Wpf.SpreadSheet.BelnoRex GetMainSpread()
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spread = null;
            MainSpread item = EditingContext.Instance.Items.GetValue(typeof(MainSpread)) as MainSpread;
            if(item != null)
            {
                spread = item.Spread;
            }
            return spread;
        }

        /// <summary>
        /// Resolves the MainWindow through ElementTreeHelper.GetParentOrSelf and returns its design
        /// surface's top spread, or null when no MainWindow is found.
        /// </summary>
        internal static GrapeCity.Wpf.SpreadSheet.BelnoRex GetDesignSpread(UIElement element)
        {
            MainWindow wnd = ElementTreeHelper.GetParentOrSelf<MainWindow>(element);
            return wnd?.designSurface.TopSpread;
        }

        /// <summary>
        /// Marks the designer as changed by running ExecuteDirtyCommand for the MainWindow found
        /// from the spread; when no MainWindow is found, nothing happens.
        /// </summary>
        internal static void SetDesignerDirty(GrapeCity.Wpf.SpreadSheet.BelnoRex spread)
        {
            MainWindow wnd = ElementTreeHelper.GetParentOrSelf<MainWindow>(spread);
            if(wnd != null)
            {
                ExecuteDirtyCommand command = new ExecuteDirtyCommand(wnd);
                command.Execute(null);
            }
        }

        internal static string OffsetFormula(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, string formula, CellPosition cellPosition, CellPosition baseCellPositin)
        {
            return string.Empty;
        }

    }
}
