/*
 * GcTextBox that is made read-only when it is constructed.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ReadOnlyTextBox : GcTextBox
{
	public ReadOnlyTextBox() => IsReadOnly = true;
}
