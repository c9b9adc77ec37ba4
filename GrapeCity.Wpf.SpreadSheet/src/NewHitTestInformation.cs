/*
 * Holds a row index and a column index as two settable integers.
 */
namespace GrapeCity.Wpf.SpreadSheet
{
    internal class NewHitTestInformation
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }
}
