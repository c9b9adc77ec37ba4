/*
 * Configures printing for report worksheets: a header row repeated on every page, a print area
 * limited to the report columns, one-page-wide scaling, and left, center and right footers. The
 * header row is either read back from workbook-level text written by
 * StoreSampleReviewPrintTitleRow, or found by scanning the header column for the compound header
 * text with the compounds section title one to three rows above it.
 * TryApplySampleReviewForWorkbook walks the sheets not marked Hidden, picks a header row for each
 * and passes it to ApplySampleReview, which calls the print-area, fit and footer helpers in turn.
 * Row indexes stay 0-based until the print-title reference turns them into 1-based A1 row numbers.
 */
using Spreado.Design;
using GrapeCity.Spreadsheet;
using Valrebex.Core.Configuration;

namespace Spreado.Workbooks
{
    /// <summary>
    /// Page setup for printable report worksheets (Sample Review): repeat header on each page and footers.
    /// </summary>
    public static class ReportPageSetup
    {
        /// <summary>
        /// Print columns used for sheets other than Sample Review (C..J).
        /// </summary>
        private const string SampleReviewPrintColumnsFallback = "$C:$J";

        /// <param name="worksheet">Sample Review worksheet.</param>
        /// <param name="headerRow">0-based header row (Analyte).</param>
        /// <param name="dataFileName">Current data workbook file name for the center footer.</param>
        public static void ApplySampleReview(IWorksheet worksheet, int headerRow, string dataFileName)
        {
            // headerRow is 0-based here; BuildPrintTitleRows adds one to get the A1 row number.
            worksheet.PageSetup.PrintTitleRows = BuildPrintTitleRows(worksheet, headerRow);
            ApplyPrintArea(worksheet);
            ApplyFitToOnePageWide(worksheet);
            worksheet.PageSetup.LeftFooter = BuildPrintTimeFooter();
            // A null or empty file name leaves the center footer empty; any ampersand is doubled
            // so it prints literally.
            worksheet.PageSetup.CenterFooter = EscapeFooterText(dataFileName);
            // &P and &N are the Excel footer codes for the current page number and the total page
            // count.
            worksheet.PageSetup.RightFooter = "Page &P of &N";
        }

        /// <summary>
        /// Sets the print area to the used report columns.
        /// </summary>
        public static void ApplyPrintArea(IWorksheet worksheet)
        {
            // Single quotes in the sheet name are doubled so the name can sit inside the quoted
            // sheet part of the reference.
            string sheetEsc = worksheet.Name.Replace("'", "''", StringComparison.Ordinal);
            string colRange;
            if (string.Equals(worksheet.Name, ReportPageSetupNames.SampleReviewSheetName, StringComparison.OrdinalIgnoreCase))
            {
                colRange = ComputeSampleReviewPrintColumns(worksheet);
            }
            else
            {
                colRange = SampleReviewPrintColumnsFallback;
            }

            // Whole-column reference such as 'Name'!$C:$J, so every row of those columns is inside
            // the print area.
            worksheet.PageSetup.PrintArea = new Reference($"'{sheetEsc}'!{colRange}");
        }

        /// <summary>
        /// Compute the actual column range used by the Sample Review table so the print area does NOT include empty
        /// columns to its right.
        /// </summary>
        private static string ComputeSampleReviewPrintColumns(IWorksheet worksheet)
        {
            // With no used range the print area falls back to a single column.
            IRange? used = worksheet.UsedRange;
            if (used == null)
            {
                return "$C:$C";
            }

            // The range always starts at the header column, so columns to its left are never
            // printed; lastCol starts there too, so the result spans at least one column even if
            // nothing is filled.
            const int analyteCol = ReportPageSetupNames.CompoundsHeaderColumn;
            int firstCol = analyteCol;
            int lastCol = analyteCol;

            // All rows of the used range are checked, including any above the header row.
            int firstDataRow = used.Row;
            int lastDataRow = used.Row2;
            int sheetLastCol = used.Column2;

            // lastCol only ever grows, so an empty column lying between filled ones stays inside
            // the range; the inner row scan stops at the first cell with content.
            for (int c = firstCol; c <= sheetLastCol; c++)
            {
                bool colHasContent = false;
                for (int r = firstDataRow; r <= lastDataRow; r++)
                {
                    IRange? cell = worksheet.Cells[r, c];
                    // Missing cells are skipped and do not count as content.
                    if (cell == null)
                    {
                        continue;
                    }
                    // Formulas count regardless of their current result; constants count unless blank text.
                    if (cell.HasFormula == true)
                    {
                        colHasContent = true;
                    }
                    else
                    {
                        object? v = cell.Value;
                        // A number such as 0 counts as content, while a string of only spaces does
                        // not.
                        if (v != null && (!(v is string s) || !string.IsNullOrWhiteSpace(s)))
                        {
                            colHasContent = true;
                        }
                    }
                    if (colHasContent)
                    {
                        break;
                    }
                }
                if (colHasContent && c > lastCol)
                {
                    lastCol = c;
                }
            }

            // Example: firstCol 2 and lastCol 9 give "$C:$J".
            string firstLetter = ColumnIndexToLetter(firstCol);
            string lastLetter = ColumnIndexToLetter(lastCol);
            return $"${firstLetter}:${lastLetter}";
        }

        /// <summary>Convert a 0-based column index to its A1 letter ("B" for 1, "AA" for 26, ...).</summary>
        private static string ColumnIndexToLetter(int zeroBased)
        {
            // Negative indexes are clamped, so they map to "A".
            if (zeroBased < 0)
            {
                zeroBased = 0;
            }
            // Bijective base-26: for 27, n is 28, then 27 % 26 gives 'B', 27 / 26 leaves 1, which
            // becomes 'A', giving "AB".
            int n = zeroBased + 1;
            string letters = string.Empty;
            while (n > 0)
            {
                n--;
                char c = (char)('A' + (n % 26));
                letters = c + letters;
                n /= 26;
            }
            return letters;
        }

        /// <summary>
        /// Fit the worksheet to one page wide (any number of pages tall).
        /// </summary>
        public static void ApplyFitToOnePageWide(IWorksheet worksheet)
        {
            worksheet.PageSetup.FitToPages = true;
            worksheet.PageSetup.FitToPagesWide = 1;
            worksheet.PageSetup.FitToPagesTall = 0;
        }

        /// <summary>
        /// Saves the Sample Review compounds header row on the data workbook for export defaults.
        /// </summary>
        public static void StoreSampleReviewPrintTitleRow(IWorkbook workbook, int headerRow)
        {
            // The 0-based index is stored as text; TryGetSampleReviewPrintTitleRow reads it back,
            // so writer and reader must agree on 0-based rows.
            NamedRanges.SetWorkbookText(workbook, ReportPageSetupNames.SampleReviewPrintTitleRow, headerRow);
        }

        /// <summary>
        /// Applies print titles and footers to Sample Review sheets already present in the loaded workbook.
        /// </summary>
        public static void TryApplySampleReviewForWorkbook(IWorkbook? workbook, string dataFileName)
        {
            if (workbook == null)
            {
                return;
            }

            // Read once before the loop; it is used only for the sheet whose name matches the
            // Sample Review name, ignoring case.
            int? storedRow = TryGetSampleReviewPrintTitleRow(workbook);
            foreach (IWorksheet worksheet in workbook.Worksheets)
            {
                // Only sheets whose visibility is exactly Hidden are skipped.
                if (worksheet.Visible == SheetVisibility.Hidden)
                {
                    continue;
                }

                // A stored row applies only to the Sample Review sheet; other sheets, or any sheet
                // without a stored row, are searched on their own and skipped if no header is found.
                int? headerRow = storedRow != null && string.Equals(worksheet.Name, ReportPageSetupNames.SampleReviewSheetName, StringComparison.OrdinalIgnoreCase)
                    ? storedRow
                    : TryDetectCompoundsHeaderRowOnSheet(worksheet);
                if (headerRow != null)
                {
                    ApplySampleReview(worksheet, headerRow.Value, dataFileName);
                }
            }
        }

        public static int? TryGetSampleReviewPrintTitleRow(IWorkbook workbook)
        {
            // Missing, blank, non-numeric or negative stored text yields null.
            return TryParseStoredRow(NamedRanges.GetWorkbookText(workbook, ReportPageSetupNames.SampleReviewPrintTitleRow));
        }

        internal static int? TryDetectCompoundsHeaderRow(IWorkbook workbook)
        {
            foreach (IWorksheet worksheet in workbook.Worksheets)
            {
                // This name check is case-sensitive, unlike the case-insensitive checks in
                // ApplyPrintArea and TryApplySampleReviewForWorkbook.
                if (!string.Equals(worksheet.Name, ReportPageSetupNames.SampleReviewSheetName, StringComparison.Ordinal))
                {
                    continue;
                }

                // The first matching sheet with a detected header row decides the result.
                int? row = TryDetectCompoundsHeaderRowOnSheet(worksheet);
                if (row != null)
                {
                    return row;
                }
            }

            return null;
        }

        internal static int? TryDetectCompoundsHeaderRowOnSheet(IWorksheet worksheet)
        {
            IRange? used = worksheet.UsedRange;
            if (used == null)
            {
                return null;
            }

            // Returns the topmost qualifying row; a matching header with no section title above it
            // is passed over and the scan goes on.
            for (int row = used.Row; row <= used.Row2; row++)
            {
                // A null Text is compared as an empty string.
                string analyteHeader = worksheet.Cells[row, ReportPageSetupNames.CompoundsHeaderColumn].Text ?? "";
                if (!string.Equals(analyteHeader, ReportPageSetupNames.CompoundColumnHeader, StringComparison.Ordinal))
                {
                    continue;
                }

                if (HasCompoundsSectionTitleAbove(worksheet, row))
                {
                    return row;
                }
            }

            return null;
        }

        private static bool HasCompoundsSectionTitleAbove(IWorksheet worksheet, int headerRow)
        {
            // Looks at most three rows up; for headerRow 1 only row 0 is checked, because row -1
            // ends the loop.
            for (int delta = 1; delta <= 3; delta++)
            {
                int row = headerRow - delta;
                if (row < 0)
                {
                    break;
                }

                string label = worksheet.Cells[row, ReportPageSetupNames.CompoundsHeaderColumn].Text ?? "";
                if (string.Equals(label, ReportPageSetupNames.CompoundsSectionTitle, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static Reference BuildPrintTitleRows(IWorksheet worksheet, int headerRow)
        {
            // Example: 0-based headerRow 4 becomes "$5:$5".
            int repeatRow = headerRow + 1;
            string rows = $"${repeatRow}:${repeatRow}";
            string sheetEsc = worksheet.Name.Replace("'", "''", StringComparison.Ordinal);
            return new Reference($"'{sheetEsc}'!{rows}");
        }

        private static int? TryParseStoredRow(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Accepts formula-like or quoted text: "=\"7\"" loses the equals sign, then the
            // quotes, leaving "7", which parses to 7.
            text = text.Trim().TrimStart('=').Trim('\"');
            // Negative values are rejected as well as unparsable ones.
            return int.TryParse(text, out int parsed) && parsed >= 0 ? parsed : null;
        }

        private static string BuildPrintTimeFooter()
        {
            // If GetFormat yields null, RequireFormat is asked for the same "DateTime" key.
            string? combined = AppSettings.GetFormat("DateTime") ?? AppSettings.RequireFormat("DateTime");
            // Splits only at the first space: "yyyy-MM-dd HH:mm:ss" gives a date part and a time
            // part; a format with no space gets the default time part below.
            string[] parts = combined.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string datePart = parts.Length > 0 ? parts[0] : "yyyy-MM-dd";
            string timePart = parts.Length > 1 ? parts[1] : "HH:mm:ss";

            string datePattern = ToExcelFooterFormat(datePart);
            string timePattern = ToExcelFooterFormat(timePart);
            // Produces &"date pattern"&D &"time pattern"&T, where &D and &T are the Excel footer
            // codes for the print date and time.
            return $"&\"{datePattern}\"&D &\"{timePattern}\"&T";
        }

        private static string ToExcelFooterFormat(string dotnetFormat)
        {
            // Only "HH" is rewritten, so "HH:mm:ss" becomes "hh:mm:ss"; every other token passes
            // through unchanged.
            return dotnetFormat.Replace("HH", "hh", StringComparison.Ordinal);
        }

        private static string EscapeFooterText(string text)
        {
            // In Excel footers a single & starts a code, so "A&B.xlsx" becomes "A&&B.xlsx" to
            // print as written.
            return string.IsNullOrEmpty(text) ? string.Empty : text.Replace("&", "&&", StringComparison.Ordinal);
        }
    }
}
