/*
 * Gathers the compound names from DesignData and the non-blank cell texts of the active sheet's
 * selection, both as case-insensitive sets. It copies the names absent from the selection to the
 * clipboard, one per line, and reports the count in a message box. If there is no active sheet or
 * selection, it stops silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GrapeCity.Spreadsheet;
using Spreado.Design;

namespace Valrebex.WPF.Views.Report.Designer;
/// <summary>
/// Copies analyte names from the method that are missing from the selected cells to the clipboard.
/// </summary>
internal sealed class AddAnalyteNamesToClipboardCommand : SpreadDesignerCommand
{
	internal const string HelpText = "Copies analyte names that are missing from the selection to the clipboard. "
		+ "Select cells that already list analyte names; remaining method analytes are copied.";

	internal override void Execute(SpreadDesignerContext context)
	{
		// The case-insensitive set merges names that differ only in letter case, so "Lead" and
		// "LEAD" count once.
		var methodNames = DesignData.GetCompoundNames().ToHashSet(StringComparer.OrdinalIgnoreCase);
		var selectedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		var selection = context.ActiveSheet?.Selection;
		if (selection == null)
		{
			return;
		}

		for (var row = 0; row < selection.RowCount; row++)
		{
			for (var column = 0; column < selection.ColumnCount; column++)
			{
				var value = selection[row, column].Text;
				if (!string.IsNullOrWhiteSpace(value))
				{
					selectedNames.Add(value);
				}
			}
		}

		// Example: the method has {"Lead", "Zinc"} and the selection holds "lead". Only "Zinc" is
		// missing, so the count shown is 1.
		var missingNames = methodNames.Except(selectedNames, StringComparer.OrdinalIgnoreCase).ToList();
		if (missingNames.Count == 0)
		{
			MessageBox.Show(
				"All method analyte names are already present in the selection.",
				"Analytes to clipboard",
				MessageBoxButton.OK,
				MessageBoxImage.Information);
			return;
		}

		// Names are separated by newlines, so the clipboard holds one name per line, in the set's
		// enumeration order.
		Clipboard.SetText(string.Join(Environment.NewLine, missingNames));
		MessageBox.Show(
			$"Copied {missingNames.Count} missing analyte name(s) to the clipboard.",
			"Analytes to clipboard",
			MessageBoxButton.OK,
			MessageBoxImage.Information);
	}
}
