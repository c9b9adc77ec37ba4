/*
 * Pairs display text with a conditional-format value type, so both travel together in one object.
 */
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class CfValueTypeItem
    {
        public CfValueTypeItem(string text, GrapeCity.Spreadsheet.CfValueType scaleType)
        {
            Text = text;
            CfValueType = scaleType;
        }
        public string Text { get; set; }
        public CfValueType CfValueType { get; set; }
    }
}
