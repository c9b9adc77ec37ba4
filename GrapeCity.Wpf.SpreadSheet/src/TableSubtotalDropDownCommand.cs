/*
 * Drop-down for picking a table's totals-row function for the active cell's column. The list shows
 * nine localized names in SubtotalItems order, GetCurrentIndex maps the column's current function
 * to its list position, and ProcessData_Onclosed maps the chosen position back into a
 * TableSubTotalCommand. The two switches and SubtotalItems must stay aligned: Sum sits at index 6
 * and StdDev at index 7 in all three.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
	internal class TableSubtotalDropDownCommand : DropDownCommand
	{
		public TableSubtotalDropDownCommand(Viewport viewport)
			: base(viewport)
		{

		}

		internal override System.Collections.IEnumerable GetItemSource(object parameter)
		{
			System.Collections.IEnumerable itemSource = SubtotalItems;
			return itemSource;
		}

		internal override int MaxDisplayItemCount
		{
			// Equal to the nine entries in SubtotalItems.
			get { return 9; }
		}

		/// <summary>
		/// Returns -1 when the active cell is outside any table or its function is not one of the
		/// listed cases.
		/// </summary>
		internal override int GetCurrentIndex()
		{
			Worksheet ws = _viewport.Spread.ActiveSheet;
			int row, column;
			ws.View.GetActiveCell(out row, out column);
			Table table = ws.Tables.Find(row, column);
			if (table != null)
			{
				// Table columns are indexed relative to the table's first column: a table starting
				// at column 3 with the active cell in column 5 reads table column 2.
				switch (table[column - table.Range.Column].TotalsRowFunction)
				{
					case TotalsCalculation.None:
						return 0;
					case TotalsCalculation.Average:
						return 1;
					case TotalsCalculation.Count:
						return 2;
					case TotalsCalculation.CountNumbers:
						return 3;
					case TotalsCalculation.Maximum:
						return 4;
					case TotalsCalculation.Minimum:
						return 5;
					case TotalsCalculation.StdDev:
						return 7;
					case TotalsCalculation.Sum:
						return 6;
					case TotalsCalculation.Var:
						return 8;
				}
			}
			return -1;
		}

		internal override void GetRowCol(object source, out int row, out int column)
		{
			_viewport.Spread.ActiveSheet.View.GetActiveCell(out row, out column);
		}

		/// <summary>
		/// Inverse of GetCurrentIndex's mapping; 0 and any unlisted index become None.
		/// </summary>
		private TotalsCalculation IndexToTotalsRowFunction(int index)
		{

			switch (index)
			{
				case 1:
					return TotalsCalculation.Average;
				case 2:
					return TotalsCalculation.Count;
				case 3:
					return TotalsCalculation.CountNumbers;
				case 4:
					return TotalsCalculation.Maximum;
				case 5:
					return TotalsCalculation.Minimum;
				case 6:
					return TotalsCalculation.Sum;
				case 7:
					return TotalsCalculation.StdDev;
				case 8:
					return TotalsCalculation.Var;
				case 9:
					return (TotalsCalculation)(-1);
				default:
					return TotalsCalculation.None;
			}
		}

		/// <summary>
		/// On success, command targets the table by name and column is rewritten to the
		/// table-relative index; outside a table, row and column are zeroed and no command is
		/// produced.
		/// </summary>
		internal override bool ProcessData_Onclosed(ListBox listBox, int selectedIndex, Worksheet worksheet, out Command command, out int row, out int column)
		{
			worksheet.View.GetActiveCell(out row, out column);
			Table table = worksheet.Tables.Find(row, column);
			if (table != null)
			{
				TotalsCalculation function = IndexToTotalsRowFunction(selectedIndex);
				column -= table.Range.Column;
				command = new TableSubTotalCommand(worksheet, table.Name, column, function);
				return true;
			}
			row = column = 0;
			command = null;
			return false;
		}


		/// <summary>
		/// Rebuilt on each access from the resource strings, so it follows the current
		/// localization.
		/// </summary>
		internal static List<string> SubtotalItems
		{
			get
			{
				List<string> items = new List<string>();
				var m = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ResourceStrings;
				items.Add(m.GetString("TotalFunction.None"));
				items.Add(m.GetString("TotalFunction.Average"));
				items.Add(m.GetString("TotalFunction.Count"));
				items.Add(m.GetString("TotalFunction.CountNumbers"));
				items.Add(m.GetString("TotalFunction.Max"));
				items.Add(m.GetString("TotalFunction.Min"));
				items.Add(m.GetString("TotalFunction.Sum"));
				items.Add(m.GetString("TotalFunction.StdDev"));
				items.Add(m.GetString("TotalFunction.Var"));
				return items;
			}
		}
	}
}
