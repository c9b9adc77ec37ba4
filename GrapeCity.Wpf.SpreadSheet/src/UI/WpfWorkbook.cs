/*
 * Workbook subtype bound to a BelnoRex control through Spread. It marks itself as a modern
 * control, attaches the WPF extension that carries control settings, and lazily creates a single
 * universal cell type. It also keeps the control's tab strip, repainting and clipboard copy
 * display in step with sheet creation, sheet moves and cut/copy mode changes.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Drawing;
using Color = System.Windows.Media.Color;
using GrapeCity.Spreadsheet.Commands;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
	internal sealed class WpfWorkbook : Workbook
	{
		public WpfWorkbook(WorkbookSet workbookSet) : base(workbookSet, false)
		{
			CompatibleFeatures.IsModernControl = true;
			Extensions.Add(new WpfWorkbookExtension(this));
		}
		public BelnoRex Spread { get; set; }

		private CellType.UniversalCellType _universalCellType;
		internal CellType.UniversalCellType UniversalCellType
		{
			get
			{
				// Created on first access and reused afterwards, so every caller shares one
				// instance per workbook.
				return _universalCellType ?? (_universalCellType = new CellType.UniversalCellType(this));
			}
		}

		protected override bool LoadSlicerCachesAfterImport(GrapeCity.Spreadsheet.Slicers.SlicerCache slicerCache)
		{
			return false;
		}

		protected override void OnWorksheetCreated(Worksheet createdWorksheet, bool init = true, bool createEmptyChart = true)
		{
			base.OnWorksheetCreated(createdWorksheet, init, createEmptyChart);

			// A new sheet starts with one selection and the active cell both at the top-left cell
			// (0,0).
			createdWorksheet.View.AddSelection(0, 0, 0, 0);
			createdWorksheet.View.SetActiveCell(0, 0);

			var spread = Spread;
			if (spread != null)
			{
				spread.HideDragFillButton();
				// The whole control is repainted only when the new sheet is the active one;
				// otherwise only the tab strip is invalidated.
				if (spread.ActiveSheet == createdWorksheet)
					spread.Invalidate();
				else
					spread.InvalidateTabtrip();
			}
			((WpfUIManager)WorkbookSet.UIManager)?.OnWorkbookChanged();
		}

		protected override void OnWorksheetMoved(Worksheet movedWorksheet, int newPosition)
		{
			base.OnWorksheetMoved(movedWorksheet, newPosition);

			Spread?.InvalidateTabtrip();
		}

		protected override void ShowCopyingUI(Worksheet worksheet, CutCopyMode cutCopyMode)
		{
			var spread = Spread;
			// None stops the copy display. Cut or Copy starts it on the sheet's first selection,
			// passing whether the mode is Cut.
			if (cutCopyMode == CutCopyMode.None)
				spread.StopClipboardCopyingWorksheet(true);
			else
				spread.StartClipboardCopyingWorksheet(worksheet, worksheet.View.GetSelection(0), cutCopyMode == CutCopyMode.Cut);
		}
	}
}
