/*
 * Builds display names for columns, used as filter titles.
 */
using System.Linq;
using System.Resources;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using GrapeCity.Wpf.SpreadSheet.UI.Helper;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.Text;
using System.Windows.Ink;


namespace GrapeCity.Wpf.SpreadSheet
{
	internal static class SuperHelper
	{
		/// <summary>
		/// Converts a 1-based column number to spreadsheet letters in bijective base 26: 28 gives
		/// 'B' and then 'A', reversed to "AB"; 26 gives "Z"; zero or negative gives "".
		/// </summary>
		internal static string IndexToLetter(int index)
		{
			StringBuilder sb = new StringBuilder();
			while (index > 0)
			{
				sb.Append((char)('A' + (index - 1) % 26));
				index = (index - 1) / 26;
			}
			for (int i = 0; i < sb.Length / 2; i++)
			{
				char swap = sb[i];
				sb[i] = sb[sb.Length - i - 1];
				sb[sb.Length - i - 1] = swap;
			}
			return sb.ToString();
		}
		/// <summary>
		/// Title lookup order: the filter header cell's text when it isn't blank, then the last
		/// column-header row's text, then the bound data column name, and finally the localized
		/// "Column" plus a letter (colIndex 0 gives "A").
		/// </summary>
		internal static string GetColumnFilterTitle(Worksheet ws, int colIndex, CellData filterHeaderCellData = null)
		{
			if (filterHeaderCellData != null)
			{
				var text = filterHeaderCellData.GetText(ws.Workbook);
				if (!string.IsNullOrWhiteSpace(text))
					return text;
			}
			if (ws.ColumnHeader != null)
			{
				int rows = ws.ColumnHeader.RowCount;
				if (rows > 0)
				{
					string text = ws.ColumnHeader.Cells[rows - 1, colIndex].Text;
					if (!string.IsNullOrEmpty(text))
						return text;
					// The data column name is tried only when the header row's text is empty and
					// the sheet is data-bound; it is returned even if empty.
					if (ws.IsBindingData())
					{
						return ws.DataManager.GetDataColumnName(colIndex);
					}
				}
			}
			return ResourceManagers.CustomSort.GetString("Column") + " " + IndexToLetter(colIndex + 1);
		}
	}
}
