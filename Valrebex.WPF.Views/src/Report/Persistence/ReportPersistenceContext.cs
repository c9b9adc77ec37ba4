/*
 * Bundles what saving a report needs, and works out whether saving is possible and which workbook
 * name to use.
 */
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views.Report.Persistence;

public readonly record struct ReportPersistenceContext(
	ReportDocumentSource Source,
	string ViewUserName,
	string MethodPathAndName,
	string WorkbookName
)
{
	/// <summary>
	/// True only when the current batch has a non-blank file path; a null batch or batch info gives
	/// false.
	/// </summary>
	internal bool CanPersist => !string.IsNullOrWhiteSpace(ApplicationContext.Batch?.BatchInfo?.FilePath);
	/// <summary>
	/// Blank names fall back to "Report"; others are trimmed, so " Q1 " becomes "Q1".
	/// </summary>
	internal string NormalizedWorkbookName =>
		string.IsNullOrWhiteSpace(WorkbookName) ? "Report" : WorkbookName.Trim();
}
