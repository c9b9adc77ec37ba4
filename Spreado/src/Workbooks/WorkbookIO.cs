using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Infrastructure;

namespace Spreado.Workbooks;

/// <summary>
/// Saves and loads the workbook of a spreadsheet control as an .xlsx file.
/// </summary>
public static class WorkbookIO
{
    /// <summary>
    /// Writes to a temporary file beside the target and then moves it over the target, so a failed
    /// save leaves the previous file intact. Errors are logged, not thrown.
    /// </summary>
    public static void SaveSafe(BelnoRex spread, string path)
    {
        var workbook = spread?.Workbook;
        if (workbook is null || string.IsNullOrWhiteSpace(path))
            return;

        string fullPath = Path.GetFullPath(path);
        string partial = fullPath + ".saving";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
            using (var stream = File.Create(partial))
            {
                workbook.SaveAs(stream, FileFormat.OpenXMLWorkbook, null, null);
            }

            File.Move(partial, fullPath, overwrite: true);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex, "Saving workbook " + fullPath);
            try { File.Delete(partial); } catch { }
        }
    }

    /// <summary>
    /// Opens the file into the control; false when the file is missing or cannot be read.
    /// </summary>
    public static bool TryLoadSafe(BelnoRex spread, string path)
    {
        if (spread is null || string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return false;

        try
        {
            return spread.OpenExcel(path);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex, "Loading workbook " + path);
            return false;
        }
    }
}
