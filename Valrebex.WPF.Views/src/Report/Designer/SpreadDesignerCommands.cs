/*
 * Command classes for the designer, each forwarding Execute with the shared context to one dialog
 * or one SpreadDesignerOperations method. Commands that only open a dialog turn off both the wait
 * cursor and document-changed marking. Run, report and export commands turn off only the marking.
 * ImportSheetsCommand turns off only the wait cursor and leaves MarksDocumentChanged as the base
 * class sets it.
 */
namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 定義匯入(設定)指令
/// </summary>
internal sealed class DefineImportCommand : SpreadDesignerCommand
{
    internal DefineImportCommand()
    {
        // Both flags are off because Execute only opens a dialog; any change to the workbook is
        // made through that dialog.
        UseWaitCursor = false;
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 開啟匯入設定對話視窗
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        // The dialog's result is not used here.
        SpreadDesignerDefineImportDialog.Show(context);
    }
}

/// <summary>
/// 執行匯入指令
/// </summary>
internal sealed class RunImportCommand : SpreadDesignerCommand
{
    internal RunImportCommand()
    {
        // The wait cursor keeps its base setting while the import runs; only document-changed
        // marking is turned off.
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 執行已定義的匯入
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        // Whether the import succeeded is not checked, so a failed attempt ends the command the
        // same way as a successful one.
        SpreadDesignerOperations.TryDefinedImport(context);
    }
}

/// <summary>
/// 定義報表(設定)指令
/// </summary>
internal sealed class DefineReportCommand : SpreadDesignerCommand
{
    internal DefineReportCommand()
    {
        UseWaitCursor = false;
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 開啟報表設定對話視窗
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerDefineReportDialog.Show(context);
    }
}

/// <summary>
/// 執行報表指令
/// </summary>
internal sealed class RunReportCommand : SpreadDesignerCommand
{
    internal RunReportCommand()
    {
        // Running a report is treated as not changing the designer document.
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 執行已定義的報表
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerOperations.TryDefinedReport(context);
    }
}

/// <summary>
/// 定義匯出(設定)指令
/// </summary>
internal sealed class DefineExportCommand : SpreadDesignerCommand
{
    internal DefineExportCommand()
    {
        UseWaitCursor = false;
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 開啟匯出設定對話視窗
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerDefineExportDialog.Show(context);
    }
}

/// <summary>
/// 執行匯出指令
/// </summary>
internal sealed class RunExportCommand : SpreadDesignerCommand
{
    internal RunExportCommand()
    {
        // Exporting is treated as not changing the designer document.
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 執行已定義的匯出
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerOperations.TryDefinedExport(context);
    }
}

/// <summary>
/// 報表目前工作表(PDF)指令
/// </summary>
internal sealed class ReportPdfCurrentSheetCommand : SpreadDesignerCommand
{
    internal ReportPdfCurrentSheetCommand()
    {
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 以目前工作表產生 PDF 報表
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        // pdf: true selects PDF output; the Excel command below passes false to the same method.
        SpreadDesignerOperations.ReportCurrentSheet(context, pdf: true);
    }
}

/// <summary>
/// 報表目前工作表(Excel)指令
/// </summary>
internal sealed class ReportExcelCurrentSheetCommand : SpreadDesignerCommand
{
    internal ReportExcelCurrentSheetCommand()
    {
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 以目前工作表產生 Excel 報表
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerOperations.ReportCurrentSheet(context, pdf: false);
    }
}

/// <summary>
/// 匯入工作表指令
/// </summary>
internal sealed class ImportSheetsCommand : SpreadDesignerCommand
{
    internal ImportSheetsCommand()
    {
        // Unlike every other command here, this constructor does not set MarksDocumentChanged to
        // false.
        UseWaitCursor = false;
    }

    /// <summary>
    /// 從檔案匯入工作表
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        SpreadDesignerOperations.ImportSheetsFromFile(context);
    }
}

/// <summary>
/// 新增工作表指令
/// </summary>
internal sealed class AddSheetCommand : SpreadDesignerCommand
{
    internal AddSheetCommand()
    {
        UseWaitCursor = false;
        // Marking is off because SpreadDesignerAddSheet.Apply marks the document changed itself
        // when sheets are added, and cancelling the dialog changes nothing.
        MarksDocumentChanged = false;
    }

    /// <summary>
    /// 開啟新增工作表對話視窗(空白/2 個模板/複製其他活頁簿)
    /// </summary>
    internal override void Execute(SpreadDesignerContext context)
    {
        // The dialog's true or false result is ignored.
        SpreadDesignerAddSheetDialog.Show(context);
    }
}
