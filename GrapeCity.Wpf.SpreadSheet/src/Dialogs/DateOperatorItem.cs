/*
 * Pairs display text with a TimePeriods value, so date-period choices can be listed by their text
 * while keeping the underlying value.
 */
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    [System.ComponentModel.Browsable(true)]
    internal class DateOperatorItem
    {
        public DateOperatorItem(string text, TimePeriods dateOperator)
        {
            Text = text;
            DateOperator = dateOperator;
        }

        public string Text { get; set; }

        public TimePeriods DateOperator { get; set; }
    }
}
