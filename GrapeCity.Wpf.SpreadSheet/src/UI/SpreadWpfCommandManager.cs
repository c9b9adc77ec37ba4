/*
 * Runs commands through the workbook set and then brings the WPF control up to date. When a
 * command succeeds and returns selections, those ranges replace the sheet view's selections, which
 * are then redrawn. Otherwise, cell-property changes only refresh the data validation layer.
 */
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet;
using WorkbookSet = GrapeCity.Spreadsheet.WorkbookSet;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
	internal sealed class SpreadWpfCommandManager : CommandManager
	{
		public SpreadWpfCommandManager(WorkbookSet workbookSet) : base(workbookSet)
		{}

		/// <summary>
		/// WorkbookSetにコマンド処理を実行させ、UIを更新します。
		/// </summary>
		/// <param name="command">実行するコマンド。</param>
		/// <param name="workbook">この指定による動作は未定義です。</param>
		/// <param name="notifyUI">コマンドの処理後にUIを更新する設定。</param>
		public override CommandResult Execute(Command command, IWorkbook workbook = null, bool notifyUI = true)
		{
			// The base executes the command first. The result is returned unchanged whether or not
			// the UI update below runs.
			var ret = base.Execute(command, workbook, notifyUI);
			if (ret.Success)
			{
				var sheet = (Worksheet)ret.Worksheet;
				var skbook = (WpfWorkbook)sheet.Workbook;
				var spread = skbook.Spread;

				var sc = ret.SelectionLength;
				if (sc != 0)
				{
					var view = sheet.View;
					// Old selections are cleared first, so the view ends up holding exactly the
					// ranges from the result, in the result's order.
					view.ClearSelections(false);
					for (int i = 0; i < sc; i++)
					{
						var r = ret.GetSelection(i);
						view.AddSelection(r.Row, r.Column, r.Row2, r.Column2, false, false);
					}
					spread.InvalidateSelections(false);
					spread.Workbook.WorkbookSet.UIManager?.SheetActivateChanged();
				}
				else
				{
					// A result without selections refreshes data validation only when its action
					// category includes the CellProperty flag.
					if (0 != (ret.ActionCategory & GrapeCity.Spreadsheet.UI.ActionCategory.CellProperty))
						spread.RefreshDataValidationLayer(false);
				}
			}
			return ret;
		}
	}
}
