/*
 * Binds the print width-and-height designer command to the fit-to-pages settings of the active
 * sheet. CanExecute appends FitToPagesWide and then FitToPagesTall to an int list passed as the
 * parameter, and the combo box connector reads that list back. Execute takes a [name, index] list
 * and writes the setting named by the combo box, then marks the designer dirty if anything
 * changed.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GrapeCity.Spreadsheet.Printing;

namespace ReportDesign.Views
{
	internal class PrintWidthAndHeightCommandBinding : SpreadCommandBinding
	{
		public PrintWidthAndHeightCommandBinding()
		{
			Command = DesignerCommands.PrintWidthAndHeight;
		}

		protected override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			base.OnCanExecute(sender, e);
			// If the parameter is not a List<int>, or no page setup is available, only the base
			// result applies.
			if (!(e.Parameter is List<int> list)
				|| !(SpreadWrapper.Workbook.ActiveSheet.PageSetup is IPageSetup pageSetup))
				return;
			list.Add(pageSetup.FitToPagesWide);
			list.Add(pageSetup.FitToPagesTall);
		}

		protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter must hold exactly two items, and the second is cast to int.
			if (e.Parameter is not List<object> commandParameter || commandParameter.Count != 2) return;
			bool change = false;
			// Index values outside 0 to 9 change nothing.
			switch ((int)commandParameter[1])
			{
				// Index 0 stores -1 for whichever dimension the name selects.
				case 0:
					if (string.Compare("widthComboBox", commandParameter[0].ToString()) == 0)
					{
						this.SpreadWrapper.Workbook.ActiveSheet.PageSetup.FitToPagesWide = -1;
						change = true;
					}
					else if (string.Compare("heightComboBox", commandParameter[0].ToString()) == 0)
					{
						this.SpreadWrapper.Workbook.ActiveSheet.PageSetup.FitToPagesTall = -1;
						change = true;
					}
					break;
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					if (string.Compare("widthComboBox", commandParameter[0].ToString()) == 0)
					{
						this.SpreadWrapper.Workbook.ActiveSheet.PageSetup.FitToPagesWide = (int)commandParameter[1];
					}
					else if (string.Compare("heightComboBox", commandParameter[0].ToString()) == 0)
					{
						this.SpreadWrapper.Workbook.ActiveSheet.PageSetup.FitToPagesTall = (int)commandParameter[1]; ;
					}
					// Choosing a page count from 1 to 9 also sets Zoom to 1, even when the name
					// matches neither combo box.
					this.SpreadWrapper.Workbook.ActiveSheet.PageSetup.Zoom = 1;
					change = true;
					break;
			}
			if (change)
			{
				// dirty flag
				SpreadUtility.SetDesignerDirty(SpreadWrapper);
			}
		}
	}
}
