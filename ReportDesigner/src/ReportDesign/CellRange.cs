/*
 * Describes a block of cells by its starting row and column plus row and column counts, and has
 * two constructor overloads.
 */
namespace ReportDesign
{
    class CellRange
    {
        public CellRange(object row, object column)
        {
        }

        public CellRange(int v1, int v2, int v3, int v4)
        {
        }

        internal int Row { get; set; }
        internal int Column { get; set; }
        internal int ColumnCount { get; set; }
        internal int RowCount { get; set; }
    }
}
