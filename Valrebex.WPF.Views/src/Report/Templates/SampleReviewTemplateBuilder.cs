/*
 * Builds a "Sample Review" report sheet from top to bottom: a sample header block, a merged TIC
 * chart cell, an ISTD/surrogate table and an analyte table, all filled with formulas that read the
 * sample from Q.CurrentSample. Create reuses the workbook's first sheet and deletes the others,
 * while AddSheet gets or adds a sheet by name. Both clear the sheet and then call BuildSheet,
 * where each builder starts at the row the previous one returned. CompoundTableLayout collects
 * column specs first, then writes field-name path cells, headers and per-row formulas in Apply.
 * The analyte table looks up ISTD numbers inside the ISTD table's bounds, so the ISTD table must
 * be built first.
 */
using System;
using System.Collections.Generic;
using Spreado.Design;
using Spreado.Functions.Registration;
using Spreado.Workbooks;
using Valrebex.Core.Enums;
using Valrebex.WPF.Views.Report.Designer;
using GrapeCity.Spreadsheet;
using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
using GrapeCity.Wpf.SpreadSheet;

namespace Valrebex.WPF.Views.Report.Templates;

internal static class SampleReviewTemplateBuilder
{
    const string _sheetName = "Sample Review";
    const int _labelColumn = 1;
    const int _dataColumn = 2;
    /// <summary>
    /// Fixed column index for the analyte table's ISTD number column, whatever data column the
    /// table starts at.
    /// </summary>
    const int _compoundSamplePathColumn = 3;
    const int _ticColumnSpan = 8;
    const int _compoundNameWidthMultiplier = 4;
    const int _defaultColumnWidth = 64;
    const int _narrowColumnWidth = 44;
    const int _qPassColumnWidth = 45;
    /// <summary>
    /// With data column 2 the limit cell lands in column 9. That is also the analyte table's Final
    /// Conc column: 2 is the name, 3 is the ISTD number, and 4 to 9 hold the six value columns. The
    /// limit therefore sits directly above the values it is compared with.
    /// </summary>
    const int _limitColumnOffset = 7;
    /// <summary>
    /// Passed to DesignData when suggesting the starting value of the limit cell.
    /// </summary>
    const int _limitVisibleRowTarget = 10;
    const double _wideColumnMultiplier = 1.25;
    const double _finalConcColumnMultiplier = 1.5;
    static readonly Color _limitFill = Color.FromArgb(255, 255, 255, 0);
    static readonly Color _silverBorder = Color.FromArgb(255, 192, 192, 192);

    public const string DefaultFileName = "Sample Review.xlsx";

    /// <summary>
    /// Returns a new control with the sheet built; if its Workbook is null, Create leaves it
    /// untouched.
    /// </summary>
    public static BelnoRex CreateInNewWorkbook()
    {
        var spread = new BelnoRex();
        Create(spread);
        return spread;
    }

    public static void Create(BelnoRex spread)
    {
        var workbook = spread.Workbook;
        if (workbook == null)
            return;

        // Deletes every sheet but the first, then renames and clears that one before the layout is
        // written.
        PrepareWorksheet(workbook, out var worksheet);
        BuildSheet(spread, workbook, worksheet);
    }

    public static void AddSheet(BelnoRex spread, bool replaceExisting = true)
    {
        var workbook = spread.Workbook;
        if (workbook == null)
            return;

        var worksheet = Spreado.Reporting.Import.WorkbookSheetImporter.GetOrAddWorksheet(workbook, _sheetName, replaceExisting);
        // Clearing contents and formats means a reused sheet starts empty before the layout is
        // written.
        worksheet.Cells.Clear(ManipulationOptions.All);
        BuildSheet(spread, workbook, worksheet);
    }

    /// <summary>
    /// Styles and Q functions are set up before any cell gets a style name or a Q formula.
    /// </summary>
    static void BuildSheet(BelnoRex spread, IWorkbook workbook, IWorksheet worksheet)
    {
        StarterTableHelper.AddStyles(workbook);

        FunctionRegistration.RegisterValrebexFunctions(spread);

        StarterTableHelper.MarkHideSheet(worksheet, -1, _labelColumn);

        var (limitCell, headerRow) = BuildLayout(worksheet, 1, _labelColumn, _dataColumn);

        // Locks are applied only after the whole layout exists, so the blanket lock covers every
        // cell that was written.
        ApplyViewLocks(workbook, worksheet, limitCell);

        var samplePath = SampleSelectionCoordinator.Current.CurrentRelativePath;
        // The print title row is stored in the workbook only when the sheet has the default name,
        // compared ignoring case. ApplySampleReview runs for any name.
        if (string.Equals(worksheet.Name, _sheetName, StringComparison.OrdinalIgnoreCase))
            ReportPageSetup.StoreSampleReviewPrintTitleRow(workbook, headerRow);
        ReportPageSetup.ApplySampleReview(worksheet, headerRow, samplePath);
        NamedRanges.SetWorksheetBool(worksheet, "Q.ReportSampleExcel", true);
        NamedRanges.SetWorksheetBool(worksheet, "Q.ReportSamplePdf", true);
    }

    /// <summary>
    /// Writes the header block and TIC from row 1 of an existing sheet without clearing it or
    /// touching the tables, styles or locks. Here MarkHideSheet gets row 1, whereas BuildSheet
    /// passes -1.
    /// </summary>
    internal static void InsertSampleHeaderAt(IWorksheet worksheet)
    {
        StarterTableHelper.MarkHideSheet(worksheet, 1, _labelColumn);
        var row = 1;
        var sampleCell = BuildSampleHeader(worksheet, ref row, _labelColumn, _dataColumn);
        BuildSampleTic(worksheet, row, sampleCell, _dataColumn);
    }

    /// <summary>
    /// Builds both tables from the given title row. The limit cell and header row returned by the
    /// analyte builder are discarded, so no named range or locking is applied.
    /// </summary>
    internal static void InsertCompoundTableAt(IWorksheet worksheet, int istdTitleRow)
    {
        var istdTable = BuildIstdSurrogateTable(worksheet, istdTitleRow, _labelColumn, _dataColumn);
        BuildCompoundTable(worksheet, istdTable, istdTable.LastDataRow + 2, _labelColumn, _dataColumn);
    }

    /// <summary>
    /// Worked example with startRow 1: header rows 1 to 5, blank row 6, TIC title 7, chart 8, blank
    /// 9. The ISTD title is row 10, its path row 11, its header 12 and its data rows 13 to 12+n.
    /// The analyte title comes two rows after the last ISTD row, leaving one blank row.
    /// </summary>
    static (IRange LimitCell, int HeaderRow) BuildLayout(IWorksheet worksheet, int startRow, int labelColumn, int dataColumn)
    {
        var row = startRow;
        var sampleCell = BuildSampleHeader(worksheet, ref row, labelColumn, dataColumn);
        row = BuildSampleTic(worksheet, row, sampleCell, dataColumn);
        var istdTable = BuildIstdSurrogateTable(worksheet, row, labelColumn, dataColumn);
        return BuildCompoundTable(worksheet, istdTable, istdTable.LastDataRow + 2, labelColumn, dataColumn);
    }

    /// <summary>
    /// Deletes from the end until one sheet remains, so it expects the workbook to hold at least
    /// one worksheet.
    /// </summary>
    static void PrepareWorksheet(IWorkbook workbook, out IWorksheet worksheet)
    {
        while (workbook.Worksheets.Count > 1)
            workbook.Worksheets[workbook.Worksheets.Count - 1].Delete();

        worksheet = workbook.Worksheets[0];
        worksheet.Name = _sheetName;
        worksheet.Cells.Clear(ManipulationOptions.All);
    }

    /// <summary>
    /// Writes five rows. The first holds "=Q.CurrentSample" and the other four read fields of that
    /// sample through Q.Sample. The extra increment leaves a blank row, and the returned path cell
    /// is what the TIC and the other rows reference.
    /// </summary>
    static IRange BuildSampleHeader(IWorksheet worksheet, ref int row, int labelColumn, int dataColumn)
    {
        var pathCell = AddSampleHeaderRow(worksheet, ref row, labelColumn, dataColumn, "RelativePath", "File", StarterTableStyle.Default, "=Q.CurrentSample");
        AddSampleHeaderRow(worksheet, ref row, labelColumn, dataColumn, pathCell, "SampleName", "Sample", StarterTableStyle.Default);
        AddSampleHeaderRow(worksheet, ref row, labelColumn, dataColumn, pathCell, "Type", "Type", StarterTableStyle.Default);
        AddSampleHeaderRow(worksheet, ref row, labelColumn, dataColumn, pathCell, "Comment", "Info", StarterTableStyle.Default);
        AddSampleHeaderRow(worksheet, ref row, labelColumn, dataColumn, pathCell, "Acquired", "Acquired", StarterTableStyle.DateTime);
        row++;
        return pathCell;
    }

    /// <summary>
    /// Writes a title row, a 220-high merged chart row and a blank row, then returns the row after
    /// the blank.
    /// </summary>
    static int BuildSampleTic(IWorksheet worksheet, int row, IRange sampleCell, int dataColumn)
    {
        StyleHeaderCell(worksheet.Cells[row, dataColumn], "Sample TIC");
        worksheet.Rows[row + 1].RowHeight = 220;
        var chart = worksheet.Cells[row + 1, dataColumn];
        chart.Resize(1, _ticColumnSpan).Merge(true, true, false);
        // The absolute reference keeps the chart bound to the header's sample path cell.
        chart.Formula2 = "=Q.VSample(" + sampleCell.Address(true, true, ReferenceStyle.A1, false, null) + ")";
        return row + 3;
    }

    /// <summary>
    /// Row and column indexes of a built table. NumberColumn is -1 when there is no number column,
    /// and LastDataRow equals HeaderRow when there are no compounds.
    /// </summary>
    sealed record TableBounds(
        int PathRow,
        int HeaderRow,
        int NumberColumn,
        int NameColumn,
        int FirstDataRow,
        int LastDataRow);

    /// <summary>
    /// ISTD names come first, then surrogate names, numbered 1 upward in the column right of the
    /// name. The path row below the title gets its own "=Q.CurrentSample" cell in the data column.
    /// The returned bounds feed the analyte table's VLOOKUP.
    /// </summary>
    static TableBounds BuildIstdSurrogateTable(IWorksheet worksheet, int row, int labelColumn, int dataColumn)
    {
        StyleHeaderCell(worksheet.Cells[row, dataColumn], "ISTD and Surrogates");
        row++;
        StarterTableHelper.MarkHideSheet(worksheet, row, labelColumn);
        var samplePath = worksheet.Cells[row, dataColumn];
        samplePath.Formula2 = "=Q.CurrentSample";
        var compoundNames = GetIstdAndSurrogateNames();

        var analytes = new CompoundTableLayout(worksheet, row, row + 1, dataColumn, samplePath, compoundNames, "Analyte", widenCompoundColumn: false, showIndexColumn: true);
        analytes.AddColumn("Peak.ActRt", "Act RT", StarterTableStyle.RetentionTime, HorizontalAlignment.Right, widthMultiplier: 1);
        analytes.AddDeltaRtColumn();
        analytes.AddColumn("Result.QF", "Q Fail", StarterTableStyle.Count, HorizontalAlignment.Right, narrow: true);
        analytes.AddColumn("Result.QP", "Q Pass", StarterTableStyle.Count, HorizontalAlignment.Right, narrow: true, widthMultiplier: _wideColumnMultiplier);
        analytes.AddColumn("Peak.Response", "Response", StarterTableStyle.Response, HorizontalAlignment.Right, widthMultiplier: _wideColumnMultiplier);
        analytes.AddColumn("Result.Accuracy", "Recovery", StarterTableStyle.Accuracy, HorizontalAlignment.Right);
        analytes.Apply();

        return analytes.Bounds;
    }

    /// <summary>
    /// The per-row limit formulas below compute rows from the path row. These match the data rows
    /// when headerRow is left at its default of path row + 1.
    /// </summary>
    static (IRange LimitCell, int HeaderRow) BuildCompoundTable(
        IWorksheet worksheet,
        TableBounds istdTable,
        int compoundTitleRow,
        int labelColumn,
        int dataColumn,
        int? headerRow = null)
    {
        var compoundPathRow = compoundTitleRow + 1;
        var hdrRow = headerRow ?? compoundPathRow + 1;
        var limitColumn = dataColumn + _limitColumnOffset;
        var lastProfileColumn = limitColumn - 1;

        StyleHeaderCell(worksheet.Cells[compoundTitleRow, dataColumn], "Analytes");
        // Clears the title-row cells between the "Analytes" title and the limit label, columns 3
        // to 7 when the data column is 2.
        ClearTitleRowGap(worksheet, compoundTitleRow, dataColumn + 1, lastProfileColumn);

        var limitLabel = worksheet.Cells[compoundTitleRow, lastProfileColumn];
        StyleHeaderCell(limitLabel, "Final concentration limit");
        limitLabel.HorizontalAlignment = HorizontalAlignment.Right;

        var limitCell = worksheet.Cells[compoundTitleRow, limitColumn];
        limitCell.Value = DesignData.GetSuggestedFinalConcentrationLimit(_limitVisibleRowTarget);
        limitCell.ApplyStyle($"{StarterTableStyle.Concentration}");
        limitCell.HorizontalAlignment = HorizontalAlignment.Right;
        StyleEditableLimitCell(limitCell);

        StarterTableHelper.MarkHideSheet(worksheet, compoundPathRow, labelColumn);

        // Field name placed in the label column of the path row. Apply passes it as the path
        // argument of a Q.Compound call that fetches each analyte's ISTD name.
        var compoundFilterCell = worksheet.Cells[compoundPathRow, labelColumn];
        compoundFilterCell.Value = "ISTD.Analyte.Name";

        var analyteNameCell = worksheet.Cells[compoundPathRow, dataColumn];
        var compoundNames = DesignData.GetCompoundNames(AnalyteType.Analyte);

        var compounds = new CompoundTableLayout(
            worksheet,
            compoundPathRow,
            hdrRow,
            dataColumn,
            analyteNameCell,
            compoundNames,
            "Analyte",
            widenCompoundColumn: true,
            showIndexColumn: false);
        compounds.AddIstdNumberColumn(istdTable, compoundFilterCell);
        compounds.AddColumn("Peak.ActRt", "Act RT", StarterTableStyle.RetentionTime, HorizontalAlignment.Right, widthMultiplier: 1);
        compounds.AddDeltaRtColumn();
        compounds.AddColumn("Result.QF", "Q Fail", StarterTableStyle.Count, HorizontalAlignment.Right, narrow: true);
        compounds.AddColumn("Result.QP", "Q Pass", StarterTableStyle.Count, HorizontalAlignment.Right, narrow: true, widthMultiplier: _wideColumnMultiplier);
        compounds.AddColumn("Peak.Response", "Response", StarterTableStyle.Response, HorizontalAlignment.Right, widthMultiplier: _wideColumnMultiplier);
        // The returned column index is used below to build the limit comparison on each row.
        var finalConcentrationColumn = compounds.AddColumn("Result.FinalConcentration", "Final Conc", StarterTableStyle.Concentration, HorizontalAlignment.Right, widthMultiplier: _finalConcColumnMultiplier);
        compounds.Apply();
        // Sample path cell that every Q.Compound formula in this table references.
        analyteNameCell.Formula2 = "=Q.CurrentSample";

        // Column 0 of each data row gets Q.ShowIfTrue of "Final Conc >= limit". The double minus
        // coerces the concentration to a number, and the limit reference is fully absolute.
        for (var index = 0; index < compoundNames.Count; index++)
        {
            var row = compoundPathRow + 2 + index;
            var concentrationCell = worksheet.Cells[row, finalConcentrationColumn];
            var concentrationReference = concentrationCell.Address(true, false, ReferenceStyle.A1, false, null);
            var limitReference = limitCell.Address(true, true, ReferenceStyle.A1, false, null);
            worksheet.Cells[row, 0].Formula2 = $"=Q.ShowIfTrue(--{concentrationReference}>={limitReference})";
        }

        return (limitCell, hdrRow);
    }

    /// <summary>
    /// toColumn is exclusive, so the cell at toColumn is left alone.
    /// </summary>
    static void ClearTitleRowGap(IWorksheet worksheet, int row, int fromColumn, int toColumn)
    {
        for (var column = fromColumn; column < toColumn; column++)
            ResetCellDecoration(worksheet.Cells[row, column]);
    }

    static void ResetCellDecoration(IRange cell)
    {
        cell.Clear(ManipulationOptions.All);
    }

    private static IReadOnlyList<string> GetIstdAndSurrogateNames()
    {
        var names = new List<string>();
        names.AddRange(DesignData.GetCompoundNames(AnalyteType.ISTD));
        names.AddRange(DesignData.GetCompoundNames(AnalyteType.Surrogat));
        return names;
    }

    /// <summary>
    /// The first header row takes an explicit formula, merges its value across 5 columns and
    /// returns that value cell as the sample path cell.
    /// </summary>
    static IRange AddSampleHeaderRow(IWorksheet worksheet, ref int row, int labelColumn, int dataColumn, string fieldName, string friendlyName, StarterTableStyle style, string formula)
    {
        worksheet.Cells[row, labelColumn].Value = fieldName;
        StyleHeaderCell(worksheet.Cells[row, dataColumn], friendlyName);
        var dataCell = worksheet.Cells[row, dataColumn + 1];
        dataCell.Formula2 = formula;
        dataCell.Resize(1, 5).Merge(true, true, false);
        dataCell.ApplyStyle($"{style}");
        dataCell.HorizontalAlignment = HorizontalAlignment.Left;
        row++;
        return dataCell;
    }

    /// <summary>
    /// The formula passes this row's field-name cell, column-absolute, together with the absolute
    /// sample path cell followed by the spill operator "#". The value is merged across 3 columns.
    /// </summary>
    static void AddSampleHeaderRow(IWorksheet worksheet, ref int row, int labelColumn, int dataColumn, IRange sampleCell, string fieldName, string friendlyName, StarterTableStyle style)
    {
        var labelCell = worksheet.Cells[row, labelColumn];
        labelCell.Value = fieldName;
        StyleHeaderCell(worksheet.Cells[row, dataColumn], friendlyName);

        var dataCell = worksheet.Cells[row, dataColumn + 1];
        dataCell.Formula2 = $"=Q.Sample({labelCell.Address(false, true, ReferenceStyle.A1, false, null)},{sampleCell.Address(true, true, ReferenceStyle.A1, false, null)}#)";
        dataCell.Resize(1, 3).Merge(true, true, false);
        dataCell.ApplyStyle($"{style}");
        dataCell.HorizontalAlignment = HorizontalAlignment.Left;
        row++;
    }

    static void StyleHeaderCell(IRange cell, string text)
    {
        cell.Value = text;
        cell.Font.Bold = true;
    }

    /// <summary>
    /// Marks the limit as the sheet's input cell with a fill, a thin border and an unlocked state.
    /// </summary>
    static void StyleEditableLimitCell(IRange cell)
    {
        cell.Interior.Color = _limitFill;
        cell.BorderAround(BorderLineStyle.Thin, _silverBorder);
        cell.Locked = false;
    }

    static void ApplyViewLocks(IWorkbook workbook, IWorksheet worksheet, IRange limitCell)
    {
        // The blanket lock also relocks the limit cell, which StyleEditableLimitCell had unlocked,
        // so the next line unlocks it again.
        worksheet.Cells.Locked = true;
        limitCell.Locked = false;

        if (!string.Equals(worksheet.Name, _sheetName, StringComparison.OrdinalIgnoreCase))
            return;

        // The old name is deleted first so that Add does not meet an existing definition. The
        // sheet name is quoted because it contains a space.
        workbook.Names["ValrebexEditableLimit",null]?.Delete();
        workbook.Names.Add("ValrebexEditableLimit", $"='{worksheet.Name}'!{limitCell.Address(true, true, ReferenceStyle.A1, false, null)}");
    }

    /// <summary>
    /// Lays out one compound table. Call order: construct, optionally AddIstdNumberColumn, then
    /// AddColumn and AddDeltaRtColumn, then Apply. Column indexes are handed out in call order,
    /// starting right of the name or number column.
    /// </summary>
    sealed class CompoundTableLayout
    {
        sealed record ColumnSpec(
            int Column,
            string FieldName,
            string Header,
            StarterTableStyle Style,
            HorizontalAlignment Alignment,
            bool IsDeltaRt,
            bool Narrow,
            double WidthMultiplier);

        /// <summary>
        /// Column specs in the order they were added; Apply writes them in that order.
        /// </summary>
        readonly List<ColumnSpec> _columns = [];
        readonly IWorksheet _worksheet;
        readonly int _pathRow;
        readonly int _headerRow;
        readonly int _compoundColumn;
        readonly IRange _sampleCell;
        readonly IReadOnlyList<string> _compounds;
        readonly string _compoundHeader;
        readonly bool _widenCompoundColumn;
        readonly bool _showIndexColumn;
        /// <summary>
        /// Next free column index, advanced by each added column.
        /// </summary>
        int _nextColumn;
        int? _numberColumn;
        /// <summary>
        /// ISTD table bounds; when set, number cells become VLOOKUPs instead of plain indexes.
        /// </summary>
        TableBounds? _istdLookup;
        IRange? _istdNamePathCell;
        /// <summary>
        /// Set during Apply's header pass to the "Peak.ActRt" column, which Delta RT formulas read.
        /// </summary>
        int? _peakTimeColumn;

        internal CompoundTableLayout(IWorksheet worksheet, int pathRow, int headerRow, int compoundColumn, IRange sampleCell, IReadOnlyList<string> compounds, string compoundHeader, bool widenCompoundColumn, bool showIndexColumn)
        {
            _worksheet = worksheet;
            _pathRow = pathRow;
            _headerRow = headerRow;
            _compoundColumn = compoundColumn;
            _sampleCell = sampleCell;
            _compounds = compounds;
            _compoundHeader = compoundHeader;
            _widenCompoundColumn = widenCompoundColumn;
            _showIndexColumn = showIndexColumn;
            // With an index column, numbers sit directly right of the names and value columns
            // start one further right.
            _numberColumn = showIndexColumn ? compoundColumn + 1 : null;
            _nextColumn = compoundColumn + (showIndexColumn ? 2 : 1);
        }

        /// <summary>
        /// Example: header row 12 with 5 compounds gives data rows 13 to 17. With no compounds,
        /// LastDataRow equals the header row.
        /// </summary>
        internal TableBounds Bounds => new(
            _pathRow,
            _headerRow,
            _numberColumn ?? -1,
            _compoundColumn,
            _headerRow + 1,
            _headerRow + Math.Max(0, _compounds.Count));

        internal int AddColumn(string fieldName, string header, StarterTableStyle style, HorizontalAlignment alignment, bool narrow = false, double widthMultiplier = 1)
        {
            var column = _nextColumn++;
            _columns.Add(new ColumnSpec(column, fieldName, header, style, alignment, false, narrow, widthMultiplier));
            return column;
        }

        /// <summary>
        /// Moves the number column to the fixed column 3 and resets the next column to 4. It must
        /// come before any value column is added, or earlier columns would share indexes with later
        /// ones.
        /// </summary>
        internal void AddIstdNumberColumn(TableBounds istdLookup, IRange istdNamePathCell)
        {
            _numberColumn = _compoundSamplePathColumn;
            _nextColumn = _compoundSamplePathColumn + 1;
            _istdLookup = istdLookup;
            _istdNamePathCell = istdNamePathCell;
        }

        /// <summary>
        /// The path cell holds "CorrectedExpectedRetentionTime", and each row's formula subtracts
        /// that value from Act RT.
        /// </summary>
        internal void AddDeltaRtColumn()
        {
            var column = _nextColumn++;
            _columns.Add(new ColumnSpec(column, "CorrectedExpectedRetentionTime", "Delta RT", StarterTableStyle.RetentionTime, HorizontalAlignment.Right, true, false, 1));
        }

        /// <summary>
        /// Runs in two passes. The first writes path cells, headers and widths and records the Act
        /// RT column. The second writes one row per compound. The first pass must finish before any
        /// Delta RT formula is built.
        /// </summary>
        internal void Apply()
        {
            StyleHeaderCell(_worksheet.Cells[_headerRow, _compoundColumn], _compoundHeader);
            if (_widenCompoundColumn)
                _worksheet.Columns[_compoundColumn].ColumnWidth = 256;
            if (_numberColumn is { } numberColumnValue)
            {
                var header = _worksheet.Cells[_headerRow, numberColumnValue];
                StyleHeaderCell(header, _istdLookup is null ? "#" : "ISTD");
                header.HorizontalAlignment = HorizontalAlignment.Center;
                _worksheet.Columns[numberColumnValue].ColumnWidth = _narrowColumnWidth;
            }

            for (var index = 0; index < _columns.Count; index++)
            {
                var column = _columns[index];
                _worksheet.Cells[_pathRow, column.Column].Value = column.FieldName;
                if (!column.IsDeltaRt && column.FieldName == "Peak.ActRt")
                    _peakTimeColumn = column.Column;
                var header = _worksheet.Cells[_headerRow, column.Column];
                StyleHeaderCell(header, column.Header);
                header.HorizontalAlignment = column.Alignment;
                // Width examples: Q Fail, narrow ×1, gives 44. Q Pass, narrow ×1.25, gives
                // round(56.25) = 56. Response gives 64×1.25 = 80, and Final Conc gives 64×1.5 =
                // 96. Act RT, not narrow at ×1, keeps its width.
                if (column.Narrow || column.WidthMultiplier != 1)
                {
                    var baseWidth = column.Narrow ? (string.Equals(column.Header, "Q Pass", StringComparison.Ordinal) ? _qPassColumnWidth : _narrowColumnWidth) : _defaultColumnWidth;
                    _worksheet.Columns[column.Column].ColumnWidth = (int)Math.Round(baseWidth * column.WidthMultiplier);
                }
            }

            for (var index = 0; index < _compounds.Count; index++)
            {
                var row = _headerRow + 1 + index;
                var nameCell = _worksheet.Cells[row, _compoundColumn];
                nameCell.Value = _compounds[index];
                nameCell.Font.Bold = false;
                if (_numberColumn is { } numberColumnValue2)
                {
                    var numberCell = _worksheet.Cells[row, numberColumnValue2];
                    numberCell.NumberFormat = "0";
                    numberCell.HorizontalAlignment = HorizontalAlignment.Center;
                    // Q.Compound fetches the analyte's ISTD name into the label column of this
                    // row. VLOOKUP then searches the ISTD table from its name column to its number
                    // column; with columns 2 and 3 it returns column 2 of that range, the number.
                    // IFERROR shows an empty string when the name is not found.
                    if (_istdLookup is not null && _istdNamePathCell is not null)
                    {
                        var compoundRef = $"Q.Compound({_istdNamePathCell.Address(true, false, ReferenceStyle.A1, false, null)},{_sampleCell.Address(true, true, ReferenceStyle.A1, false, null)}#,{nameCell.Address(true, false, ReferenceStyle.A1, false, null)})";
                        _worksheet.Cells[row, _istdNamePathCell.Column].Formula2 = "=" + compoundRef;
                        var lookupRange = $"{_worksheet.Cells[_istdLookup.FirstDataRow, _istdLookup.NameColumn].Address(true, true, ReferenceStyle.A1, false, null)}:{_worksheet.Cells[_istdLookup.LastDataRow, _istdLookup.NumberColumn].Address(true, true, ReferenceStyle.A1, false, null)}";
                        var lookupColumns = _istdLookup.NumberColumn - _istdLookup.NameColumn + 1;
                        numberCell.Formula2 = $"=IFERROR(VLOOKUP({compoundRef},{lookupRange},{lookupColumns},FALSE),\"\")";
                    }
                    else
                    {
                        // Without an ISTD lookup the number is the 1-based row position.
                        numberCell.Value = index + 1;
                    }
                }

                for (var columnIndex = 0; columnIndex < _columns.Count; columnIndex++)
                {
                    var column = _columns[columnIndex];
                    var cell = _worksheet.Cells[row, column.Column];
                    cell.Formula2 = column.IsDeltaRt ? BuildDeltaRtFormula(nameCell, column.Column) : BuildCompoundFormula(column.Column, nameCell);
                    cell.ApplyStyle($"{column.Style}");
                    cell.HorizontalAlignment = column.Alignment;
                }
            }
        }

        /// <summary>
        /// The path cell is row-absolute so it always reads the field name, the sample cell is
        /// fully absolute with "#", and the name cell is column-absolute so each row reads its own
        /// compound.
        /// </summary>
        string BuildCompoundFormula(int fieldColumn, IRange nameCell) => $"=Q.Compound({_worksheet.Cells[_pathRow, fieldColumn].Address(true, false, ReferenceStyle.A1, false, null)},{_sampleCell.Address(true, true, ReferenceStyle.A1, false, null)}#,{nameCell.Address(false, true, ReferenceStyle.A1, false, null)})";

        string BuildDeltaRtFormula(IRange nameCell, int deltaRtColumn)
        {
            // Without a recorded Act RT column, the Delta RT column's own path cell is used for
            // both terms.
            var peakTimeColumn = _peakTimeColumn is { } value ? value : deltaRtColumn;
            var peakTimePath = _worksheet.Cells[_pathRow, peakTimeColumn].Address(true, false, ReferenceStyle.A1, false, null);
            var expectedRtPath = _worksheet.Cells[_pathRow, deltaRtColumn].Address(true, false, ReferenceStyle.A1, false, null);
            var samplePath = _sampleCell.Address(true, true, ReferenceStyle.A1, false, null);
            var namePath = nameCell.Address(false, true, ReferenceStyle.A1, false, null);

            // Delta RT is Act RT minus the corrected expected RT. Any error in either lookup shows
            // as an empty string.
            return $"=IFERROR(Q.Compound({peakTimePath},{samplePath}#,{namePath})-Q.Compound({expectedRtPath},{samplePath}#,{namePath}),\"\")";
        }
    }
}
