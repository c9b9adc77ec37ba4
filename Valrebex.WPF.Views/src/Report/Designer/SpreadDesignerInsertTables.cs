using System.Collections.Generic;
using GrapeCity.Spreadsheet;
using Spreado.Design;
using Valrebex.Core.Enums;
using Valrebex.WPF.Views.Report.Templates;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// The designer's "Insert tables" blocks. Each block is written at the active cell of the active
/// sheet (the review templates keep their own places) and reads its values through the Q.*
/// functions, so it follows the current batch, sample and analyte.
/// </summary>
internal static class SpreadDesignerInsertTables
{
    private const double PlotRowHeight = 220;
    private const int PlotColumnSpan = 4;

    internal static void InsertBatchHeader(SpreadDesignerContext context)
    {
        if (!TryGetAnchor(context, out IWorksheet worksheet, out int row, out int column))
            return;

        StyleHeaderCell(worksheet.Cells[row, column], "Batch");
        AddField(worksheet, row + 1, column, "Name", "=Q.Batch(\"Name\")", StarterTableStyle.Default);
        AddField(worksheet, row + 2, column, "Path", "=Q.Batch(\"DataPath\")", StarterTableStyle.Default);
        AddField(worksheet, row + 3, column, "Saved", "=Q.Batch(\"LastSaved\")", StarterTableStyle.DateTime);
    }

    /// <summary>
    /// Samples spill down the first column and analytes across the header row; the matrix formula
    /// reads both spills.
    /// </summary>
    internal static void InsertMatrixTable(SpreadDesignerContext context)
    {
        if (!TryGetAnchor(context, out IWorksheet worksheet, out int row, out int column))
            return;

        StyleHeaderCell(worksheet.Cells[row, column], "Sample");
        IRange samples = worksheet.Cells[row + 1, column];
        samples.Formula2 = "=Q.Samples()";
        IRange analytes = worksheet.Cells[row, column + 1];
        analytes.Formula2 = "=TRANSPOSE(Q.Analytes())";
        analytes.Font.Bold = true;
        IRange values = worksheet.Cells[row + 1, column + 1];
        values.Formula2 = $"=Q.Compound(\"Result.FinalConcentration\",{Absolute(samples)}#,{Absolute(analytes)}#)";
        values.ApplyStyle($"{StarterTableStyle.Concentration}");
    }

    internal static void InsertSampleHeader(SpreadDesignerContext context)
    {
        if (TryGetAnchor(context, out IWorksheet worksheet, out _, out _))
            SampleReviewTemplateBuilder.InsertSampleHeaderAt(worksheet);
    }

    /// <summary>
    /// Adds a Sample Review sheet; an existing one keeps its content and the new sheet gets the
    /// next free name.
    /// </summary>
    internal static void InsertSampleReviewReport(SpreadDesignerContext context)
    {
        if (context.Workbook != null)
            SampleReviewTemplateBuilder.AddSheet(context.DesignSpread, replaceExisting: false);
    }

    /// <summary>
    /// The ISTD table starts at the active row; the analyte table follows it.
    /// </summary>
    internal static void InsertSampleCompoundTable(SpreadDesignerContext context)
    {
        if (TryGetAnchor(context, out IWorksheet worksheet, out int row, out _))
            SampleReviewTemplateBuilder.InsertCompoundTableAt(worksheet, row);
    }

    internal static void InsertSamplePeakGraphics(SpreadDesignerContext context) =>
        InsertPlots(context, "=Q.CurrentSample", DesignData.GetCompoundNames(),
            (anchor, item) => $"=Q.VCompound({anchor},{item})");

    /// <summary>
    /// Internal standards and surrogates have no curve of their own, so only targets are listed.
    /// </summary>
    internal static void InsertSampleCalibrationGraphics(SpreadDesignerContext context) =>
        InsertPlots(context, "=Q.CurrentSample", DesignData.GetCompoundNames(AnalyteType.Target),
            (anchor, item) => $"=Q.VCalibration({anchor},{item})");

    internal static void InsertCompoundHeader(SpreadDesignerContext context)
    {
        if (!TryGetAnchor(context, out IWorksheet worksheet, out int row, out int column))
            return;

        AddField(worksheet, row, column, "Analyte", "=Q.CurrentCompound", StarterTableStyle.Default);
        string compound = Absolute(worksheet.Cells[row, column + 1]);
        AddField(worksheet, row + 1, column, "Code", $"=Q.Compound(\"Analyte.Code\",Q.CurrentSample,{compound})", StarterTableStyle.Default);
        AddField(worksheet, row + 2, column, "Units", $"=Q.Compound(\"Analyte.Units\",Q.CurrentSample,{compound})", StarterTableStyle.Default);
        AddField(worksheet, row + 3, column, "Exp RT", $"=Q.Compound(\"CorrectedExpectedRetentionTime\",Q.CurrentSample,{compound})", StarterTableStyle.RetentionTime);
    }

    /// <summary>
    /// One row per batch sample, in batch order, with the current analyte's values.
    /// </summary>
    internal static void InsertCompoundSampleTable(SpreadDesignerContext context)
    {
        if (!TryGetAnchor(context, out IWorksheet worksheet, out int row, out int column))
            return;

        IRange compoundCell = worksheet.Cells[row, column];
        compoundCell.Formula2 = "=Q.CurrentCompound";
        compoundCell.Font.Bold = true;
        (string Field, string Header, StarterTableStyle Style)[] columns =
        [
            ("Peak.ActRt", "Act RT", StarterTableStyle.RetentionTime),
            ("Peak.Response", "Response", StarterTableStyle.Response),
            ("Result.FinalConcentration", "Final Conc", StarterTableStyle.Concentration)
        ];
        StyleHeaderCell(worksheet.Cells[row + 1, column], "Sample");
        for (int c = 0; c < columns.Length; c++)
            StyleHeaderCell(worksheet.Cells[row + 1, column + 1 + c], columns[c].Header);

        IReadOnlyList<string> samples = DesignData.GetBatchSamplePaths();
        for (int s = 0; s < samples.Count; s++)
        {
            IRange sampleCell = worksheet.Cells[row + 2 + s, column];
            sampleCell.Value = samples[s];
            for (int c = 0; c < columns.Length; c++)
            {
                IRange cell = worksheet.Cells[row + 2 + s, column + 1 + c];
                cell.Formula2 = $"=Q.Compound(\"{columns[c].Field}\",{Absolute(sampleCell)},{Absolute(compoundCell)})";
                cell.ApplyStyle($"{columns[c].Style}");
            }
        }
    }

    internal static void InsertCompoundPeakGraphics(SpreadDesignerContext context) =>
        InsertPlots(context, "=Q.CurrentCompound", DesignData.GetBatchSamplePaths(),
            (anchor, item) => $"=Q.VCompound({item},{anchor})");

    internal static void InsertKeyReviewReport(SpreadDesignerContext context)
    {
        if (TryGetAnchor(context, out IWorksheet worksheet, out _, out _))
            KeyReviewTemplateBuilder.InsertAt(worksheet);
    }

    /// <summary>
    /// Writes the anchor formula (current sample or analyte) at the active cell, then for each item
    /// a name row and a tall plot row below it; the plot formula gets both addresses.
    /// </summary>
    private static void InsertPlots(
        SpreadDesignerContext context,
        string anchorFormula,
        IReadOnlyList<string> items,
        System.Func<string, string, string> plotFormula)
    {
        if (!TryGetAnchor(context, out IWorksheet worksheet, out int row, out int column))
            return;

        IRange anchor = worksheet.Cells[row, column];
        anchor.Formula2 = anchorFormula;
        anchor.Font.Bold = true;
        for (int i = 0; i < items.Count; i++)
        {
            IRange nameCell = worksheet.Cells[row + 1 + 2 * i, column];
            StyleHeaderCell(nameCell, items[i]);
            int plotRow = row + 2 + 2 * i;
            worksheet.Rows[plotRow].RowHeight = PlotRowHeight;
            IRange plot = worksheet.Cells[plotRow, column];
            plot.Resize(1, PlotColumnSpan).Merge(true, true, false);
            plot.Formula2 = plotFormula(Absolute(anchor), Absolute(nameCell));
        }
    }

    private static bool TryGetAnchor(SpreadDesignerContext context, out IWorksheet worksheet, out int row, out int column)
    {
        worksheet = context.ActiveSheet!;
        row = 0;
        column = 0;
        if (worksheet == null || context.Workbook == null)
            return false;

        if (worksheet.ActiveCell is { } active)
        {
            row = active.Row;
            column = active.Column;
        }

        StarterTableHelper.AddStyles(context.Workbook);
        return true;
    }

    private static void AddField(IWorksheet worksheet, int row, int column, string header, string formula, StarterTableStyle style)
    {
        StyleHeaderCell(worksheet.Cells[row, column], header);
        IRange cell = worksheet.Cells[row, column + 1];
        cell.Formula2 = formula;
        cell.ApplyStyle($"{style}");
    }

    private static void StyleHeaderCell(IRange cell, string text)
    {
        cell.Value = text;
        cell.Font.Bold = true;
    }

    private static string Absolute(IRange cell) => cell.Address(true, true, ReferenceStyle.A1, false, null);
}
