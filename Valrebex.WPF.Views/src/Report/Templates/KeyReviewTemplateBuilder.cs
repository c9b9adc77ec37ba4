/*
 * Builds a spreadsheet report for one sample key. For each target analyte it lists fields fetched
 * by Q.KeyCompound formulas, an editable Limit, and a Reported Conc that never falls below that
 * Limit. It also adds per-SumGroup sums of Reported Conc and a spilled list of matching samples.
 * Create, AddSheet and InsertAt each prepare a worksheet, and all three reach BuildLayout, which
 * writes the header, analyte table, sum table, sample table, cell locks and page setup in that
 * order. The analyte table's last row sets the sum ranges, the sample table's position and the
 * limit name, and the sample table's last column sets the print area.
 */
using GrapeCity.Spreadsheet;
using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Enums;
using Valrebex.WPF.Views.Report.Designer;
using Spreado.Design;
using System;
using System.Collections.Generic;
using Spreado.Workbooks;

namespace Valrebex.WPF.Views.Report.Templates;

/// <summary>
/// Holds no state, so every entry point rebuilds the layout from the design data onto the sheet it
/// is given, using zero-based row and column indices throughout.
/// </summary>
internal static class KeyReviewTemplateBuilder
{
    /// <summary>
    /// This text is also written as the title and centre footer, and is compared case-insensitively
    /// with the sheet name in InsertAt and ApplyViewLocks.
    /// </summary>
    public const string SheetName = "Key Review";
    public const string DefaultFileName = "Key Review.xlsx";

    private const int _labelColumn = 1;
    private const int _dataColumn = 2;
    /// <summary>
    /// Row 8 carries the friendly headers, while row 7 above it carries the raw field names that
    /// the data formulas read, and analyte data begins at row 9.
    /// </summary>
    private const int _headerRow = 8;
    private const int _firstDataRow = 9;
    private const int _defaultColumnWidth = 64;
    /// <summary>
    /// Column 18 (S) sits past the trailing analyte columns, which end at 16, so the sum table
    /// never overlaps the analyte table.
    /// </summary>
    private const int _sumTableStartColumn = 18;

    /// <summary>
    /// Pure yellow fill and a light grey border mark the Limit cells as the user's input area.
    /// </summary>
    private static readonly Color _limitFill = Color.FromArgb(255, 255, 255, 0);
    private static readonly Color _silverBorder = Color.FromArgb(255, 192, 192, 192);

    /// <summary>
    /// Order matters: entry 1 (SumGroup) becomes the SUMIF criteria column, the last entry (Final
    /// Conc) is what Reported Conc reads, and the length places Limit; nine entries fill columns
    /// 3–11, putting Limit at 12 and Reported Conc at 13.
    /// </summary>
    private static readonly (string FieldName,
                             string FriendlyName,
                             StarterTableStyle Style,
                             HorizontalAlignment Alignment)[] _leadingAnalyteColumns =
    {
        ("Analyte.Code", "Code", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("Analyte.SumGroup", "SumGroup", StarterTableStyle.Default,
            HorizontalAlignment.Left),
        ("Analyte.AlternativeNames", "Alt names", StarterTableStyle.Default,
            HorizontalAlignment.Left),
        ("Analyte.AcqKey", "AcqKey", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("Analyte.Units", "Units", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("CorrectedExpectedRetentionTime", "Exp RT",
            StarterTableStyle.RetentionTime, HorizontalAlignment.Right),
        ("Peak.ActRt", "Act RT", StarterTableStyle.RetentionTime,
            HorizontalAlignment.Right),
        ("Result.QualifierMatch", "Q", StarterTableStyle.Count, HorizontalAlignment.Right),
        ("Result.FinalConcentration", "Final Conc", StarterTableStyle.Concentration,
            HorizontalAlignment.Right),
    };

    /// <summary>
    /// Written directly after Reported Conc, so with three entries they fill columns 14–16.
    /// </summary>
    private static readonly (string FieldName,
                             string FriendlyName,
                             StarterTableStyle Style,
                             HorizontalAlignment Alignment)[] _trailingAnalyteColumns =
    {
        ("Sample.SampleName", "Sample", StarterTableStyle.Default,
            HorizontalAlignment.Left),
        ("Sample.Dil", "Dilution", StarterTableStyle.Default, HorizontalAlignment.Right),
        ("Sample.RelativePath", "File", StarterTableStyle.Default,
            HorizontalAlignment.Left),
    };

    /// <summary>
    /// Placed from column 3 onward beside the File spill in column 2, so the entry count sets the
    /// last column BuildSampleTable returns for the print area.
    /// </summary>
    private static readonly (string FieldName,
                             string FriendlyName,
                             StarterTableStyle Style,
                             HorizontalAlignment Alignment)[] _sampleColumns =
    {
        ("SampleName", "Sample", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("Type", "Type", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("Acquired", "Acquired", StarterTableStyle.DateTime, HorizontalAlignment.Left),
        ("Dil", "Dilution", StarterTableStyle.Default, HorizontalAlignment.Right),
        ("AcqKey", "AcqKey", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("Instrument", "Instrument", StarterTableStyle.Default, HorizontalAlignment.Left),
        ("Comment", "Comment", StarterTableStyle.Default, HorizontalAlignment.Left),
    };

    /// <summary>
    /// Deletes sheets from the end until only the first remains, then clears and rebuilds it,
    /// giving a one-sheet workbook; nothing happens when no workbook is loaded.
    /// </summary>
    public static void Create(BelnoRex spread)
    {
        IWorkbook workbook = spread.Workbook;
        if (workbook == null) return;
        // Removing the last sheet each pass keeps index 0 in place, and the loop stops at one
        // sheet because the template needs a sheet to write into.
        while (workbook.Worksheets.Count > 1)
            workbook.Worksheets[workbook.Worksheets.Count - 1].Delete();

        IWorksheet worksheet = workbook.Worksheets[0];
        worksheet.Name = SheetName;
        worksheet.Cells.Clear(ManipulationOptions.All);
        BuildSheet(spread, workbook, worksheet);
    }

    /// <summary>
    /// Leaves other sheets alone and passes replaceExisting through to GetOrAddWorksheet; the
    /// returned sheet is cleared before the layout is written.
    /// </summary>
    public static void AddSheet(BelnoRex spread, bool replaceExisting = true)
    {
        IWorkbook workbook = spread.Workbook;
        if (workbook == null) return;
        IWorksheet worksheet = Spreado.Reporting.Import.WorkbookSheetImporter
            .GetOrAddWorksheet(workbook, SheetName, replaceExisting);
        worksheet.Cells.Clear(ManipulationOptions.All);
        BuildSheet(spread, workbook, worksheet);
    }

    /// <summary>
    /// Unlike BuildSheet, this neither clears the sheet nor registers the Valrebex functions, and
    /// it sets the report flags only when the sheet carries the standard name.
    /// </summary>
    internal static void InsertAt(IWorksheet worksheet)
    {
        IWorkbook workbook = worksheet.Workbook;
        if (workbook == null) return;
        StarterTableHelper.AddStyles(workbook);
        BuildLayout(workbook, worksheet);
        if (string.Equals(worksheet.Name, SheetName, StringComparison.OrdinalIgnoreCase))
        {
            NamedRanges.SetWorksheetBool(worksheet, "Q.ReportSmpKeyExcel", true);
            NamedRanges.SetWorksheetBool(worksheet, "Q.ReportSmpKeyPdf", true);
        }
    }

    /// <summary>
    /// Styles are added first because BuildLayout applies them by name, and functions are
    /// registered before any formula that calls them is written.
    /// </summary>
    private static void BuildSheet(BelnoRex spread, IWorkbook workbook,
                                  IWorksheet worksheet)
    {
        StarterTableHelper.AddStyles(workbook);
        Spreado.Functions.Registration.FunctionRegistration
            .RegisterValrebexFunctions(spread);
        BuildLayout(workbook, worksheet);
        NamedRanges.SetWorksheetBool(worksheet, "Q.ReportSmpKeyExcel", true);
        NamedRanges.SetWorksheetBool(worksheet, "Q.ReportSmpKeyPdf", true);
    }

    private static void BuildLayout(IWorkbook workbook, IWorksheet worksheet)
    {
        StarterTableHelper.MarkHideSheet(worksheet, -1, 1);

        BuildHeader(worksheet);
        IReadOnlyList<string> compounds =
            DesignData.GetCompoundNames(AnalyteType.Target);
        // The returned row drives the rest: with 3 compounds the data rows are 9–11, so 11 comes
        // back, and the sample table title lands at 11 + 3 = 14, leaving two empty rows.
        int lastAnalyteRow = BuildSelectedAnalyteTable(worksheet, compounds);
        BuildSumGroupTable(worksheet, lastAnalyteRow);
        int lastColumn = BuildSampleTable(worksheet, lastAnalyteRow + 3);
        ApplyViewLocks(workbook, worksheet, compounds.Count, lastAnalyteRow);
        ApplyPageSetup(worksheet, lastColumn);
    }

    private static void BuildHeader(IWorksheet worksheet)
    {
        // Title at row 1, column 2; header rows follow at 2 and 3, and the note at row 5 is merged
        // eight columns wide.
        IRange title = worksheet.Cells[1, 2];
        title.Value = SheetName;
        title.Font.Bold = true;
        title.Font.Size = 16;

        AddHeaderRow(worksheet, 2, "Name", "Batch", "=Q.Batch(\"Name\")",
            StarterTableStyle.Default);
        // The key cell written here (row 3, column 3) is the address SmpKeyAddress returns, so
        // every KeyCompound and Samples formula depends on this row staying where it is.
        AddHeaderRow(worksheet, 3, "SmpKey", "Sample key", "=Q.CurrentSmpKey",
            StarterTableStyle.Default);

        IRange note = worksheet.Cells[5, 2];
        note.Value = "Each analyte has its own Limit. When Final Conc is below that " +
                     "Limit, the Limit is used as the reported concentration.";
        note.Resize(1, 8).Merge(true, true, false);
        note.Font.Italic = true;
    }

    /// <summary>
    /// Puts the raw field name in column 1, the bold friendly label in column 2, and the formula in
    /// column 3, merged five cells wide and styled by the enum value's name.
    /// </summary>
    private static IRange AddHeaderRow(IWorksheet worksheet, int row, string fieldName,
                                       string friendlyName, string formula,
                                       StarterTableStyle style)
    {
        worksheet.Cells[row, _labelColumn].Value = fieldName;
        StyleHeaderCell(worksheet.Cells[row, _dataColumn], friendlyName);
        IRange dataCell = worksheet.Cells[row, _dataColumn + 1];
        dataCell.Formula2 = formula;
        dataCell.Resize(1, 5).Merge(true, true, false);
        dataCell.ApplyStyle($"{style}");
        dataCell.HorizontalAlignment = HorizontalAlignment.Left;
        return dataCell;
    }

    /// <summary>
    /// Returns the last analyte data row; with zero compounds that is 8, the header row itself.
    /// </summary>
    private static int BuildSelectedAnalyteTable(IWorksheet worksheet,
                                                IReadOnlyList<string> compounds)
    {
        StyleHeaderCell(worksheet.Cells[7, 2], "Selected analytes");
        StyleHeaderCell(worksheet.Cells[8, 2], "Analyte");
        // BuildSampleTable later sets this same column to 192, and because it runs afterwards its
        // width is the one that stays.
        worksheet.Columns[2].ColumnWidth = 256;

        WriteAnalyteFieldHeaders(worksheet, _leadingAnalyteColumns, FirstFieldColumn);

        int limitColumn = LimitColumn;
        IRange limitHeader = worksheet.Cells[8, limitColumn];
        StyleHeaderCell(limitHeader, "Limit");
        limitHeader.HorizontalAlignment = HorizontalAlignment.Right;
        worksheet.Columns[limitColumn].ColumnWidth = 96;

        int reportedColumn = ReportedColumn;
        StyleHeaderCell(worksheet.Cells[8, reportedColumn], "Reported Conc");
        worksheet.Cells[8, reportedColumn].HorizontalAlignment = HorizontalAlignment.Right;
        worksheet.Columns[reportedColumn].ColumnWidth = 96;

        WriteAnalyteFieldHeaders(worksheet, _trailingAnalyteColumns, TrailingStartColumn);

        string smpKeyCell = SmpKeyAddress(worksheet);
        // With nine leading entries this is 3 + 9 − 1 = 11, the Final Conc column that the
        // Reported formula reads.
        int lastFieldColumn = FirstFieldColumn + _leadingAnalyteColumns.Length - 1;

        for (int i = 0; i < compounds.Count; i++)
        {
            int row = _firstDataRow + i;
            IRange nameCell = worksheet.Cells[row, 2];
            nameCell.Value = compounds[i];

            WriteAnalyteFieldFormulas(worksheet, _leadingAnalyteColumns, FirstFieldColumn,
                row, nameCell, smpKeyCell);

            IRange limitCell = worksheet.Cells[row, limitColumn];
            // Starting at 0 makes Reported Conc equal to Final Conc until a user enters a higher
            // limit.
            limitCell.Value = 0d;
            limitCell.ApplyStyle($"{StarterTableStyle.Concentration}");
            limitCell.HorizontalAlignment = HorizontalAlignment.Right;
            StyleEditableLimitCell(limitCell);

            IRange finalCell = worksheet.Cells[row, lastFieldColumn];
            IRange reportedCell = worksheet.Cells[row, reportedColumn];
            // Reported is blank when Final Conc is blank and otherwise the larger of the two:
            // Final 0.3 with Limit 0.5 reports 0.5, while Final 2 with Limit 0.5 reports 2.
            reportedCell.Formula2 = $"=IF({finalCell.Address(true, false)}=\"\"," +
                $"\"\",MAX({finalCell.Address(true, false)}," +
                $"{limitCell.Address(true, false)}))";
            reportedCell.ApplyStyle($"{StarterTableStyle.Concentration}");
            reportedCell.HorizontalAlignment = HorizontalAlignment.Right;

            WriteAnalyteFieldFormulas(worksheet, _trailingAnalyteColumns,
                TrailingStartColumn, row, nameCell, smpKeyCell);
            // Column 0 gets a per-row flag that is true only when Final Conc is not blank; the
            // double minus turns TRUE/FALSE into 1/0 before Q.ShowIfTrue sees it.
            worksheet.Cells[row, 0].Formula2 =
                "=Q.ShowIfTrue(--(" + finalCell.Address(true, false) +
                "<>\"\"))";
        }

        // Gives 9 + n − 1, so 3 compounds give 11 and none gives 8.
        return _firstDataRow + System.Math.Max(0, compounds.Count) - 1;
    }

    private static void BuildSumGroupTable(IWorksheet worksheet, int lastAnalyteRow)
    {
        int startColumn = _sumTableStartColumn;
        StyleHeaderCell(worksheet.Cells[7, startColumn], "Sum by SumGroup");
        StyleHeaderCell(worksheet.Cells[8, startColumn], "SumGroup");
        IRange sumHeader = worksheet.Cells[8, startColumn + 1];
        StyleHeaderCell(sumHeader, "Sum");
        sumHeader.HorizontalAlignment = HorizontalAlignment.Right;
        StyleHeaderCell(worksheet.Cells[7, startColumn + 3], "Total");

        int groupNameColumn = FirstFieldColumn + 1;
        int reportedColumn = ReportedColumn;
        // Clamping the end row to at least 9 keeps each range from running backwards to the header
        // row when there are no compounds.
        string groupStart =
            worksheet.Cells[_firstDataRow, groupNameColumn]
                .Address(true, true);
        string groupEnd =
            worksheet.Cells[System.Math.Max(_firstDataRow,
                    lastAnalyteRow), groupNameColumn]
                .Address(true, true);
        string reportedStart =
            worksheet.Cells[_firstDataRow, reportedColumn]
                .Address(true, true);
        string reportedEnd =
            worksheet.Cells[System.Math.Max(_firstDataRow,
                    lastAnalyteRow), reportedColumn]
                .Address(true, true);

        IReadOnlyList<string> sumGroups = DesignData.GetSumGroups();
        int dataRow = _firstDataRow;
        for (int i = 0; i < sumGroups.Count; i++)
        {
            IRange groupCell = worksheet.Cells[dataRow, startColumn];
            groupCell.Value = sumGroups[i];
            IRange sumCell = worksheet.Cells[dataRow, startColumn + 1];
            // For each listed group, SUMIF adds the Reported Conc cells whose SumGroup cell in
            // rows 9 to last equals that group; blank results are text and are not added.
            sumCell.Formula2 =
                $"=SUMIF({groupStart}:{groupEnd},{groupCell.Address(true, false)}," +
                $"{reportedStart}:{reportedEnd})";
            sumCell.ApplyStyle($"{StarterTableStyle.Concentration}");
            sumCell.HorizontalAlignment = HorizontalAlignment.Right;
            dataRow++;
        }

        // With no groups this is 8, but the Total branch below never uses it because a zero count
        // writes a literal 0 instead of a backwards range.
        int lastDataRow = _firstDataRow + System.Math.Max(0, sumGroups.Count) - 1;
        // The Total value sits in row 7 beside its label at column 21, so it reads as a caption
        // above the per-group sums.
        IRange totalCell = worksheet.Cells[7, startColumn + 4];
        totalCell.Formula2 = sumGroups.Count == 0
            ? "=0"
            : $"=SUM({worksheet.Cells[_firstDataRow, startColumn + 1].Address(true, true)}" +
              $":{worksheet.Cells[System.Math.Max(_firstDataRow, lastDataRow), startColumn + 1].Address(true, true)})";
        totalCell.ApplyStyle($"{StarterTableStyle.Concentration}");
        totalCell.Font.Bold = true;
        totalCell.HorizontalAlignment = HorizontalAlignment.Right;

        worksheet.Columns[startColumn].ColumnWidth = 112;
        worksheet.Columns[startColumn + 1].ColumnWidth = 96;
        worksheet.Columns[startColumn + 4].ColumnWidth = 96;
    }

    /// <summary>
    /// Uses three rows: titleRow holds the "Samples" label plus the raw field names from column 3,
    /// headerRow holds the friendly labels, and dataRow holds the spilling formulas.
    /// </summary>
    private static int BuildSampleTable(IWorksheet worksheet, int titleRow)
    {
        int labelColumn = 2;
        StyleHeaderCell(worksheet.Cells[titleRow, labelColumn], "Samples");
        int headerRow = titleRow + 1;
        int dataRow = titleRow + 2;

        StyleHeaderCell(worksheet.Cells[headerRow, labelColumn], "File");
        worksheet.Columns[labelColumn].ColumnWidth = 192;

        IRange fileCell = worksheet.Cells[dataRow, labelColumn];
        // A single Q.Samples call in the File column filters on SmpKey equal to the header's key
        // cell, and every other column reads its spill through the # reference, so all columns
        // track the same list length.
        fileCell.Formula2 = "=Q.Samples(\"Acquired\",\"SmpKey\",\"=\"," +
                            $"{SmpKeyAddress(worksheet)})";
        // Column 0 gets a spill-linked Q.HideIfError formula for the sample rows, mirroring the
        // per-row flags in the analyte table.
        worksheet.Cells[dataRow, 0].Formula2 =
            $"=Q.HideIfError({fileCell.Address(true, true)}#)";

        for (int i = 0; i < _sampleColumns.Length; i++)
        {
            (string fieldName, string header, StarterTableStyle style,
                HorizontalAlignment alignment) = _sampleColumns[i];
            int column = labelColumn + 1 + i;
            // Raw field names share the title row with the "Samples" label, which sits in column
            // 2, so the two never collide.
            worksheet.Cells[headerRow - 1, column].Value = fieldName;
            IRange headerCell = worksheet.Cells[headerRow, column];
            StyleHeaderCell(headerCell, header);
            headerCell.HorizontalAlignment = alignment;

            IRange refCell = worksheet.Cells[headerRow - 1, column];
            IRange dataCell = worksheet.Cells[dataRow, column];
            // Each data cell passes the field name above its header together with the file spill,
            // so the field is read from the sheet rather than embedded in the formula.
            dataCell.Formula2 = $"=Q.Sample({refCell.Address(true, false)}," +
                                $"{fileCell.Address(true, true)}#)";
            dataCell.ApplyStyle($"{style}");
            dataCell.HorizontalAlignment = alignment;
            // These widths replace those the analyte table set for columns 3–9, since this step
            // runs later.
            worksheet.Columns[column].ColumnWidth =
                header == "Comment" || header == "Acquired" ? 115 : 76;
        }

        // With seven sample columns this returns 9, which ApplyPageSetup compares against the sum
        // table's Total column.
        return labelColumn + _sampleColumns.Length;
    }

    private static void WriteAnalyteFieldHeaders(
        IWorksheet worksheet,
        (string FieldName, string FriendlyName, StarterTableStyle Style,
            HorizontalAlignment Alignment)[] columns,
        int startColumn)
    {
        for (int i = 0; i < columns.Length; i++)
        {
            (string fieldName, string friendlyName, StarterTableStyle style,
                HorizontalAlignment alignment) = columns[i];
            int column = startColumn + i;
            // The raw field name goes one row above the friendly header, where
            // WriteAnalyteFieldFormulas looks it up by the same column.
            worksheet.Cells[_headerRow - 1, column].Value = fieldName;
            IRange headerCell = worksheet.Cells[_headerRow, column];
            StyleHeaderCell(headerCell, friendlyName);
            headerCell.HorizontalAlignment = alignment;
            worksheet.Columns[column].ColumnWidth =
                friendlyName == "Alt names" || friendlyName == "File" ? 128 : 76;
        }
    }

    /// <summary>
    /// Each cell calls Q.KeyCompound with the field name from row 7 of its column, the sample key
    /// cell and the row's analyte name cell, so entries share one formula shape.
    /// </summary>
    private static void WriteAnalyteFieldFormulas(
        IWorksheet worksheet,
        (string FieldName, string FriendlyName, StarterTableStyle Style,
            HorizontalAlignment Alignment)[] columns,
        int startColumn,
        int row,
        IRange nameCell,
        string smpKeyCell)
    {
        for (int i = 0; i < columns.Length; i++)
        {
            (_, _, StarterTableStyle style, HorizontalAlignment alignment) =
                columns[i];
            int column = startColumn + i;
            IRange fieldHeader =
                worksheet.Cells[_headerRow - 1, column];
            IRange dataCell = worksheet.Cells[row, column];
            dataCell.Formula2 =
                $"=Q.KeyCompound({fieldHeader.Address(true, false)}," +
                $"{smpKeyCell},{nameCell.Address(true, false)})";
            dataCell.ApplyStyle($"{style}");
            dataCell.HorizontalAlignment = alignment;
        }
    }

    private static void ApplyViewLocks(IWorkbook workbook, IWorksheet worksheet,
                                      int compoundCount, int lastAnalyteRow)
    {
        // Locking every cell also re-locks the Limit cells that StyleEditableLimitCell unlocked,
        // which is why both branches below unlock them again after this step.
        worksheet.Cells.Locked = true;
        // Only the sheet with the standard name owns the workbook-level ValrebexKeyReviewLimit name.
        // It is deleted first so a rebuild can add it again without a clash, even when there are
        // no compounds.
        bool wrapperSheet = string.Equals(worksheet.Name, SheetName,
            StringComparison.OrdinalIgnoreCase);
        if (wrapperSheet)
            (workbook.Names["ValrebexKeyReviewLimit"])?.Delete();
        // With no compounds there is nothing to unlock and no limit range to name, so the method
        // ends after the delete.
        if (compoundCount <= 0) return;

        // Sheets without the standard name only get their Limit cells unlocked and never define
        // the workbook name.
        if (!wrapperSheet)
        {
            for (int i = 0; i < compoundCount; i++)
                worksheet.Cells[_firstDataRow + i, LimitColumn].Locked = false;
            return;
        }

        IRange firstLimit = worksheet.Cells[_firstDataRow, LimitColumn];
        IRange lastLimit = worksheet.Cells[lastAnalyteRow, LimitColumn];
        for (int i = 0; i < compoundCount; i++)
        {
            worksheet.Cells[_firstDataRow + i, LimitColumn].Locked = false;
        }

        // With 3 compounds on "Key Review" the name refers to ='Key Review'!$M$10:$M$12, since
        // zero-based rows 9–11 and column 12 appear as sheet rows 10–12 in column M.
        workbook.Names.Add("ValrebexKeyReviewLimit",
            $"='{worksheet.Name}'!" +
            $"{firstLimit.Address(true, true)}:{lastLimit.Address(true, true)}");
    }

    private static void ApplyPageSetup(IWorksheet worksheet, int lastColumn)
    {
        ReportPageSetup.ApplyFitToOnePageWide(worksheet);
        worksheet.PageSetup.CenterFooter = SheetName;
        // The &P and &N codes expand to the current page number and the total page count when
        // printed.
        worksheet.PageSetup.RightFooter = "Page &P of &N";
        // Doubling apostrophes is how a quoted sheet name escapes them inside a reference.
        string sheetName = worksheet.Name.Replace("'", "''",
            StringComparison.Ordinal);
        // The print area starts at column C, index 2, and ends at the later of the last sample
        // column and the sum table's Total column (_sumTableStartColumn + 4).
        int reviewLastColumn = System.Math.Max(System.Math.Max(2, lastColumn),
            _sumTableStartColumn + 4);
        // With the current tables this is max(9, 22) = 22, so the print area is $C:$W.
        worksheet.PageSetup.PrintArea = new Reference(
            $"'{sheetName}'!$C:${ColumnLetter(reviewLastColumn)}");
        // Adding 1 turns zero-based header row 8 into sheet row 9, so the friendly analyte headers
        // repeat on each printed page.
        worksheet.PageSetup.PrintTitleRows =
            new Reference($"'{sheetName}'!${_headerRow + 1}:${_headerRow + 1}");
    }

    /// <summary>
    /// With the present constants these work out to column 3 for the first field, 12 for Limit, 13
    /// for Reported Conc and 14 for the trailing fields.
    /// </summary>
    private static int FirstFieldColumn => _dataColumn + 1;

    private static int LimitColumn => FirstFieldColumn + _leadingAnalyteColumns.Length;

    private static int ReportedColumn => LimitColumn + 1;

    private static int TrailingStartColumn => ReportedColumn + 1;

    /// <summary>
    /// Tied to the value cell that AddHeaderRow writes for row 3, so moving that header row means
    /// changing this address too.
    /// </summary>
    private static string SmpKeyAddress(IWorksheet worksheet)
    {
        return worksheet.Cells[3, 3].Address(true, true);
    }

    private static void StyleHeaderCell(IRange cell, string text)
    {
        cell.Value = text;
        cell.Font.Bold = true;
    }

    private static void StyleEditableLimitCell(IRange cell)
    {
        // Fill and a thin border mark the cell as input; its unlocked state is undone when
        // ApplyViewLocks locks the whole sheet and restored there afterwards.
        cell.Interior.Color = _limitFill;
        cell.BorderAround(BorderLineStyle.Thin, _silverBorder);
        cell.Locked = false;
    }

    private static string ColumnLetter(int zeroBased)
    {
        // Column numbering has no zero digit, so each pass decrements before taking the remainder;
        // zero-based 27 gives 28, then 27 gives 'B' and leaves 1, then 0 gives 'A', producing
        // "AB".
        int number = zeroBased + 1;
        string result = string.Empty;
        while (number > 0)
        {
            number--;
            char letter = (char)('A' + number % 26);
            result = letter + result;
            number /= 26;
        }

        return result;
    }
}
