/*
 * Worksheet subtype that measures cells for automatic row and column fitting with the WPF cell
 * types. AutoFitRow and AutoFitColumn each create a painting context for the duration of the base
 * fitting pass. GetPreferredCellSize writes into that context, so it can only run while one of
 * those passes is active. It measures each cell through its cell type, or the workbook's universal
 * one, then adds room for conditional-format icons and auto filter buttons.
 */
using System;
using GrapeCity.Spreadsheet.PivotTables;
using CalcErrorInternal = GrapeCity.CalcEngine.CalcError;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet.CellTypes;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
	internal sealed class WpfWorksheet : Worksheet
	{
		/// <summary>
		/// Holds a value only while AutoFitRow or AutoFitColumn runs and is cleared afterwards.
		/// GetPreferredCellSize stores the current row and column in it.
		/// </summary>
		private PaintingContext _fittingContext;

		public WpfWorksheet(string name, WorksheetType sheetType, Factory factory) : base(name, sheetType, factory)
		{ }

		protected override IPivotTableCellType CreatePivotTableCellType(IPivotTable pivotTable)
		{
			return new PivotTableCellType(Workbook, pivotTable);
		}

		protected override int GetPreferredCellSize(int row, int column, ref CfExecutedResult cfResult, object cellValue, double fixedSize, bool preferHeight)
		{
			var skbook = (WpfWorkbook)Workbook;
			var cellType = cfResult.Format.NumberFormat.CellType;
			CellTypeBase ctb;
			// A cell without a cell type is measured by the universal cell type. A cell type that
			// is not a CellTypeBase cannot be measured and reports 0.
			if (cellType == null)
				ctb = skbook.UniversalCellType;
			else
			{
				ctb = cellType as CellTypeBase;
				if (ctb == null)
					return 0;
			}
			_fittingContext._viewRow = row;
			_fittingContext._viewColumn = column;

			int px;
			if (preferHeight)
			{
				// An empty cell is measured with the sample text "1Ag" so it still gets a line
				// height. Rotated empty cells return 0.
				if (cellValue == null)
				{
					if (0 != cfResult.Format.Alignment.TextRotation)
						return 0;
					cellValue = "1Ag";
				}
				// One pixel is taken off the limit and added back to the measured height, the same
				// +1 used by WpfStyles.
				px = ctb.GetPreferredHeight(_fittingContext, cellValue, ref cfResult, fixedSize - 1) + 1;
				// Heights under 17 are raised to 17 in a header row showing a filter drop-down. A
				// table containing the cell decides on its own and returns immediately; the
				// AutoFilter range is checked only when no table contains the cell. Example: 15
				// pixels in a table's first row with ShowAutoFilterDropDown becomes 17, while the
				// same cell in the second row stays 15.
				if (px < 17)
				{
					// フィルタ ボタンの適正な高さ
					var tables = Tables;
					if (tables.Count > 0)
					{
						var f = tables.Find(row, column);
						if (f != null)
						{
							if (f.ShowAutoFilterDropDown && f.Range.Row == row)
								px = 17;
							return px;
						}
					}
					var af = AutoFilter;
					if (af != null)
					{
						var r = af.Range;
						if ((r.Row >= 0) && r.Row == row && r.Column <= column && column <= r.Column2)
							px = 17;
					}
				}
			}
			else
			{
				// アイコンセットのIconOnly scale=0
				// データバーのShowValue=false def=0
				var usePainter = 0 != cfResult.Format.Alignment.TextRotation;
				var icrule = usePainter ? null : cfResult.IconSetRule;
				if (icrule != null && icrule.ShowIconOnly)
					return 0;
				var brule = cfResult.DatabarRule;
				if (brule != null && !brule.ShowValue)
					return 0;
				px = ctb.GetPreferredWidth(_fittingContext, cellValue, ref cfResult, fixedSize - 1);

				// True only for cell types other than the universal one. For those, the
				// filter-button allowance always applies and icon set widths are added below.
				bool usehalignGeneral =
					ctb != skbook.UniversalCellType &&
					!(ctb is GrapeCity.Wpf.SpreadSheet.CellType.UniversalCellType);
				if (px > 0)
				{
					// A positive width gets one extra pixel. For an icon from a set ordered before
					// Inds_3TrafficLights2_2, the icon width divided by ZoomScale is rounded up
					// and added. Example: an icon width of 24 at ZoomScale 1.5 adds 16.
					px++;
					// 自動選択セルタイプのアイコンセットの個別サイズ
					if (usehalignGeneral && cfResult.IconSetRule != null)
					{
						if ((IconSet)cfResult.Icon.IconSet < IconSet.Inds_3TrafficLights2_2)
						{
							var size = _fittingContext.Spread.SharedObjects.GetCfIconWidth(_fittingContext, cfResult.Format.Font.Size, true) / _fittingContext.ZoomScale;
							px += (int)Math.Ceiling(size);
						}
					}
				}

				var a = cfResult.Format.Alignment;
				var autoValue = usehalignGeneral;
				if (!autoValue)
				{
					// With the universal type, Fill and General at rotation 90 get no filter
					// allowance. Unrotated General numbers get it unless a General formatter is
					// found. Errors get it only with a General or missing formatter, and then,
					// like booleans, are treated as right-aligned. Other values, other rotations
					// and other alignments get it.
					switch (a.HAlignment)
					{
						case HorizontalAlignment.Fill:
							break;
						case HorizontalAlignment.General:
							if (90 == a.TextRotation)
								break;
							if (0 == a.TextRotation)
							{
								if (CalcHelper.IsNumericValue(cellValue))
								{
									var nf = cfResult.Format.NumberFormat.GetFormatter(Workbook, WorkbookSet.Culture);
									if (cellValue is CalcErrorInternal)
									{
										if ((nf != null) && !nf.IsGeneral())
											break;
										autoValue = true;
										a.HAlignment = HorizontalAlignment.Right;
										break;
									}
									if ((nf != null) && nf.IsGeneral())
										break;
									autoValue = true;
									break;
								}
								autoValue = true;
								if (!(cellValue is bool))
									break;
								a.HAlignment = HorizontalAlignment.Right;
								break;
							}
							else
								autoValue = true;
							break;
						default:
							autoValue = true;
							break;
					}
				}
				if (autoValue)
				{
					// フィルタ ボタンの適正な幅
					var tables = Tables;
					// As for height, a containing table decides alone and returns. Otherwise the
					// AutoFilter range applies only in its header row, between its first and last
					// columns.
					if (tables.Count > 0)
					{
						var f = tables.Find(row, column);
						if (f != null)
						{
							if (f.ShowAutoFilterDropDown && f.Range.Row == row)
								px = AdjustWithFilterButton(ref a, px);
							return px;
						}
					}
					var af = AutoFilter;
					if (af != null)
					{
						var r = af.Range;
						if ((r.Row >= 0) && r.Row == row && r.Column <= column && column <= r.Column2)
							px = AdjustWithFilterButton(ref a, px);
					}
				}
			}
			return px;
		}

		/// <summary>
		/// Right, CenterAcrossSelection, Distributed and Justify add 34 pixels, twice the 17 added
		/// otherwise; General adds 34 only when TextRotation is 255. Example: a 60-pixel
		/// right-aligned cell becomes 94, and a left-aligned one becomes 77.
		/// </summary>
		private int AdjustWithFilterButton(ref Alignment alignment, int size)
		{
			switch (alignment.HAlignment)
			{
				case HorizontalAlignment.Right:
				case HorizontalAlignment.CenterAcrossSelection:
				case HorizontalAlignment.Distributed:
				case HorizontalAlignment.Justify:
					return size + 34;
				case HorizontalAlignment.General:
					if (255 == alignment.TextRotation)
						return size + 34;
					return size + 17;
				default:
					return size + 17;
			}
		}

		protected override bool AutoFitRow(int row, int column, int row2, int column2, bool includeCustomSize, bool includeHidden = true)
		{
			// Creating the context before the base pass and clearing it afterwards confines
			// GetPreferredCellSize's use of it to this fitting call.
			_fittingContext = new PaintingContext(((WpfWorkbook)Workbook).Spread, this);
			var result = base.AutoFitRow(row, column, row2, column2, includeCustomSize, includeHidden);
			_fittingContext = null;
			return result;
		}

		protected override bool AutoFitColumn(int row1, int row2, int column, int column2, bool includeCustomSize, bool includeHidden = true)
		{
			_fittingContext = new PaintingContext(((WpfWorkbook)Workbook).Spread, this);
			var result = base.AutoFitColumn(row1, row2, column, column2, includeCustomSize, includeHidden);
			_fittingContext = null;
			return result;
		}
	}
}
