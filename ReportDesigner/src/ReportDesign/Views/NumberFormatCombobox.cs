namespace ReportDesign.Views
{
    /// <summary>
    /// The number format box of the Home tab: its command parameter is the number format of the
    /// chosen item, or of the typed text when no ordinary item is chosen.
    /// </summary>
    internal class NumberFormatCombobox : BaseComboBox
    {
        protected override object Parameter
        {
            get
            {
                if (SelectedItem is NumberFormatComboboxItem item && !item.IsSpecialItem)
                    return new GrapeCity.Spreadsheet.NumberFormat(item.NumberFormatCode);
                return new GrapeCity.Spreadsheet.NumberFormat(Text);
            }
        }
    }
}
