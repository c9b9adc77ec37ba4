/*
 * Immutable positional record bundling three add-options with a source workbook name and
 * sheet-name list.
 */
using System.Collections.Generic;

namespace Valrebex.WPF.Views.Report.Designer {
    internal sealed record SpreadDesignerAddSheetRequest(bool AddBlank, bool AddReviewSample, bool AddReviewSampleKey, string SourceWorkbookName, IReadOnlyList<string> SourceSheetNames);
}
