/*
 * Prepares the live workbook held by Spread and writes it out as a report file. Each derived
 * exporter supplies the extension and an Export method, and calls the protected helpers here in
 * its own order. The helpers change that workbook in place. Dynamic-array formulas that mention
 * "Q.V" become fixed-size array formulas, and cells holding visualization data become rendered
 * plot pictures. Formulas on the chosen sheets become values, and every other sheet is deleted.
 * GetFileName and DeleteIfExist build and clear the target path, then PostProcess copies, runs a
 * command on, prints or opens the written file.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using CellReference = GrapeCity.Spreadsheet.CellReference;
using Spreado.Design;
using GrapeCity.Spreadsheet.IO;
using GrapeCity.Spreadsheet.IO.OpenXml;
using Spreado.Plots;
using Spreado.Visual;
using Valrebex.Core.Infrastructure;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Workbooks;
using Valrebex.Core;

namespace Spreado.Reporting.Export;

abstract class ExporterBase
{
    /// <summary>
    /// Matches an optional quoted sheet prefix such as 'Sheet 1'!, then a cell address with
    /// optional $ anchors, one to four letters and one to five digits, and finally a '#' spill
    /// marker. Case is ignored, so "'Sheet 1'!$B$3#" and "c7#" both match.
    /// </summary>
    private static readonly Regex DynamicReference = new("('.*?'!){0,1}\\${0,1}[A-Z]{1,4}\\${0,1}[0-9]{1,5}#", RegexOptions.IgnoreCase);

    public abstract string Extension { get; }

    /// <summary>
    /// In the derived classes shown, name gives the base file name and sheetNames the sheets to
    /// keep. additionalFolder and command are handed on to PostProcess.
    /// </summary>
    public abstract void Export(string name, string[] sheetNames, string additionalFolder, string command);

    public bool OpenFolder { get; set; } = true;

    protected ExporterBase(BelnoRex spread, string templateName, string outputFolder,
        IWorkbook bakeSourceWorkbook = null)
    {
        Spread = spread;
        TemplateName = templateName;
        OutputFolder = outputFolder;
        BakeSourceWorkbook = bakeSourceWorkbook;
    }

    protected BelnoRex Spread { get; }

    /// <summary>
    /// Second workbook that TryGetVisualizationDataForBake falls back to when a live cell has no
    /// visualization data. It may be null.
    /// </summary>
    protected IWorkbook BakeSourceWorkbook { get; }

    protected string TemplateName { get; }

    protected string OutputFolder { get; }

    public bool PrintFile { get; set; }

    public bool OpenFile { get; set; }

    internal string GetOutputFolder()
    {
        return OutputFolder;
    }

    protected string GetFileName(string name)
    {
        // For example, name "Q1/Report" with PrintFile set and Extension ".pdf" gives
        // "Q1_Report-print.pdf" inside OutputFolder.
        var fileName = ReplaceInvalidFileNameCharacters(name) + (PrintFile ? "-print" : string.Empty) + Extension;
        return Path.Combine(OutputFolder, fileName);
    }

    protected static string ReplaceInvalidFileNameCharacters(string name)
    {
        // Splitting on every invalid character and joining with "_" replaces each such character
        // with one underscore, so "a:?b" becomes "a__b".
        return string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Returns true when no file is left at the target path, either because none existed or because
    /// it was deleted. If the delete throws, it logs, shows a message box and returns false, and
    /// the Export methods stop on false.
    /// </summary>
    public bool DeleteIfExist(string name)
    {
        var fileName = GetFileName(name);
        try
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            return true;
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
            MessageBox.Show("Unable to create\n" + fileName + "\nIs the file open in another application?",
                "Valrebex", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    public bool DeleteIfExist(IEnumerable<string> names)
    {
        // All stops at the first false, so later names are not tried. An empty sequence gives
        // true.
        return names.All(DeleteIfExist);
    }

    protected void DeleteSheetsExcept(params string[] keepSheetNames)
    {
        var workbook = Spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        // The list is built before any deletion, so the Worksheets collection is not changed while
        // it is being enumerated. Names are matched case-sensitively. If no names are given, every
        // sheet is selected for deletion.
        var sheetsToDelete = workbook.Worksheets
            .Where(sheet => !keepSheetNames.Contains(sheet.Name))
            .ToList();

        foreach (var sheet in sheetsToDelete)
        {
            sheet.Delete();
        }
    }

    protected void ConvertAllFormulasToValues(params string[] sheetNames)
    {
        var workbook = Spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        // Recalculating first makes the copied values reflect the current formulas.
        workbook.Calculate();
        // The snapshot list keeps the loop stable while copies are inserted at index 0 and removed
        // again.
        var worksheets = workbook.Worksheets.ToList();
        for (var i = 0; i < worksheets.Count; i++)
        {
            var worksheet = worksheets[i];
            if (!sheetNames.Contains(worksheet.Name))
            {
                continue;
            }

            // The sheet is copied to index 0. Only that copy's values are pasted back over the
            // original cells, which replaces the formulas with their results, and then the
            // temporary copy is deleted.
            worksheet.Copy(0);
            workbook.Worksheets[0].Cells.Copy(worksheet.Cells, ManipulationOptions.ValuesOnly);
            workbook.Worksheets[0].Delete();
        }
    }

    protected void ConvertVisualDynamicArraysToFixed(params string[] sheetNames)
    {
        var workbook = Spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        foreach (var worksheet in workbook.Worksheets)
        {
            if (!sheetNames.Contains(worksheet.Name))
            {
                continue;
            }

            var usedRange = worksheet.UsedRange;
            if (usedRange == null)
            {
                continue;
            }

            for (var row = usedRange.Row; row <= usedRange.Row2; row++)
            {
                for (var col = usedRange.Column; col <= usedRange.Column2; col++)
                {
                    var cell = worksheet.Cells[row, col];
                    var formula = cell.Formula ?? string.Empty;
                    var upperFormula = formula.ToUpperInvariant();
                    // Only formulas that both spill-reference with '#' and contain "Q.V" are
                    // rewritten; the check ignores case.
                    if (!upperFormula.Contains('#') || !upperFormula.Contains("Q.V"))
                    {
                        continue;
                    }

                    ConvertDynamicArrayToFixed(worksheet, cell, formula);
                }
            }
        }
    }

    /// <summary>
    /// Each spill reference such as B3# is evaluated to find the range it currently covers and is
    /// replaced by that range's address. The search repeats until no spill reference is left. The
    /// rewritten formula is then evaluated at the cell to size its result and written as an array
    /// formula over that many rows and columns. A 4×1 result at C2, for example, fills C2:C5.
    /// </summary>
    private void ConvertDynamicArrayToFixed(IWorksheet worksheet, IRange cell, string formula)
    {
        var engine = Spread.Workbook?.WorkbookSet?.CalculationEngine;
        if (engine == null)
        {
            return;
        }

        var context = engine.EvaluationContext;
        var match = DynamicReference.Match(formula);
        while (match.Success)
        {
            var value = engine.Evaluate(match.Value, worksheet, CellReference.Empty);
            var reference = value.GetReference(context);
            var fixedReference = worksheet.Range(reference);
            // Replace swaps every occurrence of the matched text, so the next Match finds a
            // different reference or none, and the loop ends.
            formula = formula.Replace(match.Value, fixedReference.Address());
            match = DynamicReference.Match(formula);
        }

        if (string.IsNullOrWhiteSpace(formula))
        {
            return;
        }

        var formulaResult = engine.Evaluate(formula, worksheet, new CellReference(cell.Row, cell.Column));
        // The floor of 1 makes a scalar or empty result still cover the anchor cell itself.
        int rowCount = Math.Max(1, formulaResult.GetRowCount(context));
        var columnCount = Math.Max(1, formulaResult.GetColumnCount(context));
        worksheet.Cells[
            cell.Row,
            cell.Column,
            cell.Row + rowCount - 1,
            cell.Column + columnCount - 1].FormulaArray = formula;
    }

    /// <summary>
    /// Runs up to four steps in order: copy the file into additionalFolder, overwriting any file of
    /// the same name; run command with the path; print; open. Each step's exception is logged, and
    /// the steps after it still run.
    /// </summary>
    public void PostProcess(string path, string additionalFolder, string command)
    {
        if (!string.IsNullOrWhiteSpace(additionalFolder))
        {
            try
            {
                Directory.CreateDirectory(additionalFolder);
                var copyPath = Path.Combine(additionalFolder, Path.GetFileName(path));
                if (File.Exists(copyPath))
                {
                    File.Delete(copyPath);
                }

                File.Copy(path, copyPath);
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }

        if (!string.IsNullOrWhiteSpace(command))
        {
            try
            {
                // The path is quoted so that a path containing spaces reaches the command as one
                // argument.
                Process.Start(new ProcessStartInfo(command, $"\"{path}\"")
                {
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }

        if (PrintFile)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path)
                {
                    Verb = "Print",
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }

        if (OpenFile)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path)
                {
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }
    }

    /// <summary>
    /// VSampleWorkbookSettings are loaded from the workbook first, and any failure there is
    /// ignored. Sheets are found by case-insensitive name and missing names are skipped. An
    /// exception on one sheet is logged and the remaining sheets are still baked.
    /// </summary>
    protected void BakeVisualPlots(params string[] sheetNames)
    {
        var workbook = Spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        try
        {
            VSampleWorkbookSettings.Load(workbook);
        }
        catch
        {
        }

        foreach (var sheetName in sheetNames)
        {
            var sheet = workbook.Worksheets.FirstOrDefault(
                ws => string.Equals(ws.Name, sheetName, StringComparison.OrdinalIgnoreCase));
            if (sheet == null)
            {
                continue;
            }

            try
            {
                BakeVisualsOnSheet(sheet);
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }
    }

    /// <summary>
    /// Checks the live sheet first. It then checks the sheet of the same name, matched
    /// case-insensitively, in BakeSourceWorkbook at the same row and column. It returns false if
    /// neither has data.
    /// </summary>
    protected virtual bool TryGetVisualizationDataForBake(
        IWorksheet sheet, int row, int column, out VisualizationData data)
    {
        if (VisualCellValues.TryGetVisualizationData(sheet, row, column, out data))
        {
            return true;
        }

        if (BakeSourceWorkbook == null)
        {
            return false;
        }

        var templateSheet = BakeSourceWorkbook.Worksheets.FirstOrDefault(
            ws => string.Equals(ws.Name, sheet.Name, StringComparison.OrdinalIgnoreCase));
        return templateSheet != null && VisualCellValues.TryGetVisualizationData(templateSheet, row, column, out data);
    }

    private void BakeVisualsOnSheet(IWorksheet sheet)
    {
        var used = sheet.UsedRange;
        if (used == null)
        {
            return;
        }

        // All anchors are gathered in a full scan before any picture is embedded, so no cells are
        // cleared in the middle of the scan.
        var anchors = new List<(int Row, int Column, VisualizationData Data, int RowSpan, int ColSpan)>();
        for (var row = used.Row; row <= used.Row2; row++)
        {
            for (var col = used.Column; col <= used.Column2; col++)
            {
                if (!TryGetVisualizationDataForBake(sheet, row, col, out var data))
                {
                    continue;
                }

                var cell = sheet.Cells[row, col];
                // A cell that is not merged stands for itself as a 1×1 area. Within a merge, only
                // its top-left cell becomes an anchor, which gives one picture per merged area.
                var area = cell.MergeArea ?? cell;
                if (area.Row != row || area.Column != col)
                {
                    continue;
                }

                var rowSpan = area.Row2 - area.Row + 1;
                var colSpan = area.Column2 - area.Column + 1;
                anchors.Add((row, col, data, rowSpan, colSpan));
            }
        }

        foreach (var anchor in anchors)
        {
            try
            {
                EmbedPlotPicture(sheet, anchor.Row, anchor.Column, anchor.Data, anchor.RowSpan, anchor.ColSpan);
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }
    }

    private void EmbedPlotPicture(
        IWorksheet sheet,
        int row,
        int col,
        VisualizationData data,
        int rowSpan,
        int colSpan)
    {
        // Size comes from the summed row heights and column widths of the span. A height under 10
        // falls back to 120, and a width under 20 becomes 2.5 × height. For example, a narrow
        // column with height 120 gives width 300.
        double height = 0;
        for (var r = 0; r < rowSpan; r++)
        {
            height += sheet.Rows[row + r].Height;
        }

        if (height < 10)
        {
            height = 120;
        }

        double width = 0;
        for (var c = 0; c < colSpan; c++)
        {
            width += sheet.Columns[col + c].Width;
        }

        if (width < 20)
        {
            width = height * 2.5;
        }

        // The render size is rounded and kept to at least 40 by 20. The picture itself later
        // receives the unrounded width and height.
        var w = Math.Max(40, (int)Math.Round(width));
        var h = Math.Max(20, (int)Math.Round(height));
        var png = PlotHost.TryRenderVisualizationPng(data, w, h, 2f);
        // Leaving when nothing was rendered happens before the clear, so the cell keeps its
        // content.
        if (png == null || png.Length == 0)
        {
            return;
        }

        var anchor = sheet.Cells[row, col];
        // Values, formulas and format are cleared so that the picture takes the cell's place.
        anchor.Clear(ManipulationOptions.Values | ManipulationOptions.Formulas | ManipulationOptions.Format);
        var picture = anchor.InsertPictureInCell(new MemoryStream(png));
        if (picture == null)
        {
            return;
        }

        picture.Sizing = SizingMode.DontMoveOrSize;
        picture.Width = width;
        picture.Height = height;
        picture.AlternateText = "Plot";
    }
}
