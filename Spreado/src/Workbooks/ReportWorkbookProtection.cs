using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Navigation;
using Valrebex.Core.Infrastructure;

namespace Spreado.Workbooks;

/// <summary>
/// The report view shows its workbook read-only: every sheet is protected against content edits,
/// while cells stay selectable for navigation and cells the template unlocked stay editable. The
/// designer and the save and load paths lift the protection.
/// </summary>
public static class ReportWorkbookProtection
{
    /// <summary>
    /// Content and shapes are locked; selecting cells is still allowed.
    /// </summary>
    internal const WorksheetLocks ViewLocks = WorksheetLocks.Content;

    /// <summary>
    /// While set (for the whole designer session), <see cref="Protect"/> leaves workbooks editable.
    /// </summary>
    public static bool SuppressViewProtection { get; set; }

    public static void Protect(BelnoRex? spread)
    {
        var workbook = spread?.Workbook;
        if (SuppressViewProtection || workbook is null)
            return;

        foreach (var worksheet in workbook.Worksheets)
        {
            if (!worksheet.ProtectContents)
                worksheet.Protect(ViewLocks, null);
        }
    }

    public static void Unprotect(BelnoRex? spread)
    {
        var workbook = spread?.Workbook;
        if (workbook is null)
            return;

        foreach (var worksheet in workbook.Worksheets)
        {
            if (!worksheet.ProtectContents)
                continue;

            try
            {
                worksheet.Unprotect(null);
            }
            catch (Exception ex)
            {
                // A sheet protected with a password of its own stays protected.
                Logging.Exception(ex, "Unprotecting sheet " + worksheet.Name);
            }
        }
    }

    /// <summary>
    /// A save lifts the protection; the view's workbook (the spread bound to the view scope) gets it
    /// back afterwards, the designer's does not.
    /// </summary>
    public static void ProtectAfterSaveIfViewMode(BelnoRex? spread)
    {
        if (spread is not null && CellNavigation.ResolveScope(spread) == CellNavigationScope.View)
            Protect(spread);
    }
}
