/*
 * Turns an add-sheet request into worksheet changes on the designer's workbook: a blank sheet, the
 * sample and key review templates, and sheets copied from another workbook's cache file in the
 * same batch. The listing helpers supply the dialog with workbook names and visible sheet names.
 * HasWork gates both the dialog's Add button and Apply. Apply makes its additions inside one
 * RunInWorkbookUpdate call in a fixed order, then recalculates the Valrebex formulas and marks the
 * document changed once for the whole request.
 */
using Valrebex.Core.Configuration;
using Spreado.Functions.Registration;
using Spreado.Reporting.Import;
using Spreado.Workbooks;
using Valrebex.WPF.Views.Report.Templates;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 新增工作表的執行邏輯（空白/2 個模板/從其他已開活頁簿複製）
/// </summary>
internal static class SpreadDesignerAddSheet
{
    /// <summary>
    /// 檢閱樣本的顯示名稱
    /// </summary>
    internal const string ReviewSampleLabel = "Review Sample";

    /// <summary>
    /// 檢閱樣本Key的顯示名稱
    /// </summary>
    internal const string ReviewSampleKeyLabel = "Review Sample Key";

    /// <summary>
    /// 空白工作表的基準名稱（重複時交由 GetUniqueSheetName 編號）
    /// </summary>
    internal const string BlankSheetBaseName = "Sheet1";

    /// <summary>
    /// 是否有勾選任何要加入的項目
    /// </summary>
    internal static bool HasWork(SpreadDesignerAddSheetRequest request)
    {
        // A source workbook with no sheets selected does not count as work on its own, because
        // HasTemplateCopy needs both a name and at least one sheet.
        return request.AddBlank || request.AddReviewSample || request.AddReviewSampleKey || HasTemplateCopy(request);
    }

    /// <summary>
    /// 是否有需要從工作簿快取載入的複製項目
    /// </summary>
    internal static bool HasTemplateCopy(SpreadDesignerAddSheetRequest request)
    {
        // Either part missing yields false, so a workbook name alone, or selected sheets with a
        // blank workbook name, makes Apply skip the copy step.
        return !string.IsNullOrWhiteSpace(request.SourceWorkbookName) && request.SourceSheetNames.Count > 0;
    }

    /// <summary>
    /// 目前活頁簿以外、批次內的活頁簿名稱
    /// </summary>
    internal static IReadOnlyList<string> ListOtherWorkbookNames(SpreadDesignerContext context)
    {
        // The comparison ignores letter case, so a catalog entry such as "REPORT" is left out when
        // the open workbook is "Report".
        string current = context.OwnerView.CurrentWorkbookName;
        return [.. MethodWorkbookCatalog.ListWorkbookNames(context.BatchFilePath)
            .Where(name => !string.Equals(name, current, StringComparison.OrdinalIgnoreCase))];
    }

    /// <summary>
    /// 來源活頁簿工作簿快取中可見工作表的名稱
    /// </summary>
    internal static IReadOnlyList<string> ListTemplateSheetNames(string batchFilePath, string workbookName)
    {
        // A blank path or name returns an empty list without touching the file system, which
        // leaves the dialog's sheet list empty.
        if (string.IsNullOrWhiteSpace(batchFilePath) || string.IsNullOrWhiteSpace(workbookName))
        {
            return [];
        }

        // Sheet names come from the cache file derived from the batch path and the workbook name,
        // not from a workbook open in the designer.
        return WorkbookSheetImporter.ListVisibleSheetNames(
            BatchReportPaths.GetWorkbookCachePath(batchFilePath, workbookName));
    }

    /// <summary>
    /// 依需求新增工作表
    /// </summary>
    internal static void Apply(SpreadDesignerContext context, SpreadDesignerAddSheetRequest request)
    {
        // An empty request or a context without a workbook leaves everything untouched, including
        // recalculation and the document-changed mark.
        if (!HasWork(request) || context.Workbook is not { } workbook)
        {
            return;
        }

        // The order is blank sheet, sample template, key template, then copies. A copied sheet
        // whose name collides with one added just before it is therefore renamed by the import's
        // Rename policy.
        context.RunInWorkbookUpdate(() =>
        {
            if (request.AddBlank)
            {
                AddBlankSheet(workbook);
            }

            if (request.AddReviewSample)
            {
                SampleReviewTemplateBuilder.AddSheet(context.DesignSpread, replaceExisting: false);
            }

            if (request.AddReviewSampleKey)
            {
                KeyReviewTemplateBuilder.AddSheet(context.DesignSpread, replaceExisting: false);
            }

            if (HasTemplateCopy(request))
            {
                CopyFromTemplate(context, request.SourceWorkbookName, request.SourceSheetNames);
            }
        });

        // These run after the update block closes and only when the request had work. This is
        // where the document is marked changed for the add-sheet command.
        context.OwnerView.RecalculateValrebexFormulas();
        context.MarkDocumentChanged();
    }

    /// <summary>
    /// 新增一張空白工作表（名稱重複時自動編號）
    /// </summary>
    private static void AddBlankSheet(GrapeCity.Spreadsheet.IWorkbook workbook)
    {
        // Passing the current sheet names keeps the new name from duplicating an existing sheet;
        // the numbering scheme itself is left to GetUniqueSheetName.
        string sheetName = WorkbookSheetImporter.GetUniqueSheetName(
            BlankSheetBaseName,
            workbook.Worksheets.Select(worksheet => worksheet.Name));

        workbook.Worksheets.Add(sheetName);
    }

    /// <summary>
    /// 從來源活頁簿的工作簿快取複製選定的工作表（依名稱衝突編號）
    /// </summary>
    private static void CopyFromTemplate(
        SpreadDesignerContext context,
        string sourceWorkbookName,
        IReadOnlyList<string> sheetNames)
    {
        // Without a batch path the cache path cannot be derived, so the copy is skipped silently,
        // as it is when there is no target workbook.
        if (string.IsNullOrWhiteSpace(context.BatchFilePath) || context.Workbook is null)
        {
            return;
        }

        string cachePath = BatchReportPaths.GetWorkbookCachePath(
            context.BatchFilePath,
            sourceWorkbookName);

        // The cache file is loaded into a separate spreadsheet control, so the designer's workbook
        // is untouched until ImportSheets copies the chosen sheets across.
        GrapeCity.Wpf.SpreadSheet.BelnoRex templateSpread = new();
        // The Valrebex functions are registered before loading so that formulas in the cached
        // workbook can resolve them.
        FunctionRegistration.RegisterValrebexFunctions(templateSpread);
        // A failed load or an empty workbook ends the copy with nothing imported and nothing
        // reported to Apply, while the request's other additions still take effect.
        if (!WorkbookIO.TryLoadSafe(templateSpread, cachePath) || templateSpread.Workbook is null)
        {
            return;
        }

        // Rename keeps existing sheets and gives incoming sheets new names when they collide.
        WorkbookSheetImporter.ImportSheets(
            context.Workbook,
            templateSpread.Workbook,
            SheetImportConflictPolicy.Rename,
            sheetNames);
    }
}
