/*
 * Whenever a workbook is created during import, registers the owning BelnoRex control's function
 * resolver with that workbook's formula engine, so imported formulas can resolve the control's
 * functions.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
	internal sealed class WpfImportContext : ImportContext
	{
		private BelnoRex _spreadSheet;

		public WpfImportContext(BelnoRex spreadSheet) : base(null, null)
		{
			_spreadSheet = spreadSheet;
		}

		protected override Workbook CreateImportingWorkbook(WorkbookSet workbookSet, string workbookName, bool legacy)
		{
			var workbook = base.CreateImportingWorkbook(workbookSet, workbookName, legacy);
			workbook.FormulaEngine.AddResolver(_spreadSheet._functionResolver);
			return workbook;
		}
	}
}
