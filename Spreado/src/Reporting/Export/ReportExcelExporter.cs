/*
 * Writes the chosen sheets to a protected .xlsx file. The live workbook is prepared with the base
 * helpers, then every cell is locked, and each sheet and the workbook structure and windows are
 * protected with fresh GUID passwords. The file is then saved and PostProcess runs.
 */
using GrapeCity.Spreadsheet;
using Spreado.Workbooks;
using Valrebex.Core.Infrastructure;

namespace Spreado.Reporting.Export;

using GrapeCity.Wpf.SpreadSheet;

sealed class ReportExcelExporter : ExporterBase
{
    public ReportExcelExporter(BelnoRex spread, string templateName, string outputFolder,
        IWorkbook bakeSourceWorkbook = null) : base(spread, templateName, outputFolder, bakeSourceWorkbook)
    {
    }

    public override string Extension => ".xlsx";

    public override void Export(string name, string[] sheetNames, string additionalFolder, string command)
    {
        string fileName = GetFileName(name);
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
        if (!DeleteIfExist(name))
        {
            return;
        }

        // The order matters. Dynamic arrays are fixed and plots baked while formulas still exist,
        // because ConvertAllFormulasToValues removes them. Sheets outside sheetNames are dropped
        // last.
        ConvertVisualDynamicArraysToFixed(sheetNames);
        BakeVisualPlots(sheetNames);
        ConvertAllFormulasToValues(sheetNames);
        DeleteSheetsExcept(sheetNames);
        var workbook = Spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        foreach (var worksheet in workbook.Worksheets)
        {
            worksheet.Cells.Locked = true;
            // Each password is a new GUID that this method does not keep, and the workbook gets a
            // separate one.
            worksheet.Protect(
                WorksheetLocks.Content | WorksheetLocks.Selection,
                Guid.NewGuid().ToString());
        }

        workbook.Protect(WorkbookLocks.Structure | WorkbookLocks.Windows, Guid.NewGuid().ToString());
        WorkbookIO.SaveSafe(Spread, fileName);
        PostProcess(fileName, additionalFolder, command);
    }
}
