/*
 * Supplies the WPF control's measurements to the workbook's style handling. This covers default
 * and auto-fit row heights, the default row header width, text size with cell padding, and
 * creation of style extensions met during import.
 */
using System;
using System.Xml;
using GrapeCity.Native;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.Exchangeable;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
	internal sealed class WpfStyles : Styles
	{
		public WpfStyles(Workbook workbook) : base(workbook)
		{}

		protected override int GetPreferredRowHeight(ref Font font, bool autoFit = false)
		{
			// With autoFit, the height comes from measuring the sample text "1Ag" in the given
			// font through the workbook's universal cell type. Without it, the fixed 22 is
			// returned whatever the font.
			if (autoFit)
			{
				var cfr = CfExecutedResult.Empty;
				cfr.Format.Font = font;
				var workbook = (WpfWorkbook)Workbook;
				var spread = workbook.Spread;
				var pc = new PaintingContext(spread, null);
				// 適正な高さ = ペインティング用高さ + 飛び出し分(1)
				return workbook.UniversalCellType.GetPreferredHeight(pc, "1Ag", ref cfr, 10000) + 1;
			}
			return 22; // 初期サイズ
		}

		/// <summary>
		/// Exposes the protected default row header width, 50, to callers inside the assembly.
		/// </summary>
		internal int GetDefaultRowHeaderWidthInternal()
		{
			return GetDefaultRowHeaderWidth();
		}

		protected override int GetDefaultRowHeaderWidth()
		{
			return 50;
		}

		protected GrapeCity.Drawing.Size MeasureText(string text, ref GrapeCity.Spreadsheet.Font font, TextFormatFlags flags)
		{
			var skbook = (WpfWorkbook)Workbook;
			System.Windows.Media.Typeface f;
			var ft = DrawingHelper.ToFormattedText(skbook.Spread, text, ref font, out f, 1d);
			var width = ft.Width;
			var height = ft.Height;
			// Padding is added unless NoPadding is set. One space leading for the text height is
			// added, or two when LeftAndRightPadding is set.
			if (0 == (flags & TextFormatFlags.NoPadding))
			{
				if (0 == (flags & TextFormatFlags.LeftAndRightPadding))
					width += GrapeCity.Wpf.SpreadSheet.Controls.Sheet.PlainTextCell.GetSpaceLeading(height);
				else
					width += GrapeCity.Wpf.SpreadSheet.Controls.Sheet.PlainTextCell.GetSpaceLeading(height) * 2;
			}
			return new GrapeCity.Drawing.Size(width, height);
		}

		protected override IExtension<Styles> CreateExtension(XmlReader reader, ImportContext context, Guid key)
		{
			// Lookup order is the universal cell type GUID first, then any extension the control
			// resolves for the key, then the base implementation.
			if (key.Equals(GrapeCity.Wpf.SpreadSheet.CellType.UniversalCellType.UNIVERSAL_CELL_TYPE_GUID))
				return GrapeCity.Wpf.SpreadSheet.CellType.UniversalCellType.FromWorkbook(base.Workbook);

			var e = BelnoRex.ResolveExtension(((WpfWorkbook)Workbook).Spread, key) as IExtension<Styles>;
			if (null != e)
				return e;

			return base.CreateExtension(reader, context, key);
		}
	}
}
