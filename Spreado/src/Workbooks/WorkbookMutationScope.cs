using GrapeCity.Spreadsheet;

namespace Spreado.Workbooks;

/// <summary>
/// Program edits of a workbook that the view may have protected (settings sheet, selection names):
/// the sheets the view protected are unprotected for the edit and protected again afterwards.
/// </summary>
public static class WorkbookMutationScope
{
    public static void Run(IWorkbook workbook, Action action)
    {
        ArgumentNullException.ThrowIfNull(workbook);
        ArgumentNullException.ThrowIfNull(action);

        var protectedSheets = workbook.Worksheets
            .Where(worksheet => worksheet.ProtectContents)
            .ToList();
        foreach (var sheet in protectedSheets)
            sheet.Unprotect(null);

        try
        {
            action();
        }
        finally
        {
            foreach (var sheet in protectedSheets)
            {
                if (!sheet.ProtectContents)
                    sheet.Protect(ReportWorkbookProtection.ViewLocks, null);
            }
        }
    }
}
