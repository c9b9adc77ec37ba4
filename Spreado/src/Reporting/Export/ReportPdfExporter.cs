/*
 * Writes the chosen sheets to a PDF file. It prepares the workbook like the Excel exporter,
 * converting dynamic arrays, baking plots, turning formulas into values and dropping other sheets,
 * but adds no protection, then saves as PDF and runs PostProcess.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO;
using Valrebex.Core.Infrastructure;
using GrapeCity.Wpf.SpreadSheet;

namespace Spreado.Reporting.Export;

sealed class ReportPdfExporter : ExporterBase
{
    public ReportPdfExporter(BelnoRex spread, string templateName, string outputFolder,
        IWorkbook bakeSourceWorkbook = null) : base(spread, templateName, outputFolder, bakeSourceWorkbook)
    {
    }

    public override string Extension => ".pdf";

    public override void Export(string name, string[] sheetNames, string additionalFolder, string command)
    {
        string fileName = GetFileName(name);
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
        if (!DeleteIfExist(name))
        {
            return;
        }

        var workbook = Spread.Workbook;
        // The formula and sheet helpers check for a null workbook themselves, so only the first
        // two calls are guarded here.
        if (workbook != null)
        {
            ConvertVisualDynamicArraysToFixed(sheetNames);
            BakeVisualPlots(sheetNames);
        }
        ConvertAllFormulasToValues(sheetNames);
        DeleteSheetsExcept(sheetNames);
        // The workbook is read again after the sheets are deleted, and a null workbook ends the
        // export before anything is saved.
        workbook = Spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        workbook.SaveAs(fileName, FileFormat.Pdf, null, null);
        PostProcess(fileName, additionalFolder, command);
    }
}
