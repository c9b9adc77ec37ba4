/*
 * Adapts viewport cell data for printing. The constructor copies the page setup flags, and both
 * cell-producing overrides pass each new cell through RefineCellData. RefineCellData rewrites
 * error values according to the print-errors setting, strips fills and font colours for
 * black-and-white or draft output, and drops borders outside the composite border area. Border
 * merging runs with skipBoundaries false, so edges on the area's limits are not combined with
 * cells beyond it.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
	[CLSCompliant(false)]
	internal sealed class PrintingViewportData : ViewportData
	{
		internal static BorderLine BORDER_THIN_BLACK;
		internal static BorderLine BORDER_HAIR_BLACK;
		private static Color BLACK;

		static PrintingViewportData()
		{
			// Alpha byte 0xFF makes this colour fully opaque; it is forced onto font colours in
			// black-and-white printing.
			BLACK = Color.FromArgb(unchecked((int)0xFF000000));
			BORDER_HAIR_BLACK = new BorderLine(BorderLineStyle.Hair, BLACK);
		}

		public PrintingViewportData(Worksheet worksheet, BelnoRex spread, BorderLayoutEngine borderLayoutEngine, Reference limitedBorderArea)
			: base(worksheet, spread, borderLayoutEngine, limitedBorderArea)
		{
			IPageSetup pageSetupInternal;
			// Sub worksheets print with the owning worksheet's page setup settings.
			SubWorksheet subWorksheet = worksheet as SubWorksheet;
			if (subWorksheet != null)
			{
				pageSetupInternal = ((Worksheet)subWorksheet.Owner).PageSetup;
			}
			else
			{
				pageSetupInternal = worksheet.PageSetup;
			}
			this._blackAndWhite = pageSetupInternal.BlackAndWhite;
			this._draft = pageSetupInternal.Draft;
			this._printErrors = pageSetupInternal.PrintErrors;
			this._printOutline = pageSetupInternal.PrintGridlines || pageSetupInternal.PrintHeadings;
		}

		/// <summary>
		/// Mutates and returns the same cell object. CellData.Empty is passed through untouched, so
		/// the shared empty instance is never changed.
		/// </summary>
		internal static CellData RefineCellData(CellData cellData, int row, int column, PrintingViewportData printingViewportData)
		{
			if (cellData != CellData.Empty)
			{
				bool errorReplaced = false;
				// Errors are replaced only when formulas are not being shown or the cell has no
				// formula. Any other PrintErrors value leaves the error in place.
				switch (printingViewportData._printErrors)
				{
					case (PrintErrors.Blank):
						{
							if (cellData.Value is CalcError && (!printingViewportData._showFormulas || cellData.Formula == null))
							{
								cellData.Value = null;
								errorReplaced = true;
							}
							break;
						}

					case PrintErrors.Dash:
						{
							if (cellData.Value is CalcError && (!printingViewportData._showFormulas || cellData.Formula == null))
							{
								cellData.Value = "--";
								errorReplaced = true;
							}
							break;
						}

					case PrintErrors.NotAvailable:
						{
							if (cellData.Value is CalcError && (!printingViewportData._showFormulas || cellData.Formula == null))
							{
								cellData.Value = CalcError.NotAvailable;
								errorReplaced = true;
							}
							break;
						}
				}
				// A replaced error is centred when its number format has no cell type and its
				// alignment is General. For example, a #DIV/0! printed as "--" appears centred.
				if (errorReplaced && cellData.CellFormatInternal.Format.NumberFormat.CellType == null)
				{
					var align = cellData.CellFormatInternal.Format.Alignment;
					if (align.HAlignment == HorizontalAlignment.General)
					{
						align.HAlignment = HorizontalAlignment.Center;
						cellData.CellFormatInternal.Format.Alignment = align;
					}
				}

				// Fill and printing conditional formats are removed, and when ClearPrintingCFs
				// reports true the value is cleared as well.
				if (printingViewportData._blackAndWhite || printingViewportData._draft)
				{
					cellData.CellFormatInternal.Format.Fill = Fill.Empty;
					if (cellData.CellFormatInternal.ClearPrintingCFs())
					{
						cellData.Value = null;
					}
				}

				if (printingViewportData._blackAndWhite)
				{
					var font = cellData.CellFormatInternal.Format.Font;
					// Fonts without a defined colour keep it.
					if (!font.Color.IsNoDefinedColor())
					{
						font.Color = BLACK;
						cellData.CellFormatInternal.Format.Font = font;
					}
				}

				// Cells outside the composite border area print without borders. With the area at
				// columns 0..4, a cell in column 5 loses all four edges.
				if (column < printingViewportData._minCompositeBorderColumn || column > printingViewportData._maxCompositeBorderColumn
					|| row < printingViewportData._minCompositeBorderRow || row > printingViewportData._maxCompositeBorderRow)
				{
					var border = cellData.CellFormatInternal.Format.Border;
					border.Top = BorderLine.NoLine;
					border.Left = BorderLine.NoLine;
					border.Bottom = BorderLine.NoLine;
					border.Right = BorderLine.NoLine;
					cellData.CellFormatInternal.Format.Border = border;
				}
			}

			return cellData;
		}

		/// <summary>
		/// Merges borders with skipBoundaries false, so edges on the area limits are not combined
		/// with neighbours beyond them, then applies the print refinements.
		/// </summary>
		private protected override CellData GetProcessedBordersCellData(int row, int column)
		{
			var cellData = base.GetProcessedBordersCellData(row, column, false);

			return RefineCellData(cellData, row, column, this);
		}

		/// <summary>
		/// Only freshly created cells are refined; cached ones were refined when they were created.
		/// CreateCellData has already stored the new cell in rowData.
		/// </summary>
		private protected override CellData GetOrCreateCellData(RowData rowData, int row, int column)
		{
			var cell = rowData[column];
			if (cell == null)
			{
				cell = CreateCellData(rowData, row, column, false);
				var refinedCell = RefineCellData(cell, row, column, this);
				if (cell != refinedCell)
				{
					rowData[column] = refinedCell;
					return refinedCell;
				}
			}
			return cell;
		}

		private bool _blackAndWhite;
		private bool _draft;
		private bool _showFormulas;
		private bool _printOutline;
		private PrintErrors _printErrors;
	}
}
